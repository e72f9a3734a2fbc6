/*
 * A dockable Revit pane that shows conduit pull results for the active document and lets the user
 * refresh them, select or zoom to a run or one of its parts, and export everything to an Excel
 * workbook. Its data follows the active document: each DocumentSwitched event swaps in that
 * document's PullCalculator as the pane's DataContext. The button handlers never touch the model.
 * They store the target ids in _UniqueIds, record a request id on the shared handler and raise the
 * ExternalEvent. The Request methods then read that stored state when they run. A second click
 * before a request is served replaces _UniqueIds.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.MepSystems.Electrical;
using Calrerel.MepSystems.Logging;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calrerel.Common.Data;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.Reporting.Processors;
using Calrerel.Electrical.Revit.DocumentManager;

namespace Calrerel.Electrical.Revit.WirePull
{
    /// <summary>
    /// Interaction logic for PullCalculatorDialog.xaml
    /// </summary>
    public partial class PullCalculatorDialog : UserControl, IDockablePaneProvider
    {
        /// <summary>
        /// Constant value, so the pane keeps the same identity every time it is registered.
        /// </summary>
        public static readonly Guid DockablePullCalculatorDialogGuid = new Guid("158ECC1A-A0EC-45A1-81B6-790F1F602961");
        /// <summary>
        /// Null until the first DocumentSwitched event. Most handlers test for null, but
        /// RequestExecute does not and relies on its catch block.
        /// </summary>
        private PullCalculator _PullCalculator;
        private ExternalEvent _ExEvent;
        private DockablePaneRequestHandler _Handler;
        /// <summary>
        /// State shared between the click handlers, which set it, and
        /// RequestSelectRun/RequestZoomRun, which read it. It holds the ids of the last clicked run
        /// or part.
        /// </summary>
        private List<string> _UniqueIds = new List<string>();

        /// <summary>
        /// Only subscribes to document switches, so until the first switch the pane has no
        /// DataContext and no calculator.
        /// </summary>
        public PullCalculatorDialog(ExternalEvent exEvent, DockablePaneRequestHandler handler, Calrerel.Electrical.Revit.Revit.SelectionChangedWatcher watcher)
        {
            InitializeComponent();
            _ExEvent = exEvent;
            _Handler = handler;
            DocumentDataManager.Instance.DocumentSwitched += DocumentDataManager_DocumentSwitched;
        }

        private void DocumentDataManager_DocumentSwitched(object sender, DocumentDataManager.DocumentSwitchedEventArgs e)
        {
            // The converter's document is static and shared. It is set before DataContext changes
            // so that bindings re-evaluated by the rebinding convert values against the new
            // document.
            FeetAndInchesConverter._Document = e.CurrentDocumentData.Document;
            _PullCalculator = e.CurrentDocumentData.PullCalculator;
            // Replacing DataContext rebinds the grids to the new document's results, so results
            // from the previous document disappear from view.
            DataContext = _PullCalculator;
        }

        /// <summary>
        /// Docks the pane on the right the first time it is shown.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Right;
        }

        public void FindRevitElementInResults(Autodesk.Revit.DB.Element element)
        {
            // Quietly does nothing if the element has no UniqueId or no results have been computed
            // yet.
            if (element != null && !string.IsNullOrEmpty(element.UniqueId) && _PullCalculator != null && _PullCalculator.Project != null && _PullCalculator.Project.Results != null)
            {
                string uniqueId = element.UniqueId;

                // Scans every run and every part for a row whose UniqueId matches. The break
                // leaves only the inner loop, so when the same id appears in several runs, each
                // match reselects and the last run found stays selected.
                for (int i = 0; i < _PullCalculator.Project.Results.Count; i++)
                {
                    ConduitPullResults item = _PullCalculator.Project.Results[i];
                    for (int j = 0; j < item.Rows.Count; j++)
                    {
                        ConduitPullResultsRow row = item.Rows[j];
                        if (row.UniqueId == uniqueId)
                        {
                            // Collapsing first leaves only the matching run expanded.
                            ResultsDataGrid.CollapseAllDetailsView();
                            ResultsDataGrid.SelectedItem = item;
                            // The index i is the run's position in Results and is used directly as
                            // the grid row index for expanding and scrolling.
                            ResultsDataGrid.ExpandDetailsViewAt(i);
                            ResultsDataGrid.ScrollInView(new Syncfusion.UI.Xaml.ScrollAxis.RowColumnIndex(i, 0));
                            // Selects the matching part inside the run's details grid.
                            ResultsRowsDataGrid.SelectedItem = row;
                            break;
                        }
                    }
                }
            }
        }

        private void ButtonClickRefresh(object sender, RoutedEventArgs e)
        {
            // The request id must be recorded before Raise, because the handler reads it when the
            // event is served, and that call leads to RequestExecute.
            _Handler.Request.Make(DockablePaneRequestId.PullCalculatorExecute);
            _ExEvent.Raise();
        }

        private void ButtonClickSelect(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's DataContext is the run shown in its grid row. The `as` casts yield
                // null for any other context, and that case is skipped. Any exception is logged
                // rather than thrown into the UI.
                ConduitPullResults run = (sender as Button).DataContext as ConduitPullResults;
                if (run != null && run.UniqueIds.Count > 0)
                {
                    // The run's own list is assigned by reference, not copied. Runs with no ids
                    // raise no request.
                    _UniqueIds = run.UniqueIds;
                    _Handler.Request.Make(DockablePaneRequestId.PullCalculatorSelectRun);
                    _ExEvent.Raise();
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in ButtonClickSelect");
            }
        }

        private void ButtonClickZoom(object sender, RoutedEventArgs e)
        {
            try
            {
                ConduitPullResults run = (sender as Button).DataContext as ConduitPullResults;
                if (run != null && run.UniqueIds.Count > 0)
                {
                    _UniqueIds = run.UniqueIds;
                    _Handler.Request.Make(DockablePaneRequestId.PullCalculatorZoomRun);
                    _ExEvent.Raise();
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in ButtonClickZoom");
            }
        }

        private void ButtonClickSelectItem(object sender, RoutedEventArgs e)
        {
            try
            {
                ConduitPullResultsRow item = (sender as Button).DataContext as ConduitPullResultsRow;
                if (item != null && !string.IsNullOrEmpty(item.UniqueId))
                {
                    // Wraps the single part id in a list so that a part goes through the same
                    // select path as a whole run.
                    _UniqueIds = new List<string>() { item.UniqueId };
                    _Handler.Request.Make(DockablePaneRequestId.PullCalculatorSelectRun);
                    _ExEvent.Raise();
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in ButtonClickSelectItem");
            }
        }

        private void ButtonClickZoomItem(object sender, RoutedEventArgs e)
        {
            try
            {
                ConduitPullResultsRow item = (sender as Button).DataContext as ConduitPullResultsRow;
                if (item != null && !string.IsNullOrEmpty(item.UniqueId))
                {
                    // Same as selecting one part, but the request id routes the call to
                    // RequestZoomRun.
                    _UniqueIds = new List<string>() { item.UniqueId };
                    _Handler.Request.Make(DockablePaneRequestId.PullCalculatorZoomRun);
                    _ExEvent.Raise();
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in ButtonClickZoomItem");
            }
        }

        private void ButtonClickExportExcel(object sender, RoutedEventArgs e)
        {
            try
            {
                // Export only runs when there is at least one result. Otherwise the click does
                // nothing.
                if (_PullCalculator != null && _PullCalculator.Document != null && _PullCalculator.Project != null
                    && _PullCalculator.Project.Results != null && _PullCalculator.Project.Results.Count > 0)
                {
                    // Builds one flat list: a summary item for each run, immediately followed by
                    // one item per part. Summary and part items share one header set, so each item
                    // fills only the columns it has.
                    List<Calrerel.Reporting.ReportItem> allItems = new List<Calrerel.Reporting.ReportItem>();
                    foreach (ConduitPullResults result in _PullCalculator.Project.Results)
                    {
                        Calrerel.Reporting.ReportItem r = new Calrerel.Reporting.ReportItem();
                        r.Parameters.Add("ID", result.RunID);
                        r.Parameters.Add("From", result.From);
                        r.Parameters.Add("To", result.To);
                        r.Parameters.Add("Parts", result.PartCount);
                        r.Parameters.Add("Length", result.TotalLength);
                        r.Parameters.Add("Reel", result.TotalReelResistance);
                        r.Parameters.Add("Angle", result.TotalBendAngle);
                        r.Parameters.Add("Tension", result.MaxTension);
                        r.Parameters.Add("Sidewall", result.MaxSidewallPressure);
                        r.Parameters.Add("Overall Result", result.OverallResult);
                        r.Parameters.Add("Safety Factor", Setup.Instance.SafetyFactor);

                        r.Parameters.Add("Num Wires", result.NumWires.ToString());
                        r.Parameters.Add("Wire Configuration", result.WireConfiguration.ToString());
                        r.Parameters.Add("Wire Database", result.WireDatabase);
                        r.Parameters.Add("Wire ID", result.WireID);
                        r.Parameters.Add("Allowable Fill Percent", result.AllowableFillPercent);
                        r.Parameters.Add("Actual Fill Percent", result.ActualFillPercent);
                        r.Parameters.Add("Jam Ratio", result.JamRatio);
                        r.Parameters.Add("Max Angle", Setup.Instance.MaximumTotalBendAngle);
                        r.Parameters.Add("Allowable Total Tension", result.AllowableTotalTension);
                        r.Parameters.Add("Allowable Sidewall Pressure", result.AllowableSidewallPressure);
                        allItems.Add(r);

                        // Part numbers restart at 1 for each run. Each roll-up starts as
                        // "Acceptable" and becomes "Failure" as soon as any part's result is any
                        // other string. A run with no parts therefore reports all three as
                        // "Acceptable".
                        int index = 1;
                        string angleResult = "Acceptable";
                        string tensionResult = "Acceptable";
                        string sidewallResult = "Acceptable";
                        foreach (ConduitPullResultsRow row in result.Rows)
                        {
                            Calrerel.Reporting.ReportItem rr = new Calrerel.Reporting.ReportItem();
                            rr.Parameters.Add("Parts", index++);
                            rr.Parameters.Add("Type", row.Type);
                            rr.Parameters.Add("Length", row.Length);
                            rr.Parameters.Add("Bend Radius", row.BendRadius);
                            rr.Parameters.Add("Angle", row.BendAngle);
                            rr.Parameters.Add("Angle Result", row.BendAngleResult);
                            rr.Parameters.Add("Tension", row.TensionEnd);
                            rr.Parameters.Add("Tension Result", row.TensionEndResult);
                            rr.Parameters.Add("Sidewall", row.SidewallPressure);
                            rr.Parameters.Add("Sidewall Result", row.SidewallPressureResult);
                            allItems.Add(rr);

                            if (row.BendAngleResult != "Acceptable") { angleResult = "Failure"; }
                            if (row.TensionEndResult != "Acceptable") { tensionResult = "Failure"; }
                            if (row.SidewallPressureResult != "Acceptable") { sidewallResult = "Failure"; }
                        }

                        // These are added after the loop because they depend on every part. The
                        // summary item is already in allItems, and because it is the same object,
                        // the values still appear in the output.
                        r.Parameters.Add("Angle Result", angleResult);
                        r.Parameters.Add("Tension Result", tensionResult);
                        r.Parameters.Add("Sidewall Result", sidewallResult);
                    }

                    // This order sets the column order of the "Results" table. It is passed to the
                    // processor as header name overrides.
                    List<string> headers = new List<string>();
                    headers.Add("ID");
                    headers.Add("From");
                    headers.Add("To");
                    headers.Add("Parts");
                    headers.Add("Type");
                    headers.Add("Length");
                    headers.Add("Bend Radius");
                    headers.Add("Reel");
                    headers.Add("Angle");
                    headers.Add("Angle Result");
                    headers.Add("Tension");
                    headers.Add("Tension Result");
                    headers.Add("Sidewall");
                    headers.Add("Sidewall Result");
                    headers.Add("Overall Result");
                    headers.Add("Safety Factor");
                    headers.Add("Num Wires");
                    headers.Add("Wire Configuration");
                    headers.Add("Wire Database");
                    headers.Add("Wire ID");
                    headers.Add("Allowable Fill Percent");
                    headers.Add("Actual Fill Percent");
                    headers.Add("Jam Ratio");
                    headers.Add("Max Angle");
                    headers.Add("Allowable Total Tension");
                    headers.Add("Allowable Sidewall Pressure");

                    // The workbook is filled from a template embedded in the assembly, with
                    // allItems bound under the "Results" key.
                    var templateBytes = EmbeddedResource.GetReportBytes("WirePullResults.xlsx");
                    var processor = new ExcelTableProcessor();
                    processor.SetColumnHeaderNameOverrides("Results", headers);
                    var templateData = new Dictionary<string, List<Calrerel.Reporting.ReportItem>>();
                    templateData["Results"] = allItems;
                    var errorMessage = string.Empty;
                    var resultBytes = processor.ProcessReportTemplateBytes(templateBytes, templateData, out errorMessage);
                    string fileName = _PullCalculator.Document.PathName;
                    if (fileName.Contains("BIM 360:"))
                    {
                        fileName = fileName.Remove(0, fileName.LastIndexOf("/")).Replace("/", "\\").Insert(0, Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                    }
                    // An unsaved model has no path; the name then comes from its title, on the
                    // Desktop.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), _PullCalculator.Document.Title + ".rvt");
                    }
                    // Used only to split the suggested name into its file name, extension and
                    // folder for the save dialog.
                    var fileInfo = new System.IO.FileInfo(fileName);

                    System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
                    dlg.Filter = "Excel Files (*.xlsx)|*.xlsx";
                    dlg.FilterIndex = 1;
                    dlg.Title = "Specify a name for the wire pull results spreadsheet.";
                    // For example, "Model.rvt" becomes "Model - WirePullResults.xlsx" in the
                    // model's own folder.
                    dlg.FileName = fileInfo.Name.Replace(fileInfo.Extension, " - WirePullResults.xlsx");
                    dlg.InitialDirectory = fileInfo.DirectoryName;
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Writes the generated bytes and then opens the file with whatever program
                        // is associated with .xlsx.
                        System.IO.File.WriteAllBytes(dlg.FileName, resultBytes);
                        System.Diagnostics.Process.Start(dlg.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and also shown to the user with the full exception text.
                Calrerel.Electrical.Revit.Settings.LogManager.Logger.Error(ex, "There was a problem in Export Excel.");
                MessageBox.Show("There was a problem in Export Excel.\n\n" + ex.ToString(), "WireWorks");
            }
        }

        // NOTE: Requests are made from the ExternalEvent.
        #region Request Execution

        public void RequestExecute(UIApplication uiapp)
        {
            try
            {
                // Rebuilds the results from the current model. If no document has been switched in
                // yet, the null calculator throws here, and the error is logged.
                _PullCalculator.UpdateProjectFromRevitModel(null, false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestExecute");
            }
        }

        public void RequestSelectRun(UIApplication uiapp)
        {
            try
            {
                // Acts on whatever ids the last click stored. This call differs from the zoom
                // request only in its last argument.
                Calrerel.Revit.Common.ZoomHelper.SelectElements(uiapp, _UniqueIds, true, false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestSelectRun");
            }
        }

        public void RequestZoomRun(UIApplication uiapp)
        {
            try
            { 
                // Same selection as RequestSelectRun but with the last argument set to true, which
                // is what makes this the zoom request.
                Calrerel.Revit.Common.ZoomHelper.SelectElements(uiapp, _UniqueIds, true, true);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestZoomRun");
            }
        }

        #endregion // Request Execution

    }
}
