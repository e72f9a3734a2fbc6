/*
 * Each test builds a fresh RunModel, whose constructor fills RunDataManager.RunData with one row
 * per run. It then sets the static RunDataManager fields that a request reads and sends the
 * request through RunModel.Request. Results are read back from the table rows, element parameters,
 * the UI selection and the dialogs recorded in TaskDialog.Shown. Those statics outlive a test, so
 * each test sets the values its request reads.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using UTL_Helper_v3;
using Xunit;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// The Data Manager's run table and the dock requests on it. PreprocessRunData
    /// names the dock (WPF), so the table is built by CollectRunData, which it calls.
    /// </summary>
    [Collection("Shared settings")]
    public class RunDataTests
    {
        [Fact]
        public void CollectRunData_OneRowPerRun_WithSizeDataLengthAngleAndBends()
        {
            RunModel model = new RunModel();

            // Two rows for five conduits: the bent run C1..C3 and the straight run C4 each get one
            // row.
            Assert.Equal(2, RunDataManager.RunData.Count);
            var bent = model.Row(model.BentRunId);
            Assert.Equal("P1-1", bent.ConduitParam01);
            Assert.Equal("F-100", bent.ConduitParam02);
            // The angle is the sum of the run's bends, 90 + 90 = 180.
            Assert.Equal(180, bent.Angle);
            Assert.Equal(2, bent.BendCount);
            Assert.False(string.IsNullOrEmpty(bent.ConduitSize));
            var straight = model.Row(model.StraightRunId);
            Assert.Equal("P1-2", straight.ConduitParam01);
            Assert.Equal(0, straight.BendCount);
            // RunModel sets the imperial unit system, so C4's 12 ft length comes out in feet and
            // inches.
            Assert.Equal("12'0\"", straight.RunLength);
        }

        [Fact]
        public void WriteToElements_WritesTheEditedValueToEveryElementOfTheRun()
        {
            RunModel model = new RunModel();
            // The handler takes the run, parameter and value from these three statics, so they
            // must be set before Request.
            RunDataManager.UpdateRunId = model.BentRunId;
            RunDataManager.UpdateParameterName = "Feeder";
            RunDataManager.UpdateParameterValue = "F-300";

            model.Request(LFTRequestHandler.RequestId.WriteToElements);

            List<Element> run = model.RunElements(model.BentRunId).Where(e => e.LookupParameter("Feeder") != null).ToList();
            // Five elements with a Feeder parameter: C1, E1, C2, E2 and C3.
            Assert.Equal(5, run.Count);
            Assert.All(run, e => Assert.Equal("F-300", model.Value(e, "Feeder")));
            // Conduits[3] is C4 in the straight run, so the write did not reach past the bent run.
            Assert.Equal("F-200", model.Value(model.Conduits[3], "Feeder"));
        }

        [Fact]
        public void WriteToElements_SkipsElementsCheckedOutByAnotherUser_AndSaysSo()
        {
            RunModel model = new RunModel();
            // C2 is checked out by someone else.
            model.Doc.IsWorkshared = true;
            RunDataManager.UpdateRunId = model.BentRunId;
            RunDataManager.UpdateParameterName = "Feeder";
            RunDataManager.UpdateParameterValue = "F-300";
            // Dialogs from earlier tests stay in TaskDialog.Shown, so only those after this count
            // are checked.
            int shown = TaskDialog.Shown.Count;

            model.Request(LFTRequestHandler.RequestId.WriteToElements);

            // C2 starts with no data, so it must still be empty; the ?? covers a missing string
            // value.
            Assert.Equal(string.Empty, model.Value(model.Conduits[1], "Feeder") ?? string.Empty);
            Assert.Equal("F-300", model.Value(model.Conduits[2], "Feeder"));
            Assert.Single(TaskDialog.Shown.Skip(shown), d => d.ToString().StartsWith("[Feedback]"));
        }

        [Fact]
        public void CheckRows_MarksTheRunsOfTheSelection_AndAddsAMissingRunWithItsData()
        {
            RunModel model = new RunModel();
            // Removing the straight run's row makes the request add it back when its conduit is
            // selected.
            RunDataManager.RunData.Remove(model.Row(model.StraightRunId));
            model.UiDoc.Selection.SetElementIds(new[] { model.Conduits[3].Id });

            model.Request(LFTRequestHandler.RequestId.CheckRows);

            Assert.False(model.Row(model.BentRunId).Selected);
            Assert.True(model.Row(model.StraightRunId).Selected);
            Assert.Equal("P1-2", model.Row(model.StraightRunId).ConduitParam01);
        }

        [Fact]
        public void CheckRowsWithBends_KeepsOnlyBentRuns_FromTheSelectionOrFromAllRuns()
        {
            RunModel model = new RunModel();
            // Nothing is selected yet, so every run is checked and only the bent one is kept.
            model.Request(LFTRequestHandler.RequestId.CheckRowsWithBends);
            Assert.Equal(new[] { model.BentRunId }, RunDataManager.RunData.Where(r => r.Selected).Select(r => r.RunId));

            // A selected run that is not in the table yet keeps its bends when it is added.
            RunDataManager.RunData.Clear();
            // C2 from the bent run and C4 from the straight run; only the bent run may end up
            // selected.
            model.UiDoc.Selection.SetElementIds(new[] { model.Conduits[1].Id, model.Conduits[3].Id });
            model.Request(LFTRequestHandler.RequestId.CheckRowsWithBends);
            Assert.Equal(new[] { model.BentRunId }, RunDataManager.RunData.Where(r => r.Selected).Select(r => r.RunId));
        }

        [Fact]
        public void LocateRun_SelectsTheRunsElements()
        {
            RunModel model = new RunModel();
            RunDataManager.SelectedRunIds = new List<int> { model.BentRunId };

            model.Request(LFTRequestHandler.RequestId.LocateRun);

            ICollection<ElementId> selected = model.UiDoc.Selection.GetElementIds();
            // Only curves and fittings are checked, since the run element itself is not expected
            // in the selection.
            Assert.All(model.RunElements(model.BentRunId).Where(e => e is MEPCurve || e is FamilyInstance), e => Assert.Contains(e.Id, selected));
            Assert.DoesNotContain(model.Conduits[3].Id, selected);
        }
    }
}
