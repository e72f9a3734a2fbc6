using System.Collections.Generic;

namespace Calrerel.ConduitStudio.Revit.Models
{
    /// <summary>
    /// The feeder-schedule workbook attached to a document and how its columns map to the Data
    /// Manager. HeaderRow is 1-based; 0 means not set.
    /// </summary>
    public class FeederSchedule
    {
        public string FilePath { get; set; } = string.Empty;

        public int HeaderRow { get; set; }

        public List<FeederRule> FeederRules { get; set; } = new List<FeederRule>();
    }

    /// <summary>
    /// Maps one Data Manager column to one feeder-schedule column.
    /// </summary>
    public class FeederRule
    {
        public string DataManagerColumn { get; set; } = string.Empty;

        public string FeederScheduleColumn { get; set; } = string.Empty;

        public bool Import { get; set; }

        public bool Export { get; set; }

        public bool Key { get; set; }

        public bool Updateable { get; set; }
    }

    /// <summary>
    /// A value to write back into the schedule. The indices are 0-based table positions.
    /// </summary>
    public class FeederUpdate
    {
        public int rowIndex { get; set; }

        public int columnIndex { get; set; }

        public string newValue { get; set; }
    }
}
