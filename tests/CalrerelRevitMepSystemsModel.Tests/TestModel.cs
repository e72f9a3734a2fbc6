using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Revit.MepSystems.Model;

namespace Calrerel.Revit.MepSystems.Model.Tests
{
    /// <summary>
    /// A model file beside the tests opened as the host opens it, with its level and conduit type
    /// (EMT, bend radius 1 ft) at hand: model.json holds only those; parameters-model.json adds
    /// conduits with data parameters (one checked out by "someone else"); branches-model.json adds
    /// a tee, ducts with a tap, a cable tray, a run with a union and a tee, and a box turned a
    /// quarter. What a test adds is built inside one open transaction.
    /// </summary>
    internal sealed class TestModel
    {
        public readonly Document Doc;
        public readonly Level Level;
        public readonly ConduitType ConduitType;
        public readonly Transaction Transaction;

        public TestModel(string file = "model.json")
        {
            string path = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(TestModel).Assembly.CodeBase).LocalPath), file);
            Doc = new Application().OpenDocumentFile(path);
            Level = new FilteredElementCollector(Doc).OfClass(typeof(Level)).Cast<Level>().Single();
            ConduitType = new FilteredElementCollector(Doc).OfClass(typeof(ConduitType)).Cast<ConduitType>().Single();
            Transaction = new Transaction(Doc, "build");
            Transaction.Start();
        }

        public Conduit Conduit(double x0, double y0, double x1, double y1) =>
            Autodesk.Revit.DB.Electrical.Conduit.Create(Doc, ConduitType.Id, new XYZ(x0, y0, 0), new XYZ(x1, y1, 0), Level.Id);

        /// <summary>The element of the category whose location line, or point, passes through the point.</summary>
        public Element At(BuiltInCategory category, double x, double y, double z = 0)
        {
            XYZ point = new XYZ(x, y, z);
            return new FilteredElementCollector(Doc).OfCategory(category).WhereElementIsNotElementType().Single(e =>
                e.Location is LocationCurve line ? line.Curve.Project(point).XYZPoint.DistanceTo(point) < 1e-6 : ((LocationPoint)e.Location).Point.IsAlmostEqualTo(point));
        }

        public static Connector End(MEPCurve curve, int index) => curve.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Id == index);

        public Document Commit()
        {
            Transaction.Commit();
            return Doc;
        }
    }

    internal sealed class DictCollection : IDictCollection
    {
        public Dictionary<string, ConnectableBase> ConnectableDict { get; } = new Dictionary<string, ConnectableBase>();
        public Dictionary<string, ConnectableBase> BranchConnectableDict { get; } = new Dictionary<string, ConnectableBase>();
    }
}
