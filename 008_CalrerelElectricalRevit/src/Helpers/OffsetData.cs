using System.Collections.Generic;
using Autodesk.Revit.DB.Electrical;

namespace Calrerel.Electrical.Revit.Helpers
{
    /// <summary>
    /// The measures of one offset: a sloped conduit joined by two bends to two parallel conduits
    /// (the tails). Lengths are in feet, angles in degrees.
    /// </summary>
    public class OffsetData
    {
        public OffsetData()
        {
            TailConduits = new List<Conduit>();
        }

        /// <summary>
        /// Names the offset; the sloped conduit's element id.
        /// </summary>
        public string OffsetId { get; set; }

        /// <summary>
        /// The distance between the tails' lines, across them.
        /// </summary>
        public double Rise { get; set; }

        /// <summary>
        /// The distance between the two bends along the tails.
        /// </summary>
        public double Run { get; set; }

        /// <summary>
        /// The distance between the two bends along the sloped conduit.
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// The angle of each of the two bends.
        /// </summary>
        public double BendAngle { get; set; }

        /// <summary>
        /// Which way the offset goes around the tails' direction: 0 up, 90 to the right, 180 down,
        /// 270 to the left (seen along the direction from the first tail).
        /// </summary>
        public double RotationalAngle { get; set; }

        /// <summary>
        /// The two bends as text, e.g. "2 x 45°".
        /// </summary>
        public string BendSummary { get; set; }

        public List<Conduit> TailConduits { get; set; }
    }
}
