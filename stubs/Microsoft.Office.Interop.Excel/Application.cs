// Stand-in for Excel's COM automation (Microsoft.Office.Interop.Excel): the members part 004 calls, over ClosedXML.

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An Excel session: the workbooks it has open.
    /// </summary>
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; }

        /// <summary>
        /// Closes every workbook still open, without saving.
        /// </summary>
        public void Quit()
        {
            Workbooks.CloseAll();
        }
    }
}
