using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.Schematic;
using Calrerel.MepSystems.PanelSchedule;
using Calrerel.Revit.Common;
using ClosedXML.Excel;

namespace Calrerel.Electrical.Revit.Revit
{
    /// <summary>
    /// Writes panel schedules: one workbook per panel from its export configuration's template,
    /// each panel field mapping's parameter into its cell and each circuit field mapping's
    /// parameter into its column, one row per circuit of the panel from the mapped cell down.
    /// </summary>
    public class PanelScheduleExporter
    {
        public const string PanelBoardType = "PanelBoard";
        public const string SwitchboardType = "Switchboard";

        private readonly Document _document;

        public PanelScheduleExporter(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// The document's named panels (electrical equipment that is not a junction box) by
        /// schematic name.
        /// </summary>
        public Dictionary<string, FamilyInstance> GetPanels()
        {
            var panels = new Dictionary<string, FamilyInstance>();
            foreach (FamilyInstance panel in new FilteredElementCollector(_document).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ElectricalEquipment).Cast<FamilyInstance>())
            {
                string name = SchematicControl.GetPanelOrJunctionBoxName(panel);
                if (!string.IsNullOrEmpty(name) && !Calrerel.MepSystems.Electrical.System.Project.IsJBoxName(name) && !panels.ContainsKey(name))
                {
                    panels[name] = panel;
                }
            }
            return panels;
        }

        /// <summary>
        /// What the export window shows of each panel: its type ("PanelBoard" or "Switchboard")
        /// and "circuits:phases". Circuits are the panel's pole count, else the circuits it feeds.
        /// </summary>
        public Dictionary<string, KeyValuePair<string, string>> GetPanelData()
        {
            var panelData = new Dictionary<string, KeyValuePair<string, string>>();
            foreach (var panel in GetPanels())
            {
                int circuits = GetInteger(panel.Value, BuiltInParameter.RBS_ELEC_MAX_POLE_BREAKERS);
                if (circuits <= 0)
                {
                    circuits = GetCircuits(panel.Key).Count;
                }
                int phases = GetInteger(panel.Value, BuiltInParameter.RBS_ELEC_PANEL_NUMPHASES_PARAM);
                if (phases <= 0)
                {
                    phases = 3;
                }
                panelData[panel.Key] = new KeyValuePair<string, string>(GetEquipmentType(panel.Value), circuits + ":" + phases);
            }
            return panelData;
        }

        /// <summary>
        /// The circuits fed by the panel, in circuit number order.
        /// </summary>
        public List<Element> GetCircuits(string panelName)
        {
            return new FilteredElementCollector(_document).OfCategory(BuiltInCategory.OST_ElectricalCircuit).WhereElementIsNotElementType()
                .Where(x => GetText(x, BuiltInParameter.RBS_ELEC_CIRCUIT_PANEL_PARAM) == panelName)
                .OrderBy(x => CircuitSortKey(GetText(x, BuiltInParameter.RBS_ELEC_CIRCUIT_NUMBER)))
                .ThenBy(x => GetText(x, BuiltInParameter.RBS_ELEC_CIRCUIT_NUMBER))
                .ToList();
        }

        /// <summary>
        /// The choices of the export window: every configuration serves every panel as an insert,
        /// a schedule (for each phase count the panels have) and a switchboard schedule, sized to
        /// the panel with the most circuits.
        /// </summary>
        public static void CreateScheduleChoices(IEnumerable<ExcelExportConfiguration> configurations, Dictionary<string, KeyValuePair<string, string>> panelData,
            out ObservableCollection<Insert> panelInserts, out ObservableCollection<Schedule> panelSchedules, out ObservableCollection<Insert> switchboardSchedules)
        {
            panelInserts = new ObservableCollection<Insert>();
            panelSchedules = new ObservableCollection<Schedule>();
            switchboardSchedules = new ObservableCollection<Insert>();
            string circuits = panelData.Values.Select(x => ParseCount(x.Value, 0)).DefaultIfEmpty(0).Max().ToString();
            List<string> phases = panelData.Values.Select(x => ParseCount(x.Value, 1).ToString()).Distinct().ToList();
            foreach (ExcelExportConfiguration configuration in configurations)
            {
                panelInserts.Add(new Insert { Name = configuration.Name, NumberOfCircuits = circuits, ExportConfiguration = configuration.Name });
                switchboardSchedules.Add(new Insert { Name = configuration.Name, NumberOfCircuits = circuits, ExportConfiguration = configuration.Name });
                foreach (string phaseCount in phases)
                {
                    panelSchedules.Add(new Schedule { Name = configuration.Name, NumberOfCircuits = circuits, NumberOfPhases = phaseCount, ExportConfiguration = configuration.Name });
                }
            }
        }

