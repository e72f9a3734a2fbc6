/*
 * Describes a rectangular block of one worksheet to export and how its columns are renamed, and
 * loads and saves it as JSON. The corners are stored as 1-based row and column numbers.
 * StartingCellRange and EndingCellRange expose the same corners as A1 references but are not
 * serialized. Unlike the property definition list, the JSON form here is the whole object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace Calrerel.Common.Excel
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ExportDefinitions
    {
        public ExportDefinitions()
        {
            this.ExportDefinitionList = new List<ExportDefinition>();
        }

        public static ExportDefinitions GetExportDefinitions(Stream jsonDocStream)
        {

            using (StreamReader reader = new StreamReader(jsonDocStream))
            {
                string jsonString = reader.ReadToEnd();

                JsonSerializerSettings options = new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.None
                };
                // Members not marked JsonProperty are ignored, so A1-style strings in the JSON do
                // not set the corners.
                return JsonConvert.DeserializeObject<ExportDefinitions>(jsonString, options);
            }
        }

        [JsonProperty()]
        public int EndColumnIndex { get; set; }

        /// <summary>
        /// Setting "D20" stores EndColumnIndex 4 and EndRowIndex 20. Reading builds the reference
        /// back from those two values.
        /// </summary>
        public string EndingCellRange
        {
            get { return CellHelper.FromRowAndColumnIndexToCell(this.EndRowIndex, this.EndColumnIndex); }
            set
            {
                int columnIndex;
                int rowIndex;
                CellHelper.FromCellToRowAndColumnIndex(value, out rowIndex, out columnIndex);
                EndColumnIndex = columnIndex;
                EndRowIndex = rowIndex;
            }
        }

        [JsonProperty()]
        public int EndRowIndex { get; set; }

        /// <summary>
        /// ExportDefinition has no opt-in attribute, so each of its public properties is written.
        /// </summary>
        [JsonProperty()]
        public List<ExportDefinition> ExportDefinitionList { get; set; }

        [JsonProperty()]
        public string SheetName { get; set; }

        [JsonProperty()]
        public int StartColumnIndex { get; set; }

        public string StartingCellRange
        {
            get { return CellHelper.FromRowAndColumnIndexToCell(this.StartRowIndex, this.StartColumnIndex); }
            set
            {
                int columnIndex;
                int rowIndex;
                CellHelper.FromCellToRowAndColumnIndex(value, out rowIndex, out columnIndex);
                StartColumnIndex = columnIndex;
                StartRowIndex = rowIndex;
            }
        }
        [JsonProperty()]
        public int StartRowIndex { get; set; }

        /// <summary>
        /// Writes indented JSON of the opt-in members and replaces any existing file at the path.
        /// </summary>
        public void SaveToFile(string jsonDocPath)
        {
            // serialize JSON to a string and then write string to a file
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto
            };

            string jsonString = JsonConvert.SerializeObject(this, Formatting.Indented, settings);
            using (FileStream fileStream = File.Create(jsonDocPath))
            {
                using (StreamWriter sw = new StreamWriter(fileStream))
                {
                    sw.Write(jsonString);
                }
            }
        }
    }
}
