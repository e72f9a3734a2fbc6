namespace Calrerel.MepSystems.FeederSchedule
{
    /// <summary>
    /// A worksheet column as offered for mapping. ColumnIndex is zero-based (column A is 0); the
    /// empty "not mapped" header keeps the default -1 so it never stands for a real column.
    /// </summary>
    public class ColumnHeader
    {
        public ColumnHeader()
        {
            ColumnIndex = -1;
            HeaderText = string.Empty;
            HeaderPrefix = string.Empty;
        }

        public int ColumnIndex { get; set; }

        /// <summary>
        /// Text of the header cell (the last header row).
        /// </summary>
        public string HeaderText { get; set; }

        /// <summary>
        /// Text of the header rows above, when the header spans several rows.
        /// </summary>
        public string HeaderPrefix { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(HeaderPrefix) ? HeaderText : HeaderPrefix + " " + HeaderText;
        }
    }
}
