/*
 * Builds a default table mapping conduit trade size labels to a horizontal and a vertical spacing
 * value, with every vertical value set to 1.0.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Calrerel.Electrical.Revit.RevitTools
{
    public class ConduitSpacingMatrix
    {
        public List<ConduitSpacingData> ConduitSpacingData { get; set; }

        public ConduitSpacingMatrix()
        {
            ConduitSpacingData = new List<ConduitSpacingData>
            {
                new ConduitSpacingData("3/4\"", 0.0625, 1.0),
                new ConduitSpacingData("1\"", 0.0833, 1.0),
                new ConduitSpacingData("1 1/2\"", 0.125, 1.0),
                new ConduitSpacingData("2\"", 0.1667, 1.0),
                new ConduitSpacingData("2 1/2\"", 0.2083, 1.0),
                new ConduitSpacingData("3\"", 0.25, 1.0),
                new ConduitSpacingData("3 1/2\"", 0.2916, 1.0),
                new ConduitSpacingData("4\"", 0.3333, 1.0)
            };
        }
        
        /// <summary>
        /// The parameterless constructor runs first and builds a fresh default table, then the
        /// initializer replaces it with this matrix's own list object.
        /// </summary>
        public ConduitSpacingMatrix Clone()
        {
            return new ConduitSpacingMatrix()
            {
                ConduitSpacingData = this.ConduitSpacingData
            };
        }
    }

    /// <summary>
    /// One row of the table: a trade size label with its two spacing values.
    /// </summary>
    public class ConduitSpacingData
    {

        public string Size { get; set; }
        public double HorizontalSpacing { get; set; }
        public double VerticalSpacing { get; set; }

        /// <summary>
        /// Values are stored unchanged; no range or null checks are made.
        /// </summary>
        public ConduitSpacingData(string tradeSize, double horizontalSpacing, double verticalSpacing)
        {
            Size = tradeSize;
            HorizontalSpacing = horizontalSpacing;
            VerticalSpacing = verticalSpacing;
        }
        
    }
}
