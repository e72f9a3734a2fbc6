using System;

namespace Calrerel.Electrical.Revit.Helpers
{
    /// <summary>
    /// Conduit routing helpers; the routing itself (kicks, offsets, conduits joined to each
    /// other) is in the other part of this class.
    /// </summary>
    public static partial class ConduitRoutingHelper
    {
        /// <summary>
        /// Feet as feet-inch text rounded to the nearest 1/denominator inch, e.g. 1.5 gives
        /// 1'-6" and 0.0625 with 16 gives 0'-3/4".
        /// </summary>
        public static string FormatFeetInchFraction(double feet, int denominator)
        {
            string sign = feet < 0 ? "-" : "";
            long totalParts = (long)Math.Round(Math.Abs(feet) * 12.0 * denominator, MidpointRounding.AwayFromZero);

            long wholeFeet = totalParts / (12L * denominator);
            long remainingParts = totalParts % (12L * denominator);
            long wholeInches = remainingParts / denominator;
            long numerator = remainingParts % denominator;
            long fractionDenominator = denominator;

            while (numerator != 0 && numerator % 2 == 0 && fractionDenominator % 2 == 0)
            {
                numerator /= 2;
                fractionDenominator /= 2;
            }

            string inches;
            if (numerator == 0)
            {
                inches = wholeInches.ToString();
            }
            else if (wholeInches == 0)
            {
                inches = string.Format("{0}/{1}", numerator, fractionDenominator);
            }
            else
            {
                inches = string.Format("{0} {1}/{2}", wholeInches, numerator, fractionDenominator);
            }

            return string.Format("{0}{1}'-{2}\"", sign, wholeFeet, inches);
        }
    }
}
