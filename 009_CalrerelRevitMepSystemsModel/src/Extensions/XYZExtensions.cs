using Autodesk.Revit.DB;
using Point = Calrerel.MepSystems.Geometry.Point;

namespace Calrerel.Revit.MepSystems.Extensions
{
    /// <summary>
    /// Conversions from host geometry to the model's geometry.
    /// </summary>
    public static class XYZExtensions
    {
        public static Point ToPoint(this XYZ xyz)
        {
            return new Point(xyz.X, xyz.Y, xyz.Z);
        }
    }
}
