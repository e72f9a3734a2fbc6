/*
 * Tests that run data spreads along connected elements in two ways. The first test calls
 * RunDataManager's collect, read and write steps explicitly inside one transaction. The second
 * relies on ParameterUpdater reacting to a Feeder edit. Each test builds a fresh RunModel, but the
 * second flips the shared AutoSyncRunData setting, so the class sits in the shared settings
 * collection and does not run in parallel with other tests in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.ConduitStudio.Revit.Helpers;
using UTL_Helper_v3;
using Xunit;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// Run data copied along connected elements. The Sync commands run it in
    /// the progress window (WPF), which calls the three RunDataManager steps the test calls; the
    /// updater runs them itself when a data parameter changes.
    /// </summary>
    [Collection("Shared settings")]
    public class SyncTests
    {
        [Fact]
        public void SyncSelection_CopiesTheChainsDataToEveryConnectedElement_ButNotTheIdentifier()
        {
            RunModel model = new RunModel();
            Element first = model.Conduits[0];

            using (Transaction transaction = new Transaction(model.Doc, "Sync Selection"))
            {
                transaction.Start();
                // The chain is collected from the first conduit, its configurable values are read
                // from that chain, and those values are written back over the same chain.
                List<ElementId> chain = RunDataManager.CollectConnectedElements(model.Doc, first);
                RunDataManager.UpdateParameterValues(model.Doc, chain, RunDataManager.GetConfigurableParameterValues(model.Doc, chain, false));
                transaction.Commit();
            }

            // Only elements carrying a Feeder parameter are checked, so fittings without one don't
            // fail the All assertion.
            List<Element> run = model.RunElements(model.BentRunId).Where(e => e.LookupParameter("Feeder") != null).ToList();
            Assert.All(run, e => Assert.Equal("F-100", model.Value(e, "Feeder")));
            // Circuit must stay empty on the third conduit even though it is part of the chain; a
            // null string reads as empty here.
            Assert.Equal(string.Empty, model.Value(model.Conduits[2], "Circuit") ?? string.Empty);
            // Conduits[3] lies outside the bent run, so its own feeder F-200 is left as it was.
            Assert.Equal("F-200", model.Value(model.Conduits[3], "Feeder"));
        }

        [Fact]
        public void ParameterUpdater_PropagatesAChangedDataParameterAlongTheChain_OnlyWhenAutoSyncIsOn()
        {
            RunModel model = new RunModel();
            LFTSettings.lftSettings.AutoSyncRunData = true;
            ParameterUpdater updater = new ParameterUpdater(model.Doc, new AddInId(Guid.NewGuid()));
            try
            {
                // The edit commits its own transaction, and the updater's changes to the rest of
                // the chain are visible straight after that commit.
                SetFeeder(model, model.Conduits[2], "F-400");
                Assert.All(model.RunElements(model.BentRunId).Where(e => e.LookupParameter("Feeder") != null), e => Assert.Equal("F-400", model.Value(e, "Feeder")));

                LFTSettings.lftSettings.AutoSyncRunData = false;
                // With the setting off and the triggers removed, the next edit stays on
                // Conduits[2], so Conduits[0] keeps F-400.
                updater.UnregisterTriggers();
                SetFeeder(model, model.Conduits[2], "F-500");
                Assert.Equal("F-400", model.Value(model.Conduits[0], "Feeder"));
            }
            finally
            {
                // The updater is unregistered from the document even when an assertion fails, so
                // it is not left registered after the test.
                UpdaterRegistry.UnregisterUpdater(updater.GetUpdaterId(), model.Doc);
            }
        }

        private static void SetFeeder(RunModel model, Element element, string value)
        {
            using (Transaction transaction = new Transaction(model.Doc, "Edit"))
            {
                transaction.Start();
                element.LookupParameter("Feeder").Set(value);
                transaction.Commit();
            }
        }
    }
}
