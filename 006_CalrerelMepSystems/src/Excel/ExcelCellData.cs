using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Calrerel.MepSystems.Excel
{
    /// <summary>
    /// One worksheet cell. ColumnAlpha and ColumnNumber are kept in sync: setting either one
    /// recomputes the other.
    /// </summary>
    public class ExcelCellData
    {

        private string _columnAlpha;
        private int _columnNumber;

        /// <summary>
        /// The column alpha letters indicating the column of the cell.
        /// </summary>
        public string ColumnAlpha
        {
            get { return _columnAlpha; }
            set
            {
                // The check skips recomputing when the value is unchanged. A null alpha that
                // differs from the current value would fail in the conversion.
                if (_columnAlpha != value)
                {
                    _columnAlpha = value;
                    _columnNumber = ConvertColumnAlphaToColumnNumber(value);
                }
            }
        }

        /// <summary>
        /// The column number indicating the column of the cell.
        /// </summary>
        public int ColumnNumber
        {
            get { return _columnNumber; }
            set
            {
                // Zero or a negative number gives an empty alpha.
                if (_columnNumber != value)
                {
                    _columnNumber = value;
                    _columnAlpha = ConvertColumnNumberToColumnAlpha(value);
                }
            }
        }

        /// <summary>
        /// The row of the cell.
        /// </summary>
        public uint RowIndex { get; set; }

        /// <summary>
        /// The worksheet name where the cell is located.
        /// </summary>
        public string WorksheetName { get; set; }

        /// <summary>
        /// The data object representing the value of the cell.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Gets the Data object as a string value.
        /// </summary>
        public string DataAsString
        {
            get
            {
                if (Data != null) return Data.ToString();
                return null;
            }
        }

        /// <summary>
        /// The combined value of ColumnAlpha and RowIndex giving the complete reference to the Excel cell.
        /// </summary>
        public string CellReference
        {
            // Example: ColumnAlpha "AB" with RowIndex 7 gives "AB7".
            get { return string.Format("{0}{1}", ColumnAlpha, RowIndex); }
        }

        /// <summary>
        /// Converts the column alpha value into a column number value.
        /// </summary>
        /// <param name="columnAlpha">The alpha value to convert.</param>
        /// <returns>The column number corresponding to the alpha value.</returns>
        public static int ConvertColumnAlphaToColumnNumber(string columnAlpha)
        {
            // Base-26 with no zero digit: "A" is 1, "Z" is 26, "AA" is 27 and "AB" is 28.
            // Characters outside A to Z are not rejected and give wrong numbers. An empty string
            // gives 0.
            char[] characters = columnAlpha.ToUpperInvariant().ToCharArray();
            int columnNumber = 0;
            for (int i = 0; i < characters.Length; i++)
            {
                columnNumber *= 26;
                columnNumber += (characters[i] - 'A' + 1);
            }

            return columnNumber;
        }

        /// <summary>
        /// Converts a column number value into a column alpha value.
        /// </summary>
        /// <param name="columnNumber">The number to be converted.</param>
        /// <returns>The alpha value corresponding to the column number.</returns>
        public static string ConvertColumnNumberToColumnAlpha(int columnNumber)
        {
            // Inverse of the conversion above. Subtracting 1 before the modulo maps 26 to "Z"
            // rather than carrying over. For example, 28 gives modulo 1 ("B"), then (28-1)/26 = 1
            // gives "A", so the result is "AB".
            int dividend = columnNumber;
            string alpha = string.Empty;
            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                alpha = Convert.ToChar('A' + modulo) + alpha;
                dividend = (dividend - modulo) / 26;
            }

            return alpha;
        }

        /// <summary>
        /// Constructs a new instance of ExcelCellData from the Cell object.
        /// </summary>
        /// <param name="worksheetName">The name ofthe worksheet in which this cell belongs.</param>
        /// <param name="cell">The Cell object to create from.</param>
        /// <param name="sharedStringManager">The Shared String Manager object.</param>
        /// <returns></returns>
        internal static ExcelCellData CreateFromCell(string worksheetName, Cell cell, SharedStringManager sharedStringManager)
        {

            uint rowIndex;
            string columnAlpha;

            // Returns null for a missing cell or an unparsable reference. A cell with no value
            // still returns data, with Data left null.
            if (cell != null && TryParseCellReference(cell, out rowIndex, out columnAlpha))
            {
                ExcelCellData cellData = new ExcelCellData();
                cellData.RowIndex = rowIndex;
                cellData.ColumnAlpha = columnAlpha;
                cellData.WorksheetName = worksheetName;

                if (cell.CellValue != null)
                {
                    // With no data type, the raw text is kept as a string, including formula
                    // results stored as numbers.
                    if (cell.DataType == null)
                    {
                        // This might be a formula?
                        cellData.Data = cell.CellValue.InnerText;
                    }
                    else
                    {
                        CellValues dataType = cell.DataType.Value;

                        switch (dataType)
                        {

                            case CellValues.Boolean:
                                // Only "0" is read as false. Any other text is read as true.
                                if (cell.CellValue.InnerText == "0")
                                {
                                    cellData.Data = false;
                                }
                                else
                                {
                                    cellData.Data = true;
                                }
                            
                                break;

                            case CellValues.Date:

                                double oaDate;
                                // The value is an OLE Automation day count. If it is not numeric,
                                // Data stays null.
                                if (double.TryParse(cell.CellValue.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out oaDate))
                                {
                                    cellData.Data = DateTime.FromOADate(oaDate);
                                }
                                break;

                            case CellValues.String:
                            case CellValues.InlineString:
                                // The inline and string branches trim the text, as the shared
                                // string branch does.
                                cellData.Data = cell.CellValue.InnerText.Trim();
                                break;

                            case CellValues.Number:

                                int number;
                                // Integers are stored as int and other numbers as double, so
                                // callers must handle both types. Text that parses as neither
                                // leaves Data null. Parsing uses the invariant culture.
                                if (int.TryParse(cell.CellValue.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                                {
                                    cellData.Data = number;
                                }
                                else
                                {
                                    double number2;
                                    if (double.TryParse(cell.CellValue.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number2))
                                    {
                                        cellData.Data = number2;
                                    }
                                }
                                break;

                            case CellValues.SharedString:

                                // The stored value is an index into the shared string table, which
                                // the manager resolves to text.
                                cellData.Data = sharedStringManager.GetSharedStringValue(cell.CellValue).Trim();

                                break;


                        }
                    }


                }
                else if (cell.InlineString != null)
                {
                    cellData.Data = cell.InlineString.InnerText.Trim();
                }

                return cellData;
            }
            return null;
        }

        internal static bool TryParseCellReference(Cell cell, out uint rowIndex, out string columnAlpha)
        {
            rowIndex = 0;
            columnAlpha = string.Empty;

            if (cell != null && cell.CellReference != null && !string.IsNullOrEmpty(cell.CellReference.Value))
            {
                string letterPart = string.Empty;
                string numPart = string.Empty;

                string cellReference = cell.CellReference.Value;
                // Every digit goes to the row part and every other character to the column part,
                // wherever they appear. For example, "B12" gives column "B" and row 12.
                for (int i = 0; i < cellReference.Length; i++)
                {
                    char ch = cellReference[i];
                    if (char.IsDigit(ch))
                    {
                        numPart += ch;
                    }
                    else
                    {
                        letterPart += ch;
                    }
                }

                if (!string.IsNullOrEmpty(numPart) && !string.IsNullOrEmpty(letterPart))
                {
                    columnAlpha = letterPart;
                    // Can throw on a row number too large for uint.
                    rowIndex = uint.Parse(numPart);
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Splits a reference such as "C5" into row 5 and column 3. It expects letters first and
        /// then digits. Input with fewer than two parts throws, and a non-numeric row part leaves
        /// rowIndex at 0.
        /// </summary>
        public static void FromCellToRowAndColumnIndex(string cell, out int rowIndex, out int columnIndex)
        {
            string[] parts = Regex.Matches(cell, "[0-9]+|[^0-9]+").Cast<Match>().Select(match => match.Value).ToArray();

            int.TryParse(parts[1], out rowIndex);
            columnIndex = parts[0].ToUpper().Aggregate<char, int>(0, (column, letter) => (26 * column) + letter - 'A' + 1);
        }


    }


}
