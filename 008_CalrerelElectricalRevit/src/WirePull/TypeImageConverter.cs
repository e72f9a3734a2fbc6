/*
 * Maps a segment type string to an icon: "Elbow" gives the elbow image, and "Straight" or any
 * other value, including null, gives the straight image. Both images are loaded once, from the
 * assembly that holds the dockable pull calculator.
 */
using System;
using System.Windows.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Calrerel.Electrical.Revit;


namespace Calrerel.Electrical.Revit.WirePull
{
	class TypeImageConverter : IValueConverter
	{
		/// <summary>
		/// Static, so all instances share one loaded pair, and the elbow image being null marks
		/// that nothing has been loaded yet.
		/// </summary>
		private static BitmapImage _Elbow;
		private static BitmapImage _Straight;

		private static void LoadImages()
		{
			if(_Elbow == null)
			{
				// ElectricalApplication._DockablePullCalculator must already be set before the
				// first conversion, or GetType here has no object to call on.
				Type calcType = ElectricalApplication._DockablePullCalculator.GetType();
				string uri = string.Format("pack://application:,,,/{0};component/Images/",
					calcType.Assembly.GetName().Name);

				_Elbow = new BitmapImage(new Uri(uri + "Elbow.png"));
				_Straight = new BitmapImage(new Uri(uri + "Straight.png"));
			}
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			LoadImages();
			string retVal = System.Convert.ToString(value);

			if(retVal == "Straight") { return _Straight; }
			else if(retVal == "Elbow") { return _Elbow; }
			else { return _Straight; }
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
