/*
 * Maps a boolean binding value to a WPF Visibility. The parameter is a semicolon-separated list
 * that can hold the flags Collapsed and Invert in any order, and only one-way conversion is
 * supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Calrerel.MepSystems.UI.Converters {
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter: IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            string[] settings = new string[] { };
            if(parameter != null){
                settings = parameter.ToString()?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
            Visibility invalidVisibility = Visibility.Hidden;
            // Without the Collapsed flag, the hidden state is Hidden, which keeps the element's
            // layout space.
            if (settings.Contains("Collapsed")) {
                invalidVisibility = Visibility.Collapsed;
            }

            // Any value other than a boxed true, including null or a non-bool, counts as false.
            // For example, true with "Collapsed;Invert" gives Collapsed.
            if (true.Equals(value)) {
                return settings.Contains("Invert")
                        ? invalidVisibility
                        : Visibility.Visible;
            } else {
                return settings.Contains("Invert")
                        ? Visibility.Visible
                        : invalidVisibility;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
