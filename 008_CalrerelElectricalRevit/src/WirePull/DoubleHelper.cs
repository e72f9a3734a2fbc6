namespace Calrerel.Electrical.Revit.WirePull
{
    /// <summary>
    /// Double conversion helper methods.
    /// </summary>
    public static class DoubleHelper
    {
        /// <summary>
        /// Normalize a decimal value to remove trailing zeros and produce a clean string.
        /// </summary>
        public static decimal Normalize(this decimal value)
        {
            // Dividing by one with 28 decimal places lets decimal division drop trailing zeros, so
            // 1.5000m becomes 1.5m.
            return value / 1.0000000000000000000000000000m;
        }

        /// <summary>
        /// Formats a double to a string with at most four decimals and no trailing zeros.
        /// </summary>
        public static string FormatDouble(double value)
        {
            // Rounds to four places first, then strips zeros; 2.50000 gives "2.5" and 3.0 gives
            // "3".
            return System.Convert.ToDecimal(value.ToString("F4")).Normalize().ToString();
        }
    }
}
