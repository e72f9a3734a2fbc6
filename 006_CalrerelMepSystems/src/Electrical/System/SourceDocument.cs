using Calrerel.MepSystems.FeederSchedule;

namespace Calrerel.MepSystems.Electrical.System
{
    /// <summary>
    /// A document a project was read from: a model (by its path) or a feeder-schedule workbook
    /// with the configuration it was read with.
    /// </summary>
    public class SourceDocument
    {
        public string Name { get; set; }

        public ExcelImportConfiguration Configuration { get; set; }
    }
}
