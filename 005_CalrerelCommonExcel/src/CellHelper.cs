/*
 * Converts between A1-style cell references and 1-based row and column numbers. Columns count in
 * base 26, where A is 1 and Z is 26.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Calrerel.Common.Excel
{
    internal static class CellHelper
    {
        public static void FromCellToRowAndColumnIndex(string cell, out int rowIndex, out int columnIndex)
        {
            // Splits the reference into letter and digit runs, so "AB12" gives ["AB","12"]. AB
            // folds to 26*1+2 = 28. The reference needs both runs for index 1 to exist.
            string[] stringArray = Regex.Matches(cell, "[0-9]+|[^0-9]+").Cast<Match>().Select(match => match.Value).ToArray();
            int.TryParse(stringArray[1], out rowIndex);
            columnIndex = stringArray[0].ToUpper().Aggregate(0, (column, letter) => 26 * column + letter - 'A' + 1);
        }

        public static string FromRowAndColumnIndexToCell(int rowIndex, int columnIndex)
        {
            columnIndex -= 1;
            string cellAddress = string.Empty;

            while (true)
            {
                // Column 28 is first reduced to 27. Then 27%26 gives 'B', and 27/26 is 1, which
                // drops to 0 and yields 'A'. The result is "AB".
                int module = columnIndex % 26 + 65;
                columnIndex = columnIndex / 26;
                var concatString = ((char)module).ToString();
                cellAddress = concatString + cellAddress;

                if (columnIndex > 0)
                {
                    columnIndex = columnIndex - 1;
                }
                else if (columnIndex == 0)
                {
                    break;
                }
            }

            return cellAddress + rowIndex.ToString();
        }
    }
}
