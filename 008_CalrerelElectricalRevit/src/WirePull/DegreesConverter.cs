/*
 * Formats radian angles as whole degrees with a degree sign, either for one value or, when the
 * parameter is "List", for a comma-separated list of bend angles.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;


namespace Calrerel.Electrical.Revit.WirePull
{
	class DegreesConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if(parameter != null && parameter.ToString() == "List") {
				List<double> paramList = value as List<double>;
				if(paramList != null) {
					string retVal = "";
					foreach(double bend in paramList) {
						if(!string.IsNullOrEmpty(retVal)) { retVal += ", "; }
						// Converts radians to degrees, rounded by F0, so 1.5708 gives "90°".
						retVal += (bend * (180 / Math.PI)).ToString("F0") + "°";
					}
					return retVal;
				}
			}
			else {
				// A null value gives 0 here, and a value that cannot be converted throws.
				double val = System.Convert.ToDouble(value);
				if(val == 0 && parameter != null) { if(parameter.ToString() == "IgnoreZeros") { return string.Empty; } }
				return (val * (180 / Math.PI)).ToString("F0") + "°";
			}
			// Reached only when the "List" parameter comes with a value that is not a
			// List<double>.
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
