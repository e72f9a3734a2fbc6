// Stand-in for the commercial SpreadsheetGear library: the option of IRange.GetDataTable that 005 passes.
namespace SpreadsheetGear.Data
{
    public enum GetDataFlags
    {
        /// <summary>
        /// Every value is the cell's text as shown, with its number format applied.
        /// </summary>
        FormattedText = 2
    }
}
