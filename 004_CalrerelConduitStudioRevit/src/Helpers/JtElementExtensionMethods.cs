using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Element helpers.
    /// </summary>
    internal static class JtElementExtensionMethods
    {
        /// <summary>
        /// The curve of the conduit's location, or null when it has no location curve.
        /// </summary>
        internal static Curve GetCurve(this Conduit conduit)
        {
            LocationCurve locationCurve = conduit?.Location as LocationCurve;
            return locationCurve?.Curve;
        }
    }
}
