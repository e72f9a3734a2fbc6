/*
 * Holds an X, Y, Z triple for Json.NET; with OptIn, only the three JsonProperty members are
 * written and read.
 */
using Newtonsoft.Json;

namespace Calrerel.MepSystems.Geometry
{
    /// <summary>
    /// A point or direction in model coordinates.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Point
    {
        /// <summary>
        /// Used when deserializing; leaves the point at the origin.
        /// </summary>
        public Point() { }

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        [JsonProperty]
        public double X { get; set; }

        [JsonProperty]
        public double Y { get; set; }

        [JsonProperty]
        public double Z { get; set; }
    }
}
