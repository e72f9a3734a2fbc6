// Stand-in for the CAD host's API (RevitAPI.dll): connectors, connector managers and MEP curves; connections are kept both ways.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Logical = 64, Reference = 128, Family = 512 }

    public class Connector
    {
        private readonly HashSet<Connector> m_refs = new HashSet<Connector>();
        private XYZ m_origin = XYZ.Zero;
        private Transform m_cs = Transform.Identity;
        internal double m_radius;

        internal Connector(ConnectorManager manager, int id, ConnectorType type)
        {
            ConnectorManager = manager; Id = id; ConnectorType = type;
        }
        internal ConnectorManager ConnectorManager { get; }
        public Element Owner => ConnectorManager.Owner;
        public int Id { get; }
        public ConnectorType ConnectorType { get; }
        public double Radius { get => m_radius; set => m_radius = value; }
        /// <summary>Position in model coordinates; setting it on a fitting connector moves only the connector.</summary>
        public XYZ Origin { get => m_origin; set { var old = m_origin; Owner?.Track(() => m_origin = old, ChangeType.Geometry); m_origin = value; } }
        /// <summary>Origin at the connector, BasisZ pointing out of the owner.</summary>
        public Transform CoordinateSystem => new Transform(m_cs) { Origin = m_origin };
        public bool IsConnected => m_refs.Any(r => r.ConnectorType != ConnectorType.Logical);
        public ConnectorSet AllRefs { get { var s = new ConnectorSet(); foreach (var r in m_refs) s.Insert(r); return s; } }

        internal void Place(XYZ origin, XYZ outward)
        {
            m_origin = origin;
            XYZ z = outward.Normalize();
            XYZ x = Math.Abs(z.Z) < 0.9 ? XYZ.BasisZ.CrossProduct(z).Normalize() : XYZ.BasisX.CrossProduct(z).Normalize();
            m_cs = Transform.Identity; m_cs.BasisZ = z; m_cs.BasisX = x; m_cs.BasisY = z.CrossProduct(x);
        }

        public bool IsConnectedTo(Connector other) => m_refs.Contains(other);
        /// <summary>Connects both ways; connecting an already connected pair does nothing.</summary>
        public void ConnectTo(Connector other)
        {
            if (other == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(other));
            if (other == this || m_refs.Contains(other)) return;
            m_refs.Add(other); other.m_refs.Add(this);
            Owner?.Track(() => { m_refs.Remove(other); other.m_refs.Remove(this); }, ChangeType.Geometry);
            other.Owner?.Document?.NoteModified(other.Owner.Id, ChangeType.Geometry);
        }
        /// <summary>Breaks the connection both ways.</summary>
        public void DisconnectFrom(Connector other)
        {
            if (other == null || !m_refs.Contains(other)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The connectors are not connected.");
            m_refs.Remove(other); other.m_refs.Remove(this);
            Owner?.Track(() => { m_refs.Add(other); other.m_refs.Add(this); }, ChangeType.Geometry);
            other.Owner?.Document?.NoteModified(other.Owner.Id, ChangeType.Geometry);
        }
    }


    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> m_list = new List<Connector>();
        internal ConnectorSet() { }
        internal bool Insert(Connector c) { if (m_list.Contains(c)) return false; m_list.Add(c); return true; }
        public IEnumerator GetEnumerator() => m_list.GetEnumerator();
        public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(m_list);
    }

    public class ConnectorSetIterator
    {
        private readonly List<Connector> m_l; private int m_i = -1;
        internal ConnectorSetIterator(List<Connector> l) { m_l = l; }
        public bool MoveNext() => ++m_i < m_l.Count;
        public object Current => m_l[m_i];
    }

    public class ConnectorManager
    {
        internal readonly List<Connector> m_connectors = new List<Connector>();
        internal ConnectorManager(Element owner) { Owner = owner; }
        internal Element Owner { get; }
        public ConnectorSet Connectors { get { var s = new ConnectorSet(); foreach (var c in m_connectors) s.Insert(c); return s; } }
        internal Connector Lookup(int index) => m_connectors.FirstOrDefault(c => c.Id == index);
        /// <summary>Adds a connector (the stand-in's way to give a family instance connectors); numbered from 1, as the host numbers a family instance's connectors.</summary>
        internal Connector AddConnector(XYZ origin, XYZ outward, double radius)
        {
            var c = new Connector(this, m_connectors.Count + 1, ConnectorType.End) { m_radius = radius };
            c.Place(origin, outward);
            m_connectors.Add(c);
            return c;
        }
        internal void DisconnectAll()
        {
            foreach (var c in m_connectors) foreach (Connector r in c.AllRefs) c.DisconnectFrom(r);
        }
    }


    public class MEPCurveType : ElementType { internal MEPCurveType() { } }

    /// <summary>A straight MEP element: location line and two end connectors that follow it.</summary>
    public abstract class MEPCurve : Element
    {
        protected MEPCurve() { ConnectorManager = new ConnectorManager(this); }
        public ConnectorManager ConnectorManager { get; }
        public MEPCurveType MEPCurveType => Document?.GetElement(GetTypeId()) as MEPCurveType;
        /// <summary>Height of the curve's start above its level; setting it moves the whole curve up or down.</summary>
        public double LevelOffset
        {
            get => ((LocationCurve)Location).Curve.GetEndPoint(0).Z - ((Document?.GetElement(LevelId) as Level)?.Elevation ?? 0);
            set => Location.Move(new XYZ(0, 0, value - LevelOffset));
        }
        public double Diameter => get_Parameter(DiameterParameter)?.AsDouble() ?? 0;
        internal double Width => get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.AsDouble() ?? 0;
        internal double Height => get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.AsDouble() ?? 0;
        protected abstract BuiltInParameter DiameterParameter { get; }
        internal virtual double ConnectorRadius => Diameter / 2;

        /// <summary>Sets up the two end connectors and the parameters every curve has.</summary>
        internal void Init(Document doc, ElementId typeId, Curve line, ElementId levelId, BuiltInCategory bic)
        {
            Category = Category.GetCategory(doc, bic);
            SetTypeIdRaw(typeId);
            LevelId = levelId;
            ConnectorManager.m_connectors.Add(new Connector(ConnectorManager, 0, ConnectorType.End));
            ConnectorManager.m_connectors.Add(new Connector(ConnectorManager, 1, ConnectorType.End));
            Location = new LocationCurve(line);
            doc.AddElement(this);
            PlaceEndConnectors();
            AddComputed(BuiltInParameter.CURVE_ELEM_LENGTH, () => (Location as LocationCurve)?.Curve.Length ?? 0);
            AddParameter(BuiltInParameter.RBS_START_LEVEL_PARAM, StorageType.ElementId).Set(levelId);
            AddComputed(BuiltInParameter.RBS_OFFSET_PARAM, () => (Location as LocationCurve).Curve.GetEndPoint(0).Z - ((doc.GetElement(LevelId) as Level)?.Elevation ?? 0));
            AddParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, StorageType.String);
            AddParameter(BuiltInParameter.ALL_MODEL_MARK, StorageType.String);
            AddParameter(BuiltInParameter.ELEM_PARTITION_PARAM, StorageType.Integer, true).Set(0);
        }
        /// <summary>Puts the end connectors at the curve's ends, pointing outwards.</summary>
        internal void PlaceEndConnectors()
        {
            if (!(Location is LocationCurve lc) || ConnectorManager.m_connectors.Count < 2) return;
            XYZ p0 = lc.Curve.GetEndPoint(0), p1 = lc.Curve.GetEndPoint(1), d = (p1 - p0).Normalize();
            ConnectorManager.m_connectors[0].Place(p0, d.Negate());
            ConnectorManager.m_connectors[1].Place(p1, d);
            foreach (var c in ConnectorManager.m_connectors) c.m_radius = ConnectorRadius;
        }
        internal override double ExtentPad => ConnectorRadius;
        internal override void OnDeleting() => ConnectorManager.DisconnectAll();
    }
}
