/*
 * Tests the shared parameter code against models loaded through TestModel.
 * ElementParameterUpdateManager queues writes for each element and parameter and then runs them as
 * one batch. ParameterHelper reads, compares and sets values according to each parameter's storage
 * type. Each test picks conduits by a point their line passes through, then commits the build
 * transaction before the code under test runs. The manager is reached through a single Instance,
 * so its queue is shared by every test that uses it.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Revit.Common;
using Xunit;
using UpdateResult = Calrerel.Revit.Common.ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult;

namespace Calrerel.Revit.MepSystems.Model.Tests
{
    public class CommonTests
    {
        // Writes queued for two conduits go in together; the one checked out by another user, and a
        // value that does not parse, are reported and left as they were.
        [Fact]
        public void ElementParameterUpdateManager_CommitsQueuedWrites_AndReportsWhatItCouldNotWrite()
        {
            var m = new TestModel("parameters-model.json");
            Element mine = m.At(BuiltInCategory.OST_Conduit, 5, 0), theirs = m.At(BuiltInCategory.OST_Conduit, 5, 5), odd = m.At(BuiltInCategory.OST_Conduit, 5, 9);
            Document doc = m.Commit();
            // Worksharing is switched on so that the conduit checked out by another user is
            // refused.
            doc.IsWorkshared = true;
            int commits = 0;
            // Counts DocumentChanged events; the expected single event shows the successful writes
            // land as one change.
            doc.Application.DocumentChanged += (s, e) => commits++;

            var manager = ElementParameterUpdateManager.Instance;
            manager.AddUpdateData(mine, mine.LookupParameter("Run ID"), "R-1");
            manager.AddUpdateData(mine, mine.LookupParameter("Wire Count"), 4.0);
            manager.AddUpdateData(theirs, theirs.LookupParameter("Run ID"), "R-2");
            // The text "four", queued for a numeric parameter, is the value that does not parse.
            manager.AddUpdateData(odd, odd.LookupParameter("Wire Count"), "four");
            // The build transaction is already committed, so no transaction is open and the call
            // applies the queue itself, with no preprocessor.
            var result = manager.ExecuteElementUpdates(doc, null);

            Assert.Equal(UpdateResult.PartialSuccess, result.Result);
            // Failures come back in queue order, and the parse failure is listed alongside the
            // checkout failure.
            Assert.Equal(new[] { theirs.Id, odd.Id }, result.WorksharingElementFailures.Select(e => e.Id));
            Assert.Equal("R-1", mine.LookupParameter("Run ID").AsString());
            // The 4.0 queued as a double reads back as the integer 4.
            Assert.Equal(4, mine.LookupParameter("Wire Count").AsInteger());
            Assert.Null(theirs.LookupParameter("Run ID").AsString());
            // The failed write leaves odd with the 2 it already held.
            Assert.Equal(2, odd.LookupParameter("Wire Count").AsInteger());
            Assert.Equal(1, commits);
            // A second run with nothing new queued succeeds, so the shared queue is emptied by
            // executing it.
            Assert.Equal(UpdateResult.Success, manager.ExecuteElementUpdates(doc, null).Result);
        }

        // Inside the caller's transaction the writes wait for it: rolling it back undoes them.
        [Fact]
        public void ElementParameterUpdateManager_InsideOpenTransaction_RollsBackWithIt()
        {
            var m = new TestModel("parameters-model.json");
            Element conduit = m.At(BuiltInCategory.OST_Conduit, 5, 0);
            Parameter runId = conduit.LookupParameter("Run ID");
            Document doc = m.Commit();

            using (var t = new Transaction(doc, "caller"))
            {
                // The preprocessor is attached before Start and is then handed to the manager, so
                // the manager works inside this transaction.
                var preprocessor = WorkSharingFailuresPreprocessor.ApplyToTransaction(t);
                t.Start();
                ElementParameterUpdateManager.Instance.AddUpdateData(conduit, runId, "R-9");
                Assert.Equal(UpdateResult.Success, ElementParameterUpdateManager.Instance.ExecuteElementUpdates(doc, preprocessor).Result);
                // The write is visible at once, before the caller has committed anything.
                Assert.Equal("R-9", runId.AsString());
                t.RollBack();
            }
            // Rolling back t removed R-9, leaving Run ID null again.
            Assert.Null(runId.AsString());
        }

        // Values read and compare by storage type; text that is not a value of the type neither
        // compares equal nor is written.
        [Fact]
        public void ParameterHelper_ReadsAndComparesByStorageType()
        {
            var m = new TestModel("parameters-model.json");
            Element conduit = m.At(BuiltInCategory.OST_Conduit, 5, 20);
            m.Commit();

            // Count holds an integer, and it is read back as the text "3".
            Assert.True(ParameterHelper.LookupParameterValue(conduit, "Count", out string count));
            Assert.Equal("3", count);
            // Panel holds an element id, which reads back as that id's integer value in text form.
            Assert.Equal(m.Level.Id.IntegerValue.ToString(), ParameterHelper.LookupParameter(conduit, "Panel").GetParameterValue());
            Assert.True(ParameterHelper.LookupParameterValueAsDouble(conduit, "Tension", out double tension) && tension == 12.5);
            // Label's text is not an integer, so the lookup reports false.
            Assert.False(ParameterHelper.LookupParameterValueAsInteger(conduit, "Label", out int notANumber));
            // An absent parameter makes the lookup return false.
            Assert.False(ParameterHelper.LookupParameterValue(conduit, "Missing", out string missing));

            Assert.True(ParameterHelper.CompareParameterValues(ParameterHelper.LookupParameter(conduit, "Count"), "3"));
            Assert.True(ParameterHelper.CompareParameterValues(ParameterHelper.LookupParameter(conduit, "Tension"), 12.5));
            // Text compared with a double parameter is parsed first, so "12.5" equals the stored
            // 12.5.
            Assert.True(ParameterHelper.CompareParameterValues(ParameterHelper.LookupParameter(conduit, "Tension"), "12.5"));
            Assert.False(ParameterHelper.CompareParameterValues(ParameterHelper.LookupParameter(conduit, "Label"), "P-2"));
            // "three" is not an integer, so the comparison fails rather than throwing.
            Assert.False(ParameterHelper.CompareParameterValues(ParameterHelper.LookupParameter(conduit, "Count"), "three"));

            using (var t = new Transaction(m.Doc, "set"))
            {
                t.Start();
                // Setting needs an open transaction; text that does not parse for the storage type
                // returns false and writes nothing.
                Assert.False(ParameterHelper.LookupParameter(conduit, "Count").SetParameterValue("three"));
                Assert.True(ParameterHelper.LookupParameter(conduit, "Tension").SetParameterValue("7.25"));
                t.Commit();
            }
            // Count keeps its 3 after the refused set, while Tension took 7.25 parsed from text.
            Assert.Equal(3, conduit.LookupParameter("Count").AsInteger());
            Assert.Equal(7.25, conduit.LookupParameter("Tension").AsDouble());
        }
    }
}
