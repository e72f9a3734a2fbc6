using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Revit.MepSystems.Model;

namespace Calrerel.Revit.MepSystems.Model.Tests
{
    /// <summary>A stand-in document with a level and a conduit type (bend radius 1 ft), built inside one open transaction.</summary>
    internal sealed class TestModel
    {
        public readonly Document Doc = new Document(new Application());
        public readonly Level Level;
        public readonly ConduitType ConduitType;
        public readonly Transaction Transaction;

        public TestModel()
        {
            Transaction = new Transaction(Doc, "build");
            Transaction.Start();
            Level = Level.Create(Doc, 0);
            ConduitType = ConduitType.Create(Doc, "EMT", ConduitStandard.Create(Doc, "EMT").Id, 1.0);
        }

        public Conduit Conduit(double x0, double y0, double x1, double y1) =>
            Autodesk.Revit.DB.Electrical.Conduit.Create(Doc, ConduitType.Id, new XYZ(x0, y0, 0), new XYZ(x1, y1, 0), Level.Id);

        public static Connector End(MEPCurve curve, int index) => curve.ConnectorManager.Lookup(index);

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
