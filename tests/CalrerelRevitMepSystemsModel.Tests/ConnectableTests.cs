using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Calrerel.MepSystems.Model;
using Calrerel.Revit.MepSystems.Filters;
using Xunit;

namespace Calrerel.Revit.MepSystems.Model.Tests
{
    public class ConnectableTests
    {
        private static SystemGraphConfiguration ConduitsOnly() =>
            new SystemGraphConfiguration(null, new ConduitConnectableFactory(), null, null, null);

        // 009.1: straight pieces become connectables; tees and taps are kept aside as branches.
        [Fact]
        public void Factories_ReturnStraightPieces_AndKeepTeesAndTapsAsBranches()
        {
            var m = new TestModel();
            Conduit main1 = m.Conduit(0, 0, 10, 0), main2 = m.Conduit(10, 0, 20, 0), branch = m.Conduit(10, 0, 10, 8);
            FamilyInstance tee = m.Doc.Create.NewTeeFitting(TestModel.End(main1, 1), TestModel.End(main2, 0), TestModel.End(branch, 0));
            DuctType ductType = DuctType.Create(m.Doc, "Round");
            Duct duct = Duct.Create(m.Doc, ElementId.InvalidElementId, ductType.Id, m.Level.Id, new XYZ(0, 20, 0), new XYZ(10, 20, 0));
            Duct takeoff = Duct.Create(m.Doc, ElementId.InvalidElementId, ductType.Id, m.Level.Id, new XYZ(5, 21, 0), new XYZ(5, 30, 0));
            FamilyInstance tap = m.Doc.Create.NewTakeoffFitting(TestModel.End(takeoff, 0), duct);
            CableTrayType trayType = CableTrayType.Create(m.Doc, "Ladder");
            CableTray tray = CableTray.Create(m.Doc, trayType.Id, new XYZ(0, 40, 0), new XYZ(10, 40, 0), m.Level.Id);
            m.Commit();

            var dict = new DictCollection();
            var conduits = new ConduitConnectableFactory().CreateConnectables(new List<Element> { main1, tee, branch }, dict, null, null, null);
            var ducts = new DuctConnectableFactory().CreateConnectables(new List<Element> { duct, tap, takeoff }, dict, null, null, null);
            var trays = new CableTrayConnectableFactory().CreateConnectables(new List<Element> { tray }, dict, null, null, null);

            Assert.Equal(new[] { main1.UniqueId, branch.UniqueId }, conduits.Select(c => c.UniqueId));
            Assert.Equal(new[] { takeoff.UniqueId }, ducts.Select(c => c.UniqueId));
            Assert.Equal(new[] { tray.UniqueId }, trays.Select(c => c.UniqueId));
            Assert.Equal(new[] { tee.UniqueId, duct.UniqueId, tap.UniqueId }.OrderBy(x => x), dict.BranchConnectableDict.Keys.OrderBy(x => x));
            Assert.True(dict.BranchConnectableDict[tap.UniqueId].IsTap);
            Assert.Equal(3, dict.BranchConnectableDict[duct.UniqueId].GetConnectionPoints().Count);
        }

        // 009.1: three conduits and two elbows are one run, in order, with its length and bends; a separate run is a second graph.
        [Fact]
        public void GetSystemGraphs_TracesRunsThroughElbows()
        {
            var m = new TestModel();
            Conduit c1 = m.Conduit(0, 0, 10, 0), c2 = m.Conduit(10, 0, 10, 10), c3 = m.Conduit(10, 10, 20, 10);
            FamilyInstance e1 = m.Doc.Create.NewElbowFitting(TestModel.End(c1, 1), TestModel.End(c2, 0));
            FamilyInstance e2 = m.Doc.Create.NewElbowFitting(TestModel.End(c2, 1), TestModel.End(c3, 0));
            Conduit other = m.Conduit(0, 50, 30, 50);
            Document doc = m.Commit();

            List<SystemGraph> graphs = SystemGraphHelper.GetSystemGraphs(doc, null, ConduitsOnly());

            Assert.Equal(2, graphs.Count);
            SystemGraph run = graphs[0];
            Assert.Equal(new Element[] { c1, e1, c2, e2, c3 }.Select(e => e.UniqueId), run.GetAllConnectableUniqueIds());
            Assert.Equal(9 + 8 + 9 + Math.PI, run.TotalLength, 6);
            Assert.Equal(Math.PI, run.TotalBendAngle, 6);
            Assert.Equal(c1.UniqueId, run.SystemNode.AnchorConnectable.UniqueId);
            Assert.Equal(new[] { other.UniqueId }, graphs[1].GetAllConnectableUniqueIds());
            Assert.Equal(30, graphs[1].TotalLength, 6);
        }

