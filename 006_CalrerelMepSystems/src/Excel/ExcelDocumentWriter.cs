/*
 * Opens an existing workbook for editing and writes a list of cell values into it, grouped by
 * worksheet name. For each value, GetOrCreateCell finds or inserts the row and cell, keeping rows
 * ordered by index and cells by column, and SetCellValue then replaces what the cell held with the
 * new typed value. All text goes through one SharedStringManager over the workbook's shared string
 * table, so that table must exist before any cell is written. Each worksheet is saved once its
 * cells are written, and the string table and workbook are saved last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calrerel.MepSystems.Logging;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Calrerel.MepSystems.Excel
{
    /// <summary>
    /// Writes cell values into an existing .xlsx file, creating rows and cells as needed.
    /// </summary>
    public class ExcelDocumentWriter
    {
        private ILogger _logger;

        public ExcelDocumentWriter(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Writes each cell into its worksheet at its row and column. With hasHeaderRow the row
        /// indexes count data rows below a single header row; otherwise they are worksheet rows.
        /// Text goes to the shared string table; numbers, booleans and dates are stored as such; a
        /// null value empties the cell. Cells of a worksheet the workbook lacks, or without a
        /// column, are logged and skipped.
        /// </summary>
        public void WriteDataToWorkbook(string excelFilePath, List<ExcelCellData> cells, bool hasHeaderRow)
        {
            using (var document = SpreadsheetDocument.Open(excelFilePath, true))
            {
                var workbookPart = document.WorkbookPart;
                // A workbook without a shared string part gets one, and a part without a table
                // gets an empty table, so text cells always have a table to index into.
                var sharedStringPart = workbookPart.SharedStringTablePart ?? workbookPart.AddNewPart<SharedStringTablePart>();
                if (sharedStringPart.SharedStringTable == null)
                {
                    sharedStringPart.SharedStringTable = new SharedStringTable();
                }
                var sharedStrings = new SharedStringManager(sharedStringPart);

                foreach (var sheetCells in cells.GroupBy(x => x.WorksheetName))
                {
                    var sheet = workbookPart.Workbook.Sheets.Elements<Sheet>().FirstOrDefault(x => x.Name == sheetCells.Key);
                    if (sheet == null)
                    {
                        _logger.WarnFormat("The worksheet '{0}' does not exist in '{1}'; {2} cell(s) not written.", sheetCells.Key, excelFilePath, sheetCells.Count());
                        continue;
                    }

                    var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    foreach (var cellData in sheetCells)
                    {
                        if (cellData.ColumnNumber < 1)
                        {
                            _logger.WarnFormat("Cell without a column in row {0} of '{1}' not written.", cellData.RowIndex, sheetCells.Key);
                            continue;
                        }

                        // With hasHeaderRow, a RowIndex of 1 is written to worksheet row 2, just
                        // below the header; without it, RowIndex 1 is worksheet row 1.
                        uint rowIndex = cellData.RowIndex + (hasHeaderRow ? 1u : 0u);
                        var cell = GetOrCreateCell(sheetData, rowIndex, cellData.ColumnNumber);
                        SetCellValue(cell, cellData.Data, sharedStrings);
                    }

                    worksheetPart.Worksheet.Save();
                }

                // Saved after all worksheets, since text cells in any of them may have added
                // entries to the shared table.
                sharedStringPart.SharedStringTable.Save();
                workbookPart.Workbook.Save();
            }
        }

        private static Cell GetOrCreateCell(SheetData sheetData, uint rowIndex, int columnNumber)
        {
            // Rows are matched only by RowIndex; a row element without one never matches, so a new
            // row is created for that index.
            var row = sheetData.Elements<Row>().FirstOrDefault(x => x.RowIndex != null && x.RowIndex.Value == rowIndex);
            if (row == null)
            {
                row = new Row() { RowIndex = rowIndex };
                // The new row goes before the first row with a larger index, keeping rows
                // ascending, e.g. row 5 is placed between existing rows 3 and 8, or appended when
                // no later row exists.
                var after = sheetData.Elements<Row>().FirstOrDefault(x => x.RowIndex != null && x.RowIndex.Value > rowIndex);
                if (after != null)
                {
                    sheetData.InsertBefore(row, after);
                }
                else
                {
                    sheetData.Append(row);
                }
            }

            // An existing cell is found only when its reference string equals this exact text, the
            // column's alpha form followed by the row number.
            string reference = ExcelCellData.ConvertColumnNumberToColumnAlpha(columnNumber) + rowIndex;
            var cell = row.Elements<Cell>().FirstOrDefault(x => x.CellReference != null && x.CellReference.Value == reference);
            if (cell == null)
            {
                cell = new Cell() { CellReference = reference };
                // ColumnOf gives 0 for a reference it cannot parse, so such a cell never counts as
                // later; the new cell goes before the first cell of a higher column, or at the
                // end.
                var next = row.Elements<Cell>().FirstOrDefault(x => ColumnOf(x) > columnNumber);
                if (next != null)
                {
                    row.InsertBefore(cell, next);
                }
                else
                {
                    row.Append(cell);
                }
            }
            return cell;
        }

        private static int ColumnOf(Cell cell)
        {
            uint rowIndex;
            string columnAlpha;
            return ExcelCellData.TryParseCellReference(cell, out rowIndex, out columnAlpha) ? ExcelCellData.ConvertColumnAlphaToColumnNumber(columnAlpha) : 0;
        }

        private static void SetCellValue(Cell cell, object data, SharedStringManager sharedStrings)
        {
            // Clearing the formula and inline string leaves the written value as the only content
            // of the cell.
            cell.CellFormula = null;
            cell.InlineString = null;

            if (data == null)
            {
                // A null value empties the cell but keeps the cell element and its reference in
                // the row.
                cell.CellValue = null;
                cell.DataType = null;
            }
            else if (data is bool)
            {
                cell.CellValue = new CellValue((bool)data ? "1" : "0");
                cell.DataType = CellValues.Boolean;
            }
            else if (data is DateTime)
            {
                // Dates are stored as their OLE Automation serial number, where noon adds 0.5 to
                // the day's value; the cell's style is left unchanged.
                cell.CellValue = new CellValue(((DateTime)data).ToOADate().ToString(CultureInfo.InvariantCulture));
                cell.DataType = CellValues.Number;
            }
            else if (data is int || data is long || data is short || data is uint || data is double || data is float || data is decimal)
            {
                // Invariant culture keeps a period as the decimal separator, e.g. 2.5 is written
                // as "2.5" whatever the machine's culture.
                cell.CellValue = new CellValue(Convert.ToString(data, CultureInfo.InvariantCulture));
                cell.DataType = CellValues.Number;
            }
            else
            {
                // Any other value, strings included, is stored through its ToString text as a
                // shared string reference.
                cell.CellValue = new CellValue(sharedStrings.GetSharedStringIndex(data.ToString()));
                cell.DataType = CellValues.SharedString;
            }
        }
    }
}
