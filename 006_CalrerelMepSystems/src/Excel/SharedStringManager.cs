using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.MepSystems.Excel
{
    /// <summary>
    /// Caches string-to-index lookups on top of one shared string table; the cache is only valid
    /// while this manager is the only code changing that table.
    /// </summary>
    internal class SharedStringManager
    {
        private Dictionary<string, int> foundStrings;
        private SharedStringTable sharedStringTable;
        
        public SharedStringManager(SharedStringTablePart sharedStringTablePart)
        {
            foundStrings = new Dictionary<string, int>();
            
            sharedStringTable = sharedStringTablePart.SharedStringTable;
        }

        /// <summary>
        /// Get string from shared string table and if does not exist, create it and get its index
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetSharedStringIndex(string value)
        {
            // A cache hit skips the linear scan of the table, which otherwise costs one pass over
            // every item per lookup.
            if (foundStrings.ContainsKey(value))
            {
                return foundStrings[value].ToString();
            }
            else
            {
                // Indexes count only SharedStringItem children, in document order, so i matches
                // the index that cells use to refer to the string.
                int i = 0;
                SharedStringItem item = sharedStringTable.GetFirstChild<SharedStringItem>();
                while (item != null)
                {
                    // Only plain-text items match here; rich-text items made of runs have no
                    // direct Text and are never reused, so an equal string in runs gets a new
                    // entry.
                    if (item.Text != null && item.Text.Text == value)
                    {
                        foundStrings[value] = i;
                        return i.ToString();
                    }

                    item = item.NextSibling<SharedStringItem>();
                    i++;
                }

                // After the scan i equals the item count, so the appended item takes index i.
                item = new SharedStringItem();
                item.Text = new Text(value);
                sharedStringTable.AppendChild(item);
                foundStrings[value] = i;
                return i.ToString();
            }
        }

        /// <summary>
        /// Get string value from shared string table
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetSharedStringValue(int index)
        {
            // A linear walk, so each lookup costs O(index); an index past the end returns null.
            int i = 0;

            foreach (SharedStringItem item in sharedStringTable)
            {
                if (i == index)
                {
                    return GetItemText(item);
                }
                i++;
            }
            return null;
        }
        
        /// <summary>
        /// Get the text of a shared string item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GetItemText(SharedStringItem item)
        {
            if (item.Text != null)
            {
                return item.Text.InnerText;
            }
            else
            {
                // Rich-text items keep their text in runs; the run texts are joined in order, and
                // an item with no runs gives an empty string.
                string value = string.Empty;
                Run run = item.GetFirstChild<Run>();
                while (run != null)
                {
                    Text t = run.GetFirstChild<Text>();
                    if (t != null)
                    {
                        value += t.InnerText;
                    }

                    run = run.NextSibling<Run>();
                }
                return value;
            }
        }

        /// <summary>
        /// Get string value from cell value. Assuming cell value is index of shared string table
        /// </summary>
        /// <param name="cellValue"></param>
        /// <returns></returns>
        public string GetSharedStringValue(CellValue cellValue)
        {
            // Text that does not parse as an integer gives an empty string, not null, unlike an
            // out-of-range index.
            if (Int32.TryParse(cellValue.Text, out int index))
            {
                return GetSharedStringValue(index);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
