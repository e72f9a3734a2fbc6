using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;

namespace Calrerel.Electrical.Revit.Schematic
{
    /// <summary>
    /// The spreadsheet side of a load: the feeder schedule's records become nodes and feeders
    /// before the model's runs are traced and merged with them.
    /// </summary>
    public partial class SchematicControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Reads the workbook of the configuration's source document (added by ResetProject) and
        /// adds each record with an origin and a destination: a node for each end, keyed by its
        /// name, and one feeder per pair of nodes holding a source entry per record (so the runs
        /// between two nodes are told apart by their run ids). The destination's node entry keeps
        /// the record's panel values. A workbook or worksheet that cannot be read adds nothing.
        /// </summary>
        internal void AddFeederScheduleToProject(ExcelImportConfiguration configuration)
        {
            int iSourceDocumentIndex = _project.SourceDocumentIndexOf(configuration.ExcelTemplateFilePath);
            List<Record> records = new ExcelImporter(LogManager.Logger).ReadFeederRecords(configuration.WorksheetMap, configuration.ExcelTemplateFilePath, rowStart: 0);
            foreach (Record record in records.Where(x => !string.IsNullOrEmpty(x.OriginKey) && !string.IsNullOrEmpty(x.DestinationKey)))
            {
                record.SourceDocumentIndex = iSourceDocumentIndex;
                EquipmentNode origin = GetOrAddExcelEquipmentNode(record.OriginKey, record);
                EquipmentNode destination = GetOrAddExcelEquipmentNode(record.DestinationKey, record);

                SourceInformationNode destinationSourceInformation = destination.ExcelSourceInformation.OfType<SourceInformationNode>().First();
                destinationSourceInformation.EquipmentSizeLabel = record.EquipmentSizeLabel;
                destinationSourceInformation.PanelType = record.PanelType;
                destinationSourceInformation.Voltage = record.Voltage;
                destinationSourceInformation.PanelAicRating = record.PanelAicRating;
                destinationSourceInformation.PanelFeedLocation = record.PanelFeedLocation;

                EquipmentConnector connector = origin.OutConnectors.FirstOrDefault(x => x.Destination == destination);
                if (connector == null)
                {
                    connector = new EquipmentConnector(_project) { Name = Guid.NewGuid().ToString(), Origin = origin, Destination = destination };
                    _project.AllEquipmentConnectors[connector.Name] = connector;
                    origin.OutConnectors.Add(connector);
                    destination.InConnectors.Add(connector);
                }
                connector.SourceInformation.Add(new SourceInformationConnector(connector, record, record.OriginKey, record.DestinationKey));
            }
        }

        /// <summary>
        /// The node of that key, added when missing, with one spreadsheet source entry that lists
        /// the records naming it.
        /// </summary>
        private EquipmentNode GetOrAddExcelEquipmentNode(string sNodeKeyName, Record record)
        {
            EquipmentNode node;
            if (!_project.AllEquipmentNodes.TryGetValue(sNodeKeyName, out node))
            {
                node = new EquipmentNode(_project) { Name = sNodeKeyName };
                _project.AllEquipmentNodes[sNodeKeyName] = node;
            }

            SourceInformationNode sin = node.ExcelSourceInformation.OfType<SourceInformationNode>().FirstOrDefault();
            if (sin == null)
            {
                sin = new SourceInformationNode(node) { SourceType = SourceType.Excel, SourceDocumentIndex = record.SourceDocumentIndex };
                node.SourceInformation.Add(sin);
            }
            if (!sin.UniqueIds.Contains(record.RecordIndex))
            {
                sin.UniqueIds.Add(record.RecordIndex);
            }
            return node;
        }
    }
}
