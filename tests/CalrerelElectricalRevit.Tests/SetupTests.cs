/*
 * Exercises the add-in's Setup settings object: saving and reloading what a user picked, loading
 * wire databases from the wire database folder, defaults when no setup file exists, falling back
 * from unreadable numbers, keeping a single default feeder configuration, and matching setup
 * parameters by id or name. Every test that builds a Setup first creates a TestFolder. It points
 * the static Setup.SettingsFolder at a fresh temporary directory, so setup files and the wire
 * database folder land there. On dispose it clears Setup.Instance, so no test sees another's
 * settings.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical;
using Calrerel.MepSystems.FeederSchedule;
using Xunit;

namespace Calrerel.Electrical.Revit.Tests
{
    /// <summary>
    /// StartTests and UnitsAndLoggingTests join this xUnit collection too, so none of them run in
    /// parallel while they change the static Setup state.
    /// </summary>
    [Collection("Settings folder")]
    public class SetupTests
    {
        [Fact]
        public void SetupSavedAndLoadedBackWithCollectionsAndConfigurations()
        {
            using (var folder = new TestFolder())
            {
                // The document's path lies inside the temporary folder, so the Setup built from it
                // reads and writes its files under the same folder.
                var document = TestModelFile.Empty(pathName: folder.File("Plant.rvt"));
                var setup = new Setup(document);
                // SelectedParameters and SelectedParametersRunId are separate lists; the reloaded
                // AllCleanUpParameters is expected to join them in that order, but
                // SelectedParameters alone keeps only "Circuit Number".
                setup.SelectedParameters.Add(new SetupParameter("Circuit Number", "-1140078"));
                setup.SelectedParametersRunId.Add(new SetupParameter("Run ID", "0b5a1c2d-3e4f-4a5b-8c6d-7e8f9a0b1c2d"));
                // IsDefault marks the configuration that GetDefaultFeederConfiguration is expected
                // to return after the reload.
                var feeders = new ExcelImportConfiguration { Name = "Feeders", ExcelTemplateFilePath = folder.File("feeders.xlsx"), IsDefault = true };
                // The mapping's nested Target column index is checked after the reload, so the
                // whole mapping must survive Save, not just the configuration's name.
                feeders.WorksheetMap.RunIDMapping = new Mapping("Run ID", "RunID") { ParameterName = "Run ID", Target = new ColumnHeader { ColumnIndex = 3 } };
                setup.FeederConfigurations.Add(feeders);
                // After the reload a configuration named Setup.NewConfigurationName is expected
                // before "Panels", so a fresh Setup already holds one and added ones follow it.
                setup.PanelConfigurations.Add(new Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration { Name = "Panels" });
                setup.SpacingSettings["EMT"] = new SpacingMatrixVM { ConduitType = "EMT" };
                setup.SpacingSettings["EMT"].SpacingData.Add(new SpacingDataVM { DiameterDouble = 1.0 / 12, MinimumHorizontalSpacing = 2, MinimumVerticalSpacing = 3 });
                // CoefficientOfFriction is kept as text; the reloaded CoefficientOfFrictionValue
                // must parse it to 0.5.
                setup.CoefficientOfFriction = "0.5";
                // Save has to run before the second Setup is built for the same document, because
                // that instance is expected to read back what was written here.
                setup.Save();

                var loaded = new Setup(document);

                Assert.Equal(new[] { "Circuit Number" }, loaded.SelectedParameters.Select(x => x.Name));
                Assert.Equal(new[] { "Circuit Number", "Run ID" }, loaded.AllCleanUpParameters.Select(x => x.Name));
                Assert.Equal("Feeders", loaded.GetDefaultFeederConfiguration().Name);
                Assert.Equal(folder.File("feeders.xlsx"), loaded.GetDefaultFeederConfiguration().ExcelTemplateFilePath);
                Assert.Equal("Run ID", loaded.GetDefaultFeederConfiguration().WorksheetMap.RunIDMapping.ParameterName);
                Assert.Equal(3, loaded.GetDefaultFeederConfiguration().WorksheetMap.RunIDMapping.Target.ColumnIndex);
                Assert.Equal(new[] { Setup.NewConfigurationName, "Panels" }, loaded.PanelConfigurations.Select(x => x.Name));
                Assert.Equal(2, loaded.SpacingSettings["EMT"].SpacingData.Single().MinimumHorizontalSpacing);
                Assert.Equal(0.5, loaded.CoefficientOfFrictionValue);
            }
        }

        [Fact]
        public void WireDatabaseFolderIsReadByLoadWireDatabases()
        {
            using (var folder = new TestFolder())
            {
                // LoadWireDatabases reads the folder from Setup.Instance, so the instance is set
                // before the folder is created and filled.
                Setup.Instance = new Setup(TestModelFile.Empty());
                Directory.CreateDirectory(Setup.Instance.WireDatabasePath);
                // The embedded default workbook is copied in as "Site Wires.xlsx", so the loaded
                // site database should hold as many records as the built-in default one.
                using (var resource = typeof(WireDatabase).Assembly.GetManifestResourceStream("Calrerel.MepSystems.Electrical.WireDatabase.xlsx"))
                using (var file = File.Create(Path.Combine(Setup.Instance.WireDatabasePath, "Site Wires.xlsx")))
                {
                    resource.CopyTo(file);
                }

                ElectricalApplication.LoadWireDatabases();

                // The built-in default database comes first, then each workbook in the folder
                // under its file name without the extension.
                Assert.Equal(new[] { WireDatabase.WireWorksDatabaseName, "Site Wires" }, WireDatabase.GlobalWireDatabases.Select(x => x.Name));
                Assert.NotEmpty(WireDatabase.GlobalWireDatabases[1].WireRecords);
                Assert.Equal(WireDatabase.GlobalWireDatabases[0].WireRecords.Count, WireDatabase.GlobalWireDatabases[1].WireRecords.Count);
            }
        }

        [Fact]
        public void MissingWireDatabaseFolderLeavesOnlyTheDefaultDatabase()
        {
            using (var folder = new TestFolder())
            {
                Setup.Instance = new Setup(TestModelFile.Empty());
                // A path that is never created; loading is expected to leave the default database
                // alone in the list rather than fail.
                Setup.Instance.WireDatabasePath = folder.File("no such folder");

                ElectricalApplication.LoadWireDatabases();

                Assert.Equal(new[] { WireDatabase.WireWorksDatabaseName }, WireDatabase.GlobalWireDatabases.Select(x => x.Name));
            }
        }

        [Fact]
        public void MissingSetupFileGivesDefaultsAndIsWrittenForTheDocument()
        {
            using (var folder = new TestFolder())
            {
                // TestModelFile.Empty gives an unsaved document with an empty path, so the setup
                // file name falls back to Default.setup in the settings folder, and the
                // constructor is expected to write that file.
                var setup = new Setup(TestModelFile.Empty());

                Assert.Equal(folder.File("Default.setup"), setup.DataSetupFilename);
                Assert.True(File.Exists(setup.DataSetupFilename));
                Assert.Equal("45", setup.DefaultOffsetAngle);
                Assert.Equal(Setup.NewConfigurationName, setup.GetDefaultFeederConfiguration().Name);
            }
        }

        [Fact]
        public void MissingSetupFileChosenByTheUserKeepsTheValues()
        {
            using (var folder = new TestFolder())
            {
                var setup = new Setup(TestModelFile.Empty());
                setup.SafetyFactor = "75";
                setup.DataSetupFilename = folder.File("Moved.setup");

                // Unlike the constructor, a non-global Load of a missing file is expected to keep
                // the values already set and not create the file.
                setup.Load(isGlobalLoad: false);

                Assert.Equal("75", setup.SafetyFactor);
                Assert.False(File.Exists(folder.File("Moved.setup")));
            }
        }

        [Fact]
        public void BadNumbersFallBackToTheDefaults()
        {
            using (var folder = new TestFolder())
            {
                var setup = new Setup(TestModelFile.Empty());
                // The text uses a comma and trailing words, yet 0.35 is expected; the empty bend
                // angle is expected to give the default 360.
                setup.CoefficientOfFriction = "0,35 approx";
                setup.MaximumTotalBendAngle = "";

                Assert.Equal(0.35, setup.CoefficientOfFrictionValue);
                Assert.Equal(360, setup.MaximumTotalBendAngleValue);
            }
        }

        [Fact]
        public void DefaultFeederConfigurationIsTheOnlyDefault()
        {
            using (var folder = new TestFolder())
            {
                var setup = new Setup(TestModelFile.Empty());
                var first = new ExcelImportConfiguration { Name = "First", IsDefault = true };
                var second = new ExcelImportConfiguration { Name = "Second" };
                setup.FeederConfigurations.Add(first);
                setup.FeederConfigurations.Add(second);

                // Making the second configuration the default clears the first one's flag; the
                // null call afterwards is expected to leave the second one as the default.
                setup.SetDefaultFeederConfiguration(second);
                setup.SetDefaultFeederConfiguration(null);

                Assert.Same(second, setup.GetDefaultFeederConfiguration());
                Assert.False(first.IsDefault);
            }
        }

        [Fact]
        public void ParameterCollectionsMatchByIdOrByName()
        {
            // Two entries share the name "From" with ids 11 and 12; "To" has id 13.
            var collection = new ObservableCollection<SetupParameter> { new SetupParameter("From", "11"), new SetupParameter("From", "12"), new SetupParameter("To", "13") };

            // Contains matches on the id: id 12 is found even though the name differs.
            Assert.True(Setup.SetupParameterCollectionContains(collection, new SetupParameter("Other name", "12")));
            // A matching name alone is not enough for Contains, but the call below removes both
            // "From" entries by name although none has id 99.
            Assert.False(Setup.SetupParameterCollectionContains(collection, new SetupParameter("From", "99")));
            Setup.SetupParameterCollectionRemoveNameMatching(collection, new SetupParameter("From", "99"));
            Assert.Equal(new[] { "To" }, collection.Select(x => x.Name));
        }
    }
}
