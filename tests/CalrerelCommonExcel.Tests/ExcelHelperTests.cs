/*
 * Tests for the Excel helpers, run against an embedded catalog workbook and against workbooks and
 * JSON definition files written to fresh temp paths. ExcelHelper turns sheets into rows of
 * header-keyed dictionaries, either directly or through a JSON export definition. It also runs
 * calculations by writing input cells and reading formula results. ContentManager loads definition
 * files and keeps them cached by path, as ExcelHelper does with workbooks, so each test writes its
 * own files to keep cached entries apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrerel.Common.Data;
using ClosedXML.Excel;
using Xunit;

namespace Calrerel.Common.Excel.Tests
{
    public class ExcelHelperTests
    {
        private const string CatalogName = "Calrerel.Common.Excel.Tests.Data.Catalog.xlsx";
        private const string ExportName = "Calrerel.Common.Excel.Tests.Data.PartsExport.json";

        /// <summary>
        /// A new GUID in "N" form gives every call a distinct file name, so no path-keyed cache can
        /// hand back an entry made by another test.
        /// </summary>
        private static string NewTempPath(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        [Fact]
        public void GetWorksheetNames_ListsEmbeddedWorkbookSheetsInOrder()
        {
            // The expected order is the workbook's sheet order, not alphabetical.
            List<string> names = ExcelHelper.GetWorksheetNames(EmbeddedResource.GetResourceByName(CatalogName));

            Assert.Equal(new[] { "Parts", "Calc" }, names);
        }

        [Fact]
        public void GetResourceByName_AbsentName_ReturnsNull()
        {
            Assert.Null(EmbeddedResource.GetResourceByName("Calrerel.Common.Excel.Tests.Data.Missing.xlsx"));
        }

        [Fact]
        public void ExportSheetByName_FirstRowGivesKeys_ValuesAreFormattedText()
        {
            // Each exported row is cast to a dictionary whose keys come from the sheet's first
            // row.
            var rows = ExcelHelper.ExportSheetByName(EmbeddedResource.GetResourceByName(CatalogName), "Parts")
                .Cast<IDictionary<string, object>>().ToList();

            // The whole used range is exported, blank row included.
            Assert.Equal(4, rows.Count);
            Assert.Equal(new[] { "Part Number", "Description", "Cost" }, rows[0].Keys);
            // The first data row's Cost comes back as its displayed text "1.50", not as the number
            // 1.5.
            Assert.Equal(new object[] { "P-100", "Box", "1.50" }, rows[0].Values);
            // Cells of the blank row come back as empty strings, not null.
            Assert.Equal("", rows[2]["Part Number"]);
        }

        [Fact]
        public void ExportSheet_ByJsonDefinition_RenamesMappedColumnsAndStopsAtBlankRow()
        {
            var rows = ExcelHelper.ExportSheet(EmbeddedResource.GetResourceByName(CatalogName), EmbeddedResource.GetResourceByName(ExportName))
                .Cast<IDictionary<string, object>>().ToList();

            Assert.Equal(2, rows.Count);
            // The definition keeps only the mapped columns and renames them, so the second row has
            // just Id and Price.
            Assert.Equal(new[] { "Id", "Price" }, rows[1].Keys);
            Assert.Equal(new object[] { "P-200", "12.00" }, rows[1].Values);
        }

        [Fact]
        public void Calculate_FromPath_WritesInputsAndReadsRecalculatedResults()
        {
            string xlsPath = NewTempPath(".xlsx");
            // A1 holds the input, B1 a numeric formula and B2 a text concatenation, so both a
            // number and a string are read back.
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Calc");
                sheet.Cell("A1").Value = 1;
                sheet.Cell("B1").FormulaA1 = "A1*2";
                sheet.Cell("B2").FormulaA1 = "A1&\" ft\"";
                workbook.SaveAs(xlsPath);
            }
            string outputsPath = NewTempPath(".json");
            var outputs = new CalcPropertyDefinitions();
            outputs.PropertyDefinitionList.Add(new CalcPropertyDefinition { Name = "Double", SheetName = "Calc", SheetCell = "B1" });
            outputs.PropertyDefinitionList.Add(new CalcPropertyDefinition { Name = "Label", SheetName = "Calc", SheetCell = "B2" });
            outputs.SaveToFile(outputsPath);
            var inputs = new CalcPropertyDefinitions();
            // Writing 21 to A1 gives B1 = 21*2 = 42 and B2 = "21 ft".
            inputs.PropertyDefinitionList.Add(new CalcPropertyDefinition { Name = "Length", SheetName = "Calc", SheetCell = "A1", Value = 21 });

            var results = ExcelHelper.Calculate(xlsPath, inputs, outputsPath);

            Assert.Equal(42.0, results["Double"]);
            Assert.Equal("21 ft", results["Label"]);

            // The workbook is cached by path, so the input written above stays in its cells.
            var again = ExcelHelper.Calculate(xlsPath, new CalcPropertyDefinitions(), outputsPath);
            // With no inputs, A1 still holds 21 from the first call, so B1 reads 42 again.
            Assert.Equal(42.0, again["Double"]);
        }

        [Fact]
        public void Definitions_SaveAndLoad_AndStayCachedByPath()
        {
            string exportPath = NewTempPath(".json");
            var export = new ExportDefinitions { SheetName = "Parts", StartingCellRange = "A1", EndingCellRange = "AB12" };
            export.ExportDefinitionList.Add(new ExportDefinition("Cost", "Price"));
            export.SaveToFile(exportPath);

            ExportDefinitions loaded = ContentManager.GetExportDefinitions(exportPath);

            // The A1 to AB12 range becomes one-based indices: row 1, column 1, row 12, and column
            // 28 (Z is 26, AA 27, AB 28).
            Assert.Equal(new[] { 1, 1, 12, 28 }, new[] { loaded.StartRowIndex, loaded.StartColumnIndex, loaded.EndRowIndex, loaded.EndColumnIndex });
            // The second ExportDefinition argument becomes Name.
            Assert.Equal("Price", loaded.ExportDefinitionList.Single().Name);

            string inputsPath = NewTempPath(".json");
            var inputs = new CalcPropertyDefinitions();
            inputs.PropertyDefinitionList.Add(new CalcPropertyDefinition { Name = "Length", SheetName = "Calc", SheetCell = "C7", Value = "10" });
            inputs.SaveToFile(inputsPath);

            // Saved as a bare array, read back through the cache.
            Assert.StartsWith("[", File.ReadAllText(inputsPath));
            CalcPropertyDefinitions cached = ContentManager.GetInputPropertyDefinitions(inputsPath);
            Assert.Equal("C7", cached.PropertyDefinitionList.Single().SheetCell);

            // A changed file is not reloaded.
            new CalcPropertyDefinitions().SaveToFile(inputsPath);
            // The same instance comes back even though the file now holds an empty list.
            Assert.Same(cached, ContentManager.GetInputPropertyDefinitions(inputsPath));
        }
    }
}
