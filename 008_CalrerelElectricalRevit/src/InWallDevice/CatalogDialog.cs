/*
 * A WPF window that sets a new DeviceSettingsVM as its data context when constructed. It stops any
 * grid row tagged "ReadOnly" from entering edit mode by cancelling the edit before it begins.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Calrerel.Revit.Common;
using Autodesk.Revit.DB;

namespace Calrerel.Electrical.Revit.InWallDevice
{
    /// <summary>
    /// Interaction logic for CatalogDialog.xaml
    /// </summary>
    public partial class CatalogDialog : Window
    {
        public CatalogDialog()
        {
            InitializeComponent();

            var dsvm = new DeviceSettingsVM();

            // The window's XAML bindings resolve against this view model.
            DataContext = dsvm;

            buildCatalogList();
        }

        private void buildCatalogList()
        {
            
        }

        private void catalogComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            // SelectedItem may be null while the list is cleared or repopulated, so ToString
            // is only called on a non-null item.
            var versionSelected = comboBox.SelectedItem?.ToString();
            if (versionSelected == "Active Items")
            {
               
            }
        }

        private void DataGridCatalogs_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            var row = e.Row;
            // Equals is used on the tag, so an untagged row or a row with any other tag stays
            // editable. Only the exact string "ReadOnly" blocks editing.
            if (row != null && row.Tag != null && row.Tag.Equals("ReadOnly"))
            {
                e.Cancel = true;
            }
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
