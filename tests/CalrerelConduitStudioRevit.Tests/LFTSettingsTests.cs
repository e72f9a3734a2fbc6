using System;
using System.Collections.Generic;
using System.IO;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Xunit;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// The settings file that LFTSettings writes and reads, in a folder the test sets.
    /// The settings are static, so the classes that set them share one collection and don't run
    /// at the same time.
    /// </summary>
    [Collection("Shared settings")]
    public class LFTSettingsTests : IDisposable
    {
        private readonly List<string> roots = new List<string>();

        public void Dispose()
        {
            foreach (string root in roots)
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Points Constants.SettingsFolder (read-only, so set by reflection), which LFTSettings
        /// uses, at a folder inside a new test folder, and returns the test folder. The file name joins with a Windows
        /// separator, so the file is searched in the whole test folder.
        /// </summary>
        private string UseNewSettingsFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "ConduitStudioTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            roots.Add(root);
            typeof(Constants).GetField("SettingsFolder").SetValue(null, Path.Combine(root, "Settings"));
            return root;
        }

        [Fact]
        public void GetSettings_ReadsBackWhatSaveSettingsWrote()
        {
            string root = UseNewSettingsFolder();
            LFTSettings.lftSettings = new LFTRibbonSettings
            {
                minLength = 1.5,
                maxLength = 20,
                isImperial = false,
                rounding = 0.0625m,
                dataParameters = new List<DataParameter> { new DataParameter { dataParameter = "Circuit", columnHeader = "Ckt", key = true } },
                bendOffsets = new List<BendOffset> { new BendOffset { familyType = "EMT", conduitSize = 0.0625, offset = 0.5 } },
                autoNumberOptions = new Models.AutoNumber { prefix = "C-", startingNumber = "007" }
            };

            LFTSettings.SaveSettings();
            Assert.Single(Directory.GetFiles(root, "*", SearchOption.AllDirectories));

            LFTSettings.lftSettings = new LFTRibbonSettings();
            LFTSettings.GetSettings();

            LFTRibbonSettings read = LFTSettings.lftSettings;
            Assert.Equal(1.5, read.minLength);
            Assert.Equal(20, read.maxLength);
            Assert.False(read.isImperial);
            Assert.Equal(0.0625m, read.rounding);
            Assert.Equal("Circuit", Assert.Single(read.dataParameters).dataParameter);
            Assert.True(read.dataParameters[0].key);
            Assert.Equal(0.5, Assert.Single(read.bendOffsets).offset);
            Assert.Equal("007", read.autoNumberOptions.startingNumber);
        }

        [Fact]
        public void GetSettings_WithoutFile_LoadsDefaults()
        {
            UseNewSettingsFolder();
            LFTSettings.lftSettings = new LFTRibbonSettings { minLength = 3 };

            LFTSettings.GetSettings();

            Assert.Equal(0.5, LFTSettings.lftSettings.minLength);
            Assert.Equal(10, LFTSettings.lftSettings.maxLength);
            Assert.True(LFTSettings.lftSettings.isImperial);
            Assert.Single(LFTSettings.lftSettings.bendLengths);
            Assert.NotNull(LFTSettings.lftSettings.bendOffsets);
            Assert.NotNull(LFTSettings.lftSettings.autoNumberOptions);
        }

        [Fact]
        public void GetSettings_FileWithoutLists_KeepsThemAndDropsEmptyBendOffsets()
        {
            string root = UseNewSettingsFolder();
            LFTSettings.SaveSettings();
            string file = Assert.Single(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
            File.WriteAllText(file, "{\"minLength\":2.0,\"bendOffsets\":[null]}");

            LFTSettings.GetSettings();

            Assert.Equal(2.0, LFTSettings.lftSettings.minLength);
            Assert.Empty(LFTSettings.lftSettings.bendOffsets);
            Assert.Empty(LFTSettings.lftSettings.bendLengths);
            Assert.NotNull(LFTSettings.lftSettings.autoNumberOptions);
        }

        /// <summary>
        /// The data path parameter is accepted only when the project has it (the check
        /// the settings window makes before it stores the name).
        /// </summary>
        [Fact]
        public void DataPathParameter_MustExistInTheProject()
        {
            RunModel model = new RunModel();
            Assert.True(Tools.ConduitTools.ParameterExists(model.Doc, "Feeder"));
            Assert.False(Tools.ConduitTools.ParameterExists(model.Doc, "Sheet Folder"));
        }

        /// <summary>
        /// The diagnostics package zips AppPaths.usingDir, where the log set up by
        /// DiagnosticsLog writes.
        /// </summary>
        [Fact]
        public void DiagnosticsLog_WritesTheLogIntoTheFolderThePackageZips()
        {
            string root = UseNewSettingsFolder();
            AppPaths.usingDir = Path.Combine(root, "Logs");
            try
            {
                DiagnosticsLog.InitializeFile();
                LFTRibbon.Logger.Info("diagnostics check");
                NLog.LogManager.Flush();
                Assert.Contains("diagnostics check", File.ReadAllText(Assert.Single(Directory.GetFiles(AppPaths.usingDir))));
            }
            finally
            {
                NLog.LogManager.Configuration = null;
            }
        }
    }
}
