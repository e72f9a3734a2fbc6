/*
 * Holds one tier built by ConduitSelection: its member ids as strings, 1-based top-down index,
 * elevation extremes, largest size and clearance, and its Top or Bottom reference elevation.
 */
using System.Collections.Generic;

namespace Calrerel.Electrical.Revit.Helpers
{
    public class ConduitSelectionTier
    {

        public ConduitSelectionTier()
        {
            ElementIds = new List<string>();
        }

        public int Index { get; set; }
        public double MaxTradeSize { get; set; }
        public double HighestElevation { get; set; }
        public double HighestVerticalClearance { get; set; }
        public double LowestElevation { get; set; }
        public string ElevationReference { get; set; }
        public double Elevation { get; set; }
        /// <summary>
        /// This is recomputed from Elevation on each read, so it reflects the spacing shift.
        /// </summary>
        public string ElevationString { get { return ConduitRoutingHelper.FormatFeetInchFraction(Elevation, 16); } }
        public List<string> ElementIds { get; set; }
    }

}
