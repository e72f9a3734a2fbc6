using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.Systems.Feeder;
using Calrerel.Reporting;
using Calrerel.Reporting.Processors;
using ClosedXML.Excel;

namespace Calrerel.Electrical.Revit.Schematic
{
    /// <summary>
    /// What the schematic view's posted commands do with the project: start it again for a load
    /// and report the conduit and wire lengths of its feeders.
    /// </summary>
    public partial class SchematicControl : INotifyPropertyChanged
    {
        public const string ConduitLengthSheetName = "Conduit Length";

        /// <summary>
        /// Starts a new project for a load: the feeder configuration is its first source document.
        /// Returns the keys of the nodes the user had reconciled by hand, for the load to keep.
        /// </summary>
        internal List<string> ResetProject(ExcelImportConfiguration configuration)
        {
            List<string> manuallyReconciledNodeKeys = _project.AllEquipmentNodes.Where(x => x.Value.IsManuallyReconciled).Select(x => x.Key).ToList();
            _project = new Project();
            if (configuration != null)
            {
                _project.SourceDocuments.Add(new SourceDocument { Name = configuration.ExcelTemplateFilePath, Configuration = configuration });
            }
            _elementIdToUniqueIdMap.Clear();
            NotifyPropertyChanged(nameof(Project));
            return manuallyReconciledNodeKeys;
        }

        /// <summary>
        /// The feeders' conduit and wire lengths as a workbook, one line per run; junction boxes
        /// are reported with their element and whether the wires are spliced there.
        /// </summary>
        internal byte[] GetConduitLengthReport()
        {
            var junctionBoxElementInfo = new Dictionary<string, JunctionBoxData>();
            foreach (var node in _project.AllEquipmentNodes.Where(x => Project.IsJBoxName(x.Key)))
            {
                SourceInformationNode sourceInformation = node.Value.RevitSourceInformation.OfType<SourceInformationNode>().FirstOrDefault();
                if (sourceInformation != null)
                {
                    junctionBoxElementInfo[node.Key] = new JunctionBoxData(sourceInformation.ElementId, sourceInformation.IsSpliced);
                }
            }

            var items = new List<ReportItem>();
            var headers = typeof(WireLengthReportItem).GetProperties().Select(x => x.Name).ToList();
            foreach (WireLengthReportItem item in new WireLengthReportGenerator(LogManager.Logger).GenerateItems(_project, junctionBoxElementInfo))
            {
                var reportItem = new ReportItem();
                foreach (var property in typeof(WireLengthReportItem).GetProperties())
                {
                    reportItem.Parameters[property.Name] = property.GetValue(item);
                }
                items.Add(reportItem);
            }

            byte[] templateBytes;
            using (var workbook = new XLWorkbook())
            using (var stream = new MemoryStream())
            {
                workbook.Worksheets.Add(ConduitLengthSheetName);
                workbook.SaveAs(stream);
                templateBytes = stream.ToArray();
            }

            var processor = new ExcelTableProcessor();
            processor.SetColumnHeaderNameOverrides(ConduitLengthSheetName, headers);
            string errorMessage;
            byte[] report = processor.ProcessReportTemplateBytes(templateBytes, new Dictionary<string, List<ReportItem>> { [ConduitLengthSheetName] = items }, out errorMessage);
            if (report == null)
            {
                LogManager.Logger.Error(new InvalidOperationException(errorMessage), "Unable to write the conduit length report.");
            }
            return report;
        }
    }
}
