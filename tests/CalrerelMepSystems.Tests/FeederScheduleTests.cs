/*
 * Exercises the feeder-schedule code on small projects built with the Model helpers and on .xlsx
 * files that TestWorkbook writes and reads back. The export test and the two wire-length report
 * tests build nodes, feeders and runs, then check values derived from run lengths, end-node wire
 * makeup and wire quantity. The remaining tests cover the mapping objects, the worksheet reader
 * under a comma-decimal culture, and feeder record import. Each test writes its own temp workbook,
 * so no file or model is shared between tests.
 */
using System;
using System.Linq;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Systems.Feeder;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using static CalrerelMepSystems.Tests.Model;

namespace CalrerelMepSystems.Tests
{
    public class FeederScheduleTests
    {
        [Fact]
        public void ExportFeederSchedule_WritesTotalsAndStatus_AndAppendsModelOnlyFeeder()
        {
            var project = new Project();
            var a = Node(project, "PNL-A");
            var b = Node(project, "PNL-B");
            var c = Node(project, "PNL-C");
            // Feeder ab gets a SourceType.Revit run and a SourceType.Excel run, both with ID R1,
            // while the a-to-c feeder gets only a SourceType.Revit run R2. The test expects R1 to
            // be written back as "Valid" and R2 to be appended as "Not in Excel", because
            // AppendNewRevitOnlyRows is set.
            var ab = Feeder(project, a, b);
            // Math.PI / 2 radians is expected in column G as 90 degrees, to six decimal places.
            Run(ab, SourceType.Revit, "R1", 100).TotalBendAngle = Math.PI / 2;
            Run(ab, SourceType.Excel, "R1", 0);
            Run(Feeder(project, a, c), SourceType.Revit, "R2", 50);

            // The sheet holds only the header row and R1's identity columns, so every length,
            // status and bend value asserted below must come from the exporter.
            string path = TestWorkbook.Create(("Feeders", new[]
            {
                new object[] { "Run ID", "From", "To", "Conduit Length", "Wire Length", "Status", "Bends" },
                new object[] { "R1", "PNL-A", "PNL-B" }
            }));
            // Each key is a mapping property name paired with a 0-based column, so columns D to G
            // are indexes 3 to 6.
            var configuration = new ExcelImportConfiguration()
            {
                Name = "Test",
                WorksheetMap = Map("Feeders", ("RunIDColumn", 0), ("EquipmentOriginColumn", 1), ("EquipmentDestinationColumn", 2),
                    ("TotalConduitLengthColumn", 3), ("TotalWireLengthColumn", 4), ("Status", 5), ("TotalConduitBendAnglesColumn", 6))
            };

            new ExcelExporter(new ListLogger()).ExportFeederSchedule(project, configuration, path, new ExcelExportConfiguration()
            {
                AppendNewRevitOnlyRows = true, SetTotalConduitLength = true, SetTotalWireLength = true, SetTotalConduitBendAngles = true
            });

            Func<string, string> cell = r => TestWorkbook.Cell(path, "Feeders", r);
            // Wire length 120 is the run's 100 plus the default makeup of 10 on each end node;
            // R2's 70 is 50 + 10 + 10 in the same way.
            Assert.Equal(new[] { "R1", "PNL-A", "PNL-B", "100", "120", "Valid" }, new[] { "A2", "B2", "C2", "D2", "E2", "F2" }.Select(cell));
            Assert.Equal(90.0, double.Parse(cell("G2"), System.Globalization.CultureInfo.InvariantCulture), 6);
            // R2 has no row in the sheet, so it is expected on the next free row, row 3.
            Assert.Equal(new[] { "R2", "PNL-A", "PNL-C", "50", "70", "Not in Excel" }, new[] { "A3", "B3", "C3", "D3", "E3", "F3" }.Select(cell));
            // The header row is expected to stay as written.
            Assert.Equal("Run ID", cell("A1"));
        }

