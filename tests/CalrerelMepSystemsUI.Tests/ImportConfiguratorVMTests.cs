/*
 * Drives ImportConfiguratorVM through picking a workbook and worksheet, automatic column matching,
 * manual remapping, and saving and restoring a WorksheetMap. The order of the calls matters:
 * setting ExcelFilePath fills the worksheet names, and setting CurrentWorksheetName loads the
 * headers and data rows. The tests expect automatic matching from header text only when
 * IsViewLoaded is set. Header lists start with a blank "not mapped" entry, so list index 1 is
 * spreadsheet column 0.
 */
using System.Collections.Generic;
using System.Linq;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.UI.ViewModels.FeederSchedule;
using Xunit;

namespace Calrerel.MepSystems.UI.Tests
{
    /// <summary>
    /// The feeder-schedule import configurator's view model, as 008's setup dialog drives it
    /// (the window itself is WPF).
    /// </summary>
    public class ImportConfiguratorVMTests
    {
        /// <summary>
        /// A header row and two data rows. The first test expects "Id", "From", "To", "KAIC" and
        /// "Conduit Size" to be matched automatically to their mappings.
        /// </summary>
        private static readonly string[][] Schedule =
        {
            new[] { "Id", "From", "To", "KAIC", "Conduit Size" },
            new[] { "F-1", "MSB", "PNL-A", "22", "2\"" },
            new[] { "F-2", "MSB", "PNL-B", "22", "1 1/2\"" },
        };

        /// <summary>
        /// The first test expects "Run Number" and "From Equipment" from these lists to be assigned
        /// to the Run ID and Equipment Origin mappings.
        /// </summary>
        private static ImportConfiguratorVM NewVM(RecordingLogger logger = null)
        {
            return new ImportConfiguratorVM(
                new List<string> { "Run Number", "From Equipment", "To Equipment" },
                new List<string> { "From Equipment" },
                new List<string> { "To Equipment" },
                new List<string> { "Run Number" },
                logger ?? new RecordingLogger());
        }

        private static Mapping Map(ImportConfiguratorVM vm, string label)
        {
            // First throws if no mapping has the given label.
            return vm.MappingList.First(x => x.MappingLabel == label);
        }

        [Fact]
        public void Workbook_IsReadMappedAutomaticallyAndBuiltIntoAWorksheetMap()
        {
            using (var workbook = new FeederWorkbook(Schedule))
            {
                var vm = NewVM();
                // IsViewLoaded is set before the path so that automatic matching runs.
                vm.IsViewLoaded = true;
                vm.ExcelFilePath = workbook.Path;
                Assert.Equal(new[] { "<Select All>", "Feeders", "Notes" }, vm.WorksheetNames);

                vm.CurrentWorksheetName = "Feeders";
                // The leading "" entry is the "not mapped" placeholder.
                Assert.Equal(new[] { "", "Id", "From", "To", "KAIC", "Conduit Size" }, vm.WorksheetColumnHeaders.Select(x => x.HeaderText));
                // Only the two data rows are loaded; the header row is excluded.
                Assert.Equal(2, vm.WorksheetDataTable.Rows.Count);

                Assert.Equal("Id", Map(vm, "Run ID").Target.HeaderText);
                Assert.Equal("Run Number", Map(vm, "Run ID").ParameterName);
                Assert.Equal("From", Map(vm, "Equipment Origin").Target.HeaderText);
                Assert.Equal("From Equipment", Map(vm, "Equipment Origin").ParameterName);
                Assert.Equal("To", Map(vm, "Equipment Destination").Target.HeaderText);
                Assert.Equal("KAIC", Map(vm, "Panel AIC Rating").Target.HeaderText);
                Assert.Equal("Conduit Size", Map(vm, "Carrier Size").Target.HeaderText);

                vm.ConfigurationName = "Site feeders";
                Assert.True(vm.IsSaveEnabled);
                WorksheetMap map = vm.BuildWorksheetMap();
                Assert.Equal("Feeders", map.WorksheetName);
                // The built map stores the header row count and 0-based columns: "Id" is 0, "To"
                // is 2 and "Conduit Size" is 4.
                Assert.Equal(1, map.ColumnHeaderRowCount);
                Assert.Equal(0, map.RunIDMapping.Target.ColumnIndex);
                Assert.Equal(2, map.EquipmentDestinationMapping.Target.ColumnIndex);
                Assert.Equal(4, map.CarrierSizeMapping.Target.ColumnIndex);
            }
        }

