using Autodesk.Revit.DB;
using Calrerel.MepSystems.Model;
using Calrerel.Revit.MepSystems.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Connection = Calrerel.MepSystems.Model.Connection;

namespace Calrerel.Revit.MepSystems.Model
{
    /// <summary>
    /// One host element (a straight piece, fitting, tee or tap) as a piece of a traced system: its
    /// connection points from the element's physical connectors, its ends, length and bend, and the
    /// connections to its neighbours once the tracer has joined it.
    /// </summary>
    public abstract class ConnectableBase : IConnectable
    {
        private readonly List<Connector> _Connectors;
        private readonly List<XYZ> _ConnectionPoints;

        protected ConnectableBase(Element element, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
        {
            Element = element;
            UniqueId = element.UniqueId;
            DictCollection = dictCollection;
            SystemMappingManager = systemMappingManager;
            FabricationPartHelper = fabricationPartHelper;
            ProjectSettings = projectSettings;
            Connections = new List<Connection>();
            ParameterDict = new Dictionary<string, object>();

            // End connectors always count; a curve connector counts only when something is tapped
            // into it. Logical (system) connectors never do.
            _Connectors = GetConnectors(element)
                .Where(c => c.ConnectorType == ConnectorType.End || (c.ConnectorType == ConnectorType.Curve && c.IsConnected))
                .OrderBy(c => c.Id)
                .ToList();
            _ConnectionPoints = _Connectors.Select(c => c.Origin).ToList();

            IsTap = IsTapElement(element, _Connectors);

            var locationCurve = element.Location as LocationCurve;
            if (locationCurve != null && locationCurve.Curve != null)
            {
                ConnectionStartPoint = locationCurve.Curve.GetEndPoint(0);
                ConnectionEndPoint = locationCurve.Curve.GetEndPoint(1);
                Length = locationCurve.Curve.Length;
                BendAngle = 0;
            }
            else if (_Connectors.Count >= 2)
            {
                ConnectionStartPoint = _Connectors[0].Origin;
                ConnectionEndPoint = _Connectors[1].Origin;
                BendAngle = _Connectors.Count == 2 ? GetBendAngle(_Connectors[0], _Connectors[1]) : 0;
                Length = GetArcLength(ConnectionStartPoint, ConnectionEndPoint, BendAngle);
            }
            else if (_Connectors.Count == 1)
            {
                ConnectionStartPoint = _Connectors[0].Origin;
                ConnectionEndPoint = _Connectors[0].Origin;
            }
        }

        public string UniqueId { get; private set; }

        public Element Element { get; private set; }

        /// <summary>
        /// True for a tap: a tap fitting, or a piece whose end is joined into the side of another.
        /// </summary>
        public bool IsTap { get; private set; }

        public List<Connection> Connections { get; private set; }

        /// <summary>
        /// Parameter values by parameter name, as the connectable read them.
        /// </summary>
        public Dictionary<string, object> ParameterDict { get; private set; }

        public XYZ ConnectionStartPoint { get; private set; }

        public XYZ ConnectionEndPoint { get; private set; }

        /// <summary>
        /// Length along the piece in feet: the location curve, or the arc of a bend between its two
        /// connectors.
        /// </summary>
        public double Length { get; private set; }

        /// <summary>
        /// The change of direction through the piece in radians; 0 for straight pieces.
        /// </summary>
        public double BendAngle { get; private set; }

        public IDictCollection DictCollection { get; private set; }

        public ISystemMappingManager SystemMappingManager { get; private set; }

        public IFabricationPartHelper FabricationPartHelper { get; private set; }

        public IProjectSettings ProjectSettings { get; private set; }

        /// <summary>
        /// Where the piece joins others: its end connectors and the points where something is tapped
        /// into its side.
        /// </summary>
        public List<XYZ> GetConnectionPoints()
        {
            return _ConnectionPoints.ToList();
        }

        /// <summary>
        /// The connectables (from the map, by unique id) joined to this one's connection points.
        /// </summary>
        internal List<ConnectableBase> GetNeighbours(Dictionary<string, ConnectableBase> connectables)
        {
            var result = new List<ConnectableBase>();
            foreach (Connector conn in _Connectors)
            {
                foreach (Connector refConn in conn.AllRefs)
                {
                    if (refConn.ConnectorType == ConnectorType.Logical || refConn.Owner == null)
                        continue;
                    ConnectableBase other;
                    if (refConn.Owner.UniqueId != UniqueId && connectables.TryGetValue(refConn.Owner.UniqueId, out other) && !result.Contains(other))
                        result.Add(other);
                }
            }
            return result;
        }

        /// <summary>
        /// The elements joined to this one's connection points.
        /// </summary>
        internal List<Element> GetConnectedElements()
        {
            var result = new List<Element>();
            foreach (Connector conn in _Connectors)
            {
                foreach (Connector refConn in conn.AllRefs)
                {
                    if (refConn.ConnectorType == ConnectorType.Logical || refConn.Owner == null || refConn.Owner.UniqueId == UniqueId)
                        continue;
                    if (!result.Contains(refConn.Owner))
                        result.Add(refConn.Owner);
                }
            }
            return result;
        }

        /// <summary>
        /// The connection point of this piece that touches the other piece, or null.
        /// </summary>
        internal XYZ GetConnectionPointTo(ConnectableBase other)
        {
            foreach (Connector conn in _Connectors)
            {
                foreach (Connector refConn in conn.AllRefs)
                {
                    if (refConn.Owner != null && refConn.Owner.UniqueId == other.UniqueId)
                        return conn.Origin;
                }
            }
            return null;
        }

        /// <summary>
        /// Records a connection to each neighbour found in the map: a point connection end to end, a
        /// branch connection where either side is a tap into the side of a piece.
        /// </summary>
        public virtual void UpdateConnections(Dictionary<string, ConnectableBase> connectables)
        {
            foreach (Connector conn in _Connectors)
            {
                foreach (Connector refConn in conn.AllRefs)
                {
                    if (refConn.ConnectorType == ConnectorType.Logical || refConn.Owner == null || refConn.Owner.UniqueId == UniqueId)
                        continue;
                    ConnectableBase other;
                    if (!connectables.TryGetValue(refConn.Owner.UniqueId, out other) || Connections.Any(c => c.Connectable2 == other))
                        continue;
                    Connections.Add(new Connection
                    {
                        Connectable1 = this,
                        Connectable2 = other,
                        ConnectionType = conn.ConnectorType == ConnectorType.End && refConn.ConnectorType == ConnectorType.End ? ConnectionType.Point : ConnectionType.Branch,
                        Point = new Calrerel.MepSystems.Geometry.Point((conn.Origin.X + refConn.Origin.X) / 2, (conn.Origin.Y + refConn.Origin.Y) / 2, (conn.Origin.Z + refConn.Origin.Z) / 2)
                    });
                }
            }
        }

        internal static IEnumerable<Connector> GetConnectors(Element element)
        {
            ConnectorManager connectorManager = null;
            if (element is MEPCurve)
            {
                connectorManager = (element as MEPCurve).ConnectorManager;
            }
            else if (element is FamilyInstance && (element as FamilyInstance).MEPModel != null)
            {
                connectorManager = (element as FamilyInstance).MEPModel.ConnectorManager;
            }
            else if (element is FabricationPart)
            {
                connectorManager = (element as FabricationPart).ConnectorManager;
            }
            if (connectorManager == null || connectorManager.Connectors == null)
                return Enumerable.Empty<Connector>();
            return connectorManager.Connectors.Cast<Connector>();
        }

        private static bool IsTapElement(Element element, List<Connector> connectors)
        {
            var fitting = (element as FamilyInstance)?.MEPModel as MechanicalFitting;
            if (fitting != null && (fitting.PartType == PartType.TapPerpendicular || fitting.PartType == PartType.TapAdjustable))
                return true;
            // An end joined to a curve connector sits in the side of the other piece.
            return connectors.Any(c => c.ConnectorType == ConnectorType.End && c.AllRefs.Cast<Connector>().Any(r => r.ConnectorType == ConnectorType.Curve));
        }

        /// <summary>
        /// Connectors point out of their owner, so a straight piece has opposite directions (bend 0)
        /// and a quarter bend perpendicular ones (bend pi/2).
        /// </summary>
        private static double GetBendAngle(Connector c1, Connector c2)
        {
            XYZ d1 = c1.CoordinateSystem.BasisZ;
            XYZ d2 = c2.CoordinateSystem.BasisZ;
            double cos = Math.Max(-1.0, Math.Min(1.0, d1.Normalize().DotProduct(d2.Normalize())));
            return Math.PI - Math.Acos(cos);
        }

        /// <summary>
        /// The circular arc through both ends with the given bend: chord / (2 sin(a/2)) * a.
        /// </summary>
        private static double GetArcLength(XYZ start, XYZ end, double bendAngle)
        {
            double chord = start.DistanceTo(end);
            if (bendAngle < 1e-9)
                return chord;
            return chord / (2 * Math.Sin(bendAngle / 2)) * bendAngle;
        }
    }
}
