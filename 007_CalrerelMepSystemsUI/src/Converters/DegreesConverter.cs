/*
 * Shows radian values as whole-degree text for WPF bindings and parses such text back into
 * radians. The parameter selects a list mode or blanks out zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Calrerel.MepSystems.UI.Converters {
    [ValueConversion(typeof(double), typeof(string))]
    public class DegreesConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // List mode joins every element of a List<double> with commas, so {0, π/2} gives "0°,
            // 90°". Any other value type falls through to an empty string.
            if (parameter != null && parameter?.ToString() == "List") {
                var coll = value as List<double>;

                if (coll != null) {
                    var result = "";
                    foreach (var val in coll) {
                        if (!String.IsNullOrEmpty(result)) {
                            result += ", ";
                        }
                        result += ((val * 180 / Math.PI).ToString("F0")) + "°";
                    }
                    return result;
                }
            } else {
                double val = System.Convert.ToDouble(value);

                if (val == 0.0 && parameter != null && parameter?.ToString() == "IgnoreZeros") {
                    return String.Empty;
                }

                return ((val * 180 / Math.PI).ToString("F0")) + "°";
            }
            return String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (parameter != null && parameter?.ToString() == "List") {
                throw new NotImplementedException();
            }
            var strVal = value.ToString()?.Replace("°", "");

            double result = 0;
            // Text like "90°" parses to 90 and returns about 1.5708. Unparseable text returns
            // UnsetValue, meaning no value is set on the source.
            if (!Double.TryParse(strVal, out result)) {
                return DependencyProperty.UnsetValue;
            }
            return result * Math.PI / 180;
        }
    }
}
