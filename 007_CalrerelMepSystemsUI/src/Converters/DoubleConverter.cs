/*
 * Formats a number to two decimals for display and parses edited text back to a double; 3.14159
 * shows as "3.14".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Calrerel.MepSystems.UI.Converters {

    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return System.Convert.ToDouble(value).ToString("F2");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            var strVal = value.ToString();

            double result = 0;
            // Unparseable text returns UnsetValue, so no value is pushed back to the source.
            if (!Double.TryParse(strVal, out result)) {
                return DependencyProperty.UnsetValue;
            }
            return result;
        }
    }
}
