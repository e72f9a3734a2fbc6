using System;

namespace Calrerel.MepSystems.UI.Extensions {
	/// <summary>
	/// Rounding helpers for lengths shown by the converters.
	/// </summary>
	public static class DoubleExtensions {

        /// <summary>
        /// Rounds up to the next multiple of the step, e.g. 2.01 with a step of 1/12 gives 2 1/12.
        /// A value within floating error of a multiple (5/12 stored as 0.41666...67) stays on it.
        /// </summary>
        public static double RoundUpToNearest(this double value, double step) {
            double steps = value / step;
            double nearest = Math.Round(steps);
            if (Math.Abs(steps - nearest) < 1e-9) {
                steps = nearest;
            }
            return Math.Ceiling(steps) * step;
        }
    }
}
