/*
 * Hosts the settings window: it copies the shared LFTSettings.lftSettings into bindable
 * collections and controls, lets the user edit them, and writes them back only when OK is pressed.
 * ReadSettings fills the grids, the conduit-type combo and the check boxes, and SaveSettings
 * reverses that mapping before calling LFTSettings.SaveSettings. Bend offsets are stored in feet
 * and shown as feet-inches or millimetres depending on LFTRibbon.unitSystem, so edits are
 * converted back to feet in the cell-edit handler. Import and export move the whole settings
 * object as one line of JSON, and other buttons handle licence status, diagnostics zipping and
 * data-parameter ordering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.UI;
using Calrerel.ConduitStudio.Revit.Models;
using Calrerel.ConduitStudio.Revit.Helpers;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Navigation;

namespace Calrerel.ConduitStudio.Revit.Views
{
    /// <summary>
    /// Interaction logic for frmAppSettings.xaml
    /// </summary>
    public partial class frmAppSettings : Window, IDisposable, INotifyPropertyChanged
    {
        private bool disposedValue;

        /// <summary>
        /// Working copies of the settings lists; they reach LFTSettings only through SaveSettings,
        /// so Cancel discards every grid edit.
        /// </summary>
        private ObservableCollection<BendLength> bendLengths = new ObservableCollection<BendLength>();
        private ObservableCollection<DataParameter> dataParameters = new ObservableCollection<DataParameter>();
        /// <summary>
        /// Raises PropertyChanged from the setter because ReadSettings replaces the collection
        /// rather than clearing it, and bindings on this property must see the new instance.
        /// </summary>
        public ObservableCollection<BendOffset> bendOffsets
        {
            get { return _bendOffsets; }
            set
            {
                _bendOffsets = value;
                NotifyPropertyChanged();
            }
        }
        private ObservableCollection<BendOffset> _bendOffsets { get; set; } = new ObservableCollection<BendOffset>();

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// DataContext is set to the window itself so bindings resolve against bendOffsets, and
        /// ReadSettings runs before the combo is checked because it is what fills cmbConduitType.
        /// Selecting index 0 then raises SelectionChanged, which refreshes the bend table filter.
        /// </summary>
        public frmAppSettings()
        {
            InitializeComponent();

            // Set the DataContext property to the instance of the window
            DataContext = this;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ReadSettings();
            CheckLicense();
            // Set the default selected item
            if (cmbConduitType.Items.Count > 0)
            {
                cmbConduitType.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Adds each distinct familyType that has at least one present offset, in alphabetical
        /// order; GroupBy plus First keeps one entry per type.
        /// </summary>
        private void PopulateConduitTypes()
        {
            // Populate the combo box with unique conduit types
            cmbConduitType.Items.Clear();
            foreach (var type in LFTSettings.lftSettings.bendOffsets
                .Where(x => x.present)
                .GroupBy(x => x.familyType)
                .Select(grp => grp.First())
                .OrderBy(x => x.familyType))
            {
                cmbConduitType.Items.Add(type.familyType);
            }
        }

        /// <summary>
        /// Fills the display strings from the stored values, which are in feet: multiplying by 12
        /// gives inches, and by 25.4 more gives millimetres. For example, an offset of 0.03125 ft
        /// is 0.375 in, which is 9.525 mm and is shown as "10mm". A unit system other than
        /// "imperial" or "metric" leaves the display strings unchanged.
        /// </summary>
        private void UpdateBendOffsets()
        {
            foreach (var bendOffset in LFTSettings.lftSettings.bendOffsets)
            {
                if (LFTRibbon.unitSystem == "imperial")
                {
                    bendOffset.conduitSizeDisplay = Tools.ConduitTools.ConvertToFeetInches((bendOffset.conduitSize * 12).ToString(), LFTSettings.lftSettings.rounding);
                    bendOffset.offsetDisplay = Tools.ConduitTools.ConvertToFeetInches((bendOffset.offset * 12).ToString(), LFTSettings.lftSettings.rounding);
                    bendOffset.minLengthDisplay = Tools.ConduitTools.ConvertToFeetInches((bendOffset.minLength * 12).ToString(), LFTSettings.lftSettings.rounding);
                }
                if (LFTRibbon.unitSystem == "metric")
                {
                    int rounded = (int)Math.Round((bendOffset.conduitSize * 12 *25.4));
                    bendOffset.conduitSizeDisplay = (rounded).ToString() + "mm";
                    rounded = (int)Math.Round((bendOffset.offset * 12 * 25.4));
                    bendOffset.offsetDisplay = (rounded).ToString() + "mm";
                    rounded = (int)Math.Round((bendOffset.minLength * 12 * 25.4));
                    bendOffset.minLengthDisplay = (rounded).ToString() + "mm";
                }
            }
        }

        /// <summary>
        /// Makes a single click on a cell that is not being edited both focus and select it.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (!cell.IsEditing)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                if (!cell.IsSelected)
                {
                    cell.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Offset rows that are null, or whose offset and minLength are both zero, are dropped on
        /// save. The scale text loses its percent sign and is divided by 100, so "85%" becomes
        /// 0.85, which is also pushed straight to the dockable window.
        /// </summary>
        private void SaveSettings()
        {
            LFTSettings.lftSettings.bendLengths = bendLengths.ToList();
            LFTSettings.lftSettings.dataParameters = dataParameters.ToList();
            LFTSettings.lftSettings.bendOffsets = bendOffsets.ToList().Where(x => x != null && (x.offset != 0 || x.minLength != 0)).ToList();
            LFTSettings.lftSettings.dockScale = Convert.ToDouble(cmbScale.Text.Replace("%", "")) / 100.0;
            LFTSettings.lftSettings.rounding = GetRoundingDecimal(cmbRounding.Text);
            LFTSettings.lftSettings.OverwriteBendSheets = (bool)chkOverWriteBendSheets.IsChecked;
            LFTSettings.lftSettings.OpenAutoNumberSettings = (bool)chkOpenAutoNumber.IsChecked;
            LFTSettings.lftSettings.AutoSyncRunData = (bool)chkAutoSyncRunData.IsChecked;
            LFTSettings.lftSettings.submitAnalytics = (bool)chkUsage.IsChecked;
            LFTSettings.lftSettings.relativeRotations = (bool)chkRelativeRotations.IsChecked;

            LFTSettings.SaveSettings();
            LFTRibbon.m_MyDockableWindow.ScaleValue = LFTSettings.lftSettings.dockScale;
        }

        /// <summary>
        /// Maps the rounding combo text to inches per step; any unknown text falls back to 0.125.
        /// </summary>
        private decimal GetRoundingDecimal(string rounding)
        {
            switch (rounding)
            {
                case "1/4''":
                    return 0.25M;
                case "1/8''":
                    return 0.125M;
                case "1/16''":
                    return 0.0625M;
                case "1/32''":
                    return 0.03125M;
                default:
                    return 0.125M;
            }
        }

        /// <summary>
        /// Inverse of GetRoundingDecimal, used by ReadSettings; a value matching none of the four
        /// steps is shown as "1/8''", which would be saved back as 0.125.
        /// </summary>
        private string GetRoundingString(decimal rounding)
        {
            if (rounding == 0.25M)
            {
                return "1/4''";
            }
            if (rounding == 0.125M)
            {
                return "1/8''";
            }
            if (rounding == 0.0625M)
            {
                return "1/16''";
            }
            if (rounding == 0.03125M)
            {
                return "1/32''";
            }
            return "1/8''";
        }

        /// <summary>
        /// Rebuilds every control from LFTSettings.lftSettings, so it is also called after an
        /// import to show the loaded values. The dock scale is written with the invariant culture,
        /// so 0.85 shows as "85%".
        /// </summary>
        public void ReadSettings()
        {
            bendLengths.Clear();
            foreach (var value in LFTSettings.lftSettings.bendLengths)
            {
                bendLengths.Add(value);
            }
            grdParameters.ItemsSource = bendLengths;

            dataParameters.Clear();
            foreach (var value in LFTSettings.lftSettings.dataParameters)
            {
                dataParameters.Add(value);
            }
            grdDataParameters.ItemsSource = dataParameters;

            // PopulateConduitTypes and UpdateBendOffsets read from LFTSettings, not from this new
            // collection, so the display strings are set on the same BendOffset objects the grid
            // now holds.
            bendOffsets = new ObservableCollection<BendOffset>(LFTSettings.lftSettings.bendOffsets);
            PopulateConduitTypes();
            UpdateBendOffsets();
            cmbRounding.Text = GetRoundingString(LFTSettings.lftSettings.rounding);
            chkOverWriteBendSheets.IsChecked = LFTSettings.lftSettings.OverwriteBendSheets;
            chkOpenAutoNumber.IsChecked = LFTSettings.lftSettings.OpenAutoNumberSettings;
            chkAutoSyncRunData.IsChecked = LFTSettings.lftSettings.AutoSyncRunData;
            chkUsage.IsChecked = LFTSettings.lftSettings.submitAnalytics;
            chkRelativeRotations.IsChecked = LFTSettings.lftSettings.relativeRotations;
            cmbScale.Text = (LFTSettings.lftSettings.dockScale * 100.0).ToString("0.#", CultureInfo.InvariantCulture) + "%";

            chkUsage.IsChecked = LFTSettings.lftSettings.submitAnalytics;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// Saving happens before DialogResult is set, so the settings are written before the caller
        /// sees true.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// Adds a length parameter only when the text is non-empty and no existing entry has
        /// exactly the same name (the comparison is case-sensitive), then clears the box.
        /// </summary>
        private void btnAddParameter_Click(object sender, RoutedEventArgs e)
        {
            if (txtCustomParameter.Text.Length > 0 && (from x in bendLengths where x.bendLength == txtCustomParameter.Text select x).Count() == 0)
            {
                bendLengths.Add(new BendLength
                {
                    bendLength = txtCustomParameter.Text
                });
                txtCustomParameter.Text = string.Empty;
            }
        }

        /// <summary>
        /// The row object comes from the clicked button's DataContext; the entry named "Conduit
        /// Length" cannot be removed.
        /// </summary>
        private void btnDeleteParameter_Click(object sender, RoutedEventArgs e)
        {
            BendLength bendLength = (sender as Button).DataContext as BendLength;
            if (bendLength.bendLength == "Conduit Length")
            {
                TaskDialog.Show("Settings", "'Conduit Length' is reserved for default Autodesk Content.");
            }
            else
            {
                bendLengths.Remove(bendLength);
                grdParameters.Items.Refresh();
            }
        }

        /// <summary>
        /// Only records that disposal happened; there are no resources released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void ModeLicensed()
        {
            txtStatus.Text = "You are currently licensed.";
            btnDeactivateLicense.Visibility = Visibility.Visible;
        }

        private void ModeUnlicensed()
        {
            txtStatus.Text = "You are currently Unlicensed.";
            btnDeactivateLicense.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// When licenseProdData is null neither mode runs, so the status text and deactivate button
        /// keep their XAML defaults.
        /// </summary>
        private void CheckLicense()
        {
            if (LFTRibbon.licenseProdData != null)
            {
                if (LFTRibbon.눚)
                {
                    ModeLicensed();
                }
                else
                {
                    ModeUnlicensed();
                }
            }
        }

        /// <summary>
        /// Passes the link's absolute URI to Process.Start and marks the event handled so the
        /// window does not try to navigate itself.
        /// </summary>
        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Clears selectedRow so the up and down buttons read a fresh selection rather than the
        /// removed item.
        /// </summary>
        private void btnDeleteDataParameter_Click(object sender, RoutedEventArgs e)
        {
            DataParameter bendData = (sender as Button).DataContext as DataParameter;
            dataParameters.Remove(bendData);
            selectedRow = null;
            grdDataParameters.Items.Refresh();
        }

        /// <summary>
        /// Adds a data parameter only when its name is non-empty and not already listed; the column
        /// header may be empty.
        /// </summary>
        private void btnAddDataParameter_Click(object sender, RoutedEventArgs e)
        {
            if (txtDataParameter.Text.Length > 0 && (from x in dataParameters where x.dataParameter == txtDataParameter.Text select x).Count() == 0)
            {
                dataParameters.Add(new DataParameter
                {
                    dataParameter = txtDataParameter.Text,
                    columnHeader = txtColumnName.Text
                });
                txtDataParameter.Text = string.Empty;
                txtColumnName.Text = string.Empty;
                selectedRow = null;
            }
        }
        /// <summary>
        /// Set by the move buttons from the grid's first selected cell and cleared after adds and
        /// deletes.
        /// </summary>
        private DataParameter selectedRow;

        /// <summary>
        /// Moves the row of the first selected cell up one place. An index of 0, or -1 when the
        /// item is not in the list, satisfies the &lt;= 0 check, so nothing moves.
        /// </summary>
        private void btnDataUp_Click(object sender, RoutedEventArgs e)
        {
            selectedRow = grdDataParameters.SelectedCells.Count > 0 ? grdDataParameters.SelectedCells[0].Item as DataParameter : null;
            if (selectedRow != null)
            {
                int currentIndex = dataParameters.IndexOf(selectedRow);

                if (currentIndex <= 0)
                {
                    // Already at the top of the list. Item won't be moved.
                }
                else
                {
                    dataParameters.Move(currentIndex, currentIndex - 1);
                }
            }
        }

        /// <summary>
        /// Mirror of btnDataUp_Click: the last row, or an item not found (-1), stays where it is.
        /// </summary>
        private void btnDataDown_Click(object sender, RoutedEventArgs e)
        {
            selectedRow = grdDataParameters.SelectedCells.Count > 0 ? grdDataParameters.SelectedCells[0].Item as DataParameter : null;
            if (selectedRow != null)
            {
                int currentIndex = dataParameters.IndexOf(selectedRow);

                if ((currentIndex == -1) ||
                    (currentIndex >= dataParameters.Count - 1))
                {
                    // Already at the bottom of the list.  Item won't be moved.
                }
                else
                {
                    dataParameters.Move(currentIndex, currentIndex + 1);
                }
            }
        }

        /// <summary>
        /// Parses an edited offset (display column 2) or minimum length (display column 3) and
        /// stores it in feet on the row's BendOffset. The letters m, double quotes and apostrophes
        /// are stripped first, so "20mm" becomes "20" and "1.5\"" becomes "1.5". A cancelled edit,
        /// or text that does not parse as a number, leaves the stored value unchanged.
        /// </summary>
        private void grdBendTable_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                return;
            }
            TextBox t = e.EditingElement as TextBox;
            var context = e.EditingElement.DataContext as BendOffset;
            string newValue = t.Text.ToString().Replace("m", "").Replace("\"", "").Replace("'", "");
            // An emptied cell counts as zero, which also guarantees at least one character for the
            // sign check below.
            if (string.IsNullOrEmpty(newValue))
            {
                newValue = "0";
            }
            int columnSelected = -1;
            columnSelected = e.Column.DisplayIndex;
            // Fractions and spaces are refused for both editable columns because double.TryParse
            // cannot read them; the message shows examples for the current unit system.
            if (columnSelected == 2)
            {
                if (newValue.Contains("/") || newValue.Contains(" "))
                {
                    if (LFTRibbon.unitSystem == "imperial")
                    {
                        MessageBox.Show("Enter offset values in a decimal format.  Ex: 0.375\" or -1.25\"", LFTRibbon.applicationName);
                    }
                    else
                    {
                        MessageBox.Show("Enter offset values in a decimal format.  Ex: 20mm or -40mm", LFTRibbon.applicationName);
                    }
                    return;
                }
            }
            if (columnSelected == 3)
            {
                if (newValue.Contains("/") || newValue.Contains(" "))
                {
                    if (LFTRibbon.unitSystem == "imperial")
                    {
                        MessageBox.Show("Enter length values in a decimal format.  Ex: 0.375\" or 1.25\"", LFTRibbon.applicationName);
                    }
                    else
                    {
                        MessageBox.Show("Enter length values in a decimal format.  Ex: 20mm or 40mm", LFTRibbon.applicationName);
                    }
                    return;
                }

            }
            // The minus sign is removed before parsing and conversion so that the display
            // formatting works on a positive number, then it is added back later.
            bool isNegative = false;
            if (newValue.Substring(0, 1) == "-")
            {
                isNegative = true;
                newValue = newValue.Substring(1, newValue.Length-1);
            }
            if (!double.TryParse(newValue, out double value))
            {
                return;
            }
            // Imperial input is in inches, so 1.5 becomes 0.125 ft. Metric input is in
            // millimetres, so 20 becomes 20 / 25.4 / 12 ≈ 0.0656 ft. The metric display keeps only
            // the first run of digits, so "20.5" shows "20mm" while the stored value still uses
            // 20.5.
            if (LFTRibbon.unitSystem == "imperial")
            {
                newValue = Tools.ConduitTools.ConvertToFeetInches(newValue, LFTSettings.lftSettings.rounding);
                value = value / 12.0;
            }
            else
            {
                newValue = Regex.Match(newValue, @"\d+").Value + "mm";
                value = value / 25.4 / 12.0;
            }
            // The sign is restored only for the offset column, so "-3" typed in the length column
            // is stored and shown as 3.
            if (isNegative && columnSelected == 2)
            {
                newValue = "-" + newValue;
                value = 0 - value;
            }
            // Writing back to the editing TextBox puts the formatted text in place of what was
            // typed.
            t.Text = newValue;
            if (columnSelected == 2)
            {
                context.offset = value;
            }
            if (columnSelected == 3)
            {
                context.minLength = value;
            }
        }

        /// <summary>
        /// After an edit in display column 0, identifier is set to false on every other row, so no
        /// other row keeps it set.
        /// </summary>
        private void grdDataParameters_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.Column == null)
            {
                return;
            }
            int columnSelected = -1;
            columnSelected = e.Column.DisplayIndex;
            if (columnSelected == 0)
            {
                var context = e.Row.Item as DataParameter;
                foreach (DataParameter dp in dataParameters)
                {
                    if (dp != context)
                    {
                        dp.identifier = false;
                    }
                }
            }
            // The grid is refreshed only when the row has left edit mode, because WPF refuses
            // Items.Refresh during an edit transaction.
            if (!e.Row.IsEditing)
            {
                grdDataParameters.Items.Refresh();
            }
        }

        /// <summary>
        /// Loads settings from a file whose first line is the JSON written by
        /// btnExportSettings_Click, saves them at once, and reloads the form. A reference to the
        /// previous settings object is kept so that an exception puts it back. If the dialog is
        /// cancelled, FileName stays empty and nothing happens.
        /// </summary>
        private void btnImportSettings_Click(object sender, RoutedEventArgs e)
        {
            var origSettings = LFTSettings.lftSettings;
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.ShowDialog();
            if (dlg.FileName != "")
            {
                try
                {
                    string[] jsonData = new string[1];
                    int i = 0;
                    string line;
                    // Read the file line by line.  
                    System.IO.StreamReader file = new System.IO.StreamReader(dlg.FileName);
                    while ((line = file.ReadLine()) != null)
                    {
                        jsonData[i] = line;
                        i++;
                    }
                    // An empty first line leaves the current settings in place, although they are
                    // still saved and reloaded below.
                    if (!string.IsNullOrEmpty(jsonData[0]))
                    {
                        LFTSettings.lftSettings = JsonConvert.DeserializeObject<LFTRibbonSettings>(jsonData[0]);
                    }
                    // A missing bend length list is replaced with an empty one because
                    // ReadSettings iterates it.
                    if (LFTSettings.lftSettings.bendLengths == null)
                    {
                        LFTSettings.lftSettings.bendLengths = new List<BendLength>();
                    }
                    file.Close();
                    LFTSettings.SaveSettings();
                    ReadSettings();
                    TaskDialog.Show(LFTRibbon.applicationName, "Settings restored from " + dlg.FileName);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Settings Error - Reverting Changes: " + ex.Message, LFTRibbon.applicationName);
                    LFTSettings.lftSettings = origSettings;
                }
            }
        }

        /// <summary>
        /// Creates the file if needed, empties it, then appends the whole settings object as one
        /// JSON line, which is the format the import reads back.
        /// </summary>
        private void btnExportSettings_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.ShowDialog();
            if (dlg.FileName != "")
            {
                string backupFilePath = dlg.FileName;
                try
                {
                    if (!System.IO.File.Exists(backupFilePath))
                    {
                        System.IO.File.Create(backupFilePath).Close();
                    }
                    if (System.IO.File.Exists(backupFilePath))
                    {
                        System.IO.File.WriteAllText(backupFilePath, "");
                        System.IO.StreamWriter settingsFile = new System.IO.StreamWriter(backupFilePath, true);
                        settingsFile.WriteLine(JsonConvert.SerializeObject(LFTSettings.lftSettings));
                        settingsFile.Close();
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Settings Error: " + ex.Message, LFTRibbon.applicationName);
                }
            }
        }

        /// <summary>
        /// Re-runs BendOffset_Filter over the bend table's view so that only rows of the newly
        /// chosen type stay visible.
        /// </summary>
        private void cmbConduitType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (grdBendTable.ItemsSource != null)
            {
                // Refresh the view to apply the filter
                CollectionViewSource.GetDefaultView(grdBendTable.ItemsSource).Refresh();
            }
        }

        /// <summary>
        /// Filter callback for the bend offset view: with no conduit type selected every row is
        /// hidden, and otherwise only rows whose familyType exactly matches the selected text are
        /// shown.
        /// </summary>
        private void BendOffset_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is BendOffset bendOffset)
            {
                if (cmbConduitType.SelectedItem == null)
                {
                    e.Accepted = false;
                    return;
                }
                // Show only rows whose family type matches the selected conduit type
                string selectedType = cmbConduitType.SelectedItem.ToString();
                if (bendOffset.familyType == selectedType)
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }
        }

        /// <summary>
        /// Opens frmStringValue as a modal child of this window with the given title, prompt and
        /// "sheetpath"; nothing here reads a result from it.
        /// </summary>
        private void btnDataPath_Click(object sender, RoutedEventArgs e)
        {
            frmStringValue frm = new frmStringValue("Data Path Parameter", "The path of the bend files can be written to a parameter on the conduit run and elements.  Enter the name of the parameter.", "sheetpath");
            frm.Owner = this;
            frm.ShowDialog();
        }

        /// <summary>
        /// Zips the whole AppPaths.usingDir folder into the chosen file. NLog is shut down first so
        /// its log files are released for reading, then DiagnosticsLog.InitializeFile runs before
        /// anything else is logged. Any failure is reported in a message box.
        /// </summary>
        private void btnDiagnosticsPackage_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "Zip Files (*.zip)|*.zip";
            dlg.FilterIndex = 1; 
            dlg.FileName = "Conduit Studio Diagnostics Package";
            dlg.RestoreDirectory = true;
            if (dlg.ShowDialog() == true)
            {
                string saveFile = dlg.FileName;
                try
                {
                    LFTRibbon.Logger.Info("Releasing file for diagnostics package.");
                    NLog.LogManager.Shutdown();
                    ZipFile.CreateFromDirectory(AppPaths.usingDir, saveFile);
                    DiagnosticsLog.InitializeFile();
                    LFTRibbon.Logger.Info("Diagnostics Package Created: " + saveFile);
                    System.Windows.MessageBox.Show("Diagnostics Package Created: " + saveFile);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Settings Error: " + ex.Message, LFTRibbon.applicationName);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation only when LFTRibbon.눚 is true. After a successful deactivation the
        /// window closes without setting DialogResult, and on failure the message returned by
        /// DeactivateLicense is appended to the error text.
        /// </summary>
        private void btnDeactivateLicense_Click(object sender, RoutedEventArgs e)
        {
            if (LFTRibbon.눚 && MessageBox.Show("Are you sure you want to deactivate the software license on this computer?", "Conduit Studio", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (LicenseCheck.LicenseManager.DeactivateLicense(out string message))
                {
                    MessageBox.Show("The license was successfully deactivated.", "Conduit Studio", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Close();
                }
                else
                {
                    MessageBox.Show("There was a problem deactivating the license.  Please make sure you have an internet connection and try again.  If the issue persists, contact Contoso for assistance.\nError: " + message, "Conduit Studio", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
    }
}
