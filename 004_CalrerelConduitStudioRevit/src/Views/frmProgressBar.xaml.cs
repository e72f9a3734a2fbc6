/*
 * Shows a progress window while one of four modes runs on a BackgroundWorker that starts once the
 * window has rendered. Two sync modes walk conduit ids (the current selection, or a stored list of
 * first conduits) and rewrite connected elements' parameter values. The other two modes read a
 * spreadsheet, find key columns, and apply each data row to the model. The worker reports
 * percentages to the bar, and it sends label updates and model calls to the window's dispatcher
 * through synchronous Dispatcher.Invoke. Cancellation uses the static LFTRequestHandler.IsCanceled
 * flag: each mode clears it at its start, the Cancel button sets it, and the loops check it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Autodesk.Revit.UI;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB;
using System.Data;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Structure;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.ConduitStudio.Revit.Views
{
    /// <summary>
    /// Interaction logic for frmProgressBar.xaml
    /// </summary>
    public partial class frmProgressBar : Window
    {
        /// <summary>
        /// Chooses the branch in worker_DoWork; any text other than the four mode names does no
        /// work and just closes the window.
        /// </summary>
        private string strMode = string.Empty;
        private string fileName = string.Empty;
        private BackgroundWorker worker = new BackgroundWorker();
        private Autodesk.Revit.UI.UIDocument uiDoc;
        /// <summary>
        /// Zero means the header row is searched for; otherwise it is the 1-based row holding the
        /// header texts, and data rows start at that index.
        /// </summary>
        private int headerRow = 0;

        public static int errCount;

        public frmProgressBar(string strMode, Autodesk.Revit.UI.UIDocument uiDoc, string fileName = "", int headerRow = 0)
        {

            this.strMode = strMode;
            this.uiDoc = uiDoc;
            this.fileName = fileName;
            this.headerRow = headerRow;

            Closing += new System.ComponentModel.CancelEventHandler(FrmProgressBar_Closing);

            this.InitializeComponent();
        }

        private void FrmProgressBar_Closing(object sender, CancelEventArgs e)
        {

        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            worker.WorkerReportsProgress = true;
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // The loop below keeps window messages pumping while the worker runs, so the worker's
            // Dispatcher.Invoke calls can run while this handler is still on the UI thread.
            worker.RunWorkerAsync();

            while (worker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string varMessage = string.Empty;

            // Counts from 1, so the first item reports a nonzero percentage; with four ids the
            // steps are 25, 50, 75, 100.
            int i = 1; //The progress counter
            int maxrec = 0;

            if (strMode == "Sync Selection")
            {
                var doc = uiDoc.Document;
                var selection = uiDoc.Selection;

                maxrec = selection.GetElementIds().Count;

                LFTRequestHandler.IsCanceled = false;
                this.Dispatcher.Invoke(() => this.lblHeaderMessage.Text = strMode, System.Windows.Threading.DispatcherPriority.Normal);

                // An empty selection gives maxrec 0, but the loop body never runs, so the
                // percentage is never divided by zero.
                foreach (ElementId id in selection.GetElementIds())
                {
                    varMessage = "Updating Data";

                    if (LFTRequestHandler.IsCanceled)
                    {
                        break;
                    }

                    (sender as BackgroundWorker).ReportProgress(i * 100 / maxrec);

                    // Invoke is synchronous, so the lambda reads i before the increment below and
                    // shows the current item's number.
                    this.Dispatcher.Invoke(() => this.lblMessage.Text = "Processing: " + i.ToString() + " of " + maxrec.ToString() + " - " + varMessage, System.Windows.Threading.DispatcherPriority.Normal);

                    i = i + 1;


                    var cd = doc.GetElement(id);

                    // Elements that are not conduits are skipped but still counted in the
                    // progress.
                    if (cd != null && cd is Conduit)
                    {
                        var elementIds = UTL_Helper_v3.RunDataManager.CollectConnectedElements(doc, cd);
                        // The values are read on the worker thread, and only the update is
                        // marshalled to the dispatcher thread.
                        var parameterValues = UTL_Helper_v3.RunDataManager.GetConfigurableParameterValues(doc, elementIds, false);

                        this.Dispatcher.Invoke(() => UTL_Helper_v3.RunDataManager.UpdateParameterValues(doc, elementIds, parameterValues), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
            }

            if (strMode == "Sync Data")
            {
                var doc = uiDoc.Document;
                var selection = uiDoc.Selection;

                // Uses the stored list of first conduit ids instead of the user's selection.
                maxrec = UTL_Helper_v3.RunDataManager.FirstConduitIds.Count;

                LFTRequestHandler.IsCanceled = false;
                this.Dispatcher.Invoke(() => this.lblHeaderMessage.Text = strMode, System.Windows.Threading.DispatcherPriority.Normal);

                foreach (ElementId id in UTL_Helper_v3.RunDataManager.FirstConduitIds)
                {
                    varMessage = "Updating Data";

                    if (LFTRequestHandler.IsCanceled)
                    {
                        break;
                    }

                    (sender as BackgroundWorker).ReportProgress(i * 100 / maxrec);

                    this.Dispatcher.Invoke(() => this.lblMessage.Text = "Processing: " + i.ToString() + " of " + maxrec.ToString() + " - " + varMessage, System.Windows.Threading.DispatcherPriority.Normal);

                    i = i + 1;

                    var cd = doc.GetElement(id);

                    var elementIds = UTL_Helper_v3.RunDataManager.CollectConnectedElements(doc, cd);
                    var parameterValues = UTL_Helper_v3.RunDataManager.GetConfigurableParameterValues(doc, elementIds, false);

                    this.Dispatcher.Invoke(() => UTL_Helper_v3.RunDataManager.UpdateParameterValues(doc, elementIds, parameterValues), System.Windows.Threading.DispatcherPriority.Normal);
                    
                }
            }

            if (strMode == "Sync Feeder" || strMode == "Import Excel")
            {
                var doc = uiDoc.Document;

                // A null table ends the run at once, with no sync and no refresh.
                DataTable dt = Tools.ConduitTools.ReadTable(fileName);

                if (dt == null)
                {
                    CloseForm();
                    return;
                }

                List<string> keyColumns = new List<string>();
                List<DataColumn> excelKeyColumns = new List<DataColumn>();

                bool columnNamesInRows = false;
                // Only parameters flagged as keys are matched; a key is first matched against the
                // DataTable column names.
                foreach (DataParameter excelKeyParameter in LFTSettings.lftSettings.dataParameters.Where(x => x.key == true))
                {
                    string keyColumn = excelKeyParameter.columnHeader;

                    DataColumn columnMatched = null;

                    foreach (DataColumn column in dt.Columns)
                    {
                        if (keyColumn == column.ColumnName)
                        {
                            columnMatched = column;
                        }
                    }

                    if (columnMatched == null)
                    {
                        // With headerRow 0, every row is searched for a cell equal to the header
                        // text. The break leaves only the column loop, so the last matching row
                        // wins, and headerRow becomes its 1-based index.
                        if (headerRow == 0)
                        {
                            for (int j = 0; j < dt.Rows.Count; j++)
                            {
                                DataRow dRow = dt.Rows[j];

                                for (int k = 0; k < dt.Columns.Count; k++)
                                {
                                    if (keyColumn == dRow[k].ToString())
                                    {
                                        columnMatched = dt.Columns[k];
                                        columnNamesInRows = true;
                                        headerRow = j + 1;
                                        break;
                                    }
                                }
                            }

                        }
                        else
                        {
                            // With a given header row, only that row is searched, and the first
                            // cell that matches wins.
                            for (int j = 0; j < dt.Columns.Count; j++)
                            {
                                if(keyColumn == dt.Rows[headerRow - 1][j].ToString())
                                {
                                    columnMatched = dt.Columns[j];
                                    columnNamesInRows = true;
                                    break;
                                }
                            }
                        }

                    }

                    // keyColumns and excelKeyColumns grow together, so the same index pairs a
                    // header text with its matched column.
                    if (columnMatched != null)
                    {
                        keyColumns.Add(keyColumn);
                        excelKeyColumns.Add(columnMatched);
                    }
                }

                // With no key column found, rows cannot be matched to elements, so the run closes
                // without changes.
                if (!excelKeyColumns.Any())
                {
                    CloseForm();
                    return;
                }

                // Rows up to the header are excluded from the total; 10 rows with headerRow 2
                // gives 8 data rows.
                maxrec = dt.Rows.Count - headerRow;

                LFTRequestHandler.IsCanceled = false;
                this.Dispatcher.Invoke(() => this.lblMessage.Text = "Refreshing Data Manager", System.Windows.Threading.DispatcherPriority.Normal);

                // Run data is rebuilt before rows are applied, so matching works on the current
                // model.
                this.Dispatcher.Invoke(() => UTL_Helper_v3.RunDataManager.CollectRunData(doc, null), System.Windows.Threading.DispatcherPriority.Normal);


                this.Dispatcher.Invoke(() => this.lblHeaderMessage.Text = strMode, System.Windows.Threading.DispatcherPriority.Normal);

                // Rows start at headerRow, so the header row itself is never applied; if headerRow
                // equals the row count, the loop does not run.
                for(int z = headerRow; z < dt.Rows.Count; z++)
                {
                    varMessage = "Sync from Feeder Schedule";

                    if (LFTRequestHandler.IsCanceled)
                    {
                        break;
                    }

                    (sender as BackgroundWorker).ReportProgress(z * 100 / maxrec);

                    this.Dispatcher.Invoke(() => this.lblMessage.Text = "Processing: " + z.ToString() + " of " + maxrec.ToString() + " - " + varMessage, System.Windows.Threading.DispatcherPriority.Normal);

                    DataRow dr = dt.Rows[z];

                    // The final flag tells ApplySpreadsheetRow which of the two spreadsheet modes
                    // is running; the header details tell it how to read the columns.
                    this.Dispatcher.Invoke(() => UTL_Helper_v3.RunDataManager.ApplySpreadsheetRow(uiDoc.Application, dt, dr, excelKeyColumns, keyColumns, columnNamesInRows, headerRow, strMode == "Sync Feeder"), System.Windows.Threading.DispatcherPriority.Normal);
                }

                this.Dispatcher.Invoke(() => this.lblMessage.Text = "Refreshing Data Manager", System.Windows.Threading.DispatcherPriority.Normal);


                // Rebuilt again so the run data reflects the values just written.
                this.Dispatcher.Invoke(() => UTL_Helper_v3.RunDataManager.CollectRunData(doc, null), System.Windows.Threading.DispatcherPriority.Normal);
            }

            // Every mode ends here, including after a cancel, so the window closes once the work
            // stops.
            CloseForm();
        }

        /// <summary>
        /// Adds the seconds to the UTC epoch and then converts to local time; 3600 gives one hour
        /// past the epoch before conversion.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        private void CloseForm()
        {
            // Called from the worker thread and from the UI thread, so it only marshals the call
            // when the calling thread has no access.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    Close();
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                Close();
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pbStatus.Value = e.ProgressPercentage;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Exceptions thrown in DoWork arrive here as e.Error; a normal run has already closed
            // the window from DoWork.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, strMode);
                CloseForm();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Loops read the flag only at the start of each step, so the element or row already in
            // progress finishes first.
            LFTRequestHandler.IsCanceled = true;
        }
    }
}