        [Fact]
        public void WireLengthReport_JoinsRunsThroughUnsplicedJunctionBox()
        {
            var project = new Project();
            var a = Node(project, "PNL-A");
            var b = Node(project, "PNL-B");
            // JB1 gets a makeup of 0, so only the two panel ends add makeup to the wire length.
            Node(project, "JB1", 0.0);
            var feeder = Feeder(project, a, b);
            // Both segments carry run ID R1 on the same feeder; only the end names set below link
            // them through JB1.
            foreach (var run in new[] { Run(feeder, SourceType.Revit, "R1", 40), Run(feeder, SourceType.Revit, "R1", 60) })
            {
                // No wire type, as 008 builds the model's runs.
                run.WireSizeLabel = "4"; run.WireInsulation = "THHN"; run.WireQuantity = 3;
            }
            // The first run now ends at JB1 and the last starts there, which gives the chain
            // PNL-A, JB1, PNL-B. With JB1 in the junction-box dictionary, the generator is
            // expected to merge the chain into one item that reports the box by its "1001" value.
            feeder.RevitSourceInformation.Cast<SourceInformationConnector>().First().ToName = "JB1";
            feeder.RevitSourceInformation.Cast<SourceInformationConnector>().Last().FromName = "JB1";

            var items = new WireLengthReportGenerator(new ListLogger()).GenerateItems(project,
                new System.Collections.Generic.Dictionary<string, JunctionBoxData>() { { "JB1", new JunctionBoxData("1001", false) } }).ToList();

            var item = Assert.Single(items);
            Assert.Equal(("PNL-A", "PNL-B", "1001"), (item.From, item.To, item.JunctionsVisited));
            // 40 + 60 for the two segments.
            Assert.Equal(100.0, item.Length);
            Assert.Equal(120.0, item.WireLength);     // each segment adds the 10 of its panel end
            // The wire length of 120 times WireQuantity 3.
            Assert.Equal(360.0, item.TotalWireLength);
            Assert.Equal(8, item.Couplings);          // 3 + 5 full 10 ft lengths
            // The project holds no SourceType.Excel run, which is why the status reads "Not in
            // Excel".
            Assert.Equal("Not in Excel", item.Status);
        }

        [Fact]
        public void WireLengthReport_JoinsRunThroughTwoJunctionBoxes_WhenSegmentsArriveOutOfOrder()
        {
            var project = new Project();
            var a = Node(project, "PNL-A");
            var b = Node(project, "PNL-B");
            Node(project, "JB1", 0.0);
            Node(project, "JB2", 0.0);
            var feeder = Feeder(project, a, b);
            // The JB1-to-JB2 segment is added last, so the generator has to chain segments by
            // matching end names rather than by their order. JunctionsVisited is expected in path
            // order.
            foreach (var (from, to, length) in new[] { ("PNL-A", "JB1", 40.0), ("JB2", "PNL-B", 60.0), ("JB1", "JB2", 20.0) })
            {
                var run = Run(feeder, SourceType.Revit, "R1", length);
                run.FromName = from; run.ToName = to;
                run.WireSizeLabel = "4"; run.WireInsulation = "THHN"; run.WireQuantity = 3;
            }

            var items = new WireLengthReportGenerator(new ListLogger()).GenerateItems(project,
                new System.Collections.Generic.Dictionary<string, JunctionBoxData>() { { "JB1", new JunctionBoxData("1001", false) }, { "JB2", new JunctionBoxData("1002", false) } }).ToList();

            var item = Assert.Single(items);
            Assert.Equal(("PNL-A", "PNL-B", "1001, 1002"), (item.From, item.To, item.JunctionsVisited));
            // 40 + 20 + 60 along the chained path.
            Assert.Equal(120.0, item.Length);
            Assert.Equal(420.0, item.TotalWireLength);   // (120 + 10 + 10) x 3
        }

        [Fact]
        public void ColumnMap_CoversEveryWorksheetField_AndListsMappedParameterNames()
        {
            var mappings = new ColumnHeaderMapper().ColumnHeaderMap.ToList();
            var mapProperties = typeof(WorksheetMap).GetProperties().Where(x => x.PropertyType == typeof(Mapping)).Select(x => x.Name);

            // There are 45 distinct mapping property keys.
            Assert.Equal(45, mappings.Select(x => x.MappingProperty).Distinct().Count());
            // Every Mapping-typed property of WorksheetMap must match exactly one key through
            // Model.PropertyName, which Model.Map relies on when it fills a map by reflection.
            Assert.Equal(mapProperties.OrderBy(x => x), mappings.Select(x => PropertyName(x.MappingProperty)).OrderBy(x => x));

            var map = Map("Feeders", ("RunIDColumn", 0), ("GroundSizeColumn", 4));
            map.RunIDMapping.ParameterName = "Run Id";
            map.GroundSizeMapping.ParameterName = "Ground Size";
            // Custom1 has no column target, yet its parameter name is still expected in the list,
            // after the other two.
            map.Custom1Mapping.ParameterName = "Custom";
            Assert.Equal(new[] { "Run Id", "Ground Size", "Custom" }, map.GetAllMappedParameterNames());
            // Giving parameter names is not enough; only the SetParameterValue flag makes this
            // return true.
            Assert.True(new ExcelImportConfiguration() { WorksheetMap = map }.HasSetParameterValueMappings() == false);
            map.GroundSizeMapping.SetParameterValue = true;
            Assert.True(new ExcelImportConfiguration() { WorksheetMap = map }.HasSetParameterValueMappings());
        }

