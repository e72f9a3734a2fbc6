/*
 * Code-behind for a window where the user picks an Excel workbook and reviews circuit and panel
 * mappings, all held in a view model read from DataContext. Loading flags the view model and feeds
 * both grids, and closing is accepted only when the view model allows saving.
 */
using Calrerel.MepSystems.UI.ViewModels.PanelSchedule;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Calrerel.MepSystems.UI.Views.PanelSchedule
{
    /// <summary>
    /// Interaction logic for ExportConfigurator.xaml
    /// </summary>
    public partial class ExportConfigurator : Window
    {

        private ExportConfiguratorVM model;

        /// <summary>
        /// Cached on first use, so it is null if DataContext is not an ExportConfiguratorVM.
        /// </summary>
        private ExportConfiguratorVM Model
        {
            get
            {
                if (model == null)
                {
                    model = DataContext as ExportConfiguratorVM;
                }
                return model;
            }
        }

        public ExportConfigurator()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Model.IsViewLoaded = true;

            DataGridCircuitMapping.ItemsSource = Model.CircuitMappings;
            DataGridPanelMapping.ItemsSource = Model.PanelMappings;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // When saving is not enabled, the click does nothing and the window stays open.
            if(Model.IsSaveEnabled == true)
            {
                DialogResult = true;
            }
        }

        private void ChooseFileButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select Panel Schedule Workbook",
                Filter = "Excel Worksheets|*.xlsx|All Files|*.*",
                FilterIndex = 0
            };

            if (dialog.ShowDialog() == true)
            {
                // Errors raised while storing the chosen path are shown in a message box instead
                // of propagating.
                try
                {
                    Model.ExcelFilePath = dialog.FileName;
                    ConfigurationNameTextBox.Focus();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error reading file {dialog.FileName}: {ex.Message}", Title);
                }
            }
        }
    }
}
