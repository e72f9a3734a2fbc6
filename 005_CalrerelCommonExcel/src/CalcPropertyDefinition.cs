/*
 * Describes one named value tied to a worksheet cell, stored as a sheet name plus 1-based row and
 * column numbers. Opt-in JSON serialization writes only the members marked JsonProperty.
 */
using Newtonsoft.Json;

namespace Calrerel.Common.Excel
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CalcPropertyDefinition
    {
        public CalcPropertyDefinition()
        {
        }

        [JsonProperty()]
        public string Name { get; set; }

        /// <summary>
        /// This property is not serialized. It reads and writes SheetRow and SheetColumn through
        /// CellHelper, so setting "B3" stores row 3 and column 2.
        /// </summary>
        public string SheetCell
        {
            get { return CellHelper. FromRowAndColumnIndexToCell(this.SheetRow, this.SheetColumn); }
            set
            {
                int columnIndex;
                int rowIndex;
                CellHelper.FromCellToRowAndColumnIndex(value, out rowIndex, out columnIndex);
                SheetColumn = columnIndex;
                SheetRow = rowIndex;
            }
        }

        [JsonProperty()]
        public int SheetColumn { get; set; }

        [JsonProperty()]
        public string SheetName { get; set; }
        [JsonProperty()]
        public int SheetRow { get; set; }

        [JsonProperty()]
        public object Value { get; set; }
    }
}
