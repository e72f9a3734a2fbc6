/*
 * Backs a WPF page that Revit hosts as a dockable pane. One tab holds length-split settings;
 * another holds a grouped, filterable grid of conduit runs. Every Revit action follows one path: a
 * handler puts its inputs in shared static state (LFTSettings.lftSettings,
 * RunDataManager.SelectedRunIds and the Update* fields, AutoNumberCommand.runsWithinWorkset), then
 * MakeRequest stores a request id on the LFTRequestHandler and raises the ExternalEvent, and Revit
 * runs the work later in its API context. Split commands must first pass SetSplitSettings, which
 * reads whichever unit's boxes are showing, validates them and saves the settings. Grouping and
 * sorting live on the "ConduitRuns" CollectionViewSource resource and are rebuilt by
 * UpdateGrouping from the column picked in cmbGroupBy. Filtering reads txtDataFilter and
 * showSelected after a 750 ms typing pause, and view refreshes save each group's expander state
 * and restore it once the dispatcher is idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.ComponentModel;
using Calrerel.ConduitStudio.Revit.Models;
using System.Timers;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Tools;
using UTL_Helper_v3;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using TextBox = System.Windows.Controls.TextBox;

namespace Calrerel.ConduitStudio.Revit.Views
{
    public partial class frmLFTDock : Page, IDockablePaneProvider, INotifyPropertyChanged
    {

        /// <summary>
        /// When true, ConduitRunViewSource_Filter rejects every run whose Selected flag is false.
        /// The two tglFilterSelected handlers set it before they refresh the view.
        /// </summary>
        private bool showSelected = false;

        /// <summary>
        /// Handler whose m_Request receives the request id in MakeRequest. It is shared with the
        /// ExternalEvent passed in alongside it.
        /// </summary>
        private LFTRequestHandler m_Handler;

        /// <summary>
        /// Raised after each request id is stored, so Revit calls the handler when it can next run
        /// API work.
        /// </summary>
        private ExternalEvent m_ExEvent;
        /// <summary>
        /// Last vertical scroll offset of the grid, truncated to an int by
        /// grdConduitRun_ScrollChanged and passed to ScrollIntoView when group state is restored.
        /// </summary>
        private int itemInView;

        /// <summary>
        /// Pane that this pane tabs behind when docked as Tabbed. Guid.Empty leaves TabBehind null
        /// in SetupDockablePane.
        /// </summary>
        private Guid m_targetGuid = Guid.Empty;

        internal ObservableCollection<Information> ListInformation { get; set; }
        /// <summary>
        /// Cell captured in grdConduitRun_BeginningEdit. CellEditEnding reads the bound value from
        /// its item to compare against the edited text.
        /// </summary>
        private DataGridCellInfo activeCellAtEdit { get; set; }
        /// <summary>
        /// Bound through DataContext = this; each assignment raises PropertyChanged under the name
        /// "conduitInfo" via CallerMemberName, so bound controls pick up the new object.
        /// </summary>
        public ConduitInfo conduitInfo
        {
            get
            {
                return _conduitInfo;
            }
            set
            {
                _conduitInfo = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name. Setters can
        /// therefore call this with no argument and still raise the matching name.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Run collection from RunDataManager.RunData. It is assigned once in the constructor and
        /// raises no change notification of its own.
        /// </summary>
        public ObservableCollection<ConduitRunData> conduitRuns { get; set; }

        /// <summary>
        /// Starts out pointing at the handler's static m_ConduitInfo, the same object whose
        /// selectedSegments UpdateSelected writes.
        /// </summary>
        private ConduitInfo _conduitInfo { get; set; } = LFTRequestHandler.m_ConduitInfo;

        #region window sizing

        /// <summary>
        /// Holds the page width captured in DockableDialogs_Loaded.
        /// </summary>
        private double previousWidth = 100;

        #endregion

        /// <summary>
        /// Debounce timer for the data filter. txtDataFilter_KeyUp restarts it on every key, so the
        /// refresh fires only after 750 ms without typing. Its Elapsed event runs on a pool thread,
        /// which is why TextInput_OnKeyUpDone goes through the Dispatcher.
        /// </summary>
        private Timer _timer = new Timer(750) { Enabled = false };

        public frmLFTDock(ExternalEvent exEvent, LFTRequestHandler handler)
        {
            this.InitializeComponent();

            m_Handler = handler;
            m_ExEvent = exEvent;
            // Making the page its own DataContext lets the XAML bind to conduitInfo, conduitRuns
            // and ScaleValue directly.
            this.DataContext = this;

            // The lambda forwards Elapsed to TextInput_OnKeyUpDone, which stops the timer so it
            // does not keep firing every 750 ms.
            _timer.Elapsed += (sender, e) =>
                TextInput_OnKeyUpDone(sender, e);

            // These subscriptions come before PopulateSettings. When that method sets IsChecked on
            // a unit option, the matching Checked handler runs and converts from the other unit's
            // boxes, which PopulateSettings has already filled in.
            this.opt_btn1.Checked += opt_btn1_Checked;
            this.opt_btn2.Checked += opt_btn2_Checked;

            this.opt_view1.Checked += opt_view1_Checked;
            this.opt_view2.Checked += opt_view2_Checked;

            // Column visibility has to be settled before PopulateGroupBy, because the group-by
            // list is built only from visible columns.
            UpdateConduitDataGrid();
            PopulateGroupBy();
            PopulateSettings();
            CheckForFeederSchedule();
            conduitInfo = LFTRequestHandler.m_ConduitInfo;
            conduitRuns = RunDataManager.RunData;

            CollectionViewSource.GetDefaultView(grdConduitRun.Items).CollectionChanged += grdConduitRun_CollectionChanged;
            LFTRibbon.Start = true;
        }


        /// <summary>
        /// Zoom factor for the page, with a default of 1.0. Every assigned value passes through
        /// OnCoerceScaleValue before it is stored.
        /// </summary>
        public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register(
    "ScaleValue", typeof(double), typeof(frmLFTDock), new UIPropertyMetadata(1.0, OnScaleValueChanged, OnCoerceScaleValue));

        /// <summary>
        /// Static coercion callback that forwards to the instance override. For an object of
        /// another type the value is returned unchanged.
        /// </summary>
        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            frmLFTDock zoomAndPanControl = o as frmLFTDock;
            if (zoomAndPanControl != null)
                return zoomAndPanControl.OnCoerceScaleValue((double)value);
            else
                return value;
        }

        /// <summary>
        /// Static change callback that forwards the old and new values to the instance
        /// OnScaleValueChanged.
        /// </summary>
        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            frmLFTDock zoomAndPanControl = o as frmLFTDock;
            if (zoomAndPanControl != null)
                zoomAndPanControl.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// NaN becomes 1, and anything below 0.1 is raised to 0.1. For example, 0.05 is stored as
        /// 0.1 and 2.5 stays 2.5.
        /// </summary>
        protected virtual double OnCoerceScaleValue(double value)
        {
            if (double.IsNaN(value))
                return 1.0f;

            value = Math.Max(0.1, value);
            return value;
        }

        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {
        }

        public double ScaleValue
        {
            get
            {
                return (double)GetValue(ScaleValueProperty);
            }
            set
            {
                SetValue(ScaleValueProperty, value);
            }
        }

        /// <summary>
        /// Goes through Dispatcher.Invoke so it can be called from threads other than the window's.
        /// It switches the toolbar between two button sets depending on whether
        /// RunDataManager.CurrentFeederSchedule is set.
        /// </summary>
        public void CheckForFeederSchedule()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (RunDataManager.CurrentFeederSchedule == null)
                {
                    ImportExportMode();
                }
                else
                {
                    FeederSyncMode();
                }
            }));
        }

        /// <summary>
        /// With no feeder schedule attached, only Attach and the Excel import and export buttons
        /// are shown.
        /// </summary>
        private void ImportExportMode()
        {
            this.btnAttachFeederSchedule.Visibility = Visibility.Visible;
            this.btnEditFeederSchedule.Visibility = Visibility.Collapsed;
            this.btnDetachFeederSchedule.Visibility = Visibility.Collapsed;
            this.btnSyncFeederSchedule.Visibility = Visibility.Collapsed;
            btnImportFromExcel.Visibility = Visibility.Visible;
            btnExportToExcel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// With a schedule attached, Edit, Detach and Sync are shown, and the Excel import and
        /// export buttons are collapsed.
        /// </summary>
        private void FeederSyncMode()
        {
            this.btnAttachFeederSchedule.Visibility = Visibility.Collapsed;
            this.btnEditFeederSchedule.Visibility = Visibility.Visible;
            this.btnDetachFeederSchedule.Visibility = Visibility.Visible;
            this.btnSyncFeederSchedule.Visibility = Visibility.Visible;
            btnImportFromExcel.Visibility = Visibility.Collapsed;
            btnExportToExcel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Limits runs to the active view. The flag is stored on RunDataManager before the
        /// PopulateConduitRuns request is queued on a worker thread.
        /// </summary>
        private void opt_view2_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            RunDataManager.LimitToActiveView = true;
            UpdateConduitDataGrid();
            PopulateGroupBy();
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.PopulateConduitRuns);
            });
        }

        /// <summary>
        /// Same as opt_view2_Checked, but clears the active-view limit before repopulating.
        /// </summary>
        private void opt_view1_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            RunDataManager.LimitToActiveView = false;
            UpdateConduitDataGrid();
            PopulateGroupBy();
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.PopulateConduitRuns);
            });
        }

        /// <summary>
        /// A cell that is not being edited gets focus and selection on the first left press. A cell
        /// already in edit mode is left alone so text editing is not disturbed.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell.IsEditing == false)
            {
                if (cell.IsFocused == false)
                {
                    cell.Focus();
                }
                if (cell.IsSelected == false)
                {
                    cell.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the group-by choices from the headers of visible columns, skipping empty
        /// headers and the Angle and Bends columns, sorted alphabetically. The earlier choice is
        /// read before ItemsSource is replaced, because replacing it clears the selection. If that
        /// choice is still offered it is restored; otherwise the first entry is taken. For example,
        /// if "Size" was chosen and its column is now collapsed, index 0 is selected.
        /// </summary>
        private void PopulateGroupBy()
        {
            var previousSelection = string.Empty;
            if (cmbGroupBy != null && cmbGroupBy.SelectedItem != null)
            {
                previousSelection = cmbGroupBy.SelectedItem.ToString();
            }
            var groupBy = new List<string>();
            foreach (DataGridColumn grdCol in grdConduitRun.Columns)
            {
                if (grdCol.Visibility != Visibility.Visible) { continue; }
                if (grdCol.Header == null) { continue; }
                if (string.IsNullOrEmpty(grdCol.Header.ToString())) { continue; }
                if (grdCol.Header.ToString() == "Angle" || grdCol.Header.ToString() == "Bends") { continue; }
                groupBy.Add(grdCol.Header.ToString());
            }
            groupBy.Sort();
            cmbGroupBy.ItemsSource = groupBy;
            if (groupBy.Any())
            {
                if (!string.IsNullOrEmpty(previousSelection))
                {
                    if (groupBy.Contains(previousSelection))
                    {
                        cmbGroupBy.Text = previousSelection;
                    }
                    else
                    {
                        cmbGroupBy.SelectedIndex = 0;
                    }
                }
                else
                {
                    cmbGroupBy.SelectedIndex = 0;
                }
            }
        }
        private void grdConduitRun_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs when the typing pause ends. The pending row edit is committed before the view is
        /// refreshed, so the filter does not run against a half-edited row. UpdateSelected then
        /// recounts the selected runs.
        /// </summary>
        private void TextInput_OnKeyUpDone(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();

            Dispatcher.Invoke(new Action(() =>
            {
                grdConduitRun.CommitEdit(DataGridEditingUnit.Row, true);
                CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource).Refresh();
                UpdateSelected();
            }));
        }

        #region IDockablePaneProvider Members

        // This is a callback function, which will be triggered
        // when Revit need to know the DockablePanel instance to show a dialog.
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            // Revit calls this when the pane is registered, so SetInitialDockingParameters has to
            // run before then for its values to apply.
            data.FrameworkElement = DockableDialogs;
            data.InitialState = new DockablePaneState();
            DockablePaneProviderData state = new DockablePaneProviderData();
            data.InitialState.DockPosition = m_position;

            DockablePaneId id = null;
            if (m_targetGuid != Guid.Empty)
                id = new DockablePaneId(m_targetGuid);

            // TabBehind only matters for a tabbed pane. A null id, from an empty target Guid,
            // leaves Revit to place the tab.
            if (m_position == DockPosition.Tabbed)
                data.InitialState.TabBehind = id;

            // The floating rectangle is built from the stored left, top, right and bottom values,
            // in that order.
            if (m_position == DockPosition.Floating)
                data.InitialState.SetFloatingRectangle(
                    new Autodesk.Revit.DB.Rectangle(
                        m_left, m_top, m_right, m_bottom));
        }
        #endregion

        #region internal methods

        /// <summary>
        /// Only stores the request id and raises the event; the handler's work happens later, when
        /// Revit services external events. Callers that Wait on this therefore only wait for the
        /// request to be queued.
        /// </summary>
        private void MakeRequest(LFTRequestHandler.RequestId request)
        {
            m_Handler.m_Request.Make(request);
            m_ExEvent.Raise();
        }

        #endregion

        #region setting dock location parameters

        /// <summary>
        /// Default docking is on the right, with 1-unit floating bounds, until
        /// SetInitialDockingParameters overrides them.
        /// </summary>
        private DockPosition m_position = DockPosition.Right;

        private int m_left = 1;
        private int m_right = 1;
        private int m_top = 1;
        private int m_bottom = 1;

        /// <summary>
        /// Define an InitialState field to store the 
        /// initial option values of DockablePaneProviderData.
        /// </summary>
        internal void SetInitialDockingParameters(
          int left, int right, int top, int bottom, DockPosition position, Guid targetGuid)
        {
            // Stores the values that SetupDockablePane reads. Nothing here is applied to a pane
            // that is already registered.
            m_position = position;

            m_left = left;
            m_right = right;
            m_top = top;
            m_bottom = bottom;

            m_targetGuid = targetGuid;
        }
        #endregion

        #region window sizing

        /// <summary>
        /// Records the page width once the page has loaded.
        /// </summary>
        private void DockableDialogs_Loaded(object sender, RoutedEventArgs e)
        {
            previousWidth = this.Width;
        }

        /// <summary>
        /// A page wider than 500 and shorter than 500 switches to three columns; any other shape
        /// gets three rows. For example, 800×300 becomes horizontal, while 800×600 and 400×300
        /// become vertical.
        /// </summary>
        private void DockableDialogs_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Width > 500 && this.Height < 500)
            {
                // Horizontal
                SetHorizontal();
            }

            else
            {
                // MakeVertical
                SetVertical();
            }
        }

        /// <summary>
        /// Clears both row and column definitions so no definitions from the horizontal layout
        /// remain. Children keep their Grid.Row values and land in an auto-sized top row, a
        /// star-sized middle row and an auto-sized bottom row.
        /// </summary>
        private void SetVertical()
        {
            grdMain.RowDefinitions.Clear();
            grdMain.ColumnDefinitions.Clear();

            RowDefinition rowDefinitionA = new RowDefinition();
            rowDefinitionA.Height = new GridLength(0, GridUnitType.Auto);
            RowDefinition rowDefinitionB = new RowDefinition();
            rowDefinitionB.Height = new GridLength(1, GridUnitType.Star);
            RowDefinition rowDefinitionC = new RowDefinition();
            rowDefinitionC.Height = new GridLength(0, GridUnitType.Auto);

            grdMain.RowDefinitions.Add(rowDefinitionA);
            grdMain.RowDefinitions.Add(rowDefinitionB);
            grdMain.RowDefinitions.Add(rowDefinitionC);
        }

        /// <summary>
        /// Three equal star columns share the width. The rows are cleared so every child falls into
        /// row 0.
        /// </summary>
        private void SetHorizontal()
        {
            grdMain.RowDefinitions.Clear();
            grdMain.ColumnDefinitions.Clear();

            ColumnDefinition columnDefinitionA = new ColumnDefinition();
            columnDefinitionA.Width = new GridLength(1, GridUnitType.Star);
            ColumnDefinition columnDefinitionB = new ColumnDefinition();
            columnDefinitionB.Width = new GridLength(1, GridUnitType.Star);
            ColumnDefinition columnDefinitionC = new ColumnDefinition();
            columnDefinitionC.Width = new GridLength(1, GridUnitType.Star);

            grdMain.ColumnDefinitions.Add(columnDefinitionA);
            grdMain.ColumnDefinitions.Add(columnDefinitionB);
            grdMain.ColumnDefinitions.Add(columnDefinitionC);
        }

        /// <summary>
        /// Builds a short text block of the page's Width and Height for diagnostic output.
        /// </summary>
        internal string GetPageWpfData()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("-WFP Page Info-");
            stringBuilder.AppendLine("FrameWorkElement.Width=" + this.Width.ToString());
            stringBuilder.AppendLine("FrameWorkElement.Height=" + this.Height.ToString());
            return stringBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// The UIApplication and active document are stored on RunDataManager and
        /// ApplicationSettings before the settings dialog opens, so both are set while it runs.
        /// </summary>
        private void imgSettings_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UIApplication uiapp = new UIApplication(LFTRibbon.app);
            RunDataManager.UiApplication = uiapp;
            ApplicationSettings.rvtDoc = uiapp.ActiveUIDocument.Document;
            using (var frm = new frmAppSettings())
            {
                var helper = new System.Windows.Interop.WindowInteropHelper(frm);
                // Setting the interop owner to the process's main window handle ties the WPF
                // dialog to the Revit window instead of leaving it without an owner.
                helper.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                frm.ShowDialog();
            }

            // Index 1 is the data tab. Its grid is reloaded only when it is showing, and the
            // RefreshParameterListener request is queued in every case.
            if (tabControl.SelectedIndex == 1)
            {
                RefreshConduitData();
            }
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.RefreshParameterListener);
            });
        }

        /// <summary>
        /// Saves the current settings, without checking the result, and then queues the DoSomething
        /// request.
        /// </summary>
        private void btnDoSomething_Click(object sender, RoutedEventArgs e)
        {
            SetSplitSettings();
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.DoSomething);
            });
        }

        /// <summary>
        /// Returns nullValue for a null or empty string and the string itself otherwise. Callers
        /// pass a zero length in the unit of the box being read.
        /// </summary>
        private string Nz(string dbl, string nullValue)
        {
            if (string.IsNullOrEmpty(dbl))
            {
                return nullValue;
            }
            else
            {
                return dbl;
            }
        }

        /// <summary>
        /// Lengths are stored in feet. The feet-inch text is built from whole inches, for example
        /// 2.5 ft → 30" → FormatFeetInches("30\""). The millimetre text takes the first run of
        /// digits from the value rounded to 2 places, so 0.1 ft → 30.48 mm → "30mm".
        /// </summary>
        private void PopulateSettings()
        {
            txtMinLength_ft.Text = ConduitTools.FormatFeetInches(Math.Round(LFTSettings.lftSettings.minLength * 12, 0).ToString() + "\"");
            txtMaxLength_ft.Text = ConduitTools.FormatFeetInches(Math.Round(LFTSettings.lftSettings.maxLength * 12, 0).ToString() + "\"");
            txtMinLength_mm.Text = Regex.Match(Math.Round((LFTSettings.lftSettings.minLength * 12) * 25.4, 2).ToString(), @"\d+").Value + "mm";
            txtMaxLength_mm.Text = Regex.Match(Math.Round((LFTSettings.lftSettings.maxLength * 12) * 25.4, 2).ToString(), @"\d+").Value + "mm";

            txtRoundLength_ft.Text = ConduitTools.FormatFeetInches(Math.Round(LFTSettings.lftSettings.roundLengths * 12, 0).ToString() + "\"");
            txtRoundLength_mm.Text = Regex.Match(Math.Round((LFTSettings.lftSettings.roundLengths * 12) * 25.4, 2).ToString(), @"\d+").Value + "mm";

            txtMaxBends.Text = LFTSettings.lftSettings.maxBends.ToString();
            // Setting IsChecked raises the option's Checked handler when the state actually
            // changes. That converts between the unit boxes a second time, using the values
            // written just above.
            if (LFTSettings.lftSettings.isImperial)
            {
                opt_btn1.IsChecked = true;
                ModeSplitImperial();
            }
            else
            {
                opt_btn2.IsChecked = true;
                ModeSplitMetric();
            }

            chkAutoNumber.IsChecked = LFTSettings.lftSettings.autoNumber;
            chkAlign.IsChecked = LFTSettings.lftSettings.alignMultiCouplings;
            chkLimitSelection.IsChecked = LFTSettings.lftSettings.limitSelection;
            // Assigning Text on the combo box selects the saved group-by entry only if it is among
            // the items PopulateGroupBy already loaded.
            cmbGroupBy.Text = LFTSettings.lftSettings.selectedGroupBy;
        }

        /// <summary>
        /// Returns false and shows a message when validation fails. The new lengths are then still
        /// in lftSettings in memory, but SaveSettings is not reached. Only the visible unit's boxes
        /// are read; opt_btn1 means feet and inches, opt_btn2 means millimetres.
        /// </summary>
        private bool SetSplitSettings()
        {
            try
            {
                if (opt_btn1.IsChecked == true)
                {
                    LFTSettings.lftSettings.minLength = ConduitTools.ParseFeetInches(Nz(txtMinLength_ft.Text, "0' 0\""));
                    LFTSettings.lftSettings.maxLength = ConduitTools.ParseFeetInches(Nz(txtMaxLength_ft.Text, "0' 0\""));
                    LFTSettings.lftSettings.roundLengths = ConduitTools.ParseFeetInches(Nz(txtRoundLength_ft.Text, "0' 0\""));
                }

                if (opt_btn2.IsChecked == true)
                {
                    LFTSettings.lftSettings.minLength = ConduitTools.MillimetersToFeet(Nz(txtMinLength_mm.Text, "0mm"));
                    LFTSettings.lftSettings.maxLength = ConduitTools.MillimetersToFeet(Nz(txtMaxLength_mm.Text, "0mm"));
                    LFTSettings.lftSettings.roundLengths = ConduitTools.MillimetersToFeet(Nz(txtRoundLength_mm.Text, "0mm"));
                }

                // Comparing at 3 decimal places avoids float noise. For example, min 10' 0"
                // against max 10' 0" gives 10.000 ≥ 10.000 and is rejected, as is min 12' against
                // max 10'.
                if (Math.Round(LFTSettings.lftSettings.minLength, 3) >= Math.Round(LFTSettings.lftSettings.maxLength, 3))
                {
                    TaskDialog.Show("Settings", "Minimum Length must be less than Maximum Length.");
                    return false;
                }

                // The rounding length has to be below the maximum as well. A 10' round length with
                // a 10' maximum is rejected.
                if (Math.Round(LFTSettings.lftSettings.roundLengths, 3) >= Math.Round(LFTSettings.lftSettings.maxLength, 3))
                {
                    TaskDialog.Show("Settings", "Round Length must be less than Maximum Length.");
                    return false;
                }

                LFTSettings.lftSettings.isImperial = opt_btn1.IsChecked.Value;
                LFTSettings.lftSettings.autoNumber = chkAutoNumber.IsChecked.Value;
                LFTSettings.lftSettings.alignMultiCouplings = chkAlign.IsChecked.Value;
                LFTSettings.lftSettings.limitSelection = chkLimitSelection.IsChecked.Value;
                LFTSettings.lftSettings.selectedGroupBy = cmbGroupBy.Text;
                // Convert.ToInt32 throws on empty or non-numeric text. The catch below turns that
                // into the invalid-values message and a false result.
                LFTSettings.lftSettings.maxBends = Convert.ToInt32(txtMaxBends.Text);

                LFTSettings.SaveSettings();
            }
            catch
            {
                TaskDialog.Show("Settings", "Conduit Length Values are Invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Switches the visible boxes to feet and inches and sets LFTRibbon.unitSystem, then
        /// rewrites the min and max feet-inch boxes from the millimetre boxes.
        /// </summary>
        private void opt_btn1_Checked(object sender, RoutedEventArgs e)
        {
            ModeSplitImperial();
            ConvertToImperial();
        }
        private void opt_btn2_Checked(object sender, RoutedEventArgs e)
        {
            ModeSplitMetric();
            ConvertToMetric();
        }

        /// <summary>
        /// Hidden, rather than Collapsed, keeps the hidden unit's boxes taking up layout space, so
        /// the form does not shift when units change.
        /// </summary>
        private void ModeSplitImperial()
        {
            LFTRibbon.unitSystem = "imperial";
            txtMinLength_ft.Visibility = Visibility.Visible;
            txtMaxLength_ft.Visibility = Visibility.Visible;
            txtRoundLength_ft.Visibility = Visibility.Visible;
            txtMinLength_mm.Visibility = Visibility.Hidden;
            txtMaxLength_mm.Visibility = Visibility.Hidden;
            txtRoundLength_mm.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Millimetre text is converted to feet and then written as whole inches. For example,
        /// "762mm" → 2.5 ft → 30" before FormatFeetInches.
        /// </summary>
        private void ConvertToImperial()
        {
            var minLength = ConduitTools.MillimetersToFeet(Nz(txtMinLength_mm.Text, "0mm"));
            var maxLength = ConduitTools.MillimetersToFeet(Nz(txtMaxLength_mm.Text, "0mm"));

            txtMinLength_ft.Text = ConduitTools.FormatFeetInches(Math.Round(minLength * 12, 0).ToString() + "\"");
            txtMaxLength_ft.Text = ConduitTools.FormatFeetInches(Math.Round(maxLength * 12, 0).ToString() + "\"");
        }

        private void ModeSplitMetric()
        {
            LFTRibbon.unitSystem = "metric";
            txtMinLength_ft.Visibility = Visibility.Hidden;
            txtMaxLength_ft.Visibility = Visibility.Hidden;
            txtRoundLength_ft.Visibility = Visibility.Hidden;
            txtMinLength_mm.Visibility = Visibility.Visible;
            txtMaxLength_mm.Visibility = Visibility.Visible;
            txtRoundLength_mm.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Feet-inch text is converted to millimetres, keeping only the digits before the decimal
        /// separator. For example, 2.5 ft → 762.00 → "762mm".
        /// </summary>
        private void ConvertToMetric()
        {
            var minLength = ConduitTools.ParseFeetInches(Nz(txtMinLength_ft.Text, "0' 0\""));
            var maxLength = ConduitTools.ParseFeetInches(Nz(txtMaxLength_ft.Text, "0' 0\""));

            var minWhole = Regex.Match(Math.Round((minLength * 12) * 25.4, 2).ToString(), @"\d+").Value;
            txtMinLength_mm.Text = minWhole + "mm";

            var maxWhole = Regex.Match(Math.Round((maxLength * 12) * 25.4, 2).ToString(), @"\d+").Value;
            txtMaxLength_mm.Text = maxWhole + "mm";
        }


        /// <summary>
        /// Normalises the text through FormatFeetInches when the box loses focus, then validates
        /// and saves. Moving focus away is what commits a typed length.
        /// </summary>
        private void txtMaxLength_ft_LostFocus(object sender, RoutedEventArgs e)
        {
            this.txtMaxLength_ft.Text = ConduitTools.FormatFeetInches(this.txtMaxLength_ft.Text);
            SetSplitSettings();
        }

        /// <summary>
        /// Runs on every text change so ConduitTools.FilterFeetInchesInput can restrict what is
        /// typed.
        /// </summary>
        private void txtMinLength_ft_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConduitTools.FilterFeetInchesInput(sender as TextBox);
        }

        private void txtMaxLength_ft_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConduitTools.FilterFeetInchesInput(sender as TextBox);
        }

        private void txtMinLength_ft_LostFocus(object sender, RoutedEventArgs e)
        {
            this.txtMinLength_ft.Text = ConduitTools.FormatFeetInches(this.txtMinLength_ft.Text);
            SetSplitSettings();
        }

        /// <summary>
        /// Keeps only the first run of digits, so "1200.5mm" becomes "1200mm". Text with no digits
        /// becomes "mm" before SetSplitSettings reads it.
        /// </summary>
        private void txtMinLength_mm_LostFocus(object sender, RoutedEventArgs e)
        {
            var whole = Regex.Match(txtMinLength_mm.Text, @"\d+").Value;
            txtMinLength_mm.Text = whole + "mm";
            SetSplitSettings();
        }

        private void txtMinLength_mm_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConduitTools.FilterMillimeterInput(sender as TextBox);
        }

        private void txtMaxLength_mm_LostFocus(object sender, RoutedEventArgs e)
        {
            var whole = Regex.Match(txtMaxLength_mm.Text, @"\d+").Value;
            txtMaxLength_mm.Text = whole + "mm";
            SetSplitSettings();
        }

        private void txtMaxLength_mm_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConduitTools.FilterMillimeterInput(sender as TextBox);
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            var recordItem = (sender as System.Windows.Controls.Button).DataContext;
        }

        /// <summary>
        /// Depth-first search that returns the first element whose type matches exactly; subclasses
        /// do not count. ApplyTemplate is called on each FrameworkElement so that templated parts,
        /// such as a group's Expander, exist as children before they are searched. A null start
        /// returns null.
        /// </summary>
        internal static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null) { return null; }
            if (element.GetType() == type) { return element; }
            Visual foundElement = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                { break; }
            }
            return foundElement;
        }

        private object FindItemControl(ItemsControl itemsControl, string controlName, object item)
        {
            // The container is cast to ContentPresenter, so this works only for items controls
            // whose containers are ContentPresenters. The named element is then looked up in that
            // container's data template.
            ContentPresenter p = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as ContentPresenter;
            p.ApplyTemplate();
            DataTemplate tmpl = p.ContentTemplate;
            return tmpl.FindName(controlName, p);
        }

        /// <summary>
        /// Every split-style button follows the same pattern: SetSplitSettings validates and saves
        /// first, a false result cancels, and otherwise the request is queued from a worker thread.
        /// This one awaits the queuing task.
        /// </summary>
        private async void btnSingleSplit_Click(object sender, RoutedEventArgs e)
        {
            if (SetSplitSettings() == false)
            { return; }

            await Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.SingleSplit);
            });
        }

        private void btnSplitRun_Click(object sender, RoutedEventArgs e)
        {
            if (SetSplitSettings() == false)
            { return; }
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.SplitRun);
            });
        }

        private void btnSplitToFitting_Click(object sender, RoutedEventArgs e)
        {
            if (SetSplitSettings() == false)
            { return; }
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.SplitToFitting);
            });
        }

        private void btnSplitMultipleAligned_Click(object sender, RoutedEventArgs e)
        {
            if (SetSplitSettings() == false)
            { return; }
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.MultiSplitAligned);
            });
        }

        /// <summary>
        /// The chkAlign check box decides between the plain and aligned multi-split requests.
        /// btnSplitRunMultiple_Click and btnSplitMultipleToFitting_Click make the same choice.
        /// </summary>
        private void btnSplitMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (SetSplitSettings() == false)
            { return; }
            if (chkAlign.IsChecked.Value == false)
            {
                Task.Run(() =>
                {
                    MakeRequest(LFTRequestHandler.RequestId.MultiSplit);
                });
            }
            else
            {
                Task.Run(() =>
                {
                    MakeRequest(LFTRequestHandler.RequestId.MultiSplitAligned);
                });
            }
        }

        private void btnAlignCouplings_Click(object sender, RoutedEventArgs e)
        {
            if (SetSplitSettings() == false)
            { return; }
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.AlignCouplings);
            });
        }

        private void btnDecoupleRun_Click(object sender, RoutedEventArgs e)
        {
            if (SetSplitSettings() == false)
            { return; }
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.DecoupleRun);
            });
        }

        private void btnSplitRunMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (SetSplitSettings() == false)
            { return; }
            if (chkAlign.IsChecked.Value == false)
            {
                Task.Run(() =>
                {
                    MakeRequest(LFTRequestHandler.RequestId.SplitRunMultiple);
                });
            }
            else
            {
                Task.Run(() =>
                {
                    MakeRequest(LFTRequestHandler.RequestId.SplitRunMultipleAligned);
                });
            }
        }

        private void btnSplitRunMultipleAligned_Click(object sender, RoutedEventArgs e)
        {
            if (SetSplitSettings() == false)
            { return; }
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.SplitRunMultipleAligned);
            });
        }

        /// <summary>
        /// Queues DisplaySelection without saving the settings first.
        /// </summary>
        private void btnRefreshLengths_Click(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.DisplaySelection);
            });
        }

        private void btnSplitMultipleToFitting_Click(object sender, RoutedEventArgs e)
        {
            if (SetSplitSettings() == false)
            { return; }
            if (chkAlign.IsChecked.Value == false)
            {
                Task.Run(() =>
                {
                    MakeRequest(LFTRequestHandler.RequestId.SplitRunMultipleToFitting);
                });
            }
            else
            {
                Task.Run(() =>
                {
                    MakeRequest(LFTRequestHandler.RequestId.SplitRunMultipleToFittingAligned);
                });
            }
        }

        private void txtRoundLength_ft_LostFocus(object sender, RoutedEventArgs e)
        {
            this.txtRoundLength_ft.Text = ConduitTools.FormatFeetInches(this.txtRoundLength_ft.Text);
            SetSplitSettings();
        }

        private void txtRoundLength_ft_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConduitTools.FilterFeetInchesInput(sender as TextBox);
        }

        private void txtRoundLength_mm_LostFocus(object sender, RoutedEventArgs e)
        {
            var whole = Regex.Match(txtRoundLength_mm.Text, @"\d+").Value;
            txtRoundLength_mm.Text = whole + "mm";
            SetSplitSettings();
        }

        private void txtRoundLength_mm_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConduitTools.FilterMillimeterInput(sender as TextBox);
        }

        // DATA TAB

        private void btnDataRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshConduitData();
        }

        /// <summary>
        /// Wait blocks only until the PopulateConduitRuns request is queued. The grid, grouping and
        /// feeder buttons are then rebuilt from whatever RunDataManager holds at that moment, and
        /// the selected count is read a second later.
        /// </summary>
        private void RefreshConduitData()
        {
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.PopulateConduitRuns);
            }).Wait();
            CheckForFeederSchedule();
            UpdateConduitDataGrid();
            UpdateGrouping();
            PopulateGroupBy();
            // The count reads the grid, so it runs back on the window's thread.
            Task.Delay(1000).ContinueWith(t => Dispatcher.Invoke(new Action(UpdateSelected)));
        }

        /// <summary>
        /// Counts the runs with Selected set in the grid's ItemsSource and stores the number on the
        /// shared m_ConduitInfo.selectedSegments.
        /// </summary>
        private void UpdateSelected()
        {
            LFTRequestHandler.m_ConduitInfo.selectedSegments = ((IEnumerable)grdConduitRun.ItemsSource).Cast<ConduitRunData>().Where(x => x.Selected).Count();
        }

        /// <summary>
        /// Custom columns are found by their SortMemberPath, ConduitParam01 through ConduitParam10.
        /// All ten are collapsed first, then each data parameter shows the column at its own
        /// position unless it is marked hide. For example, the third parameter maps to
        /// ConduitParam03 and takes its columnHeader.
        /// </summary>
        private void UpdateConduitDataGrid()
        {
            //initially hide all custom columns
            for (int runDataIndex = 0; runDataIndex < 10; runDataIndex++)
            {
                var propName = "ConduitParam" + (runDataIndex + 1).ToString("00");
                var column = grdConduitRun.Columns.Where(x => x.SortMemberPath == propName).FirstOrDefault();
                if (column != null)
                {
                    column.Visibility = Visibility.Collapsed;
                }
            }

            //then make the allocated columns visible
            var dataIndex = 0;

            foreach (var dataParameter in LFTSettings.lftSettings.dataParameters)
            {
                var propName = "ConduitParam" + (dataIndex + 1).ToString("00");

                var column = grdConduitRun.Columns.Where(x => x.SortMemberPath == propName).FirstOrDefault();

                // A parameter beyond the tenth has no matching column, so column is null and it is
                // skipped. dataIndex still advances for hidden parameters, so the later ones keep
                // their positions.
                if (column != null && !dataParameter.hide)
                {
                    column.Visibility = Visibility.Visible;
                    column.Header = dataParameter.columnHeader;
                }
                dataIndex++;
            }

            FitToContent(grdConduitRun);
        }

        /// <summary>
        /// Sets every column except the first and the last to auto width. For a grid of 20 columns,
        /// indexes 1 through 18 are auto-sized.
        /// </summary>
        private void FitToContent(DataGrid dg)
        {
            int i = 0;
            foreach (var column in dg.Columns)
            {
                if (i > 0 && i < dg.Columns.Count - 1)
                {
                    column.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                }
                i++;
            }
        }

        /// <summary>
        /// Restarting the timer on each key delays the filter until 750 ms after the last key is
        /// released.
        /// </summary>
        private void txtDataFilter_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// The filter text is split on whitespace with empty entries dropped, so "3/4  EMT" gives
        /// two terms. Each term is matched case-insensitively against ConduitSize and the ten
        /// ConduitParam values. With no terms the loop does not run, and only the selected-only
        /// check below can reject a run.
        /// </summary>
        private void ConduitRunViewSource_Filter(object sender, FilterEventArgs e)
        {
            ConduitRunData run = e.Item as ConduitRunData;
            string searchItem = txtDataFilter.Text;
            string[] searchValues = searchItem.Split((string[])null, System.StringSplitOptions.RemoveEmptyEntries);

            if (showSelected && run.Selected == false)
            { e.Accepted = false; }

            foreach (string filter in searchValues)
            {
                if (run.ConduitSize.ToLower().Contains(filter.ToLower())
                    || run.ConduitParam01.ToLower().Contains(filter.ToLower())
                    || run.ConduitParam02.ToLower().Contains(filter.ToLower())
                    || run.ConduitParam03.ToLower().Contains(filter.ToLower())
                    || run.ConduitParam04.ToLower().Contains(filter.ToLower())
                    || run.ConduitParam05.ToLower().Contains(filter.ToLower())
                    || run.ConduitParam06.ToLower().Contains(filter.ToLower())
                    || run.ConduitParam07.ToLower().Contains(filter.ToLower())
                    || run.ConduitParam08.ToLower().Contains(filter.ToLower())
                    || run.ConduitParam09.ToLower().Contains(filter.ToLower())
                    || run.ConduitParam10.ToLower().Contains(filter.ToLower())
                    )
                {
                    if (showSelected && run.Selected == false)
                    { e.Accepted = false; }
                    else
                    { 
                        e.Accepted = true;
                    }
                }
                else
                {
                    e.Accepted = false;
                }
            }
        }

        /// <summary>
        /// Regroups when the data tab (index 1) becomes selected. Grouping errors are shown in a
        /// message box instead of being thrown from the event.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (tabControl.SelectedIndex == 1)
                {
                    try
                    {
                        UpdateGrouping();
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message, "Conduit Studio - Grouping");
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Conduit Studio - Tab Controls");
            }

        }

        /// <summary>
        /// Handler for a group header's check box. The text of its TextBlock content is compared
        /// with each run's value of the current grouping property, read by reflection, and matching
        /// runs take the check box's state. A value that cannot be read, or that is not a string,
        /// stays null.
        /// </summary>
        private void chkHeaderSelectAll_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as System.Windows.Controls.CheckBox;
            var dataBinding = this.Resources["ConduitRuns"] as CollectionViewSource;
            var propName = ((PropertyGroupDescription)(dataBinding.GroupDescriptions[0])).PropertyName;
            var flag = false;
            if (checkBox.IsChecked.GetValueOrDefault())
            {
                flag = true;
            }

            foreach (ConduitRunData runData in this.grdConduitRun.ItemsSource)
            {
                string groupValue = null;
                string checkBoxValue = null;
                try
                {
                    groupValue = (string)typeof(ConduitRunData).GetProperty(propName).GetValue(runData);
                }
                catch
                {
                }

                try
                {
                    checkBoxValue = ((System.Windows.Controls.TextBlock)checkBox.Content).Text;
                }
                catch
                {
                }
                if (groupValue == checkBoxValue)
                {
                    runData.Selected = flag;
                }
            }
            UpdateSelected();
        }

        /// <summary>
        /// Targets the single run behind the clicked row and queues LocateRun. Unlike most
        /// handlers, this one calls MakeRequest on the window's thread, and any failure is ignored.
        /// </summary>
        private void btnLocateRun_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as FrameworkElement;
                RunDataManager.SelectedRunIds = new List<int> { (button.DataContext as ConduitRunData).RunId };
                MakeRequest(LFTRequestHandler.RequestId.LocateRun);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each group's container is looked up and searched for its Expander. Groups with no
        /// generated container yield no expander, and the catch skips them.
        /// </summary>
        private void hypExpandAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CollectionViewGroup group in (grdConduitRun.ItemsSource as ListCollectionView).Groups)
            {
                var expander = (Expander)GetDescendantByType((GroupItem)grdConduitRun.ItemContainerGenerator.ContainerFromItem(group), typeof(Expander));
                try
                {
                    expander.IsExpanded = true;
                }
                catch (Exception)
                {
                }
            }

        }

        private void hypCollapseAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CollectionViewGroup group in (grdConduitRun.ItemsSource as ListCollectionView).Groups)
            {
                var expander = (Expander)GetDescendantByType((GroupItem)grdConduitRun.ItemContainerGenerator.ContainerFromItem(group), typeof(Expander));
                try
                {
                    expander.IsExpanded = false;
                }
                catch (Exception) { }
            }
        }

        private void cmbGroupBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                UpdateGrouping();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, LFTRibbon.applicationName);
            }
        }

        /// <summary>
        /// Returns early when there is no data or no group-by choice. Open edit and add-new
        /// transactions are committed first, because a ListCollectionView refuses grouping and
        /// sorting changes during an EditItem or AddNew transaction.
        /// </summary>
        internal void UpdateGrouping()
        {
            if (grdConduitRun.ItemsSource == null)
            { return; }
            if (cmbGroupBy.SelectedItem == null)
            { return; }
            ListCollectionView collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource);
            {
                if (collectionView.IsEditingItem)
                {
                    collectionView.CommitEdit();
                }
                if (collectionView.IsAddingNew)
                {
                    collectionView.CommitNew();
                }
            }

            var selectedValue = cmbGroupBy.SelectedItem.ToString();
            // The grouping column is found by matching its header to the chosen text, and its
            // SortMemberPath becomes the group property name.
            var col = grdConduitRun.Columns.Where(x => x.Header != null && x.Header.ToString() == selectedValue).FirstOrDefault();

            var dataBinding = this.Resources["ConduitRuns"] as CollectionViewSource;
            ((PropertyGroupDescription)(dataBinding.GroupDescriptions[0])).PropertyName = col.SortMemberPath;
            dataBinding.SortDescriptions.Clear();

            //sort by selected
            var firstProp = col.SortMemberPath;
            var secondProp = string.Empty;
            var dpIndex = 0;
            // The first data parameter marked identifier supplies the second sort key. For
            // example, an identifier at index 1 gives ConduitParam02.
            foreach (var dp in LFTSettings.lftSettings.dataParameters)
            {
                if (dp.identifier)
                {
                    secondProp = "ConduitParam" + (dpIndex + 1).ToString("00");
                    break;
                }
                dpIndex++;
            }
            // Without an identifier parameter, the sort descriptions stay cleared and the group-by
            // choice is not saved.
            if (string.IsNullOrEmpty(firstProp) || string.IsNullOrEmpty(secondProp))
            { return; }
            // Sorting runs by the group property, then the identifier, then RunId, which gives a
            // stable order inside each group.
            dataBinding.SortDescriptions.Add(new SortDescription(firstProp, ListSortDirection.Ascending));
            dataBinding.SortDescriptions.Add(new SortDescription(secondProp, ListSortDirection.Ascending));
            dataBinding.SortDescriptions.Add(new SortDescription("RunId", ListSortDirection.Ascending));

            dataBinding.IsLiveSortingRequested = false;
            //save selection
            LFTSettings.lftSettings.selectedGroupBy = selectedValue;
            LFTSettings.SaveSettings();
        }

        /// <summary>
        /// UpdateSelected runs first so that toggling a run's Selected box is counted. Only edits
        /// to a custom data column continue to a write.
        /// </summary>
        private void grdConduitRun_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            UpdateSelected();
            if ((e.Column == null))
                return;
            int columnIndex = -1;
            columnIndex = e.Column.DisplayIndex;
            // An edit in the first displayed column (DisplayIndex 0) stops here.
            if ((columnIndex == 0 && columnIndex <= 17))
            { return; }

            if (e.Column.Header == null)
            { return; }

            //get column settings for column being updated
            var selectedEditColumn = LFTSettings.lftSettings.dataParameters
                .Where(x => x.columnHeader == e.Column.Header.ToString()).FirstOrDefault();
            if (selectedEditColumn == null)
            { return; }
            // The column is matched to its setting by header text. That setting's position in
            // dataParameters gives the property name, so the fourth parameter maps to
            // ConduitParam04.
            var propName = "ConduitParam" + (LFTSettings.lftSettings.dataParameters.IndexOf(selectedEditColumn) + 1).ToString("00");

            var currentRow = e.Row.Item as ConduitRunData;
            if (currentRow == null)
            { return; }

            TextBox txt = (e.EditingElement as TextBox);
            string cellValue = txt.Text.ToString();
            // CellEditEnding runs before the binding commits, so the item captured at
            // BeginningEdit still holds the value from before the edit.
            string testCellValue = (activeCellAtEdit.Item as ConduitRunData).GetType().GetProperty(propName).GetValue(activeCellAtEdit.Item as ConduitRunData).ToString();

            // A column whose setting is not updateable gets its original text back and the edit is
            // cancelled, so nothing is written.
            if (!selectedEditColumn.updateable)
            {
                txt.Text = testCellValue;
                e.Cancel = true;
                return;
            }

            if (cellValue != testCellValue)
            {
                try
                {
                    // The new value, run and parameter are staged in shared RunDataManager state for the
                    // WriteToElements handler. Only a changed value is sent.
                    RunDataManager.UpdateParameterValue = txt.Text;
                    RunDataManager.UpdateRunId = currentRow.RunId;
                    RunDataManager.UpdateParameterName = selectedEditColumn.dataParameter;

                    Task.Run(() =>
                    {
                        MakeRequest(LFTRequestHandler.RequestId.WriteToElements);
                    });
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Records the cell whose pre-edit value CellEditEnding compares against.
        /// </summary>
        private void grdConduitRun_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            activeCellAtEdit = (sender as DataGrid).CurrentCell;
        }

        /// <summary>
        /// Commits the active cell edit before clearing the sort, since the sort cannot change
        /// while an edit is open. It does nothing when no sort is set.
        /// </summary>
        private void RemoveConduitRunGridSort()
        {
            var dataBinding = this.Resources["ConduitRuns"] as CollectionViewSource;
            if (dataBinding.SortDescriptions.Any())
            {
                grdConduitRun.CommitEdit(DataGridEditingUnit.Cell, true);
                dataBinding.SortDescriptions.Clear();
            }
        }

        /// <summary>
        /// The context menu opens on a left click. PlacementTarget anchors it to the button. The
        /// row's run id is also stored as RunDataManager.SelectedRunIds.
        /// </summary>
        private void btnContextMenu_Click(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            RunDataManager.SelectedRunIds = new List<int> { (element.DataContext as ConduitRunData).RunId };

            var button = sender as System.Windows.Controls.Button;
            System.Windows.Controls.ContextMenu contextMenu = button.ContextMenu;
            contextMenu.PlacementTarget = button;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Replaces the selection list with this row's run id and queues LocateRun. btnPrint_Click
        /// does the same with PrintBendFile.
        /// </summary>
        private void btnLocate_Click(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            var run = element.DataContext as ConduitRunData;
            RunDataManager.SelectedRunIds = new List<int>();
            RunDataManager.SelectedRunIds.Add(run.RunId);
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.LocateRun);
            });
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            var run = element.DataContext as ConduitRunData;
            RunDataManager.SelectedRunIds = new List<int>();
            RunDataManager.SelectedRunIds.Add(run.RunId);
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.PrintBendFile);
            });
        }

        /// <summary>
        /// Sends every run in the clicked group header's group to LocateRun.
        /// </summary>
        private void btnLocateAll_Click(object sender, RoutedEventArgs e)
        {
            AddHeaderRunsToSelection(sender);
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.LocateRun);
            });
        }

        /// <summary>
        /// Finds the group label by walking from the button's visual parent through sibling
        /// StackPanels and keeping the last CheckBox found. Runs whose grouping property value
        /// equals that check box's text are collected. SelectedRunIds is reset first, so if no
        /// check box is found the list stays empty and the caller still sends its request.
        /// </summary>
        private void AddHeaderRunsToSelection(object sender)
        {
            Button button = (Button)sender;
            System.Windows.Controls.CheckBox chkBoxHeader = null;

            var dataBinding = this.Resources["ConduitRuns"] as CollectionViewSource;
            var propName = ((PropertyGroupDescription)(dataBinding.GroupDescriptions[0])).PropertyName;
            RunDataManager.SelectedRunIds = new List<int>();
            var stackPanel = VisualTreeHelper.GetParent(button);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stackPanel); i++)
            {
                var stackChild = VisualTreeHelper.GetChild(stackPanel, i);
                if (stackChild is StackPanel)
                {
                    var stackPanelChild = stackChild as StackPanel;
                    for (int j = 0; j < VisualTreeHelper.GetChildrenCount(stackPanelChild); j++)
                    {
                        var stackPanelGrandChild = VisualTreeHelper.GetChild(stackPanelChild, j);
                        if (stackPanelGrandChild is System.Windows.Controls.CheckBox)
                        {
                            chkBoxHeader = stackPanelGrandChild as System.Windows.Controls.CheckBox;
                        }
                    }
                }
            }

            if (chkBoxHeader == null) { return; }
            string checkBoxValue = null;
            try
            {
                checkBoxValue = ((System.Windows.Controls.TextBlock)chkBoxHeader.Content).Text;
            }
            catch
            {
            }

            foreach (ConduitRunData runData in this.grdConduitRun.ItemsSource)
            {
                string groupValue = null;
                try
                {
                    groupValue = (string)typeof(ConduitRunData).GetProperty(propName).GetValue(runData);
                }
                catch
                {
                }

                if (groupValue == checkBoxValue)
                {
                    RunDataManager.SelectedRunIds.Add(runData.RunId);
                }
            }
        }

        private void btnPrintAll_Click(object sender, RoutedEventArgs e)
        {
            AddHeaderRunsToSelection(sender);

            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.PrintBendFile);
            });
        }

        /// <summary>
        /// Collects the ids of every run with Selected set and sends them to LocateRun. An empty
        /// list is sent if none are ticked.
        /// </summary>
        private void btnLocateSelected_Click(object sender, RoutedEventArgs e)
        {
            RunDataManager.SelectedRunIds = new List<int>();
            foreach (ConduitRunData runData in this.grdConduitRun.ItemsSource)
            {
                if (runData.Selected == true)
                {
                    RunDataManager.SelectedRunIds.Add(runData.RunId);
                }
            }
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.LocateRun);
            });
        }

        private void btnPrintSelected_Click(object sender, RoutedEventArgs e)
        {
            RunDataManager.SelectedRunIds = new List<int>();
            foreach (ConduitRunData runData in this.grdConduitRun.ItemsSource)
            {
                if (runData.Selected == true)
                {
                    RunDataManager.SelectedRunIds.Add(runData.RunId);
                }
            }
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.PrintBendFile);
            });

        }

        /// <summary>
        /// Saves expander state before the refresh collapses the regenerated groups, then marks
        /// runs through RunDataManager.SelectRunsFromSelection and recounts the selection.
        /// </summary>
        private void btnFindRows_Click(object sender, RoutedEventArgs e)
        {
            SaveGroupingAndScroll();

            grdConduitRun.CommitEdit(DataGridEditingUnit.Row, true);
            CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource).Refresh();
            RunDataManager.SelectRunsFromSelection(null);
            // Dispatcher.Invoke at ContextIdle priority from the window's thread lets pending
            // layout and render work finish first. The new group containers and expanders
            // therefore exist when their state is restored.
            Dispatcher.Invoke(
   new Action(() =>
   {
       RecallGroupingAndScroll();
   }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            UpdateSelected();
        }

        /// <summary>
        /// Groups are matched to the saved state by name. A group with no saved entry, or with no
        /// expander yet, keeps its current expansion.
        /// </summary>
        private void RecallGroupingAndScroll()
        {
            foreach (CollectionViewGroup group in (grdConduitRun.ItemsSource as ListCollectionView).Groups)
            {
                var expander = (Expander)GetDescendantByType((GroupItem)grdConduitRun.ItemContainerGenerator.ContainerFromItem(group), typeof(Expander));
                try
                {
                    if (expander != null)
                    {
                        if (groupScrollState.Any(x => x.Group == group.Name.ToString()))
                        {
                            expander.IsExpanded = groupScrollState.Where(x => x.Group == group.Name.ToString()).FirstOrDefault().IsExpanded;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            grdConduitRun.ScrollIntoView(itemInView);
        }
        private List<GroupScrollState> groupScrollState = new List<GroupScrollState>();
        /// <summary>
        /// A new list is built each time, so only the current groups are recorded. Groups whose
        /// expander cannot be found are skipped by the catch.
        /// </summary>
        private void SaveGroupingAndScroll()
        {
            var items = (ListCollectionView)grdConduitRun.ItemsSource;

            groupScrollState = new List<GroupScrollState>();
            foreach (CollectionViewGroup group in (items as ListCollectionView).Groups)
            {
                var expander = (Expander)GetDescendantByType((GroupItem)grdConduitRun.ItemContainerGenerator.ContainerFromItem(group), typeof(Expander));
                try
                {
                    var itemInExpander = (expander.TemplatedParent as GroupItem).Content;
                    var name = group.Name;
                    groupScrollState.Add(new GroupScrollState()
                    {
                        Group = name.ToString(),
                        IsExpanded = expander.IsExpanded
                    });
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns without doing anything when the auto-number dialog is cancelled. Otherwise the
        /// runs with Selected set are collected for the AutoNumberDataManager request.
        /// </summary>
        private void btnAutoNumber_Click(object sender, RoutedEventArgs e)
        {
            using (frmAutoNumber frm = new frmAutoNumber(false))
            {
                var helper = new System.Windows.Interop.WindowInteropHelper(frm);
                helper.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                frm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                frm.ShowDialog();
                if (frm.DialogResult.Value == false)
                { return; }
            }
            List<ConduitRunData> selectedRuns = new List<ConduitRunData>();
            foreach (ConduitRunData runData in this.grdConduitRun.ItemsSource)
            {
                if (runData.Selected == true)
                {
                    selectedRuns.Add(runData);
                }
            }

            // The chosen runs are handed over through AutoNumberCommand.runsWithinWorkset for the
            // AutoNumberDataManager request.
            AutoNumberCommand.runsWithinWorkset = selectedRuns;

            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.AutoNumberDataManager);
            });
        }

        /// <summary>
        /// Opens the same auto-number dialog only for its settings; no request is queued
        /// afterwards.
        /// </summary>
        private void btnAutoNumberSettings_Click(object sender, RoutedEventArgs e)
        {
            using (frmAutoNumber frm = new frmAutoNumber(false))
            {
                var helper = new System.Windows.Interop.WindowInteropHelper(frm);
                helper.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                frm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                frm.ShowDialog();
            }
        }

        private void btnFindRowsWithBends_Click(object sender, RoutedEventArgs e)
        {
            SaveGroupingAndScroll();

            grdConduitRun.CommitEdit(DataGridEditingUnit.Row, true);
            CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource).Refresh();
            RunDataManager.SelectBentRuns(null);
            Dispatcher.Invoke(
   new Action(() =>
   {
       RecallGroupingAndScroll();
   }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            UpdateSelected();
        }

        private void btnExportToExcel_Click(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.ExportToExcel);
            });
        }

        /// <summary>
        /// Keeps the first run of digits, so "12a" becomes "12". Text with no digits becomes empty,
        /// which SetSplitSettings rejects as an invalid value.
        /// </summary>
        private void txtMaxBends_LostFocus(object sender, RoutedEventArgs e)
        {
            var whole = Regex.Match(txtMaxBends.Text, @"\d+").Value;
            txtMaxBends.Text = whole;
            SetSplitSettings();
        }

        /// <summary>
        /// Enter moves focus to the next control. That fires the box's LostFocus handler, which
        /// normalises and saves the value.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox != null)
            {
                if (e.Key == Key.Return)
                {
                    if (e.Key == Key.Return)
                    {
                        textBox.MoveFocus(new TraversalRequest((FocusNavigationDirection.Next)));
                    }
                }
            }
        }

        /// <summary>
        /// Turns on the selected-only filter and re-runs it, keeping expander state the same way
        /// btnFindRows_Click does.
        /// </summary>
        private void tglFilterSelected_Checked(object sender, RoutedEventArgs e)
        {
            SaveGroupingAndScroll();
            this.showSelected = true;
            grdConduitRun.CommitEdit(DataGridEditingUnit.Row, true);
            CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource).Refresh();
            Dispatcher.Invoke(
   new Action(() =>
   {
       RecallGroupingAndScroll();
   }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            UpdateSelected();
        }

        private void tglFilterSelected_Unchecked(object sender, RoutedEventArgs e)
        {
            SaveGroupingAndScroll();
            this.showSelected = false;
            grdConduitRun.CommitEdit(DataGridEditingUnit.Row, true);
            CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource).Refresh();
            Dispatcher.Invoke(
   new Action(() =>
   {
       RecallGroupingAndScroll();
   }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            UpdateSelected();
        }

        /// <summary>
        /// Finds the grid's ScrollViewer and stores its vertical offset truncated to an int, so
        /// 12.7 is stored as 12.
        /// </summary>
        private void grdConduitRun_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer vScrollViewer = FindVisualChild<ScrollViewer>(sender as DependencyObject);
            this.itemInView = (int)vScrollViewer.VerticalOffset;
        }
        /// <summary>
        /// Depth-first search of the visual tree for the first descendant assignable to childItem.
        /// Subclasses match, unlike in GetDescendantByType, and null is returned when there is no
        /// match.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
   where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Restores the saved group expansion once the grid has loaded and the dispatcher is idle
        /// enough for the group containers to exist.
        /// </summary>
        private void grdConduitRun_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(
  new Action(() =>
  {
      RecallGroupingAndScroll();
  }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        //Update Feeder Schedule

        private void btnSyncSelected_Click(object sender, RoutedEventArgs e)
        {
            // Syncs the ticked runs with the feeder schedule, sending their ids through
            // SelectedRunIds with the SyncData request.
            RunDataManager.SelectedRunIds = new List<int>();
            foreach (ConduitRunData runData in this.grdConduitRun.ItemsSource)
            {
                if (runData.Selected == true)
                {
                    RunDataManager.SelectedRunIds.Add(runData.RunId);
                }
            }
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.SyncData);
            });
        }

        /// <summary>
        /// Syncs every run in the clicked group header's group.
        /// </summary>
        private void btnSyncAll_Click(object sender, RoutedEventArgs e)
        {
            AddHeaderRunsToSelection(sender);
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.SyncData);
            });
        }

        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            var run = element.DataContext as ConduitRunData;
            RunDataManager.SelectedRunIds = new List<int>();
            RunDataManager.SelectedRunIds.Add(run.RunId);
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.SyncData);
            });
        }

        private void btnImportFromExcel_Click(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.ImportFromExcel);
            });
        }

        /// <summary>
        /// Waits only until the SyncFeederSchedule request is queued; the sync itself runs when
        /// Revit services the external event.
        /// </summary>
        private void btnSyncFeederSchedule_Click(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.SyncFeederSchedule);
            }).Wait();
        }

        private void AttachFeederSchedule()
        {
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.AttachFeederSchedule);
            }).Wait();
        }
        private void DetachFeederSchedule()
        {
            Task.Run(() =>
            {
                MakeRequest(LFTRequestHandler.RequestId.DetachFeederSchedule);
            }).Wait();
        }

        /// <summary>
        /// Closing the dialog without picking a link leaves result false, so the schedule is
        /// detached only after an explicit Yes.
        /// </summary>
        private void btnDetachFeederSchedule_Click(object sender, RoutedEventArgs e)
        {
            var result = false;

            TaskDialog dlg = new TaskDialog("Decision");
            dlg.MainContent = "This will detach the feeder schedule from this project. " + Environment.NewLine + "Are you sure you want to do this?";

            dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Yes", "Detach the feeder schedule link");
            dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "No", "Keep existing feeder schedule link");

            TaskDialogResult dialogResult = dlg.Show();

            switch (dialogResult)
            {
                case TaskDialogResult.CommandLink1:
                    result = true;
                    break;
                case TaskDialogResult.CommandLink2:
                    result = false;
                    break;
            }

            if (result == false)
            { return; }

            DetachFeederSchedule();
        }

        private void btnAttachFeederSchedule_Click(object sender, RoutedEventArgs e)
        {
            AttachFeederSchedule();
        }

        /// <summary>
        /// Editing queues the same AttachFeederSchedule request as attaching does.
        /// </summary>
        private void btnEditFeederSchedule_Click(object sender, RoutedEventArgs e)
        {
            AttachFeederSchedule();
        }
    }
}
