// Stand-in for the commercial SpreadsheetGear library: a workbook set and its collection of workbooks, opened through ClosedXML.
using System.IO;
using ClosedXML.Excel;

namespace SpreadsheetGear
{
    public interface IWorkbookSet
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(string filename);

        IWorkbook OpenFromStream(Stream stream);
    }

    internal class WorkbookSet : IWorkbookSet, IWorkbooks
    {
        public IWorkbooks Workbooks
        {
            get { return this; }
        }

        /// <summary>
        /// Reads the whole file into memory, so the file may stay open elsewhere.
        /// </summary>
        public IWorkbook Open(string filename)
        {
            using (FileStream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return OpenFromStream(stream);
            }
        }

        /// <summary>
        /// Copies the stream first: the workbook stays usable after the caller disposes it.
        /// </summary>
        public IWorkbook OpenFromStream(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            return new Workbook(new XLWorkbook(copy));
        }
    }
}
