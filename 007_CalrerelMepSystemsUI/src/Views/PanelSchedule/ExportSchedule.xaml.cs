using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Calrerel.MepSystems.PanelSchedule;
using Calrerel.MepSystems.UI.ViewModels.PanelSchedule;
using MessageBox = System.Windows.MessageBox;

namespace Calrerel.MepSystems.UI.Views.PanelSchedule
{
    /// <summary>
    /// Interaction logic for ExportSchedule.xaml
    /// </summary>
    public partial class ExportSchedule : Window
    {
        #region Properties
        /// <summary>
        /// Set in the constructor. The getter falls back to DataContext only if this field is still
        /// null.
        /// </summary>
        ExportScheduleVM model;
        public ExportScheduleVM Model
        {
            get
            {
                if (model == null)
                {
                    model = DataContext as ExportScheduleVM;
                }
                return model;
            }
        }
        #endregion

        #region Constructor
        public ExportSchedule(IEnumerable<string> panelConfigurationNames, ObservableCollection<Insert> panelInserts, ObservableCollection<Schedule> panelSchedules, ObservableCollection<Insert> switchboardSchedules, string folder)
        {
            InitializeComponent();
            // setup view model for the window
            model = new ExportScheduleVM(panelInserts, panelSchedules, switchboardSchedules, folder);
            // Also the window's DataContext, so the Folder TextBlock binds to model.Folder.
            this.DataContext = model;

            // setup the panel insert data grid
            DataGridPanelInserts.DataContext = model;
            // The grids auto-generate columns, so they show every public property of the option
            // types.
            DataGridPanelInserts.ItemsSource = model.PanelInsertOptions;

            // setup the panel schedule data grid
            DataGridPanelSchedules.DataContext = model;
            DataGridPanelSchedules.ItemsSource = model.PanelScheduleOptions;

            // setup the switchboard schedule data grid
            DataGridSwitchboardSchedules.DataContext = model;
            DataGridSwitchboardSchedules.ItemsSource = model.SwitchboardScheduleOptions;
        }
        #endregion

        #region Events

        private void ButtonOKClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return this value; on
            // true the caller reads the folder back.
            DialogResult = true;
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void ChooseFoder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (dlg.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
            {
                // Updated through the view model so the bound TextBlock refreshes; ExportPanelSchedules
                // takes it over when this dialog closes with OK.
                Model.Folder = dlg.SelectedPath;
            }
        }
        #endregion
    }
}
