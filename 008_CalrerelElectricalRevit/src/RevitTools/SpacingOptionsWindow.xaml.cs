/*
 * A dialog for editing conduit selection tiers in a data grid, plus a context-menu action that
 * stacks two selected tiers back to back. The grid and combo box are bound to the ConduitSelection
 * lists themselves, so edits change those tier objects in place, and OK or Cancel only set
 * DialogResult for the caller of ShowDialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.TextFormatting;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Helpers;

namespace Calrerel.Electrical.Revit.RevitTools
{
	/// <summary>
	/// Interaction logic for SpacingOptionsWindow.xaml
	/// </summary>
	public partial class SpacingOptionsWindow : Window
	{
		List<ConduitSelectionTier> _selectionTiers;
		public SpacingOptionsWindow( ConduitSelection conduitSelection, UIDocument uiDocument)
		{
			InitializeComponent();

			dataGrid.ItemsSource = conduitSelection.SelectionTiers;
			ElevationReferenceComboBox.ItemsSource = conduitSelection.VerticalOrientationOptions;
			_selectionTiers = conduitSelection.SelectionTiers;

			WindowInteropHelper helper = new WindowInteropHelper(this);

			// Making Revit's main window the owner keeps the dialog above it.
			helper.Owner = uiDocument.Application.MainWindowHandle;
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;

			this.Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;

			this.Close();
		}

		/// <summary>
		/// Needs exactly two selected tiers. The one with the lower Index becomes "Bottom", the
		/// other becomes "Top" and is moved below it by the offset in the menu header, converted
		/// from inches to feet. An unrecognised header leaves the offset at 0, which puts b at a's
		/// elevation.
		/// </summary>
		private void ContextMenuButton_Click( object sender, RoutedEventArgs e )
		{
			var header = ( sender as MenuItem ).Header;

			IList selectedItems = dataGrid.SelectedItems;

			if( selectedItems.Count == 2 )
			{
				ConduitSelectionTier a = selectedItems[0] as ConduitSelectionTier;
				ConduitSelectionTier b = selectedItems[1] as ConduitSelectionTier;
				if( a.Index > b.Index )
				{					
					a = selectedItems[1] as ConduitSelectionTier;
					b = selectedItems[0] as ConduitSelectionTier;
				}
				a.ElevationReference = "Bottom";
				b.ElevationReference = "Top";

				double offset = 0.0;

				if( header is string headerString )
				{
					switch( headerString )
					{
						case "Back to Back - 1 5/8":
							offset = 1.625 / 12.0;
							break;

						case "Back to Back - 3 1/4":
							offset = 3.25 / 12.0;
							break;

						case "Back to Back - 6 1/2":
							offset = 6.5 / 12.0;
							break;
					}
				}


				// offset2 is b's old elevation minus its new one, so LowestElevation moves by the
				// same amount. Example: a at 10, offset 3.25/12 ≈ 0.2708 and b at 9 give a new
				// elevation of 9.7292, offset2 = -0.7292, and LowestElevation rises by 0.7292.
				var offset2 = b.Elevation - ( a.Elevation - offset );
				b.Elevation = a.Elevation - offset;
				b.HighestElevation = a.Elevation - offset;
				b.LowestElevation = b.LowestElevation - offset2;

				// Redraws the rows so the changed tier values appear in the grid.
				dataGrid.Items.Refresh();
			}
			else
			{
				MessageBox.Show( "Vertical Spacing works with 2 tiers selected", "Spacing Tools", MessageBoxButton.OK );
			}
		}
	}
}
