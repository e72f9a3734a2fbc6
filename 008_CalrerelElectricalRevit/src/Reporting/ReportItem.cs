using System.Collections.Generic;

namespace Calrerel.Reporting
{
    /// <summary>
    /// One line of a report: its values by column name.
    /// </summary>
    public class ReportItem
    {
        public ReportItem()
        {
            Parameters = new Dictionary<string, object>();
        }

        public IDictionary<string, object> Parameters { get; private set; }
    }
}
