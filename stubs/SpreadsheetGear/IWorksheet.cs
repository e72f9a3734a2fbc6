// Stand-in for the commercial SpreadsheetGear library: a worksheet, its used range and its cells, over a ClosedXML worksheet.
using ClosedXML.Excel;

namespace SpreadsheetGear
{
    public interface IWorksheet
    {
        string Name { get; }

        /// <summary>
        /// From the first to the last cell holding content; A1 alone on an empty sheet.
        /// </summary>
        IRange UsedRange { get; }

        /// <summary>
        /// All cells of the sheet, indexed from 0.
        /// </summary>
        IRange Cells { get; }
    }

    internal class Worksheet : IWorksheet
    {
        private readonly IXLWorksheet m_Worksheet;

        public Worksheet(IXLWorksheet worksheet)
        {
            m_Worksheet = worksheet;
        }

        public string Name
        {
            get { return m_Worksheet.Name; }
        }

        public IRange UsedRange
        {
            get
            {
                IXLRange used = m_Worksheet.RangeUsed();
                if (used == null)
                {
                    return new Range(m_Worksheet, 1, 1, 1, 1);
                }
                return new Range(m_Worksheet, used.FirstRow().RowNumber(), used.FirstColumn().ColumnNumber(), used.LastRow().RowNumber(), used.LastColumn().ColumnNumber());
            }
        }

        public IRange Cells
        {
            get { return new Range(m_Worksheet, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber); }
        }
    }
}
