using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Calrerel.Excel
{
    /// <summary>
    /// A small read-only view of an .xlsx workbook: its worksheets in workbook order, each as rows
    /// of cells.
    /// </summary>
    public static class Workbook
    {
        /// <summary>
        /// Reads every worksheet of the workbook in the stream (which must be seekable).
        /// </summary>
        public static IEnumerable<worksheet> Worksheets(Stream stream)
        {
            var result = new List<worksheet>();
            using (var document = SpreadsheetDocument.Open(stream, false))
            {
                var workbookPart = document.WorkbookPart;
                var sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable?.Elements<SharedStringItem>().Select(x => x.InnerText).ToList();

                foreach (var sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    var rows = new List<Row>();
                    foreach (var openXmlRow in worksheetPart.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Row>())
                    {
                        var cells = new List<Cell>();
                        int nextColumn = 1;
                        foreach (var openXmlCell in openXmlRow.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>())
                        {
                            int column = ColumnNumber(openXmlCell.CellReference?.Value, nextColumn);
                            // Missing cells before this one stay null, so every cell keeps its column position.
                            while (cells.Count < column - 1)
                            {
                                cells.Add(null);
                            }
                            cells.Add(ReadCell(openXmlCell, sharedStrings));
                            nextColumn = column + 1;
                        }
                        rows.Add(new Row(cells.ToArray()));
                    }
                    result.Add(new worksheet(sheet.Name, rows.ToArray()));
                }
            }
            return result;
        }

        private static Cell ReadCell(DocumentFormat.OpenXml.Spreadsheet.Cell cell, List<string> sharedStrings)
        {
            string text;
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString && cell.CellValue != null)
            {
                text = sharedStrings[int.Parse(cell.CellValue.Text, CultureInfo.InvariantCulture)];
            }
            else if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
            {
                text = cell.InlineString?.InnerText;
            }
            else
            {
                text = cell.CellValue?.Text;
            }

            return text == null ? null : new Cell(text);
        }

        private static int ColumnNumber(string reference, int defaultColumn)
        {
            if (string.IsNullOrEmpty(reference))
            {
                return defaultColumn;
            }
            int column = 0;
            foreach (char ch in reference)
            {
                if (!char.IsLetter(ch))
                {
                    break;
                }
                column = column * 26 + (char.ToUpperInvariant(ch) - 'A' + 1);
            }
            return column;
        }
    }

    /// <summary>
    /// One worksheet: its name and its rows in order.
    /// </summary>
    public class worksheet
    {
        public worksheet(string name, Row[] rows)
        {
            Name = name;
            Rows = rows;
        }

        public string Name { get; private set; }

        public Row[] Rows { get; private set; }
    }

    /// <summary>
    /// One row: Cells[i] is the cell of column i+1, or null where the row has no value.
    /// </summary>
    public class Row
    {
        public Row(Cell[] cells)
        {
            Cells = cells;
        }

        public Cell[] Cells { get; private set; }
    }

    /// <summary>
    /// One cell's value as text, and as a number where it is one (0 otherwise).
    /// </summary>
    public class Cell
    {
        public Cell(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public double Amount
        {
            get
            {
                double amount;
                return double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out amount) ? amount : 0.0;
            }
        }
    }
}