        // Tracing from a middle piece gives the whole run, still ordered from the anchor's start side,
        // and a run stops at a tee (a branch) and at an open end.
        [Fact]
        public void GetSystemGraphs_FromOneElement_StopsAtTeeAndOpenEnd()
        {
            var m = new TestModel();
            Conduit a = m.Conduit(0, 0, 10, 0), b = m.Conduit(10, 0, 20, 0), c = m.Conduit(20, 0, 30, 0), side = m.Conduit(20, 0, 20, 10);
            m.Doc.Create.NewUnionFitting(TestModel.End(a, 1), TestModel.End(b, 0));
            m.Doc.Create.NewTeeFitting(TestModel.End(b, 1), TestModel.End(c, 0), TestModel.End(side, 0));
            Document doc = m.Commit();

            List<SystemGraph> graphs = SystemGraphHelper.GetSystemGraphs(doc, null, ConduitsOnly(), new List<ElementId> { b.Id });

            SystemGraph run = Assert.Single(graphs);
            Assert.Equal(a.UniqueId, run.StartConnectable.UniqueId);
            Assert.Equal(b.UniqueId, run.LastConnectable().UniqueId);
            Assert.Equal(3, run.GetAllConnectables().Count());
            Assert.Equal(0, run.TotalBendAngle, 9);
        }

        // Elements of a category without a factory start no run and are not let through the conduit filter.
        [Fact]
        public void WrongCategory_GivesNoGraph_AndFails_ConduitFilter()
        {
            var m = new TestModel();
            Duct duct = Duct.Create(m.Doc, ElementId.InvalidElementId, DuctType.Create(m.Doc, "Round").Id, m.Level.Id, XYZ.Zero, new XYZ(10, 0, 0));
            Conduit conduit = m.Conduit(0, 5, 10, 5);
            Document doc = m.Commit();

            Assert.Empty(SystemGraphHelper.GetSystemGraphs(doc, null, ConduitsOnly(), new List<ElementId> { duct.Id, m.Level.Id }));
            var filter = new ConduitFilter(true, true, false);
            Assert.False(filter.AllowElement(duct));
            Assert.True(filter.AllowElement(conduit));
        }

        // 009.2: a curve element's snapshot is its start and unit direction; a family instance's its point and Y axis.
        [Fact]
        public void ElementLocation_OfCurveAndFamilyInstance()
        {
            var m = new TestModel();
            Conduit conduit = m.Conduit(1, 2, 1, 6);
            FamilySymbol symbol = FamilySymbol.Create(m.Doc, Family.Create(m.Doc, "Box", BuiltInCategory.OST_ElectricalFixtures), "Box");
            FamilyInstance box = m.Doc.Create.NewFamilyInstance(new XYZ(3, 4, 5), symbol, m.Level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            box.Location.Rotate(Line.CreateUnbound(new XYZ(3, 4, 5), XYZ.BasisZ), Math.PI / 2);
            m.Commit();

            var curve = new ElementLocation(conduit);
            var point = new ElementLocation(box);

            Assert.Equal(new[] { 1.0, 2.0, 0.0, 0.0, 1.0, 0.0 }, new[] { curve.Point.X, curve.Point.Y, curve.Point.Z, curve.Direction.X, curve.Direction.Y, curve.Direction.Z });
            Assert.Equal(new[] { 3.0, 4.0, 5.0 }, new[] { point.Point.X, point.Point.Y, point.Point.Z });
            Assert.Equal(-1.0, point.Direction.X, 9);
            Assert.Equal(0.0, point.Direction.Y, 9);
        }
    }
}
