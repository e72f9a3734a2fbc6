/*
 * Tests the MEP system model: the connectable factories and the branch collection they fill,
 * system-graph tracing through elbows, the conduit filter, and ElementLocation snapshots. Each
 * test gets its elements from a TestModel, either by creating conduits and elbows directly or by
 * finding preset elements in branches-model.json by category and point. It commits the model, then
 * calls the factories, SystemGraphHelper.GetSystemGraphs or the filter, and checks unique ids,
 * lengths, bend angles and vectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.MepSystems.Model;
using Calrerel.Revit.MepSystems.Filters;
using Xunit;

namespace Calrerel.Revit.MepSystems.Model.Tests
{
    public class ConnectableTests
    {
        /// <summary>
        /// A graph configuration with only the conduit factory; its other slots are null, so only
        /// conduits start or join runs.
        /// </summary>
        private static SystemGraphConfiguration ConduitsOnly() =>
            new SystemGraphConfiguration(null, new ConduitConnectableFactory(), null, null, null);

        // Straight pieces become connectables; tees and taps are kept aside as branches.
        [Fact]
        public void Factories_ReturnStraightPieces_AndKeepTeesAndTapsAsBranches()
        {
            var m = new TestModel("branches-model.json");
            Element main1 = m.At(BuiltInCategory.OST_Conduit, 5, 0), branch = m.At(BuiltInCategory.OST_Conduit, 10, 4), tee = m.At(BuiltInCategory.OST_ConduitFitting, 10, 0);
            Element duct = m.At(BuiltInCategory.OST_DuctCurves, 2, 20), takeoff = m.At(BuiltInCategory.OST_DuctCurves, 5, 25), tap = m.At(BuiltInCategory.OST_DuctFitting, 5, 20);
            Element tray = m.At(BuiltInCategory.OST_CableTray, 5, 40);
            m.Commit();

            var dict = new DictCollection();
            // All three factories share one DictCollection, which gathers the pieces each factory
            // keeps aside as branches.
            var conduits = new ConduitConnectableFactory().CreateConnectables(new List<Element> { main1, tee, branch }, dict, null, null, null);
            var ducts = new DuctConnectableFactory().CreateConnectables(new List<Element> { duct, tap, takeoff }, dict, null, null, null);
            var trays = new CableTrayConnectableFactory().CreateConnectables(new List<Element> { tray }, dict, null, null, null);

            // The tee is kept out of the result; only the two straight conduits come back.
            Assert.Equal(new[] { main1.UniqueId, branch.UniqueId }, conduits.Select(c => c.UniqueId));
            Assert.Equal(new[] { takeoff.UniqueId }, ducts.Select(c => c.UniqueId));
            Assert.Equal(new[] { tray.UniqueId }, trays.Select(c => c.UniqueId));
            Assert.Equal(new[] { tee.UniqueId, duct.UniqueId, tap.UniqueId }.OrderBy(x => x), dict.BranchConnectableDict.Keys.OrderBy(x => x));
            Assert.True(dict.BranchConnectableDict[tap.UniqueId].IsTap);
            // The duct at (2, 20) is kept as a branch and has three connection points.
            Assert.Equal(3, dict.BranchConnectableDict[duct.UniqueId].GetConnectionPoints().Count);
        }

        // Three conduits and two elbows are one run, in order, with its length and bends; a separate run is a second graph.
        [Fact]
        public void GetSystemGraphs_TracesRunsThroughElbows()
        {
            var m = new TestModel();
            // Three 10 ft conduits make a step: along X, up Y, along X again.
            Conduit c1 = m.Conduit(0, 0, 10, 0), c2 = m.Conduit(10, 0, 10, 10), c3 = m.Conduit(10, 10, 20, 10);
            FamilyInstance e1 = m.Doc.Create.NewElbowFitting(TestModel.End(c1, 1), TestModel.End(c2, 0));
            FamilyInstance e2 = m.Doc.Create.NewElbowFitting(TestModel.End(c2, 1), TestModel.End(c3, 0));
            Conduit other = m.Conduit(0, 50, 30, 50);
            Document doc = m.Commit();

            List<SystemGraph> graphs = SystemGraphHelper.GetSystemGraphs(doc, null, ConduitsOnly());

            Assert.Equal(2, graphs.Count);
            SystemGraph run = graphs[0];
            Assert.Equal(new Element[] { c1, e1, c2, e2, c3 }.Select(e => e.UniqueId), run.GetAllConnectableUniqueIds());
            // Each elbow trims 1 ft from the conduit at its ends (10 − 1, 10 − 2, 10 − 1 = 9, 8,
            // 9) and adds a quarter arc of π/2, so the two elbows add π.
            Assert.Equal(9 + 8 + 9 + Math.PI, run.TotalLength, 6);
            // The graph's bend angle is in radians: two 90° bends make π.
            Assert.Equal(Math.PI, run.TotalBendAngle, 6);
            Assert.Equal(c1.UniqueId, run.SystemNode.AnchorConnectable.UniqueId);
            Assert.Equal(new[] { other.UniqueId }, graphs[1].GetAllConnectableUniqueIds());
            Assert.Equal(30, graphs[1].TotalLength, 6);
        }

        // Tracing from a middle piece gives the whole run, still ordered from the anchor's start side,
        // and a run stops at a tee (a branch) and at an open end: a-union-b-tee(c, side).
        [Fact]
        public void GetSystemGraphs_FromOneElement_StopsAtTeeAndOpenEnd()
        {
            var m = new TestModel("branches-model.json");
            Element a = m.At(BuiltInCategory.OST_Conduit, 5, 60), b = m.At(BuiltInCategory.OST_Conduit, 15, 60);
            Document doc = m.Commit();

            // Only b is given, yet the trace reaches back to a.
            List<SystemGraph> graphs = SystemGraphHelper.GetSystemGraphs(doc, null, ConduitsOnly(), new List<ElementId> { b.Id });

            SystemGraph run = Assert.Single(graphs);
            Assert.Equal(a.UniqueId, run.StartConnectable.UniqueId);
            Assert.Equal(b.UniqueId, run.LastConnectable().UniqueId);
            // The three pieces are a, the union and b; the tee is not included.
            Assert.Equal(3, run.GetAllConnectables().Count());
            Assert.Equal(0, run.TotalBendAngle, 9);
        }

        // Elements of a category without a factory start no run and are not let through the conduit filter.
        [Fact]
        public void WrongCategory_GivesNoGraph_AndFails_ConduitFilter()
        {
            var m = new TestModel("branches-model.json");
            Element duct = m.At(BuiltInCategory.OST_DuctCurves, 2, 20), conduit = m.At(BuiltInCategory.OST_Conduit, 5, 0);
            Document doc = m.Commit();

            // The level and the duct have no factory in this configuration, so no graph is built.
            Assert.Empty(SystemGraphHelper.GetSystemGraphs(doc, null, ConduitsOnly(), new List<ElementId> { duct.Id, m.Level.Id }));
            var filter = new ConduitFilter(true, true, false);
            Assert.False(filter.AllowElement(duct));
            Assert.True(filter.AllowElement(conduit));
        }

        // A curve element's snapshot is its start and unit direction; a family instance's its point and Y axis
        // (the box is turned a quarter about Z).
        [Fact]
        public void ElementLocation_OfCurveAndFamilyInstance()
        {
            var m = new TestModel("branches-model.json");
            // This runs from (1, 2) to (1, 6), so its unit direction is +Y.
            Conduit conduit = m.Conduit(1, 2, 1, 6);
            var box = (FamilyInstance)m.At(BuiltInCategory.OST_ElectricalFixtures, 3, 4, 5);
            m.Commit();

            var curve = new ElementLocation(conduit);
            var point = new ElementLocation(box);

            Assert.Equal(new[] { 1.0, 2.0, 0.0, 0.0, 1.0, 0.0 }, new[] { curve.Point.X, curve.Point.Y, curve.Point.Z, curve.Direction.X, curve.Direction.Y, curve.Direction.Z });
            Assert.Equal(new[] { 3.0, 4.0, 5.0 }, new[] { point.Point.X, point.Point.Y, point.Point.Z });
            // The box's Y axis, turned a quarter turn about Z, points along −X.
            Assert.Equal(-1.0, point.Direction.X, 9);
            Assert.Equal(0.0, point.Direction.Y, 9);
        }
    }
}
