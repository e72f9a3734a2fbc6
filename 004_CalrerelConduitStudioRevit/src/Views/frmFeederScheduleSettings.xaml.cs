/*
 * Edits a FeederSchedule, which holds a spreadsheet path, a 1-based header row and a list of
 * FeederRule mappings. The constructor uses the passed schedule, or a new one when null is passed,
 * and copies its path and header row. It also snapshots the readable and writable properties of
 * each rule, because the FeederRules collection holds the same rule instances as the schedule.
 * Changes made through the dialog therefore alter the caller's objects directly. Cancel restores
 * the snapshot and sets FeederSchedule to null, while OK replaces FeederSchedule with a new object
 * built from the current values. Browsing for a file reloads the column names from the chosen
 * header row.
 */
using Calrerel.ConduitStudio.Revit.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrerel.ConduitStudio.Revit.Views
{
    /// <summary>
    /// Interaction logic for frmFeederScheduleSettings.xaml
    /// </summary>
    public partial class frmFeederScheduleSettings : Window, IDisposable, INotifyPropertyChanged
    {
        private bool disposedValue;
        /// <summary>
        /// Holds one entry per non-null rule: the rule instance and a map from each of its
        /// properties to the value it had when the dialog opened. RestoreOriginalRules reads this
        /// map.
        /// </summary>
        private List<Tuple<FeederRule, Dictionary<System.Reflection.PropertyInfo, object>>> _originalRuleValues;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so WPF bindings refresh. By WPF convention, the empty default
        /// name means every property changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        private FeederSchedule _feederSchedule { get; set; }
        public FeederSchedule FeederSchedule
        {
            get { return _feederSchedule; }
            set
            {
                if (value != _feederSchedule)
                {
                    this._feederSchedule = value;
                    NotifyPropertyChanged("FeederSchedule");
                }
            }
        }
        /// <summary>
        /// Holds the same FeederRule instances as FeederSchedule.FeederRules, not copies.
        /// </summary>
        private ObservableCollection<FeederRule> _feederRules { get; set; } = new ObservableCollection<FeederRule>();
        public ObservableCollection<FeederRule> FeederRules
        {
            get { return _feederRules; }
            set
            {
                if (value != _feederRules)
                {
                    this._feederRules = value;
                    NotifyPropertyChanged("FeederRules");
                }
            }
        }
        private string _filePath = string.Empty;
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (value != _filePath)
                {
                    this._filePath = value;
                    NotifyPropertyChanged("FilePath");
                }
            }
        }
        /// <summary>
        /// Stores the header row as text because it is exchanged with the combo box. It is
        /// converted to a number only when columns are read and when OK builds the result.
        /// </summary>
        private string _headerRow { get; set; } = "1";

        public string HeaderRow
        {
            get { return _headerRow; }
            set
            {
                if (value != _headerRow)
                {
                    this._headerRow = value;
                    NotifyPropertyChanged("HeaderRow");
                }
            }
        }
        private ObservableCollection<string> _feederScheduleColumns = new ObservableCollection<string>();

        public ObservableCollection<string> FeederScheduleColumns
        {
            get { return _feederScheduleColumns; }
            set
            {
                if (value != _feederScheduleColumns)
                {
                    this._feederScheduleColumns = value;
                    NotifyPropertyChanged("FeederScheduleColumns");
                }
            }
        }
        public frmFeederScheduleSettings(FeederSchedule _feederSchedule)
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (_feederSchedule == null)
            {
                this.FeederSchedule = new FeederSchedule();
            }
            else
            {
                this.FeederSchedule = _feederSchedule;
            }
            this.FilePath = string.IsNullOrEmpty(this.FeederSchedule.FilePath) ? string.Empty : this.FeederSchedule.FilePath;
            this.HeaderRow = this.FeederSchedule.HeaderRow.ToString();
            // A null rule list is replaced with an empty one so the snapshot and PopulateSettings
            // always have a list to enumerate.
            if (this.FeederSchedule.FeederRules == null)
            {
                this.FeederSchedule.FeederRules = new List<FeederRule>();
            }
            // Takes each public instance property that has a getter, a setter and no index
            // parameters. For example, a rule whose FeederScheduleColumn is "Size" gets an entry
            // mapping that property to "Size". The copy is shallow: reference-type values are
            // stored as references.
            this._originalRuleValues = this.FeederSchedule.FeederRules
                .Where(r => r != null)
                .Select(r => Tuple.Create(r, typeof(FeederRule).GetProperties()
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                    .ToDictionary(p => p, p => p.GetValue(r))))
                .ToList();
            this.PopulateSettings();
            // The handler is attached after PopulateSettings, so setting cmbHeaderRow.Text during
            // setup cannot run it and overwrite HeaderRow.
            this.cmbHeaderRow.SelectionChanged += this.cmbHeaderRow_SelectionChanged;
        }
        /// <summary>
        /// Reloads the column names only when a path is set, then rebuilds FeederRules from the
        /// schedule's list. The refresh button also calls this method. Because the list holds the
        /// same instances, edits already made to the rules are kept and are not undone.
        /// </summary>
        private void PopulateSettings()
        {
            if (!string.IsNullOrEmpty(this.FilePath))
            {
                this.PopulateFeederHeaders();
            }
            this.txtFeederSchedulePath.Text = this.FilePath;
            this.cmbHeaderRow.Text = this.HeaderRow;
            this.FeederRules.Clear();
            foreach (FeederRule dr in this.FeederSchedule.FeederRules.ToList())
            {
                this.FeederRules.Add(dr);
            }
        }
        /// <summary>
        /// Always begins the list with one empty entry. It then converts the 1-based HeaderRow to a
        /// row index and adds each column's cell text from that row. For example, "3" reads
        /// dt.Rows[2].
        /// </summary>
        private void PopulateFeederHeaders()
        {
            this.FeederScheduleColumns.Clear();
            this.FeederScheduleColumns.Add(string.Empty);
            DataTable dt = Tools.ConduitTools.ReadTable(this.FilePath);
            if (dt == null)
            {
                return;
            }
            int rowToSelect = Convert.ToInt32(this.HeaderRow) - 1;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // A cell that cannot be read, such as when the header row lies past the last table
                // row, is skipped. In that case the list can end up holding only the empty entry.
                try
                {
                    this.FeederScheduleColumns.Add(dt.Rows[rowToSelect][i].ToString());
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Focuses and selects a cell on the first mouse press when it is not already editing. The
        /// column at display index 2 is left to the grid's default handling.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell senderCell = sender as DataGridCell;
            if (senderCell.Column.DisplayIndex == 2)
            {
                return;
            }
            if (!senderCell.IsEditing)
            {
                if (!senderCell.IsFocused)
                {
                    senderCell.Focus();
                }

                if (!senderCell.IsSelected)
                {
                    senderCell.IsSelected = true;
                }
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.RestoreOriginalRules();
            // A null FeederSchedule is how Cancel is reported, in contrast to the new object that
            // OK assigns.
            this.FeederSchedule = null;
            this.Close();
        }

        /// <summary>
        /// Writes every saved value back onto the same rule instance through reflection. This
        /// undoes any edits made since the dialog opened.
        /// </summary>
        private void RestoreOriginalRules()
        {
            if (this._originalRuleValues == null)
            {
                return;
            }
            foreach (Tuple<FeederRule, Dictionary<System.Reflection.PropertyInfo, object>> entry in this._originalRuleValues)
            {
                foreach (KeyValuePair<System.Reflection.PropertyInfo, object> kv in entry.Item2)
                {
                    kv.Key.SetValue(entry.Item1, kv.Value);
                }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Null column names are stored as empty strings before the rules are copied into the
            // result.
            foreach (FeederRule feedRule in this.FeederRules)
            {
                if (feedRule.FeederScheduleColumn == null)
                {
                    feedRule.FeederScheduleColumn = string.Empty;
                }
            }
            // Builds a new schedule object rather than changing the one passed in. Its rule list
            // is a copy of the collection, but it holds the same rule instances.
            this.FeederSchedule = new FeederSchedule()
            {
                FilePath = this.FilePath,
                HeaderRow = Convert.ToInt32(this.HeaderRow),
                FeederRules = this.FeederRules.ToList()
            };
            this.Close();
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void btnBrowseForFeederSchedule_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();
                // The dialog starts in the user's Documents folder, with the spreadsheet filter
                // selected first.
                openFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                openFileDlg.Filter = "Spreadsheets (*.CSV,*.XLS,*.XLSX)|*.csv;*.xls;*.xlsx|All Files (*.*)|*.*";
                openFileDlg.FilterIndex = 1;
                if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(openFileDlg.FileName))
                    {
                        this.FilePath = openFileDlg.FileName;
                        this.txtFeederSchedulePath.Text = this.FilePath;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the file dialog is logged and not rethrown.
                LFTRibbon.Logger.Error(ex, "Error in frmFeederScheduleSettings-" + ex.Message + ".");
            }
            // This runs even when no file was chosen, so the column names are rebuilt from the
            // current path.
            this.PopulateFeederHeaders();
        }

        private void btnDataRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.PopulateSettings();
        }
        /// <summary>
        /// The combo box's items must be ComboBoxItem objects for this cast to work. Their Content
        /// text becomes HeaderRow. Changing the row does not reload the column names; Browse or
        /// Refresh does that.
        /// </summary>
        private void cmbHeaderRow_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBoxItem typeItem = (System.Windows.Controls.ComboBoxItem)this.cmbHeaderRow.SelectedItem;
            this.HeaderRow = typeItem.Content.ToString();
        }

        private void grdDataParameters_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.Column == null)
            {
                return;
            }
            int colindex = e.Column.DisplayIndex;
            // Refreshes the grid's items only when the cell edit ends while the row is not in edit
            // mode, so the displayed values are redrawn from the rules.
            bool isEditing = e.Row.IsEditing;
            if (!isEditing)
            {
                this.grdDataParameters.Items.Refresh();
            }
        }
    }
}
