// Stand-in for Excel's COM automation (Microsoft.Office.Interop.Excel): the members part 004 calls, over ClosedXML.
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The sheets of a workbook.
    /// </summary>
    public class Sheets
    {
        private readonly XLWorkbook m_book;

        internal Sheets(XLWorkbook book)
        {
            m_book = book;
        }

        /// <summary>
        /// A sheet by 1-based position or by name.
        /// </summary>
        public object this[object Index]
        {
            get
            {
                IXLWorksheet sheet = Index is string name ? m_book.Worksheet(name) : m_book.Worksheet(System.Convert.ToInt32(Index));
                return new Worksheet(sheet);
            }
        }
    }

    /// <summary>
    /// A sheet of a workbook.
    /// </summary>
    public class Worksheet
    {
        internal Worksheet(IXLWorksheet sheet)
        {
            Cells = new Range(sheet);
        }

        /// <summary>
        /// All cells of the sheet, addressed [row, column] from 1.
        /// </summary>
        public Range Cells { get; }
    }

    /// <summary>
    /// Cells of a sheet.
    /// </summary>
    public class Range
    {
        private readonly IXLWorksheet m_sheet;

        internal Range(IXLWorksheet sheet)
        {
            m_sheet = sheet;
        }

        /// <summary>
        /// Writes a value into one cell.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            set
            {
                m_sheet.Cell(System.Convert.ToInt32(RowIndex), System.Convert.ToInt32(ColumnIndex)).Value = value;
            }
        }
    }
}