        [Fact]
        public void Mapping_ReportsTargetOnlyOnRealChange_AndPlaceholderIsNotATarget()
        {
            // The first mapping of a new mapper is cloned, and the handler is attached to that
            // clone.
            var mapping = new ColumnHeaderMapper().ColumnHeaderMap.First().Clone();
            int changes = 0;
            mapping.PropertyChanged += (s, e) => { if (e.PropertyName == "Target") changes++; };
            // A default ColumnHeader is the "not mapped" choice.
            var placeholder = new ColumnHeader();
            var column = new ColumnHeader() { ColumnIndex = 0, HeaderText = "Id" };

            mapping.Target = column;
            // Assigning the same instance a second time raises no Target notification.
            mapping.Target = column;
            Assert.Equal(1, changes);
            Assert.True(mapping.HasTarget);

            mapping.Target = placeholder;
            // Switching to the placeholder counts as a change and the repeat does not, but
            // HasTarget then reads false.
            mapping.Target = placeholder;
            Assert.Equal(2, changes);
            Assert.False(mapping.HasTarget);

            mapping.SetParameterValue = true;
            // In this state, with the placeholder as target and no parameter name given, asking to
            // set a parameter value makes the mapping invalid.
            Assert.False(mapping.IsValid);
        }

        [Fact]
        public void Reader_ReadsInlineStringsAndTypedNumbers_OnACommaDecimalCulture()
        {
            // The file is written with a shared-string cell and a plain number, and the using
            // block below rewrites them in place.
            string path = TestWorkbook.Create(("Feeders", new[] { new object[] { "From", "Sets" }, new object[] { "x", 0 } }));
            using (var document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(path, true))
            {
                // Descendants come in document order (A1, B1, A2, B2), so cells[2] is A2 and
                // cells[3] is B2.
                var cells = document.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Cell>().ToList();
                cells[2].DataType = CellValues.InlineString;
                cells[2].CellValue = null;
                // The padded text is expected back trimmed as "PNL-A".
                cells[2].InlineString = new InlineString(new Text(" PNL-A "));
                cells[3].DataType = CellValues.Number;
                // The stored number uses a point. The reader is expected to return "1.5" even
                // though de-DE formatting would show "1,5".
                cells[3].CellValue = new CellValue("1.5");
            }
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a comma as its decimal separator.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var table = new Calrerel.MepSystems.Excel.ExcelDocumentReader().ReadWorksheetAsDataTable(path, "Feeders", 1, 1, 0);
                Assert.Equal(("PNL-A", "1.5"), ((string)table.Rows[0]["From"], (string)table.Rows[0]["Sets"]));
            }
            finally
            {
                // Restores the culture even if an assertion failed, so later tests see the
                // original setting.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReadFeederRecords_SkipsEmptyRows_AndMissingSheetGivesNoRecords()
        {
            // Row 3 has a value only in column F, outside the five mapped columns, so it counts as
            // empty and is expected to be skipped.
            string path = TestWorkbook.Create(("Feeders", new[]
            {
                new object[] { "Run ID", "From", "To", "Sets", "Carrier" },
                new object[] { "R1", " PNL-A ", "PNL-B", 2, "FMC" },
                new object[] { null, null, null, null, null, "note outside the map" },
                new object[] { "R2", "PNL-A", "PNL-C", null, "EMT" }
            }));
            var logger = new ListLogger();
            var importer = new ExcelImporter(logger);
            var columns = new[] { ("RunIDColumn", 0), ("EquipmentOriginColumn", 1), ("EquipmentDestinationColumn", 2), ("FeederSetsColumn", 3), ("CarrierTypeColumn", 4) };

            // WorksheetMap.ALL_WORKSHEETS makes the importer read every sheet in the workbook.
            var records = importer.ReadFeederRecords(Map(WorksheetMap.ALL_WORKSHEETS, columns), path, rowStart: 0);

            // Each record index names the sheet and the 1-based spreadsheet row: R1 is on row 2,
            // row 3 is skipped, and R2 is on row 4.
            Assert.Equal(new[] { "S[Feeders]R[2]", "S[Feeders]R[4]" }, records.Select(x => x.RecordIndex));
            // " PNL-A " comes back trimmed, the numeric 2 becomes FeederSets, "FMC" maps to
            // FlexConduit and, below, "EMT" maps to Conduit.
            Assert.Equal(("PNL-A", 2, CarrierType.FlexConduit), (records[0].OriginKey, records[0].FeederSets, records[0].CarrierType));
            Assert.Equal(CarrierType.Conduit, records[1].CarrierType);

            // A map that names a missing sheet yields no records and a warning naming that sheet.
            // ListLogger puts the event type first, hence the StartsWith("Warn") check.
            Assert.Empty(importer.ReadFeederRecords(Map("Missing", columns), path, rowStart: 0));
            Assert.Contains(logger.Messages, x => x.StartsWith("Warn") && x.Contains("Missing"));
        }
    }
}
