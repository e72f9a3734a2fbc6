/*
 * Shows one editable row per panel so the user can pick how each panel is exported: an export type
 * and a configuration that can hold the panel's circuits. The constructor builds a PanelExportData
 * row from each panelData entry, defaulting to the first type with the first panel insert that has
 * enough circuits. When a row's type combo box changes, the handler filters the matching
 * collection by circuit count, and for panel schedules also by phase count, after checking the
 * equipment type; if nothing fits it shows a message and restores the previous type. The output
 * folder can be set from a folder browser or from the ExportSchedule settings dialog, and each
 * change also updates the folderLocation label. The export button only closes the window, leaving
 * the choices in exportData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Calrerel.MepSystems.PanelSchedule;
using Grid = System.Windows.Controls.Grid;
using ComboBox = System.Windows.Controls.ComboBox;

namespace Calrerel.MepSystems.UI.Views.PanelSchedule
{
    /// <summary>
    /// Interaction logic for ExportPanelSchedules.xaml
    /// </summary>
    public partial class ExportPanelSchedules : Window
    {
        #region Properties

        /// <summary>
        /// Keyed by panel name; the pair's Key is the equipment type compared with "PanelBoard" and
        /// "Switchboard", and the Value is a "circuits:phases" string, for example "42:3".
        /// </summary>
        Dictionary<string, KeyValuePair<string, string>> panelData { get; set; }
        List<string> ExportTypeOptions { get; set; }
        IEnumerable<string> panelNames { get; set; }
        IEnumerable<string> panelConfigurationNames { get; set; }
        /// <summary>
        /// These three collections are passed by reference to every row and to the settings dialog,
        /// so all of them see the same instances.
        /// </summary>
        ObservableCollection<Insert> panelInserts { get; set; }
        ObservableCollection<Schedule> panelSchedules { get; set; }
        ObservableCollection<Insert> switchboardSchedules { get; set; }
        /// <summary>
        /// Holds one row per panel, in the order the panelData keys enumerate; it stays readable
        /// after the window closes.
        /// </summary>
        public List<PanelExportData> exportData { get; set; }

        #region Folder
        string folder { get; set; }
        public string Folder 
        {
            get
            {
                return folder;
            }
            set
            {
                // The label is rewritten only when the path actually changes.
                if (!folder.Equals(value))
                {
                    folder = value;
                    folderLocation.Content = folder;
                }
            }
        }

        #endregion

        #endregion

        #region Constructors
        public ExportPanelSchedules(Dictionary<string, KeyValuePair<string, string>> panelData, IEnumerable<string> panelConfigurationNames, ObservableCollection<Insert> panelInserts, ObservableCollection<Schedule> panelSchedules, ObservableCollection<Insert> switchboardSchedules, string folder)
        {
            InitializeComponent();
            this.panelData = panelData;
            // The key list is copied once here, and that copy fixes the row order.
            panelNames = panelData.Keys.ToList();
            this.panelConfigurationNames = panelConfigurationNames;
            this.panelInserts = panelInserts;
            this.panelSchedules = panelSchedules;
            this.switchboardSchedules = switchboardSchedules;
            this.folder = folder;
            folderLocation.Content = folder;
            // These strings must match the case labels in the selection handler exactly; the first
            // one is the default type for every new row.
            ExportTypeOptions = new List<string> { "Panel Insert", "Panel Schedule", "Switchboard Schedule" };
            exportData = new List<PanelExportData>();

            // setup data grid
            foreach (string panelName in panelNames)
            {
                int circuitCount;
                // A failed parse leaves circuitCount at 0, so every insert qualifies. Only the
                // part before the first colon is read, so a value with no colon still parses.
                Int32.TryParse(panelData[panelName].Value.Split(':')[0], out circuitCount);

                // With inserts of 84, 42 and 30 circuits in that order and a 42-circuit panel, the
                // options are 84 and 42. The default is 84, because FirstOrDefault follows
                // collection order and does not pick the closest size. If no insert fits, the name
                // is null and the options are empty. ToDictionary needs unique ExportConfiguration
                // values and throws on a repeated one.
                var exportRow = new PanelExportData
                {
                    Export = true,
                    PanelName = panelName,
                    PanelConfigurationName = panelInserts.Where(x => Int32.Parse(x.NumberOfCircuits) >= circuitCount).FirstOrDefault()?.ExportConfiguration,
                    ConfigurationOptions = new ObservableCollection<string>(panelInserts.Where(x => Int32.Parse(x.NumberOfCircuits) >= circuitCount).ToDictionary(x => x.ExportConfiguration, x => x.NumberOfCircuits).Keys),
                    PanelConfigurationType = ExportTypeOptions.First(),

                    PanelInserts = panelInserts,
                    PanelSchedules = panelSchedules,
                    SwitchboardSchedules = switchboardSchedules,

                    ExportTypeOptions = ExportTypeOptions
                };
                exportData.Add(exportRow);
            }

            // updated datagrid with list of panel schedules
            if (exportData.Count > 0)
            {
                // The grid is bound only when at least one row exists. With an empty panelData it
                // keeps whatever the XAML gave it.
                this.selectedPanelDataGrid.DataContext = exportData[0];
                this.selectedPanelDataGrid.ItemsSource = exportData;
            }
        }
        #endregion

        #region Events
        #region Buttons
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the folder field, so the settings dialog opens with the folder chosen here;
            // the folder chosen there is read back when the dialog is closed with OK.
            var editWindow = new ExportSchedule(panelConfigurationNames, panelInserts, panelSchedules, switchboardSchedules, folder);
            if (editWindow.ShowDialog() == true)
            {
                // This goes through the Folder setter, so the label changes only if the dialog
                // returned a different path.
                Folder = editWindow.Model.Folder;
            }
        }

        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is exported here. Closing the window is the whole action, and the row
            // choices remain in exportData.
            this.Close();
        }

        private void folderButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            // Cancelling the browser leaves the current folder untouched.
            if(dlg.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
            {
                Folder = dlg.SelectedPath;
            }
        }
        #endregion

        private void exportConfigurationTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses the row that owns the combo box, falling back to the grid's selected row.
            var selectedValue = (sender as System.Windows.Controls.ComboBox);
            var rowData = selectedValue?.DataContext as PanelExportData;
            // IndexOf returns -1 for a row that is not in the grid, and then nothing is changed.
            var index = rowData != null ? selectedPanelDataGrid.Items.IndexOf(rowData) : selectedPanelDataGrid.SelectedIndex;

            if (index != -1)
            {
                var selectedPanel = (selectedPanelDataGrid.Items[index] as PanelExportData);

                var panelType = "";
                panelType = panelData[selectedPanel.PanelName].Key;

                // Index 1 requires the value to contain a colon. A non-numeric part parses to 0:
                // circuitCount 0 accepts every entry, while phaseCount 0 matches only entries with
                // 0 phases.
                var valuesList = panelData[selectedPanel.PanelName].Value.Split(':');

                int circuitCount;
                int phaseCount;

                Int32.TryParse(valuesList[0], out circuitCount);
                Int32.TryParse(valuesList[1], out phaseCount);

                // A value matching none of the three labels falls through with no change.
                switch (selectedValue.SelectedValue as string)
                {
                    case "Panel Insert":
                        {
                            // The query is deferred. Count, ToDictionary and FirstOrDefault each
                            // run it again, parsing NumberOfCircuits every time.
                            var filteredPanelInserts = panelInserts.Where(x => Int32.Parse(x.NumberOfCircuits) >= circuitCount);
                            if (filteredPanelInserts.Count() > 0)
                            {
                                selectedPanel.ConfigurationOptions = new ObservableCollection<string>(filteredPanelInserts.ToDictionary(x => x.ExportConfiguration, x => x.NumberOfCircuits).Keys);
                                selectedPanel.PanelConfigurationName = filteredPanelInserts.FirstOrDefault().ExportConfiguration;
                            }
                            else
                            {
                                MessageBox.Show("There were no compatible panel schedules found.\nPlease visit your export settings to define a compatible schedule", "VALRELIO WireWorks");
                                // e.RemovedItems[0] is the type that was selected before. Setting
                                // SelectedIndex back raises SelectionChanged again, so the handler
                                // runs once more for the old type and rebuilds its options.
                                selectedValue.SelectedIndex = selectedValue.Items.IndexOf(e.RemovedItems[0]);
                            }
                            break;
                        }
                    case "Panel Schedule":
                        {
                            // Equipment of any other type, including an empty key, is refused
                            // before any filtering happens.
                            if (panelType == "PanelBoard")
                            {
                                // Circuits may exceed the panel's count, but phases must be equal.
                                // For "42:3", schedules of 42/3 and 84/3 qualify, while 42/1 does
                                // not.
                                var filteredPanelSchedules = panelSchedules.Where(x => Int32.Parse(x.NumberOfCircuits) >= circuitCount && Int32.Parse(x.NumberOfPhases) == phaseCount);
                                if (filteredPanelSchedules.Count() > 0)
                                {
                                    selectedPanel.ConfigurationOptions = new ObservableCollection<string>(filteredPanelSchedules.ToDictionary(x => x.ExportConfiguration, x => x.NumberOfCircuits).Keys);
                                    // This repeats the filter above on panelSchedules, so it
                                    // returns the first element of filteredPanelSchedules.
                                    selectedPanel.PanelConfigurationName = panelSchedules.Where(x => Int32.Parse(x.NumberOfCircuits) >= circuitCount && Int32.Parse(x.NumberOfPhases) == phaseCount).FirstOrDefault().ExportConfiguration;
                                }
                                else
                                {
                                    MessageBox.Show("There were no compatible panel schedules found.\nPlease visit your export settings to define a compatible schedule", "VALRELIO WireWorks");
                                    selectedValue.SelectedIndex = selectedValue.Items.IndexOf(e.RemovedItems[0]);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Panel schedules are only compatible with Panel Boards.\n The selected equipment type is: " + panelType, "VALRELIO WireWorks");
                                selectedValue.SelectedIndex = selectedValue.Items.IndexOf(e.RemovedItems[0]);
                            }
                        }
                        break;
                    case "Switchboard Schedule":
                        {
                            // Only the circuit count is checked here; unlike panel schedules,
                            // switchboard schedules are not matched on phases.
                            if (panelType == "Switchboard")
                            {
                                var filteredPanelInserts = switchboardSchedules.Where(x => Int32.Parse(x.NumberOfCircuits) >= circuitCount);
                                if (filteredPanelInserts.Count() > 0)
                                {
                                    selectedPanel.ConfigurationOptions = new ObservableCollection<string>(filteredPanelInserts.ToDictionary(x => x.ExportConfiguration, x => x.NumberOfCircuits).Keys);
                                    // Like the panel schedule case, this re-runs the same filter
                                    // and takes the first match in collection order.
                                    selectedPanel.PanelConfigurationName = switchboardSchedules.Where(x => Int32.Parse(x.NumberOfCircuits) >= circuitCount).FirstOrDefault().ExportConfiguration;
                                }
                                else
                                {
                                    MessageBox.Show("There were no compatible panel schedules found.\nPlease visit your export settings to define a compatible schedule", "VALRELIO WireWorks");
                                    selectedValue.SelectedIndex = selectedValue.Items.IndexOf(e.RemovedItems[0]);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Switchboard schedules are only compatible with Switchboard Boards.\n The selected equipment type is: " + panelType, "VALRELIO WireWorks");
                                selectedValue.SelectedIndex = selectedValue.Items.IndexOf(e.RemovedItems[0]);
                            }
                        }
                        break;
                }
            }
            // This forces a synchronous layout pass, so the grid is measured and arranged with the
            // row's new options and name before the handler returns.
            selectedPanelDataGrid.UpdateLayout();
        }
        #endregion
    }
}
