using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Calrerel.ConduitStudio.Revit.Helpers;
using UTL_Helper_v3;
using Xunit;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// Bend sheets. ExportBendSheets asks for the folder in a dialog, then checks the
    /// identifiers and builds and writes one sheet per run; the test does those steps.
    /// </summary>
    [Collection("Shared settings")]
    public class BendSheetTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ConduitStudioTests", Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(folder, true);
            foreach (string file in Sheets())
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The sheets written for the folder: its path joins the file name with a Windows
        /// separator, so without MONO_IOMAP they land beside it.
        /// </summary>
        private string[] Sheets()
        {
            return Directory.GetFiles(Path.GetDirectoryName(folder), "*.txt", SearchOption.AllDirectories).Where(f => f.Contains(Path.GetFileName(folder))).ToArray();
        }

        private static void Call(string name, params object[] args)
        {
            typeof(RunDataManager).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void BendSheet_ListsTheRunsBends_AndNamesTheMatchingProfile()
        {
            RunModel model = new RunModel();
            // The bend profiles OnStartup loads.
            typeof(LFTRibbon).GetMethod("SetBendProfiles", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new LFTRibbon(), null);
            Directory.CreateDirectory(folder);
            RunDataManager.SelectedRunIds = new List<int> { model.BentRunId };
            // The data path parameter receives the folder of the run's sheet.
            LFTSettings.lftSettings.sheetMapPath = "Run Number";

            Assert.True(RunDataManager.IdentifiersPresent(model.Doc, out string missing));
            RunDataManager.BendSheets = new List<Models.BendSheet>();
            Call("CreateBendSheet", model.Doc, folder, model.BentRunId);
            Call("WriteBendSheets");

            // The sheet is named after the run's identifier.
            string file = Assert.Single(Sheets());
            Assert.EndsWith("P1-1.txt", file);
            string sheet = File.ReadAllText(file);
            Assert.Contains("[NAME] P1-1", sheet);
            // Bend, distance along the run, rotation from the first bend's plane, angle.
            Assert.Contains("[BEND #1]5'7 1/2\",0,90", sheet);
            Assert.Contains("[BEND #2]13'5 5/8\",90,90", sheet);
            // "0,90," is the EMT profile's rotations.
            Assert.Contains("[ASSEMBLY NAME] " + calreRelServer.Strings.EMT_Bend_Profile_3777, sheet);
            Assert.Contains("THIS BEND SHEET IS VALID", sheet);
            Assert.Equal(folder, model.Value(model.Conduits[1], "Run Number"));
        }
    }
}
