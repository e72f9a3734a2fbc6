// Stand-in for Excel's COM automation (Microsoft.Office.Interop.Excel): the members part 004 calls, over ClosedXML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The open workbooks of an Application.
    /// </summary>
    public class Workbooks
    {
        private readonly List<Workbook> m_workbooks = new List<Workbook>();

        /// <summary>
        /// Opens an .xlsx workbook or a .csv file (one sheet, split on commas). Binary .xls
        /// workbooks cannot be written by ClosedXML and are refused. The other arguments are
        /// Excel's open options and change nothing here.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            if (!File.Exists(Filename))
            {
                throw new FileNotFoundException("The workbook was not found.", Filename);
            }

            XLWorkbook book;
            string extension = Path.GetExtension(Filename).ToLowerInvariant();
            if (extension == ".csv")
            {
                book = new XLWorkbook();
                // Excel names the sheet after the file, cut to the 31 characters a sheet name may have.
                string name = Path.GetFileNameWithoutExtension(Filename);
                IXLWorksheet sheet = book.AddWorksheet(name.Length > 31 ? name.Substring(0, 31) : name);
                string[] lines = File.ReadAllLines(Filename);
                for (int r = 0; r < lines.Length; r++)
                {
                    string[] fields = lines[r].Split(',');
                    for (int c = 0; c < fields.Length; c++)
                    {
                        sheet.Cell(r + 1, c + 1).Value = fields[c];
                    }
                }
            }
            else if (extension == ".xls")
            {
                throw new NotSupportedException("Binary .xls workbooks cannot be written by this stand-in; save the schedule as .xlsx or .csv.");
            }
            else
            {
                book = new XLWorkbook(Filename);
            }

            Workbook workbook = new Workbook(this, book, Filename);
            m_workbooks.Add(workbook);
            return workbook;
        }

        internal void Remove(Workbook workbook)
        {
            m_workbooks.Remove(workbook);
        }

        internal void CloseAll()
        {
            foreach (Workbook workbook in m_workbooks.ToList())
            {
                workbook.Close(false, null, null);
            }
        }
    }

    /// <summary>
    /// An open workbook.
    /// </summary>
    public class Workbook
    {
        private readonly Workbooks m_owner;
        private readonly XLWorkbook m_book;
        private string m_path;

        internal Workbook(Workbooks owner, XLWorkbook book, string path)
        {
            m_owner = owner;
            m_book = book;
            m_path = path;
            Worksheets = new Sheets(book);
        }

        /// <summary>
        /// The sheets, 1-based.
        /// </summary>
        public Sheets Worksheets { get; }

        /// <summary>
        /// Saves to Filename: the first sheet as comma-separated text for the CSV formats,
        /// otherwise the whole workbook as .xlsx. The other arguments are Excel's save options.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            string path = Filename as string ?? m_path;
            if (FileFormat is XlFileFormat format && (format == XlFileFormat.xlCSV || format == XlFileFormat.xlCSVWindows))
            {
                WriteCsv(path);
            }
            else
            {
                m_book.SaveAs(path);
            }
            m_path = path;
        }

        /// <summary>
        /// Closes the workbook, saving it in place first when SaveChanges is true. A .csv stays
        /// comma-separated text.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (SaveChanges is bool save && save)
            {
                string path = Filename as string ?? m_path;
                if (Path.GetExtension(path).ToLowerInvariant() == ".csv")
                {
                    WriteCsv(path);
                }
                else
                {
                    m_book.SaveAs(path);
                }
            }
            m_book.Dispose();
            m_owner.Remove(this);
        }

        private void WriteCsv(string path)
        {
            IXLWorksheet sheet = m_book.Worksheet(1);
            StringBuilder text = new StringBuilder();
            IXLCell last = sheet.LastCellUsed();
            int rows = last == null ? 0 : sheet.LastRowUsed().RowNumber();
            int columns = last == null ? 0 : sheet.LastColumnUsed().ColumnNumber();
            for (int r = 1; r <= rows; r++)
            {
                List<string> fields = new List<string>();
                for (int c = 1; c <= columns; c++)
                {
                    string value = sheet.Cell(r, c).GetFormattedString();
                    if (value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0)
                    {
                        value = "\"" + value.Replace("\"", "\"\"") + "\"";
                    }
                    fields.Add(value);
                }
                text.Append(string.Join(",", fields)).Append("\r\n");
            }
            File.WriteAllText(path, text.ToString());
        }
    }
}