        /// <summary>
        /// Writes the panel's schedule into folder as "panel name.xlsx" and returns its path.
        /// </summary>
        public string Export(string panelName, ExcelExportConfiguration configuration, string folder)
        {
            FamilyInstance panel = GetPanels()[panelName];
            List<Element> circuits = GetCircuits(panelName);
            using (XLWorkbook workbook = !string.IsNullOrEmpty(configuration.ExcelTemplateFilePath) && File.Exists(configuration.ExcelTemplateFilePath)
                ? new XLWorkbook(configuration.ExcelTemplateFilePath) : new XLWorkbook())
            {
                if (workbook.Worksheets.Count == 0)
                {
                    workbook.Worksheets.Add("Schedule");
                }

                foreach (FieldMapping mapping in configuration.PanelMappings.Where(x => !string.IsNullOrEmpty(x.ExcelCell)))
                {
                    GetCell(workbook, mapping.ExcelCell).Value = GetValue(panel, mapping.ParameterName);
                }

                foreach (FieldMapping mapping in configuration.CircuitMappings.Where(x => !string.IsNullOrEmpty(x.ExcelCell)))
                {
                    IXLCell cell = GetCell(workbook, mapping.ExcelCell);
                    for (int i = 0; i < circuits.Count; i++)
                    {
                        cell.CellBelow(i).Value = GetValue(circuits[i], mapping.ParameterName);
                    }
                }

                string filePath = Path.Combine(folder, string.Join("_", panelName.Split(Path.GetInvalidFileNameChars())) + ".xlsx");
                workbook.SaveAs(filePath);
                return filePath;
            }
        }

        /// <summary>
        /// A cell as "B3" on the first sheet or "Sheet!B3".
        /// </summary>
        private static IXLCell GetCell(XLWorkbook workbook, string excelCell)
        {
            int separator = excelCell.LastIndexOf('!');
            IXLWorksheet worksheet = separator > 0 ? workbook.Worksheet(excelCell.Substring(0, separator).Trim('\'')) : workbook.Worksheets.First();
            return worksheet.Cell(excelCell.Substring(separator + 1));
        }

        private static string GetValue(Element element, string parameterName)
        {
            string value;
            if (!string.IsNullOrEmpty(parameterName) && ParameterHelper.LookupParameterValue(element, parameterName, out value))
            {
                return value;
            }
            return string.Empty;
        }

        private static string GetEquipmentType(FamilyInstance panel)
        {
            Parameter partType = panel.Symbol != null && panel.Symbol.Family != null ? panel.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE) : null;
            return partType != null && partType.HasValue && partType.AsInteger() == (int)PartType.SwitchBoard ? SwitchboardType : PanelBoardType;
        }

        private static int GetInteger(FamilyInstance panel, BuiltInParameter builtInParameter)
        {
            Parameter parameter = panel.get_Parameter(builtInParameter) ?? (panel.Symbol != null ? panel.Symbol.get_Parameter(builtInParameter) : null);
            if (parameter == null || !parameter.HasValue)
            {
                return 0;
            }
            return parameter.StorageType == StorageType.Integer ? parameter.AsInteger() : ParseCount(parameter.AsValueString() ?? parameter.AsString(), 0);
        }

        private static string GetText(Element element, BuiltInParameter builtInParameter)
        {
            Parameter parameter = element.get_Parameter(builtInParameter);
            return parameter != null && parameter.HasValue ? parameter.AsString() ?? parameter.AsValueString() : string.Empty;
        }

        /// <summary>
        /// The number at the start of a circuit number ("3,5" sorts as 3); text last.
        /// </summary>
        private static int CircuitSortKey(string circuitNumber)
        {
            string digits = new string((circuitNumber ?? string.Empty).TakeWhile(char.IsDigit).ToArray());
            int value;
            return int.TryParse(digits, out value) ? value : int.MaxValue;
        }

        /// <summary>
        /// One part of a "circuits:phases" text as a number, 0 when it is not one.
        /// </summary>
        private static int ParseCount(string text, int index)
        {
            string[] parts = (text ?? string.Empty).Split(':');
            int value;
            return parts.Length > index && int.TryParse(parts[index], out value) ? value : 0;
        }
    }
}
