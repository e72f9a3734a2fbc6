using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Calrerel.MepSystems.Electrical.System
{
    /// <summary>
    /// A piece of equipment (panel, switchboard, junction box, room) in the schematic, with the
    /// feeders coming in and going out.
    /// </summary>
    public class EquipmentNode : EquipmentBase
    {
        public EquipmentNode() : this(null) { }

        public EquipmentNode(Project owner) : base(owner)
        {
            InConnectors = new List<EquipmentConnector>();
            OutConnectors = new List<EquipmentConnector>();
            Location = new EquipmentLocation();
        }

        /// <summary>
        /// The key the node is registered under in the owner's AllEquipmentNodes; the Name when
        /// the node is not registered. A room keeps its key while its Name is empty.
        /// </summary>
        [JsonIgnore]
        public string Key
        {
            get
            {
                if (Owner != null)
                {
                    foreach (var pair in Owner.AllEquipmentNodes)
                    {
                        if (ReferenceEquals(pair.Value, this))
                        {
                            return pair.Key;
                        }
                    }
                }
                return Name;
            }
        }

        /// <summary>
        /// Name shown in the schematic: the Name, or the Key when the Name is empty.
        /// </summary>
        [JsonIgnore]
        public string DisplayName => string.IsNullOrEmpty(Name) ? Key : Name;

        public List<EquipmentConnector> InConnectors { get; set; }

        public List<EquipmentConnector> OutConnectors { get; set; }

        public bool IsManuallyReconciled { get; set; }

        public EquipmentLocation Location { get; set; }

        [JsonIgnore]
        public double BranchWidth { get; set; }

        [JsonIgnore]
        public int NodeDisplayCount { get; set; }

        /// <summary>
        /// Unique ids of the model elements behind this node, grouped by the path of the source
        /// document they are in.
        /// </summary>
        public Dictionary<string, List<string>> AllRevitUniqueHandles()
        {
            var result = new Dictionary<string, List<string>>();
            foreach (var sI in RevitSourceInformation)
            {
                string path = Owner != null && sI.SourceDocumentIndex >= 0 && sI.SourceDocumentIndex < Owner.SourceDocuments.Count
                    ? Owner.SourceDocuments[sI.SourceDocumentIndex].Name ?? string.Empty
                    : string.Empty;
                if (!result.ContainsKey(path))
                {
                    result[path] = new List<string>();
                }
                result[path].AddRange(sI.UniqueIds.Where(x => !result[path].Contains(x)));
            }
            return result;
        }

        /// <summary>
        /// Extra wire length used at this node: the largest makeup length its sources give, 0 with
        /// no node source.
        /// </summary>
        [JsonIgnore]
        public double TotalWireMakeupLength
        {
            get
            {
                var values = SourceInformation.OfType<SourceInformationNode>().Select(x => x.TotalWireMakeupLength).ToList();
                return values.Any() ? values.Max() : 0.0;
            }
        }

        public override void NotifyPropertiesChanged()
        {
            NotifyPropertyChanged(nameof(Name));
            NotifyPropertyChanged(nameof(DisplayName));
            NotifyPropertyChanged(nameof(HasReconcileWarnings));
            NotifyPropertyChanged(nameof(IsManuallyReconciled));
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
