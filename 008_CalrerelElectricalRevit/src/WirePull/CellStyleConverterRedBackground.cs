/*
 * Chooses a background brush for a cell in a pull-results grid. The bound value is either a whole
 * results object or one of its rows, and the binding parameter names the column. A value over its
 * allowable limit, or a result string of "Failure", gives red. The overall result can also give
 * yellow or blue. Anything else gives a transparent brush, including a null value, a non-string
 * parameter or an unknown column name.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Calrerel.MepSystems.Electrical;


namespace Calrerel.Electrical.Revit.WirePull
{
	internal class CellStyleConverterRedBackground : IValueConverter
	{
		/// <summary>
		/// Shared by every instance and filled once by CreateBrushes, which checks only this brush,
		/// so all four are created together on the first call.
		/// </summary>
		private static Brush _TransparentBrush;
		private static Brush _BlueBrush;
		private static Brush _YellowBrush;
		private static Brush _RedBrush;

		private static void CreateBrushes()
		{
			if(_TransparentBrush == null) {
				_TransparentBrush = new SolidColorBrush(Colors.Transparent);

				_BlueBrush = new SolidColorBrush(Colors.Blue);
				_BlueBrush.Opacity = 0.5;

				_YellowBrush = new SolidColorBrush(Colors.Yellow);
				_YellowBrush.Opacity = 0.5;

				_RedBrush = new SolidColorBrush(Colors.Red);
				_RedBrush.Opacity = 0.5;
			}
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			ConduitPullResults row = value as ConduitPullResults;

			CreateBrushes();

			if(row != null) {
				if(parameter is string) {
					string parm = parameter as string;
					if(parm == "TotalBendAngle") {
						// A negative total counts as out of range too, so -1 against an allowable
						// 360 gives red.
						if(row.TotalBendAngle < 0 || row.TotalBendAngle > row.AllowableTotalBendAngle) { return _RedBrush; }
					}
					if(parm == "MaxTension") {
						if(row.MaxTension > row.AllowableTotalTension) { return _RedBrush; }
					}
					if(parm == "MaxSidewallPressure") {
						if(row.MaxSidewallPressure > row.AllowableSidewallPressure) { return _RedBrush; }
					}
					if(parm == "OverallResult") {
						if(row.OverallResult == "Failure") { return _RedBrush; }
						// Unlisted result strings are not matched here and fall through to the
						// transparent brush.
						if(row.OverallResult == "Exceeds Fill" || row.OverallResult == "Jam Possible") { return _YellowBrush; }
						if(row.OverallResult == "Invalid") { return _BlueBrush; }
					}
					if(parm == "TotalLength") {
						if(row.MaxPullLengthResult == "Failure") { return _RedBrush; }
					}
				}
			}

			ConduitPullResultsRow row2 = value as ConduitPullResultsRow;
			if(row2 != null) {
				if(parameter is string) {
					string parm = parameter as string;
					if(parm == "BendAngle") {
						if(row2.BendAngleResult == "Failure") { return _RedBrush; }
					}
					if(parm == "TensionStart") {
						if(row2.TensionStartResult == "Failure") { return _RedBrush; }
					}
					if(parm == "TensionEnd") {
						if(row2.TensionEndResult == "Failure") { return _RedBrush; }
					}
					if(parm == "SidewallPressure") {
						if(row2.SidewallPressureResult == "Failure") { return _RedBrush; }
					}
					if(parm == "Length") {
						if(row2.MaxPullLengthResult == "Failure") { return _RedBrush; }
					}
				}
			}

			// Reached when the value matched neither type, the parameter was not a string, or no
			// rule fired.
			return _TransparentBrush;
		}

		/// <summary>
		/// Returns null; the converter only works in one direction.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
