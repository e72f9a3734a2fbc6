/*
 * Holds a list of cell-bound property definitions, loads it from a JSON stream, saves it to a file
 * and reduces the names and values to one hash code. The JSON form is a bare array of definitions,
 * not an object that wraps the list. Reading and writing both use that array form, so a saved file
 * loads back the same way.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Calrerel.Common.Excel
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CalcPropertyDefinitions
    {
        public CalcPropertyDefinitions()
        {
            PropertyDefinitionList = new List<CalcPropertyDefinition>();
        }

        /// <summary>
        /// Reads the whole stream, deserializes it as a list and wraps that list in a new instance.
        /// Disposing the reader also disposes the caller's stream.
        /// </summary>
        public static CalcPropertyDefinitions GetCalcPropertyDefinitions(Stream jsonDocStream)
        {
            using (StreamReader reader = new StreamReader(jsonDocStream))
            {
                string jsonString = reader.ReadToEnd();
                JsonSerializerSettings options = new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.None
                };

                return new CalcPropertyDefinitions()
                {
                    PropertyDefinitionList = JsonConvert.DeserializeObject<List<CalcPropertyDefinition>>(jsonString, options)
                };
            }
        }

        [JsonProperty()]
        public List<CalcPropertyDefinition> PropertyDefinitionList { get; set; }

        public void SaveToFile(string jsonDocPath)
        {
            // serialize JSON to a string and then write string to a file
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto
            };

            string jsonString = JsonConvert.SerializeObject(this.PropertyDefinitionList, Formatting.Indented, settings);
            using (FileStream fileStream = File.Create(jsonDocPath))
            {
                using (StreamWriter sw = new StreamWriter(fileStream))
                {
                    sw.Write(jsonString);
                }
            }
        }

        /// <summary>
        /// Sorting by Name makes the code independent of list order: entries b=2 and a=1 build the
        /// string "a:1 b:2 " in either order, and that string is then hashed.
        /// </summary>
        public int GetUniqueCode()
        { 
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            foreach (CalcPropertyDefinition property in PropertyDefinitionList.OrderBy(x => x.Name))
            {
                builder.AppendFormat("{0}:{1}", property.Name, property.Value);
                builder.Append(" ");
            }

            return builder.ToString().GetHashCode();
        }
    }
}
