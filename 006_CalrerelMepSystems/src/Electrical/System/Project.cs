using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Calrerel.MepSystems.FeederSchedule;

namespace Calrerel.MepSystems.Electrical.System
{
    /// <summary>
    /// The electrical schematic of a model: equipment nodes and the feeders (connectors) between
    /// them, each keyed by name, and the documents they were read from.
    /// </summary>
    public class Project
    {
        public Project()
        {
            AllEquipmentNodes = new Dictionary<string, EquipmentNode>();
            AllEquipmentConnectors = new Dictionary<string, EquipmentConnector>();
            SourceDocuments = new List<SourceDocument>();
        }

        public Dictionary<string, EquipmentNode> AllEquipmentNodes { get; set; }

        public Dictionary<string, EquipmentConnector> AllEquipmentConnectors { get; set; }

        public List<SourceDocument> SourceDocuments { get; set; }

        /// <summary>
        /// A junction box is named "JB" followed by its number or tag, e.g. "JB1", "JB-12"
        /// (case-insensitive).
        /// </summary>
        public static bool IsJBoxName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Trim().StartsWith("JB", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Index of the source document with that path (case-insensitive), or -1.
        /// </summary>
        public int SourceDocumentIndexOf(string path)
        {
            return SourceDocuments.FindIndex(x => string.Equals(x.Name, path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The feeder-schedule configuration of the first spreadsheet source, or null.
        /// </summary>
        public ExcelImportConfiguration GetConfiguration()
        {
            return SourceDocuments.Select(x => x.Configuration).FirstOrDefault(x => x != null);
        }

        /// <summary>
        /// How many feeders join the two nodes, in either direction.
        /// </summary>
        public int GetTotalConnectors(string from, string to)
        {
            return AllEquipmentConnectors.Values.Count(x =>
                (x.OriginKey == from && x.DestinationKey == to) || (x.OriginKey == to && x.DestinationKey == from));
        }

        /// <summary>
        /// Extra wire length used at the two end nodes (their TotalWireMakeupLength); an end that
        /// is no known node adds nothing.
        /// </summary>
        public double GetTotalWireMakeupLength(string from, string to)
        {
            double length = 0.0;
            EquipmentNode node;
            if (from != null && AllEquipmentNodes.TryGetValue(from, out node))
            {
                length += node.TotalWireMakeupLength;
            }
            if (to != null && AllEquipmentNodes.TryGetValue(to, out node))
            {
                length += node.TotalWireMakeupLength;
            }
            return length;
        }

        public EquipmentConnector FindEquipmentConnectorReferencingUniqueId(string uniqueId)
        {
            return AllEquipmentConnectors.Values.FirstOrDefault(x => x.SourceInformation.Any(s => s.UniqueIds.Contains(uniqueId)));
        }

        public List<EquipmentConnector> FindConnectorsThatConnectToNode(string nodeKey)
        {
            return AllEquipmentConnectors.Values.Where(x => x.OriginKey == nodeKey || x.DestinationKey == nodeKey).ToList();
        }

        /// <summary>
        /// Removes a model element from every node and feeder. Model source information left
        /// without elements is dropped; a node or feeder left without any source information is
        /// removed from the project and added to the deleted lists.
        /// </summary>
        public void DeleteRevitReference(string uniqueId, ref List<EquipmentNode> deletedNodes, ref List<EquipmentConnector> deletedConnectors)
        {
            foreach (var pair in AllEquipmentConnectors.ToList())
            {
                if (RemoveRevitReference(pair.Value, uniqueId) && pair.Value.SourceInformation.Count == 0)
                {
                    AllEquipmentConnectors.Remove(pair.Key);
                    pair.Value.Origin?.OutConnectors.Remove(pair.Value);
                    pair.Value.Destination?.InConnectors.Remove(pair.Value);
                    deletedConnectors.Add(pair.Value);
                }
            }

            foreach (var pair in AllEquipmentNodes.ToList())
            {
                if (RemoveRevitReference(pair.Value, uniqueId) && pair.Value.SourceInformation.Count == 0)
                {
                    deletedNodes.Add(pair.Value);
                    AllEquipmentNodes.Remove(pair.Key);
                }
            }
        }

        private static bool RemoveRevitReference(EquipmentBase equipment, string uniqueId)
        {
            bool found = false;
            foreach (var sI in equipment.RevitSourceInformation.ToList())
            {
                if (sI.UniqueIds.Remove(uniqueId))
                {
                    found = true;
                    if (sI.UniqueIds.Count == 0)
                    {
                        equipment.SourceInformation.Remove(sI);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Percentage (0-100) of feeders whose status is valid; 0 with no feeders.
        /// </summary>
        public double CalculatePercentComplete()
        {
            if (AllEquipmentConnectors.Count == 0)
            {
                return 0.0;
            }
            int valid = AllEquipmentConnectors.Values.Count(x => x.Status.StartsWith(EquipmentConnector.StatusValid));
            return 100.0 * valid / AllEquipmentConnectors.Count;
        }

        /// <summary>
        /// Re-links every node, feeder and source entry to this project after loading.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (var node in AllEquipmentNodes.Values)
            {
                node.Owner = this;
            }
            foreach (var connector in AllEquipmentConnectors.Values)
            {
                connector.Owner = this;
            }
        }
    }
}
