/*
 * Captures an element's position as a start point and a direction, picking the source by how the
 * element is located: a location curve, a point-located family instance, or the end connectors of
 * a fabrication part. Only these two values are serialized, and if no case applies both stay null.
 */
using Autodesk.Revit.DB;
using Calrerel.MepSystems.Geometry;
using Calrerel.Revit.MepSystems.Extensions;
using Newtonsoft.Json;
using Point = Calrerel.MepSystems.Geometry.Point;

namespace Calrerel.Revit.MepSystems.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ElementLocation
    {
        public ElementLocation()
        {
        }

        public ElementLocation(Element element)
        {
            var locationCurve = element.Location as LocationCurve;
            var locationPoint = element.Location as LocationPoint;
            var familyInstance = element as FamilyInstance;

            if (locationCurve != null && locationCurve.Curve != null)
            {
                // This is the unit vector from the curve's start to its end; for example,
                // endpoints (0,0,0) and (0,0,10) give Direction (0,0,1) and Point (0,0,0).
                Direction = (locationCurve.Curve.GetEndPoint(1) - locationCurve.Curve.GetEndPoint(0)).Normalize().ToPoint();
                Point = locationCurve.Curve.GetEndPoint(0).ToPoint();
            }
            else if (locationPoint != null && familyInstance != null)
            {
                Direction = familyInstance.GetTransform().BasisY.ToPoint();
                Point = locationPoint.Point.ToPoint();
            }
            else if (element.Location != null)
            {
                var fPart = element as FabricationPart;
                if (fPart != null && fPart.ConnectorManager != null && fPart.ConnectorManager.Connectors != null)
                {
                    // Starting at int.MaxValue makes the first End connector always win, and the
                    // strict less-than then keeps the one with the lowest Id whatever the
                    // enumeration order.
                    int minConId = int.MaxValue;

                    foreach (Connector con in fPart.ConnectorManager.Connectors)
                    {
                        if (con.ConnectorType == ConnectorType.End && con.Id < minConId)
                        {
                            Direction = con.CoordinateSystem.BasisZ.ToPoint();
                            Point = new Point(con.Origin.X, con.Origin.Y, con.Origin.Z);
                            minConId = con.Id;
                        }
                    }
                }
            }
        }

        [JsonProperty]
        public Point Direction { get; set; }

        [JsonProperty]
        public Point Point { get; set; }
    }
}
