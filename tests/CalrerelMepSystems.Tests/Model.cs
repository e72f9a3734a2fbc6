/*
 * Builds the small schematic projects used by the feeder tests, and the assembly attribute runs
 * every test in the assembly one at a time. Node registers a node with one SourceType.Revit source
 * record carrying a wire makeup length; Feeder links two nodes and registers the link under a
 * fresh GUID name; Run attaches a source record to a feeder. Map fills a WorksheetMap by
 * reflection from cloned default mappings, and PropertyName turns each mapping key into the
 * matching property name.
 */
using System;
using System.Linq;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalrerelMepSystems.Tests
{
    /// <summary>Builds small schematic projects and feeder maps the way the add-in fills them.</summary>
    internal static class Model
    {
        /// <summary>
        /// Makeup defaults to 10, the per-end figure behind the wire lengths the tests expect.
        /// Registering under an existing key replaces the earlier node.
        /// </summary>
        public static EquipmentNode Node(Project project, string key, double makeup = 10.0)
        {
            var node = new EquipmentNode(project) { Name = key };
            node.SourceInformation.Add(new SourceInformationNode(node) { SourceType = SourceType.Revit, TotalWireMakeupLength = makeup });
            project.AllEquipmentNodes[key] = node;
            return node;
        }

        public static EquipmentConnector Feeder(Project project, EquipmentNode from, EquipmentNode to)
        {
            // A GUID name keeps two feeders between the same nodes from overwriting each other in
            // AllEquipmentConnectors.
            var connector = new EquipmentConnector(project) { Name = Guid.NewGuid().ToString(), Origin = from, Destination = to };
            from.OutConnectors.Add(connector);
            to.InConnectors.Add(connector);
            project.AllEquipmentConnectors[connector.Name] = connector;
            return connector;
        }

        public static SourceInformationConnector Run(EquipmentConnector connector, SourceType type, string runId, double length)
        {
            var run = new SourceInformationConnector(connector) { SourceType = type, RunID = runId, TotalLength = length };
            connector.SourceInformation.Add(run);
            return run;
        }

        /// <summary>A full map (every field present, as the configurator builds it) with the given keys on 0-based columns.</summary>
        public static WorksheetMap Map(string sheet, params (string Key, int Column)[] targets)
        {
            var map = new WorksheetMap() { WorksheetName = sheet };
            // Cloning gives each map its own mapping objects. Mappings whose key is not in targets
            // stay without a target, and target keys that match no mapping are ignored.
            foreach (var mapping in new ColumnHeaderMapper().ColumnHeaderMap.Select(x => x.Clone()))
            {
                var target = targets.Where(x => x.Key == mapping.MappingProperty).ToList();
                if (target.Any())
                    mapping.Target = new ColumnHeader() { ColumnIndex = target[0].Column, HeaderText = mapping.MappingLabel };
                // GetProperty returns null when no property matches, so a key without a matching
                // property makes this line throw.
                typeof(WorksheetMap).GetProperty(PropertyName(mapping.MappingProperty)).SetValue(map, mapping, null);
            }
            return map;
        }

        public static string PropertyName(string mappingProperty)
        {
            // Example: "RunIDColumn" becomes "RunIDMapping", and "Status", which has no "Column"
            // suffix, becomes "StatusMapping".
            return (mappingProperty.EndsWith("Column") ? mappingProperty.Substring(0, mappingProperty.Length - 6) : mappingProperty) + "Mapping";
        }
    }
}
