using System.Collections.ObjectModel;

namespace Calrerel.MepSystems.PanelSchedule
{
    /// <summary>
    /// A named panel-schedule export: the workbook template and where panel and circuit
    /// parameters go in it.
    /// </summary>
    public class ExcelExportConfiguration
    {
        public ExcelExportConfiguration()
        {
            Name = string.Empty;
            ExcelTemplateFilePath = string.Empty;
            CircuitMappings = new ObservableCollection<FieldMapping>();
            PanelMappings = new ObservableCollection<FieldMapping>();
        }

        public string Name { get; set; }

        public string ExcelTemplateFilePath { get; set; }

        public bool IsDefault { get; set; }

        public ObservableCollection<FieldMapping> CircuitMappings { get; set; }

        public ObservableCollection<FieldMapping> PanelMappings { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
