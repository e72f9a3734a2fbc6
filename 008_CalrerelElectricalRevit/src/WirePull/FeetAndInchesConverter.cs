/*
 * Formats a length as text using the document's unit settings when a document is set and still
 * valid, and otherwise as a plain number with three decimals.
 */
using System;
using System.Windows.Data;
using Autodesk.Revit.DB;


namespace Calrerel.Electrical.Revit.WirePull
{
	class FeetAndInchesConverter : IValueConverter
	{
		/// <summary>
		/// Static and shared by every instance, so it must be set before lengths will format with
		/// document units.
		/// </summary>
		public static Document _Document;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double val = System.Convert.ToDouble(value);
			if(val == 0 && parameter != null) {
				if(parameter.ToString() == "IgnoreZeros") { return string.Empty; }
			}

			if(_Document != null && _Document.IsValidObject) {
				return UnitFormatUtils.Format(_Document.GetUnits(), new ForgeTypeId("autodesk.spec.aec:length"), val, false);
			}
			return val.ToString("F3");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
