using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.ConduitStudio.Revit.Helpers;
using Xunit;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// Auto numbering. The ribbon command and the dock first show the auto
    /// number window (WPF); the tests start at what they call next.
    /// </summary>
    [Collection("Shared settings")]
    public class AutoNumberTests
    {
        private static RunModel Model(string prefix, string start)
        {
            RunModel model = new RunModel();
            LFTSettings.lftSettings.autoNumberOptions = new Models.AutoNumber { prefix = prefix, startingNumber = start, targetParameter = "Run Number" };
            return model;
        }

        private static IEnumerable<string> Numbers(RunModel model, int runId)
        {
            return model.RunElements(runId).Where(e => e.LookupParameter("Run Number") != null).Select(e => model.Value(e, "Run Number")).Distinct();
        }

        [Fact]
        public void ByPick_NumbersEachPickedRun_WithItsPrefixTokens_UntilEscape()
        {
            RunModel model = Model("C-[Circuit]-", "07");
            // What the Auto Number command keeps before it starts; numbering needs a workshared model.
            AutoNumber.rvtDoc = model.Doc;
            model.Doc.IsWorkshared = true;
            model.UiDoc.Selection.EnqueuePick(model.Conduits[0].Id);
            model.UiDoc.Selection.EnqueuePick(model.Conduits[3].Id);

            AutoNumberCommand.InitiateAutoNumberConduit(model.UiApp);

            Assert.Equal(new[] { "C-P1-1-07" }, Numbers(model, model.BentRunId));
            Assert.Equal(new[] { "C-P1-2-08" }, Numbers(model, model.StraightRunId));
            // The leading zero is kept and the count goes on from there next time.
            Assert.Equal("09", LFTSettings.lftSettings.autoNumberOptions.startingNumber);
        }

        [Fact]
        public void ByPick_APickedFittingTakesTheNumberItself()
        {
            RunModel model = Model("E-", "1");
            AutoNumber.rvtDoc = model.Doc;
            model.Doc.IsWorkshared = true;
            Element bend = model.RunElements(model.BentRunId).First(e => e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting);
            model.UiDoc.Selection.EnqueuePick(bend.Id);
            // With Ctrl held the run remarks are refreshed too; a fitting has no run of its own.
            bool control = LFTRibbon.controlPressed;
            LFTRibbon.controlPressed = true;
            try
            {
                AutoNumberCommand.InitiateAutoNumberConduit(model.UiApp);
            }
            finally
            {
                LFTRibbon.controlPressed = control;
            }

            Assert.Equal("E-1", model.Value(bend, "Run Number"));
            Assert.Equal("", model.Value(model.Conduits[0], "Run Number"));
            Assert.Equal("2", LFTSettings.lftSettings.autoNumberOptions.startingNumber);
        }

        [Fact]
        public void DataManager_NumbersTheSelectedRowsInTheirOrder()
        {
            RunModel model = Model("N-[Circuit]-[Missing]", "1");
            AutoNumberCommand.runsWithinWorkset = new List<Models.ConduitRunData> { model.Row(model.StraightRunId), model.Row(model.BentRunId) };

            model.Request(LFTRequestHandler.RequestId.AutoNumberDataManager);

            // A token with no parameter behind it stays as written.
            Assert.Equal(new[] { "N-P1-2-[Missing]1" }, Numbers(model, model.StraightRunId));
            Assert.Equal(new[] { "N-P1-1-[Missing]2" }, Numbers(model, model.BentRunId));
            Assert.Equal("3", LFTSettings.lftSettings.autoNumberOptions.startingNumber);
        }
    }
}
