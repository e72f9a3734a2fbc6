/*
 * Displays a length in decimal feet as feet-and-inches text. Both directions go to
 * ExternalConverters.FeetAndInchesConverter when it is set; otherwise Convert formats locally and
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Calrerel.MepSystems.UI.Extensions;

namespace Calrerel.MepSystems.UI.Converters {

    [ValueConversion(typeof(double), typeof(string))]
    public class FeetAndInchesConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (ExternalConverters.FeetAndInchesConverter != null) {
                bool ignoreZeros = false;
                if (parameter != null && parameter?.ToString() == "IgnoreZeros") {
                    ignoreZeros = true;
                }
                return ExternalConverters.FeetAndInchesConverter.Convert(value, ignoreZeros);
            } 

            double inputAsDouble;
            // Values that don't parse as numbers are returned as their own text, unchanged.
            if (Double.TryParse(value.ToString(), out inputAsDouble)) {

                // using extension on double to round up to the nearest inch
                double rounded = inputAsDouble.RoundUpToNearest(1.0 / 12);
                // The sign is taken once, and feet and inches come from the absolute value. A
                // rounded 2.5 gives feet 2 and inches round(12 × 0.5) = 6, while -2.5 gives "-2'
                // 6"" rather than a negative inch count.
                string sign = rounded < 0 ? "-" : "";
                double feet = Math.Floor(Math.Abs(rounded));
                double inches = Math.Round(12 * (Math.Abs(rounded) - feet), 0);
                return $"{sign}{feet}' {inches}\"";
            }
            else
                return value.ToString();


        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (ExternalConverters.FeetAndInchesConverter != null) {
                return ExternalConverters.FeetAndInchesConverter.ConvertBack(value);
            } 

            throw new NotImplementedException();
        }
    }
}