        [Fact]
        public void SavedMap_IsRestoredByColumnPosition()
        {
            using (var workbook = new FeederWorkbook(Schedule))
            {
                var first = NewVM();
                first.ExcelFilePath = workbook.Path;
                first.CurrentWorksheetName = "Feeders";
                // KAIC is column 3. No matching ran for this view model, so this is the only
                // mapping with a target.
                Map(first, "Feeder Tag").Target = first.WorksheetColumnHeaders.First(x => x.HeaderText == "KAIC");
                Map(first, "Feeder Tag").ParameterName = "Run Number";
                WorksheetMap saved = first.BuildWorksheetMap();

                // Without the view loaded nothing is guessed, so only the saved choice shows.
                var second = NewVM();
                second.ExcelFilePath = workbook.Path;
                // The path is set first so that restoring can find the sheet's headers, and the
                // saved column index 3 resolves back to "KAIC".
                second.LoadWorksheetMap(saved);

                Assert.Equal("KAIC", Map(second, "Feeder Tag").Target.HeaderText);
                Assert.Equal("Run Number", Map(second, "Feeder Tag").ParameterName);
                // A mapping that was never touched has a null target, not the placeholder.
                Assert.Null(Map(second, "Run ID").Target);
            }
        }

        [Fact]
        public void EachColumnServesOneMapping_ExceptWireTypeAndInsulation()
        {
            using (var workbook = new FeederWorkbook(Schedule))
            {
                var vm = NewVM();
                vm.IsViewLoaded = true;
                vm.ExcelFilePath = workbook.Path;
                vm.CurrentWorksheetName = "Feeders";
                ColumnHeader notMapped = vm.WorksheetColumnHeaders[0];
                ColumnHeader kaic = vm.WorksheetColumnHeaders.First(x => x.HeaderText == "KAIC");

                // Taking a column from another mapping leaves that one on "not mapped".
                Map(vm, "Feeder Sets").Target = kaic;
                // Assert.Same shows that the displaced mapping holds the shared placeholder
                // instance.
                Assert.Same(notMapped, Map(vm, "Panel AIC Rating").Target);

                // Un-mapping a field leaves the field on the first column (Run ID on "Id") alone.
                Map(vm, "Feeder Sets").Target = notMapped;
                // Many mappings can hold the placeholder at once without displacing one another.
                Assert.Equal("Id", Map(vm, "Run ID").Target.HeaderText);

                // Wire type and insulation may share a column.
                Map(vm, "Wire Type").Target = kaic;
                Map(vm, "Wire Insulation").Target = kaic;
                Assert.Same(kaic, Map(vm, "Wire Type").Target);
            }
        }

        [Fact]
        public void TwoHeaderRows_GivePrefixAndName()
        {
            // Two header rows and one data row. The first header row gives the prefixes and the
            // second gives the names.
            using (var workbook = new FeederWorkbook(new[] { "Feeder", "" }, new[] { "Size", "Sets" }, new[] { "4/0", "2" }))
            {
                var vm = NewVM();
                vm.ExcelFilePath = workbook.Path;
                // The header row count is set before the sheet is chosen, since choosing the sheet
                // loads it.
                vm.NumberOfHeaderRows = 2;
                vm.CurrentWorksheetName = "Feeders";

                // Index 1 is the first column because of the placeholder at index 0.
                ColumnHeader size = vm.WorksheetColumnHeaders[1];
                Assert.Equal("Feeder", size.HeaderPrefix);
                Assert.Equal("Size", size.HeaderText);
                // A blank cell in the prefix row gives an empty prefix.
                Assert.Equal("", vm.WorksheetColumnHeaders[2].HeaderPrefix);
                Assert.Equal("Sets", vm.WorksheetColumnHeaders[2].HeaderText);
                Assert.Equal(1, vm.WorksheetDataTable.Rows.Count);
            }
        }

        [Fact]
        public void UnreadableWorkbook_LeavesOnlySelectAllAndLogsAWarning()
        {
            var logger = new RecordingLogger();
            var vm = NewVM(logger);
            // The path does not exist, so reading the worksheet names fails.
            vm.ExcelFilePath = "/nonexistent/feeders.xlsx";

            Assert.Equal(new[] { "<Select All>" }, vm.WorksheetNames);
            Assert.Contains(logger.Entries, x => x.Contains("Could not read worksheet names"));
        }

        [Fact]
        public void SelectAll_PreviewsTheFirstWorksheet()
        {
            using (var workbook = new FeederWorkbook(Schedule))
            {
                var vm = NewVM();
                vm.ExcelFilePath = workbook.Path;
                // "<Select All>" is expected to preview the first worksheet, "Feeders".
                vm.CurrentWorksheetName = "<Select All>";
                Assert.Equal("Feeders", vm.WorksheetDataTable.TableName);
            }
        }
    }
}
