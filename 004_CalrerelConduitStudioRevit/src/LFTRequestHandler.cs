using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Calrerel.ConduitStudio.Revit.Controllers;
using UTL_Helper_v3;
using Calrerel.ConduitStudio.Revit.Lft;
using Calrerel.ConduitStudio.Revit.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Calrerel.ConduitStudio.Revit
{
    /// <summary>
    /// This is the main interface between Revit and the user. It handles all communication between the
    /// dockable window and the Revit API.
    /// </summary>
    public class LFTRequestHandler : IExternalEventHandler
    {
        /// <summary>
        /// A one-slot mailbox between the dockable window and this handler: Make stores a request
        /// and Take hands it to Execute. The slot is kept as an int because Interlocked.Exchange
        /// has no overload for an enum.
        /// </summary>
        public class DockRequest
        {
            /// <summary>
            /// Stored form to locally store what the last request was.
            /// </summary>
            private int m_Request = (int)RequestId.None;

            /// <summary>
            /// Takes the next request. Once the request is take it gets removed from memory.
            /// </summary>
            /// <returns>Returns the next request to perform</returns>
            public RequestId Take()
            {
                // Swaps None back in atomically, so each request is handed out at most once. A
                // Take with nothing pending returns None, which no case in Execute handles.
                return (RequestId)Interlocked.Exchange(ref m_Request, (int)RequestId.None);
            }

            /// <summary>
            /// Creates a request to perform a future action.
            /// </summary>
            /// <param name="request">Request to perform in the future</param>
            public void Make(RequestId request)
            {
                // Overwrites any request not yet taken. If the window makes two requests before
                // Execute runs, only the later one is carried out.
                Interlocked.Exchange(ref m_Request, (int)request);
            }
        }

        /// <summary>
        /// Attributes a number to each command.
        /// </summary>
        public enum RequestId
        {
            /// <summary>
            /// None must keep value 0. It is the slot's initial value and what Take leaves behind,
            /// and Execute has no case for it.
            /// </summary>
            None,
            DoSomething,
            SingleSplit,
            SplitRun,
            SplitToFitting,
            MultiSplitAligned,
            MultiSplit,
            AlignCouplings,
            DecoupleRun,
            SplitRunMultiple,
            SplitRunMultipleAligned,
            SplitRunMultipleToFitting,
            SplitRunMultipleToFittingAligned,
            DisplaySelection,
            PopulateConduitRuns,
            LocateRun,
            WriteToElements,
            PrintBendFile,
            CheckRows,
            CheckRowsWithBends,
            ExportToExcel,
            AutoNumberDataManager,
            SyncData,
            ImportFromExcel,
            RefreshParameterListener,
            AttachFeederSchedule,
            DetachFeederSchedule,
            SyncFeederSchedule
        }

        internal static int m_Counter;

        /// <summary>
        /// Initializes an instance of the DockRequest class
        /// </summary>
        internal DockRequest m_Request { get; } = new DockRequest();

        /// <summary>
        /// Global variable containing a list of all the information in the current data grid in the Conduit Studio window.
        /// </summary>
        internal static ObservableCollection<Information> m_Information = new ObservableCollection<Information>();

        /// <summary>
        /// Global variable containing a boolean as to whether the dockable window is open or not.
        /// </summary>
        internal static bool m_Executing { get; set; } = true;

        /// <summary>
        /// Global variable containing a Conduit Info variable with useful global data for the dockable window.
        /// </summary>
        internal static ConduitInfo m_ConduitInfo { get; set; } = new ConduitInfo();

        /// <summary>
        /// Gets or sets if the operation is canceled by user.
        /// </summary>
        public static bool IsCanceled { get; internal set; } = false;

        /// <summary>
        /// This indicates that this external event can be run in any context, as long as its safe.
        /// </summary>
        /// <returns>Returns the name of this external event.</returns>
        public string GetName()
        {
            // Revit reports this name for the external event; it plays no part in choosing which
            // request runs.
            return Strings.External_2670; //Executing Conduit Studio
        }
        
        /// <summary>
        /// This is the main hub for calling any command from this application.
        /// </summary>
        /// <param name="uiapp">This is the Revit application interface</param>
        public void Execute(UIApplication uiapp)
        {
            var uidoc = uiapp.ActiveUIDocument;
            var doc = uidoc.Document;

            //if this is the family doc exit and do nothing.
            if (!EnvironmentSetup.InProject())
            {
                // Returning here skips Take, so the pending request stays in the slot. It runs on
                // a later Execute inside a project, unless the window replaces it first.
                return;
            }
            
            // Take clears the slot before the switch, so a command that throws is not retried.
            // Every case catches its own exception and shows the message in a TaskDialog, then
            // still submits analytics.
            switch (m_Request.Take())
            {
                //STARTING THE SINGLE SPLIT FUNCTIONS
                case RequestId.SingleSplit:
                    LFTRibbon.Logger.Info(Strings.External_2713); //Executing Splits To Align
                    try
                    {
                        // The split cases hold isEnabled false while they run. The finally sets it
                        // back to true whether the split returns or throws, so a failed split
                        // never leaves it false.
                        m_ConduitInfo.isEnabled = false;
                        // Runs inside the same try as the split, so if marking fails the split is
                        // skipped and the error is shown like a split error.
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        Tools.ConduitSubdivision.singleSplit(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        // Only ex.Message reaches the user. The exception is not logged here, so
                        // the log shows the start message without the failure.
                        TaskDialog.Show(Strings.External_511, ex.Message);//Lead & Feeder Tool
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    // Outside the try, so the usage event is sent whether the command succeeded or
                    // failed. An exception thrown here is not caught by this case.
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2681);
                    break;
                //ENDING THE SINGLE SPLIT FUNCTIONS

                //STARTING THE SPLIT RUN FUNCTIONS
                case RequestId.SplitRun:
                    // Same shape as SingleSplit: disable, mark conduits, split, re-enable in
                    // finally, then send analytics. Only the log text, the ConduitSubdivision call and
                    // the analytics key differ between the split cases.
                    LFTRibbon.Logger.Info(Strings.External_2666); //Splits Run to Align
                    try
                    {
                        m_ConduitInfo.isEnabled = false;
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        Tools.ConduitSubdivision.startAndLength(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //"Lead & Feeder Tool"
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2704);
                    break;
                //ENDING THE SPLIT RUN FUNCTIONS

                //STARTING THE SPLIT TO FITTING FUNCTIONS
                case RequestId.SplitToFitting:
                    LFTRibbon.Logger.Info(Strings.External_2734); //Executing Splits to Fittings
                    try
                    {
                        m_ConduitInfo.isEnabled = false;
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        Tools.ConduitSubdivision.startAndLengthIgnoreRun(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2706);
                    break;
                //ENDING THE SPLIT TO FITTING FUNCTIONS

                //STARTING THE MULTI SPLIT TO FITTING WITH LINE FUNCTIONS
                case RequestId.MultiSplitAligned:
                    LFTRibbon.Logger.Info(Strings.External_2750); //Executing Multi Splits to Fittings with alignment
                    try
                    {
                        m_ConduitInfo.isEnabled = false;
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        Tools.ConduitSubdivision.rNumberSubdivide(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2685);
                    break;
                //ENDING THE MULTI SPLIT TO FITTING WITH LINE FUNCTIONS

                //STARTING THE MULTI SPLIT TO FITTING FUNCTIONS
                case RequestId.MultiSplit:
                    LFTRibbon.Logger.Info(Strings.External_2746); //Executing Multi Splits to Fittings
                    try
                    {
                        m_ConduitInfo.isEnabled = false;
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        Tools.ConduitSubdivision.subdivideSelection(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2689);
                break;
                //ENDING THE MULTI SPLIT TO FITTING FUNCTIONS

                //STARTING THE MULTI SPLIT WITH LINE FUNCTIONS
                case RequestId.AlignCouplings:
                    LFTRibbon.Logger.Info(Strings.External_2722); //Executing Align to Fittings
                    try
                    {
                        m_ConduitInfo.isEnabled = false;
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        // The AlignCouplings request is served by ConduitSubdivision.rNumberFuse.
                        Tools.ConduitSubdivision.rNumberFuse(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2693);
                    break;
                //ENDING THE MULTI SPLIT WITH LINE FUNCTIONS

                //STARTING THE DECOUPLE RUN FUNCTIONS
                case RequestId.DecoupleRun:
                    LFTRibbon.Logger.Info(Strings.External_2726); //Executing Decouple Run
                    try
                    {
                        m_ConduitInfo.isEnabled = false;
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        Tools.ConduitSubdivision.decoupleRun(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2687);
                    break;
                //ENDING THE DECOUPLE RUN FUNCTIONS

                //STARTING THE SPLIT RUN WITH MULTIPLE CONDUITS
                case RequestId.SplitRunMultiple:
                    LFTRibbon.Logger.Info(Strings.External_2730); //Executing SplitRunMultiple
                    try
                    {
                        m_ConduitInfo.isEnabled = false;
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        Tools.ConduitSubdivision.splitRunMultiple(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2673);
                    break;
                //ENDING THE SPLIT RUN WITH MULTIPLE CONDUITS

                //STARTING THE SPLIT RUN A MULTIPLE CONDUITS WITH LINE FUNCTIONS
                case RequestId.SplitRunMultipleAligned:
                    LFTRibbon.Logger.Info(Strings.External_2708); //Executing Split Run Multiple to Align
                    try
                    {
                        m_ConduitInfo.isEnabled = false;
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        // SplitRunMultipleAligned maps to SplitRunMultipleToAlign, and
                        // SplitRunMultipleToFittingAligned below maps to
                        // SplitRunMultipleToFittingToAlign.
                        Tools.ConduitSubdivision.splitRunMultipleAligned(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2678);
                    break;
                //ENDING THE SPLIT RUN WITH MULTIPLE CONDUITS WITH LINE FUNCTIONS

                //STARTING THE SPLIT RUN WITH MULTIPLE CONDUITS TO FITTING FUNCTIONS
                case RequestId.SplitRunMultipleToFitting:
                    LFTRibbon.Logger.Info(Strings.External_2738); //Executing Split Run Multiple to Fitting
                    try
                    {
                        m_ConduitInfo.isEnabled = false;
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        Tools.ConduitSubdivision.splitMultipleToFitting(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2683);
                    break;
                //ENDING THE SPLIT RUN WITH MULTIPLE CONDUITS TO FITTING FUNCTIONS

                //STARTING THE SPLIT RUN WITH MULTIPLE CONDUITS TO FITTING WITH LINE FUNCTIONS
                case RequestId.SplitRunMultipleToFittingAligned:
                    LFTRibbon.Logger.Info(Strings.External_2754); //Executing Split Run Multiple to Fitting with Align
                    try
                    {
                        m_ConduitInfo.isEnabled = false;
                        ConduitManager.MarkConduitsForDeletion(uiapp, uidoc); //calling this every time to make sure it's clear
                        Tools.ConduitSubdivision.splitMultipleToFittingAligned(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    finally { m_ConduitInfo.isEnabled = true; }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2699);
                    break;
                //ENDING THE SPLIT RUN WITH MULTIPLE CONDUITS TO FITTING WITH LINE FUNCTIONS

                case RequestId.DisplaySelection:
                    // From here on the cases neither toggle isEnabled nor call
                    // MarkConduitsForDeletion. They only log, call one method in a try and send
                    // analytics.
                    LFTRibbon.Logger.Info(Strings.External_2686); //Executing Display Selection
                    try
                    {
                        Tools.ConduitSubdivision.calculateSelectionLength(uiapp); //sets the information into the global variable
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2698);
                    break;

                // PopulateConduitRuns also runs directly from LFTRibbon when a project document
                // opens or a view from another document is activated, not only through this
                // request.
                case RequestId.PopulateConduitRuns:
                    LFTRibbon.Logger.Info(Strings.External_2726);
                    try
                    {
                        RunDataManager.PreprocessRunData(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2703);
                    break;

                case RequestId.LocateRun:
                    LFTRibbon.Logger.Info(Strings.External_2677); //Executing Locate Run
                    try
                    {
                        RunDataManager.ZoomToSelectedRuns(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }

                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2672);
                    break;

                case RequestId.WriteToElements:
                    LFTRibbon.Logger.Info(Strings.External_2730);
                    try
                    {
                        // The WriteToElements request calls RunDataManager.CommitRunParameterUpdate.
                        RunDataManager.CommitRunParameterUpdate(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2668);
                    break;

                case RequestId.PrintBendFile:
                    LFTRibbon.Logger.Info(Strings.External_2710); //Executing printing bend file
                    try
                    {
                        RunDataManager.ExportBendSheets(uiapp);
                        
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2709);
                    break;

                case RequestId.CheckRows:
                    LFTRibbon.Logger.Info(Strings.External_2719); //Executing Check Rows in Table
                    try
                    {
                        RunDataManager.SelectRunsFromSelection(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2715);
                    break;

                case RequestId.CheckRowsWithBends:
                    LFTRibbon.Logger.Info(Strings.External_2718); //Executing Check Rows in Bends
                    try
                    {
                        // The CheckRowsWithBends request calls RunDataManager.SelectBentRuns.
                        RunDataManager.SelectBentRuns(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2736);
                    break;
                case RequestId.ExportToExcel:
                    LFTRibbon.Logger.Info(Strings.External_2741); //Export to Excel
                    try
                    {
                        RunDataManager.ExportRunDataCsv(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2742);
                    break;
                case RequestId.ImportFromExcel:
                    LFTRibbon.Logger.Info(Strings.External_2717);//Import From Excel
                    try
                    {
                        RunDataManager.ImportRunData(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2742);
                    break;
                case RequestId.AutoNumberDataManager:
                    LFTRibbon.Logger.Info(Strings.External_2673); //Auto Number Data Manager
                    try
                    {
                        // Handled by AutoNumberCommand rather than RunDataManager.
                        AutoNumberCommand.AutoNumberRunToNumberedConduit(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2724);
                    break;
                case RequestId.SyncData:
                    LFTRibbon.Logger.Info(Strings.External_2740);//Sync Data
                    try
                    {
                        RunDataManager.ConfigureBendOffsets(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2737);
                    break;
                case RequestId.RefreshParameterListener:
                    LFTRibbon.Logger.Info(Strings.External_2702);//Refresh Parameter Listener
                    try
                    {
                        RunDataManager.UpdateAutoSync(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2737);
                    break;
                case RequestId.AttachFeederSchedule:
                    LFTRibbon.Logger.Info(Strings.External_2664);//Attach Feeder Schedule
                    try
                    {
                        // Attach and Detach map to RunDataManager.ConfigureFeederSchedule and
                        // RunDataManager.ClearFeederSchedule.
                        RunDataManager.ConfigureFeederSchedule(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2662);
                    break;
                case RequestId.DetachFeederSchedule:
                    LFTRibbon.Logger.Info(Strings.External_2664);//Attach Feeder Schedule
                    try
                    {
                        RunDataManager.ClearFeederSchedule(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2663);
                    break;

                case RequestId.SyncFeederSchedule:
                    LFTRibbon.Logger.Info(Strings.External_2712);
                    try
                    {
                        RunDataManager.UpdateFeederSchedule(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        TaskDialog.Show(Strings.External_511, ex.Message); //Lead & Feeder Tool
                    }
                    AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, Strings.External_35, Strings.External_2729);
                    break;
            }
        }
    }
}
