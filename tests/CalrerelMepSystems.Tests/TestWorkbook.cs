/*
 * Writes throwaway .xlsx workbooks with the OpenXml SDK and reads single cells back, and provides
 * a logger that keeps events as text. Create lays out one worksheet for each (name, rows) pair:
 * strings go into the shared string table and other values are stored as invariant-culture
 * numbers. Cell resolves inline, shared and plain values into text. Files are written to the temp
 * folder under unique names and are not deleted here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Calrerel.MepSystems.Logging;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace CalrerelMepSystems.Tests
{
    /// <summary>
    /// Makes small .xlsx files for the tests and reads single cells back, straight through OpenXml.
    /// </summary>
    internal static class TestWorkbook
    {
        public static string NewPath()
        {
            // The GUID in "N" format gives each call its own file name.
            return Path.Combine(Path.GetTempPath(), "mep-" + Guid.NewGuid().ToString("N") + ".xlsx");
        }

        /// <summary>Each sheet is (name, rows); a null value leaves the cell out.</summary>
        public static string Create(params (string Name, object[][] Rows)[] sheets)
        {
            string path = NewPath();
            using (var document = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook(new Sheets());
                var strings = workbookPart.AddNewPart<SharedStringTablePart>();
                strings.SharedStringTable = new SharedStringTable();
                // This list mirrors the shared string table, so a string's list index equals its
                // SharedStringItem index; a repeated string is stored once and reused.
                var table = new List<string>();
                // Sheet ids start at 1 and rise by one per sheet.
                uint id = 1;
                foreach (var sheet in sheets)
                {
                    var sheetData = new SheetData();
                    for (int r = 0; r < sheet.Rows.Length; r++)
                    {
                        // RowIndex is 1-based. A row whose values are all null is still added, as
                        // an empty Row.
                        var row = new Row() { RowIndex = (uint)(r + 1) };
                        for (int c = 0; c < sheet.Rows[r].Length; c++)
                        {
                            object value = sheet.Rows[r][c];
                            if (value == null) continue;
                            // The column letter is one character, so rows may hold at most 26
                            // cells. Example: c = 2 and r = 1 give "C2".
                            var cell = new Cell() { CellReference = (char)('A' + c) + (r + 1).ToString() };
                            if (value is string s)
                            {
                                if (!table.Contains(s)) { table.Add(s); strings.SharedStringTable.AppendChild(new SharedStringItem(new Text(s))); }
                                cell.DataType = CellValues.SharedString;
                                cell.CellValue = new CellValue(table.IndexOf(s).ToString());
                            }
                            else
                            {
                                // With no DataType the value is read as a number. Invariant
                                // culture keeps 1.5 as "1.5" rather than "1,5".
                                cell.CellValue = new CellValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                            }
                            row.Append(cell);
                        }
                        sheetData.Append(row);
                    }
                    var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    worksheetPart.Worksheet = new Worksheet(sheetData);
                    workbookPart.Workbook.Sheets.Append(new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = id++, Name = sheet.Name });
                }
            }
            // Disposing the document at the end of the using block writes the package to disk
            // before the path is returned.
            return path;
        }

        /// <summary>The text of a cell ("" when absent), shared strings resolved.</summary>
        public static string Cell(string path, string sheetName, string reference)
        {
            using (var document = SpreadsheetDocument.Open(path, false))
            {
                var workbookPart = document.WorkbookPart;
                // First throws when no sheet has the given name.
                var sheet = workbookPart.Workbook.Sheets.Elements<Sheet>().First(x => x.Name == sheetName);
                var cell = ((WorksheetPart)workbookPart.GetPartById(sheet.Id)).Worksheet.Descendants<Cell>().FirstOrDefault(x => x.CellReference == reference);
                // Inline strings are checked first because they carry no CellValue.
                if (cell != null && cell.InlineString != null) return cell.InlineString.InnerText;
                if (cell == null || cell.CellValue == null) return string.Empty;
                if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                    return workbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(cell.CellValue.Text)).InnerText;
                return cell.CellValue.Text;
            }
        }
    }

    /// <summary>Keeps logged events for the tests to inspect.</summary>
    internal class ListLogger : ILogger
    {
        public readonly List<string> Messages = new List<string>();

        public void Log(LogEventType eventType, string message, Exception exception)
        {
            // Each entry reads "EventType: message", so tests can match on the prefix; the
            // exception is not kept.
            Messages.Add(eventType + ": " + message);
        }
    }
}
