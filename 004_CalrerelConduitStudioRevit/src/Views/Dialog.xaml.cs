/*
 * Shows, next to a group of conduit runs, how many are selected, as "(n)", using a WPF value
 * converter that counts the selected items in the group's item collection. It also provides a
 * decorator that scales its content by the inverse of the device DPI factor, so content keeps its
 * device-pixel size.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calrerel.ConduitStudio.Revit.Models;

namespace Calrerel.ConduitStudio.Revit.Views
{
    public class GroupTotalsToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ReadOnlyObservableCollection<object>)
            {
                var getObs = value as ReadOnlyObservableCollection<object>;

                decimal totalValue = 0;
                foreach (var x in getObs)
                {
                    // Each item is cast to ConduitRunData, so any other item type in the group
                    // throws InvalidCastException.
                    if (((ConduitRunData)x).Selected)
                    {
                        totalValue++;
                    }
                }

                // No selected items gives an empty string, so the header shows no count; three
                // selected gives "(3)".
                if (totalValue == 0)
                {
                    return "";
                }
                else
                {
                    return "(" + totalValue.ToString() + ")";
                }


            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    public class DpiDecorator : Decorator
    {
        public DpiDecorator()
        {
            Loaded += (s, e) =>
            {
                // Runs on Loaded because the presentation source is only available once the
                // control is in a visual tree.
                Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                // At 150% scaling M11 and M22 are 1.5, giving a scale of about 0.667 that cancels
                // the system enlargement.
                var dpiTransform = new ScaleTransform(1 / m.M11, 1 / m.M22);
                if (dpiTransform.CanFreeze)
                {
                    dpiTransform.Freeze();
                }
                this.LayoutTransform = dpiTransform;
            };
        }
    }
}
