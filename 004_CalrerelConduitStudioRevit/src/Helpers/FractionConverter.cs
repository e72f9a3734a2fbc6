using System;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Writes a number as a whole part and a reduced fraction, e.g. 27.5 with precision 0.125 as
    /// "27 1/2" and 0.75 as "3/4". The whole part and the fraction are separated by one space.
    /// </summary>
    internal static class FractionConverter
    {
        /// <summary>
        /// The value is taken to the nearest step of precision, or to the next step up with
        /// roundUp. A precision of 0 or less keeps whole numbers only.
        /// </summary>
        internal static string Convert(decimal value, bool roundUp, decimal precision)
        {
            bool negative = value < 0;
            value = Math.Abs(value);

            int denominator = precision > 0 ? (int)Math.Round(1 / precision) : 1;
            if (denominator < 1)
            {
                denominator = 1;
            }

            decimal steps = value * denominator;
            long totalSteps = (long)(roundUp ? Math.Ceiling(steps) : Math.Round(steps, MidpointRounding.AwayFromZero));
            long whole = totalSteps / denominator;
            long numerator = totalSteps % denominator;

            string text;
            if (numerator == 0)
            {
                text = whole.ToString();
            }
            else
            {
                long divisor = GreatestCommonDivisor(numerator, denominator);
                string fraction = (numerator / divisor).ToString() + "/" + (denominator / divisor).ToString();
                text = whole == 0 ? fraction : whole.ToString() + " " + fraction;
            }

            return negative && totalSteps != 0 ? "-" + text : text;
        }

        private static long GreatestCommonDivisor(long a, long b)
        {
            while (b != 0)
            {
                long t = a % b;
                a = b;
                b = t;
            }
            return a;
        }
    }
}
