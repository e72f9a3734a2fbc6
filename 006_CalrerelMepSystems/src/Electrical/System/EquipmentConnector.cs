using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Calrerel.MepSystems.Electrical.System
{
    /// <summary>
    /// A feeder between two pieces of equipment. Its source information holds one
    /// SourceInformationConnector per run from each source.
    /// </summary>
    public class EquipmentConnector : EquipmentBase
    {
        public const string StatusValid = "Valid";
        public const string StatusMismatch = "Mismatch";
        public const string StatusNotInExcel = "Not in Excel";
        public const string StatusNotInRevit = "Not in Revit";
        public const string StatusNoSource = "No Source";

        private bool _Selected;

        public EquipmentConnector() : this(null) { }

        public EquipmentConnector(Project owner) : base(owner)
        {
        }

        public EquipmentNode Origin { get; set; }

        public EquipmentNode Destination { get; set; }

        [JsonIgnore]
        public string OriginName => Origin?.Name;

        [JsonIgnore]
        public string OriginKey => Origin?.Key;

        [JsonIgnore]
        public string DestinationKey => Destination?.Key;

        /// <summary>
        /// The run ids of every run of this feeder, each once.
        /// </summary>
        [JsonIgnore]
        public List<string> RunIDs => SourceInformation.OfType<SourceInformationConnector>().Where(x => x.RunID != null).Select(x => x.RunID).Distinct().ToList();

        /// <summary>
        /// "Valid" when model and spreadsheet both hold the feeder and agree; "Mismatch" when both
        /// hold it with reconcile warnings; "Not in Excel" / "Not in Revit" when one source lacks
        /// it; "No Source" when neither holds it.
        /// </summary>
        [JsonIgnore]
        public string Status
        {
            get
            {
                if (SourceInfoContainsRevit && SourceInfoContainsExcel)
                {
                    return HasReconcileWarnings ? StatusMismatch : StatusValid;
                }
                if (SourceInfoContainsRevit)
                {
                    return StatusNotInExcel;
                }
                if (SourceInfoContainsExcel)
                {
                    return StatusNotInRevit;
                }
                return StatusNoSource;
            }
        }

        [JsonIgnore]
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                if (_Selected != value)
                {
                    _Selected = value;
                    NotifyPropertyChanged(nameof(Selected));
                }
            }
        }

        /// <summary>
        /// The end names of a run: the run's own From/To names, or this feeder's origin and
        /// destination keys where the run has none.
        /// </summary>
        public void ValidateSicFromAndToNames(SourceInformationConnector sic, out string from, out string to)
        {
            from = sic != null && !string.IsNullOrEmpty(sic.FromName) ? sic.FromName : OriginKey;
            to = sic != null && !string.IsNullOrEmpty(sic.ToName) ? sic.ToName : DestinationKey;
        }

        /// <summary>
        /// Extra wire length at the two ends, from the owning project; 0 without a project.
        /// </summary>
        public double GetTotalWireMakeupLength(string from, string to)
        {
            return Owner != null ? Owner.GetTotalWireMakeupLength(from, to) : 0.0;
        }

        /// <summary>
        /// Unique ids of every model element behind this feeder.
        /// </summary>
        public List<string> AllRevitUniqueHandles()
        {
            return RevitSourceInformation.SelectMany(x => x.UniqueIds).Distinct().ToList();
        }

        public override void NotifyPropertiesChanged()
        {
            NotifyPropertyChanged(nameof(Name));
            NotifyPropertyChanged(nameof(Status));
            NotifyPropertyChanged(nameof(HasReconcileWarnings));
            NotifyPropertyChanged(nameof(Origin));
            NotifyPropertyChanged(nameof(Destination));
        }
    }
}
