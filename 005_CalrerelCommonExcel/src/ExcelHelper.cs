/*
 * Runs calculations and data exports against cached workbooks. Public overloads fetch workbooks
 * and output or export definitions through ContentManager, then pass them to internal workers. A
 * calculation writes every input value into its cell and then reads every output cell into a
 * dictionary keyed by output Name. An export turns worksheet rows into ExpandoObjects. It either
 * takes every column of the used range, or takes a fixed rectangle and renames its columns by the
 * export definitions.
 */
using Calrerel.Common.Data;
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;

namespace Calrerel.Common.Excel
{
    public static class ExcelHelper
    {
        /// <summary>
        /// Input definitions are used as given, while the workbook and output definitions come from
        /// the ContentManager caches.
        /// </summary>
        public static IDictionary<string, object> Calculate(EmbeddedResource xlsResource, CalcPropertyDefinitions inputPropertyDefinitions, EmbeddedResource jsonOutputsResource)
        {
            return ExcelHelper.Calculate(ContentManager.GetWorkbook(xlsResource), inputPropertyDefinitions, ContentManager.GetOutputPropertyDefinitions(jsonOutputsResource));
        }

        public static IDictionary<string, object> Calculate(string xlsFilePath, CalcPropertyDefinitions inputPropertyDefinitions, EmbeddedResource jsonOutputsResource)
        {
            return ExcelHelper.Calculate(ContentManager.GetWorkbook(xlsFilePath), inputPropertyDefinitions, ContentManager.GetOutputPropertyDefinitions(jsonOutputsResource));
        }

        public static IDictionary<string, object> Calculate(string xlsFilePath, CalcPropertyDefinitions inputPropertyDefinitions, string outputJsonFilePath)
        {
            return ExcelHelper.Calculate(ContentManager.GetWorkbook(xlsFilePath), inputPropertyDefinitions, ContentManager.GetOutputPropertyDefinitions(outputJsonFilePath));
        }

        public static List<ExpandoObject> ExportSheet(EmbeddedResource xlsResource, EmbeddedResource exportJsonResource)
        {
            return ExcelHelper.ExportSheet(ContentManager.GetWorkbook(xlsResource), ContentManager.GetExportDefinitions(exportJsonResource));
        }

        public static List<ExpandoObject> ExportSheetByName(EmbeddedResource xlsResource, string sheetName)
        {
            return ExcelHelper.ExportSheet(ContentManager.GetWorkbook(xlsResource), sheetName);
        }

        private static List<ExpandoObject> ExportSheet(IWorkbook workbook, string sheetName)
        {
            List<ExpandoObject> exportDataObject = new List<ExpandoObject>();

            //download rangeData from excel
            var wb = workbook.Worksheets[sheetName];
            // FormattedText gives each cell's displayed text, and every DataTable column name
            // becomes a property key unchanged.
            var dataTable = (DataTable)wb.UsedRange.GetDataTable(SpreadsheetGear.Data.GetDataFlags.FormattedText);

            foreach (DataRow row in dataTable.Rows)
            {
                dynamic expando = new ExpandoObject();

                var dict = expando as IDictionary<string, object>;
                foreach (DataColumn column in dataTable.Columns)
                {
                    // Each row becomes one object with a property for every column, including
                    // columns whose cell is empty.
                    dict[column.ColumnName] = row[column];
                }

                exportDataObject.Add(expando);
            }

            return exportDataObject;
        }

        internal static List<ExpandoObject> ExportSheet(IWorkbook workbook, ExportDefinitions exportDefinitions)
        {
            List<ExpandoObject> data = new List<ExpandoObject>();

            //download rangeData from excel
            var wb = workbook.Worksheets[exportDefinitions.SheetName];
            // Definition indices are 1-based and the Cells indexer is 0-based, so rows 2 to 10
            // become 1 to 9.
            var dataTable = (DataTable)wb.Cells[exportDefinitions.StartRowIndex - 1, exportDefinitions.StartColumnIndex - 1, exportDefinitions.EndRowIndex - 1, exportDefinitions.EndColumnIndex - 1].GetDataTable(SpreadsheetGear.Data.GetDataFlags.FormattedText);

            foreach (DataRow row in dataTable.Rows)
            {
                bool isRowEmpty = true;
                foreach (var item in row.ItemArray)
                {
                    if (!String.IsNullOrEmpty(item.ToString()))
                    {
                        isRowEmpty = false;
                        break;
                    }
                }

                // The first row whose items are all empty text ends the export, so rows below a
                // blank row are left out even inside the range.
                if (isRowEmpty)
                {
                    break;
                }

                dynamic expando = new ExpandoObject();

                foreach (DataColumn dataColumn in dataTable.Columns)
                {
                    // Columns without a definition are dropped. A matched column is stored under
                    // the definition's Name instead of its ExcelName, and when ExcelName entries
                    // repeat, the first one wins.
                    var columnDefinitions = exportDefinitions.ExportDefinitionList.FirstOrDefault(d => d.ExcelName == dataColumn.ColumnName);

                    if (columnDefinitions != null)
                    {
                        var value = row[dataColumn];

                        var dict = expando as IDictionary<string, object>;

                        dict[columnDefinitions.Name] = value;
                    }
                }

                data.Add(expando);
            }

            return data;
        }

        /// <summary>
        /// All inputs are written before any output is read, so each output cell is read with every
        /// input already in place. The workbook is the shared cached instance, so the input values
        /// stay in it after this method returns.
        /// </summary>
        internal static IDictionary<string, object> Calculate(IWorkbook workbook, CalcPropertyDefinitions inputPropertyDefinitions, CalcPropertyDefinitions outputPropertyDefinitions)
        {
            Dictionary<string, object> results = new Dictionary<string, object>();

            //set input values into spread sheet
            foreach (var p in inputPropertyDefinitions.PropertyDefinitionList)
            {
                var sheet = workbook.Worksheets[p.SheetName];
                sheet.Cells[p.SheetRow - 1, p.SheetColumn - 1].Value = p.Value;
            }

            //get output values from spread sheet
            foreach (var p in outputPropertyDefinitions.PropertyDefinitionList)
            {
                var sheet = workbook.Worksheets[p.SheetName];
                var range = sheet.Cells;

                // Two output definitions with the same Name make Add throw.
                results.Add(p.Name, range[p.SheetRow - 1, p.SheetColumn - 1].Value);
            }

            return results;
        }

        public static List<string> GetWorksheetNames(EmbeddedResource xlsResource)
        {
            List<string> sheetNames = new List<string>();

            IWorkbook workbook = ContentManager.GetWorkbook(xlsResource);
            // When there is no workbook, the result is an empty list.
            if (workbook != null)
            {
                foreach (IWorksheet workSheet in workbook.Worksheets)
                {
                    sheetNames.Add(workSheet.Name);
                }
            }

            return sheetNames;
        }
    }
}
