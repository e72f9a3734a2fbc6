/*
 * Each test replaces the static settings through Settings, opens a model through ConduitModel.Open
 * and calls breakConduit through Break inside a started transaction. It then measures conduit
 * lengths, coupling positions and connector links. Statics that the split reads, reducedMaxLength,
 * touchedIds and LFTRibbon.Start, are set just for one test and put back in a finally block. This
 * is because the collection shares them with the other test classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using UTL_Helper_v3;
using Xunit;
using static Calrerel.ConduitStudio.Revit.Tests.ConduitModel;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// Splitting conduits into lengths. Every split command passes the licence check, a
    /// pick and the auto-number dialog (WPF) before it reaches breakConduit, so the tests start
    /// there and loop as subdivideByPick and subdivideBySelection do. bends-model.json is a run
    /// A (2 ft), 90° bend, B (1 ft), 90° bend, C (19 ft), bend radius 1 ft, data "F-1" on A only.
    /// </summary>
    [Collection("Shared settings")]
    public class SplitTests
    {
        /// <summary>
        /// This point lies on A's location line, so it finds A and also serves as a pick at the
        /// start of the run.
        /// </summary>
        private static readonly XYZ RunStart = new XYZ(0, 0, 10);

        /// <summary>
        /// Replaces the whole settings object with max 10 ft and min 0.5 ft, and carries Comments
        /// as the data column that couplings and run rows are checked for.
        /// </summary>
        private static void Settings(int maxBends = 0, double roundLengths = 0)
        {
            LFTSettings.lftSettings = new LFTRibbonSettings
            {
                maxLength = 10, minLength = 0.5, maxBends = maxBends, roundLengths = roundLengths,
                dataParameters = new List<DataParameter> { new DataParameter { dataParameter = "Comments" } }
            };
        }

        [Fact]
        public void SingleSplit_CutsAtMaxLength_KeepsTheNeighbourAndTheRunData()
        {
            Settings();
            Document doc = Open("bends-model.json");
            // C rises along x 3, y 3 from z 11 to z 30; z 20 is on it.
            Conduit c = ConduitAt(doc, new XYZ(3, 3, 20));
            // C's lower end (3, 3, 11) is joined to the second bend; that connector's first
            // reference gives the bend.
            FamilyInstance bend = (FamilyInstance)doc.GetElement(Tools.ConduitTools.GetConnectorAt(c, new XYZ(3, 3, 11)).AllRefs.Cast<Connector>().First().Owner.Id);
            ElementId next;
            Element coupling;
            using (Transaction transaction = new Transaction(doc, "Split"))
            {
                transaction.Start();
                // Picking C's top end measures 10 ft down from z 30 to a cut at z 20. C keeps the
                // upper 10 ft, and the new conduit gets the lower 9 ft beside the bend.
                next = Break(doc, c.Id, new XYZ(3, 3, 30), false, false, transaction, out coupling);
                transaction.Commit();
            }

            Conduit rest = (Conduit)doc.GetElement(next);
            Assert.Equal(10, Length(c), 6);
            Assert.Equal(9, Length(rest), 6);
            Assert.True(Joined(coupling, c) && Joined(coupling, rest) && Joined(bend, rest));
            Assert.Equal("F-1", coupling.LookupParameter("Comments").AsString());

            // What the command does last: the Data Manager rows of the touched runs are refreshed.
            bool start = LFTRibbon.Start;
            try
            {
                LFTRibbon.Start = true;
                RunDataManager.RunData.Clear();
                // The refresh rebuilds rows for the runs of these ids, both the kept conduit and
                // the new one.
                Tools.ConduitSubdivision.touchedIds = new List<ElementId> { c.Id, next };
                Call("refreshRunData", doc);
                ConduitRunData row = RunDataManager.RunData.Single(r => r.RunId == rest.RunId.IntegerValue);
                // The first data column is Comments, so A's "F-1" reaches the row; the two bends
                // are still counted.
                Assert.Equal("F-1", row.ConduitParam01);
                Assert.Equal(2, row.BendCount);
            }
            finally
            {
                LFTRibbon.Start = start;
            }
        }

        [Fact]
        public void SplitRun_CarriesTheLengthThroughTheBends()
        {
            Settings();
            Document doc = Open("bends-model.json");
            FollowRun(doc, ConduitAt(doc, RunStart).Id, RunStart, false);

            // A, both bends and B take 3 + π of the first 10 ft, so the first coupling is on C.
            double first = Couplings(doc).Min(f => Point(f).Z);
            Assert.Equal(11 + 10 - 3 - Math.PI, first, 4);
            // The run is 3 + π + 19 ≈ 25.14 ft. At 10 ft a piece that makes three pieces and two
            // couplings.
            Assert.Equal(2, Couplings(doc).Length);
            Assert.All(Conduits(doc), k => Assert.True(Length(k) <= 10 + 1e-9));
        }

        [Fact]
        public void SplitToFitting_StopsAtTheFitting()
        {
            Settings();
            Document doc = Open("bends-model.json");
            // With ignoreRun the loop stops at the first fitting, and A's 2 ft is under the limit,
            // so nothing is cut.
            FollowRun(doc, ConduitAt(doc, RunStart).Id, RunStart, true);

            Assert.Empty(Couplings(doc));
            Assert.Equal(19, Length(ConduitAt(doc, new XYZ(3, 3, 20))), 6);
        }

        /// <summary>
        /// parallel-model.json: P from x 0 and Q from x 0.3, both 25 ft, couplings 1.5" long. One
        /// pass of the aligned selection split, then the alignment from the first new coupling.
        /// </summary>
        [Fact]
        public void SplitMultipleAligned_LinesUpTheNewCouplings()
        {
            Settings();
            Document doc = Open("parallel-model.json");
            // P lies on y 0 and Q on y 1; the pick at y 0.5 sits between them at x 0.
            Conduit p = ConduitAt(doc, new XYZ(5, 0, 10)), q = ConduitAt(doc, new XYZ(5, 1, 10));
            XYZ pick = new XYZ(0, 0.5, 10);
            List<ElementId> couplings = new List<ElementId>();
            using (Transaction transaction = new Transaction(doc, "Split"))
            {
                transaction.Start();
                // checkLengths is passed as true, as in the aligned variants.
                Break(doc, p.Id, pick, false, true, transaction, out Element cp);
                Break(doc, q.Id, pick, false, true, transaction, out Element cq);
                couplings.Add(cp.Id);
                couplings.Add(cq.Id);
                transaction.Commit();
            }
            Assert.True((bool)Call("haveSameOrientation", doc, couplings));

            using (Transaction transaction = new Transaction(doc, "Align"))
            {
                transaction.Start();
                // The couplings are lined up with the first one, P's.
                Assert.True((bool)Call("alignToNearest", doc, couplings, Point(doc.GetElement(couplings[0]))));
                transaction.Commit();
            }

            // P's cut is at x 10, and its 1.5 in (0.125 ft) coupling centres at 10.0625. Q's
            // coupling moves there, so Q runs from x 0.3 to 10.0, 9.7 ft.
            Assert.Equal(10.0625, Point(doc.GetElement(couplings[1])).X, 6);
            Assert.Equal(9.7, Length(q), 6);
            Assert.True(Joined(doc.GetElement(couplings[1]), q) && Length(p) <= 10 + 1e-9);
        }

        [Fact]
        public void BreakConduit_LeavesAConduitWithinMaxLengthWhole()
        {
            Settings();
            // 30 ft is above P's 25 ft, so there is nothing to cut.
            LFTSettings.lftSettings.maxLength = 30;
            Document doc = Open("parallel-model.json");
            Conduit p = ConduitAt(doc, new XYZ(5, 0, 10));
            using (Transaction transaction = new Transaction(doc, "Split"))
            {
                transaction.Start();
                Assert.Null(Break(doc, p.Id, new XYZ(0, 0, 10), false, false, transaction, out Element coupling));
                Assert.Null(coupling);
                transaction.Commit();
            }
            Assert.Equal(25, Length(p), 6);
            Assert.Empty(Couplings(doc));
        }

        /// <summary>
        /// A 10.3 ft conduit: a cut at 10 would leave less than the minimum, so the cut moves back
        /// to leave it, rounded down to the 3" step (9.78 → 9.75); the aligned variants cut exactly.
        /// </summary>
        [Fact]
        public void BreakConduit_NearTheLimit_KeepsTheMinimumAndRoundsDown()
        {
            // 0.25 ft is the 3 in rounding step.
            Settings(roundLengths: 0.25);
            Document doc = Open("bends-model.json");
            Conduit a = ConduitAt(doc, RunStart);
            using (Transaction transaction = new Transaction(doc, "Split"))
            {
                transaction.Start();
                Conduit k = Conduit.Create(doc, a.GetTypeId(), new XYZ(0, 20, 10), new XYZ(10.3, 20, 10), a.LevelId);
                Conduit m = Conduit.Create(doc, a.GetTypeId(), new XYZ(0, 30, 10), new XYZ(10.3, 30, 10), a.LevelId);
                // k is cut to 9.75 and the rest is 0.55 (9.75 + 0.55 = 10.3), which keeps the rest
                // above the 0.5 ft minimum.
                Conduit rest = (Conduit)doc.GetElement(Break(doc, k.Id, new XYZ(0, 20, 10), false, false, transaction, out _));
                // With checkLengths true, m is left at 9.78 without rounding down.
                Break(doc, m.Id, new XYZ(0, 30, 10), false, true, transaction, out _);
                transaction.Commit();

                Assert.Equal(9.75, Length(k), 6);
                Assert.Equal(0.55, Length(rest), 6);
                Assert.Equal(9.78, Length(m), 6);
            }
        }

        [Fact]
        public void BreakConduit_WithMaxBendsReached_CutsBeforeTheNextBend()
        {
            // With one bend allowed, the first break may cross the first bend but not the second.
            Settings(maxBends: 1);
            Document doc = Open("bends-model.json");
            using (Transaction transaction = new Transaction(doc, "Split"))
            {
                transaction.Start();
                Break(doc, ConduitAt(doc, RunStart).Id, RunStart, false, false, transaction, out Element coupling);
                transaction.Commit();
                // A ends at x 2, the first bend ends at (3, 1, 10) and B reaches (3, 2, 10). So
                // (3, 1.5, 10) is on B, between the two bends.
                Assert.True(Point(coupling).IsAlmostEqualTo(new XYZ(3, 1.5, 10)));
            }
            Assert.Equal(19, Length(ConduitAt(doc, new XYZ(3, 3, 20))), 6);
        }

        /// <summary>
        /// A retry of the aligned variants runs the pass again with a limit one minimum shorter.
        /// </summary>
        [Fact]
        public void BreakConduit_OnARetry_UsesTheShorterLimit()
        {
            Settings();
            Document doc = Open("parallel-model.json");
            Conduit p = ConduitAt(doc, new XYZ(5, 0, 10));
            // 9.5 is the 10 ft maximum less one 0.5 ft minimum; it is reset to 0 afterwards
            // because the field is static.
            Tools.ConduitSubdivision.reducedMaxLength = 9.5;
            try
            {
                using (Transaction transaction = new Transaction(doc, "Split"))
                {
                    transaction.Start();
                    Break(doc, p.Id, new XYZ(0, 0, 10), false, true, transaction, out _);
                    transaction.Commit();
                }
            }
            finally
            {
                Tools.ConduitSubdivision.reducedMaxLength = 0;
            }
            Assert.Equal(9.5, Length(p), 6);
        }

        [Fact]
        public void BreakConduit_OnAnElementOfAnotherCategory_ChangesNothing()
        {
            Settings();
            Document doc = Open("bends-model.json");
            Level level = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().First();
            // Every non-type element is counted before and after the break, so any element added
            // or removed would show.
            int count = new FilteredElementCollector(doc).WhereElementIsNotElementType().Count();
            using (Transaction transaction = new Transaction(doc, "Split"))
            {
                transaction.Start();
                Assert.Null(Break(doc, level.Id, RunStart, false, false, transaction, out Element coupling));
                Assert.Null(coupling);
                transaction.Commit();
            }
            Assert.Equal(count, new FilteredElementCollector(doc).WhereElementIsNotElementType().Count());
        }
    }
}
