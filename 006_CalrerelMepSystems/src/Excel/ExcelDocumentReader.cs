using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Calrerel.MepSystems.Excel
{
    /// <summary>
    /// Reads worksheet names, cells and tables from an .xlsx file. The file is opened read-only
    /// and shared, so it can stay open in Excel.
    /// </summary>
    public class ExcelDocumentReader
    {
        /// <summary>
        /// Caption of the DataTable column that holds each row's worksheet row number.
        /// </summary>
        public const string RowIndexCaption = "^^^ROWINDEX^^^";

        /// <summary>
        /// Separates the upper header rows' text (prefix) from the last header row's text in a
        /// DataTable column name.
        /// </summary>
        public const string HeaderDelimiter = "^^^";

        /// <summary>
        /// Worksheet names in workbook order; empty when the file cannot be read.
        /// </summary>
        public List<string> ReadWorksheetNames(string excelFilePath)
        {
            try
            {
                using (var stream = OpenRead(excelFilePath))
                using (var document = SpreadsheetDocument.Open(stream, false))
                {
                    return document.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Select(x => x.Name.Value).ToList();
                }
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// The worksheet as a table: a row-number column (Caption RowIndexCaption) and one column
        /// per worksheet column from A to the last used one, named from the header rows
        /// ("prefix^^^name" when there are several header rows; names cut to maxColumnNameLength).
        /// Rows are the data rows below the header up to the last used row.
        /// </summary>
        public DataTable ReadWorksheetAsDataTable(string excelFilePath, string worksheetName, int headerRowCount, int headerRowStartNumber, int maxColumnNameLength)
        {
            var cells = ReadWorksheetCells(excelFilePath, worksheetName);
            var table = new DataTable(worksheetName);

            var rowIndexColumn = table.Columns.Add(RowIndexCaption, typeof(int));
            rowIndexColumn.Caption = RowIndexCaption;

            int lastColumn = cells.Values.SelectMany(x => x.Keys).DefaultIfEmpty(0).Max();
            uint lastHeaderRow = (uint)Math.Max(headerRowStartNumber + headerRowCount - 1, 0);

            for (int column = 1; column <= lastColumn; column++)
            {
                var texts = new List<string>();
                for (uint row = (uint)Math.Max(headerRowStartNumber, 1); row <= lastHeaderRow; row++)
                {
                    texts.Add(CellText(cells, row, column));
                }

                string name = texts.Count > 0 ? texts[texts.Count - 1] : string.Empty;
                string prefix = string.Join(" ", texts.Take(Math.Max(texts.Count - 1, 0)).Where(x => !string.IsNullOrEmpty(x)));
                if (string.IsNullOrEmpty(name))
                {
                    name = ExcelCellData.ConvertColumnNumberToColumnAlpha(column);
                }
                if (maxColumnNameLength > 0 && name.Length > maxColumnNameLength)
                {
                    name = name.Substring(0, maxColumnNameLength);
                }

                string columnName = string.IsNullOrEmpty(prefix) ? name : prefix + HeaderDelimiter + name;
                string uniqueName = columnName;
                for (int i = 2; table.Columns.Contains(uniqueName); i++)
                {
                    uniqueName = columnName + " " + i;
                }
                table.Columns.Add(uniqueName, typeof(string));
            }

            uint lastRow = cells.Keys.DefaultIfEmpty(0u).Max();
            for (uint row = lastHeaderRow + 1; row <= lastRow; row++)
            {
                var dataRow = table.NewRow();
                dataRow[0] = (int)row;
                for (int column = 1; column <= lastColumn; column++)
                {
                    dataRow[column] = CellText(cells, row, column);
                }
                table.Rows.Add(dataRow);
            }

            return table;
        }

        /// <summary>
        /// The last worksheet row (1-based) below the header that has a value in any of the given
        /// 1-based columns; the last header row when there is none.
        /// </summary>
        public int GetLastNonEmptyRowIndex(string excelFilePath, string worksheetName, int numHeadersRows, int firstHeaderRowIndex, int[] columnIndices)
        {
            var cells = ReadWorksheetCells(excelFilePath, worksheetName);
            int last = firstHeaderRowIndex + numHeadersRows - 1;
            foreach (var row in cells)
            {
                if (row.Key > last && columnIndices.Any(c => !string.IsNullOrEmpty(CellText(cells, row.Key, c))))
                {
                    last = (int)row.Key;
                }
            }
            return last;
        }

        /// <summary>
        /// Every cell with a value, by 1-based row and 1-based column. Throws when the worksheet
        /// does not exist.
        /// </summary>
        internal Dictionary<uint, Dictionary<int, ExcelCellData>> ReadWorksheetCells(string excelFilePath, string worksheetName)
        {
            var result = new Dictionary<uint, Dictionary<int, ExcelCellData>>();

            using (var stream = OpenRead(excelFilePath))
            using (var document = SpreadsheetDocument.Open(stream, false))
            {
                var workbookPart = document.WorkbookPart;
                var sheet = workbookPart.Workbook.Sheets.Elements<Sheet>().FirstOrDefault(x => x.Name == worksheetName);
                if (sheet == null)
                {
                    throw new ArgumentException(string.Format("The worksheet '{0}' does not exist in '{1}'.", worksheetName, excelFilePath));
                }

                var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                var sharedStrings = workbookPart.SharedStringTablePart != null ? new SharedStringManager(workbookPart.SharedStringTablePart) : null;

                foreach (var cell in worksheetPart.Worksheet.Descendants<Cell>())
                {
                    var data = ExcelCellData.CreateFromCell(worksheetName, cell, sharedStrings);
                    if (data != null && data.Data != null)
                    {
                        Dictionary<int, ExcelCellData> row;
                        if (!result.TryGetValue(data.RowIndex, out row))
                        {
                            row = new Dictionary<int, ExcelCellData>();
                            result[data.RowIndex] = row;
                        }
                        row[data.ColumnNumber] = data;
                    }
                }
            }

            return result;
        }

        internal static string CellText(Dictionary<uint, Dictionary<int, ExcelCellData>> cells, uint row, int column)
        {
            Dictionary<int, ExcelCellData> rowCells;
            ExcelCellData cell;
            if (cells.TryGetValue(row, out rowCells) && rowCells.TryGetValue(column, out cell))
            {
                return Convert.ToString(cell.Data, global::System.Globalization.CultureInfo.InvariantCulture).Trim();
            }
            return string.Empty;
        }

        private static Stream OpenRead(string excelFilePath)
        {
            return new FileStream(excelFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
    }
}
