// Stand-in for the commercial SpreadsheetGear library: a workbook and its worksheets, by name and in order, over a ClosedXML workbook.
using System.Collections;
using System.Linq;
using ClosedXML.Excel;

namespace SpreadsheetGear
{
    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
    }

    public interface IWorksheets : IEnumerable
    {
        /// <summary>
        /// The worksheet with that name, or null when there is none.
        /// </summary>
        IWorksheet this[string name] { get; }
    }

    internal class Workbook : IWorkbook, IWorksheets
    {
        private readonly XLWorkbook m_Workbook;

        public Workbook(XLWorkbook workbook)
        {
            m_Workbook = workbook;
        }

        public IWorksheets Worksheets
        {
            get { return this; }
        }

        public IWorksheet this[string name]
        {
            get
            {
                IXLWorksheet worksheet;
                return m_Workbook.TryGetWorksheet(name, out worksheet) ? new Worksheet(worksheet) : null;
            }
        }

        /// <summary>
        /// Worksheets in tab order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_Workbook.Worksheets.OrderBy(w => w.Position).Select(w => (IWorksheet)new Worksheet(w)).GetEnumerator();
        }
    }
}
