using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Calrerel.ConduitStudio.Revit.Tools;
using UTL_Helper_v3;
using Xunit;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// Spreadsheets read into the runs and the feeder schedule. The file
    /// dialogs, the settings window and the progress window are WPF or WinForms; the tests call
    /// what they call, on CSV files (the .xls/.xlsx reader shows errors in a WPF message box, so
    /// it cannot run here).
    /// </summary>
    [Collection("Shared settings")]
    public class FeederScheduleTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "feeder-" + Guid.NewGuid().ToString("N") + ".csv");

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void Import_WritesEachRowIntoTheRunsMatchedOnTheKeyColumn()
        {
            RunModel model = new RunModel();
            // The column header differs from the parameter it stands for.
            LFTSettings.lftSettings.dataParameters[1].columnHeader = "Feeder No";
            File.WriteAllText(file, "Circuit,Feeder No\r\np1-2,F-900\r\nP9-9,F-999\r\n");
            DataTable table = ConduitTools.ReadTable(file);
            List<DataColumn> keys = new List<DataColumn> { table.Columns["Circuit"] };

            // What the progress window does for "Import Excel", inside the import's transaction.
            using (Transaction transaction = new Transaction(model.Doc, "Update Parameter Values"))
            {
                transaction.Start();
                foreach (DataRow row in table.Rows)
                {
                    RunDataManager.ApplySpreadsheetRow(model.UiApp, table, row, keys, new List<string> { "Circuit" }, false, 0, false);
                }
                transaction.Commit();
            }

            // The key is matched without regard to case; unmatched rows change nothing.
            Assert.All(model.RunElements(model.StraightRunId).Where(e => e.LookupParameter("Feeder") != null), e => Assert.Equal("F-900", model.Value(e, "Feeder")));
            Assert.Equal("F-900", model.Row(model.StraightRunId).ConduitParam02);
            Assert.Equal("F-100", model.Value(model.Conduits[0], "Feeder"));
        }

        [Fact]
        public void FeederSchedule_IsStoredInTheDocument_AndClearedFromIt()
        {
            RunModel model = new RunModel();
            FeederScheduleStorage.Save(model.Doc, new FeederSchedule { FilePath = file, HeaderRow = 1, FeederRules = { new FeederRule { DataManagerColumn = "Feeder", FeederScheduleColumn = "Feeder", Export = true } } });

            FeederSchedule stored = FeederScheduleStorage.Load(model.Doc);
            Assert.Equal(file, stored.FilePath);
            Assert.Equal(1, stored.HeaderRow);
            Assert.True(Assert.Single(stored.FeederRules).Export);

            FeederScheduleStorage.Save(model.Doc, null);
            Assert.Null(FeederScheduleStorage.Load(model.Doc));
        }

        [Fact]
        public void FeederSync_WritesTheRunsDataAndTotalsBackIntoTheSchedule()
        {
            RunModel model = new RunModel();
            File.WriteAllText(file, "Circuit,Feeder,Length\r\nP1-1,,\r\nP1-2,F-OLD,\r\n");
            RunDataManager.CurrentFeederSchedule = new FeederSchedule
            {
                FilePath = file,
                HeaderRow = 1,
                FeederRules =
                {
                    new FeederRule { DataManagerColumn = "Feeder", FeederScheduleColumn = "Feeder", Export = true },
                    new FeederRule { DataManagerColumn = "Conduit Length (INT)", FeederScheduleColumn = "Length", Export = true }
                }
            };

            List<FeederUpdate> updates = RunDataManager.GetFeederUpdates(model.UiApp, file, 1);
            // ReleaseObject names WPF (its error message box), so under Mono it fails to compile
            // once the workbook has been saved and Excel has quit.
            Exception release = Record.Exception(() => ConduitTools.WriteUpdates(file, updates));
            Assert.True(release == null || release.Message.Contains("PresentationFramework"), release?.ToString());

            Assert.Equal(new[] { "Circuit,Feeder,Length", "P1-1,F-100,22.5", "P1-2,F-200,12" }, File.ReadAllLines(file));
        }

        [Fact]
        public void FeederSync_WithNoHeaderRowGiven_FindsTheHeaderBelowATitleRow()
        {
            RunModel model = new RunModel();
            // Table row 0 is the title line, the header is on sheet row 2 and the data below it.
            File.WriteAllText(file, "Feeder Schedule,Rev A,2026\r\nCircuit,Feeder,Length\r\nP1-1,,\r\nP1-2,F-OLD,\r\n");
            RunDataManager.CurrentFeederSchedule = new FeederSchedule
            {
                FilePath = file,
                FeederRules = { new FeederRule { DataManagerColumn = "Feeder", FeederScheduleColumn = "Feeder", Export = true } }
            };

            List<FeederUpdate> updates = RunDataManager.GetFeederUpdates(model.UiApp, file, 0);

            Assert.Equal(new[] { "2,1,F-100", "3,1,F-200" }, updates.Select(u => u.rowIndex + "," + u.columnIndex + "," + u.newValue));
        }
    }
}
