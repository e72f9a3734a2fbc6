/*
 * Loads workbooks and JSON definition sets from embedded resources or file paths and keeps each
 * one in a static dictionary. Later requests with the same key get the same object back without
 * reading again. Each getter checks its dictionary, parses on a miss through the matching loader,
 * stores the result and returns the stored entry. Keys are the resource Name or the file path, and
 * both kinds share one dictionary per content type. Because instances are shared, changes a caller
 * makes to a returned workbook or list are seen by every later caller. Edits to a file after its
 * first load are not picked up.
 */
using Calrerel.Common.Data;
using SpreadsheetGear;
using System.Collections.Generic;
using System.IO;

namespace Calrerel.Common.Excel
{
    public static class ContentManager
    {
        public static ExportDefinitions GetExportDefinitions(EmbeddedResource jsonExportsResource)
        {
            // A resource is recognized by Name alone, so a second resource with the same Name gets
            // the first one's cached result.
            if (!exportDefinitionsDictionary.ContainsKey(jsonExportsResource.Name))
            {
                using (MemoryStream stream = new MemoryStream(jsonExportsResource.ByteArray))
                {
                    // If parsing throws, the exception comes before Add, so nothing is cached and
                    // the next call tries again.
                    exportDefinitionsDictionary.Add(jsonExportsResource.Name, ExportDefinitions.GetExportDefinitions(stream));
                }
            }
            return exportDefinitionsDictionary[jsonExportsResource.Name];
        }

        public static ExportDefinitions GetExportDefinitions(string jsonFilePath)
        {
            if (!exportDefinitionsDictionary.ContainsKey(jsonFilePath))
            {
                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing.
                using (FileStream stream = File.Open(jsonFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    exportDefinitionsDictionary.Add(jsonFilePath, ExportDefinitions.GetExportDefinitions(stream));
                }
            }
            return exportDefinitionsDictionary[jsonFilePath];
        }

        /// <summary>
        /// Input definitions are cached apart from output definitions, so one key can hold
        /// different content in each dictionary.
        /// </summary>
        public static CalcPropertyDefinitions GetInputPropertyDefinitions(EmbeddedResource jsonInputsResource)
        {
            if (!inputPropertyDefinitionsDictionary.ContainsKey(jsonInputsResource.Name))
            {
                using (MemoryStream stream = new MemoryStream(jsonInputsResource.ByteArray))
                {
                    inputPropertyDefinitionsDictionary.Add(jsonInputsResource.Name, CalcPropertyDefinitions.GetCalcPropertyDefinitions(stream));
                }
            }
            return inputPropertyDefinitionsDictionary[jsonInputsResource.Name];
        }

        public static CalcPropertyDefinitions GetInputPropertyDefinitions(string jsonFilePath)
        {
            if (!inputPropertyDefinitionsDictionary.ContainsKey(jsonFilePath))
            {
                using (FileStream stream = File.Open(jsonFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    inputPropertyDefinitionsDictionary.Add(jsonFilePath, CalcPropertyDefinitions.GetCalcPropertyDefinitions(stream));
                }
            }
            return inputPropertyDefinitionsDictionary[jsonFilePath];
        }

        public static CalcPropertyDefinitions GetOutputPropertyDefinitions(EmbeddedResource jsonOutputsResource)
        {
            if (!outputPropertyDefinitionsDictionary.ContainsKey(jsonOutputsResource.Name))
            {
                using (MemoryStream stream = new MemoryStream(jsonOutputsResource.ByteArray))
                {
                    outputPropertyDefinitionsDictionary.Add(jsonOutputsResource.Name, CalcPropertyDefinitions.GetCalcPropertyDefinitions(stream));
                }
            }
            return outputPropertyDefinitionsDictionary[jsonOutputsResource.Name];
        }

        public static CalcPropertyDefinitions GetOutputPropertyDefinitions(string jsonFilePath)
        {
            if (!outputPropertyDefinitionsDictionary.ContainsKey(jsonFilePath))
            {
                using (FileStream stream = File.Open(jsonFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    outputPropertyDefinitionsDictionary.Add(jsonFilePath, CalcPropertyDefinitions.GetCalcPropertyDefinitions(stream));
                }
            }
            return outputPropertyDefinitionsDictionary[jsonFilePath];
        }

        public static IWorkbook GetWorkbook(EmbeddedResource xlsResource)
        {
            if (!spreadsheetgearWorkbookDictionary.ContainsKey(xlsResource.Name))
            {
                using (MemoryStream stream = new MemoryStream(xlsResource.ByteArray))
                {
                    // The workbook is parsed from the in-memory bytes, and each load gets a
                    // workbook set of its own from Factory.GetWorkbookSet.
                    spreadsheetgearWorkbookDictionary.Add(xlsResource.Name, Factory.GetWorkbookSet().Workbooks.OpenFromStream(stream));
                }
            }

            return spreadsheetgearWorkbookDictionary[xlsResource.Name];
        }

        public static IWorkbook GetWorkbook(string xlsFilePath)
        {
            if (!spreadsheetgearWorkbookDictionary.ContainsKey(xlsFilePath))
            {
                using (FileStream stream = File.Open(xlsFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    spreadsheetgearWorkbookDictionary.Add(xlsFilePath, Factory.GetWorkbookSet().Workbooks.Open(xlsFilePath));
                }
            }
            return spreadsheetgearWorkbookDictionary[xlsFilePath];
        }

        /// <summary>
        /// These caches are keyed by resource Name or file path, and this class never removes an
        /// entry.
        /// </summary>
        private static Dictionary<string, ExportDefinitions> exportDefinitionsDictionary = new Dictionary<string, ExportDefinitions>();
        private static Dictionary<string, CalcPropertyDefinitions> inputPropertyDefinitionsDictionary = new Dictionary<string, CalcPropertyDefinitions>();
        private static Dictionary<string, CalcPropertyDefinitions> outputPropertyDefinitionsDictionary = new Dictionary<string, CalcPropertyDefinitions>();
        private static Dictionary<string, IWorkbook> spreadsheetgearWorkbookDictionary = new Dictionary<string, IWorkbook>();
    }
}
