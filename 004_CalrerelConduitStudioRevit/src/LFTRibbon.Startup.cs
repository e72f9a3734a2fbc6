using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Views;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;

namespace Calrerel.ConduitStudio.Revit
{
    /// <summary>
    /// The start of the add-in: ribbon, dockable pane, external event and the event handlers of
    /// LFTRibbon.cs.
    /// </summary>
    public partial class LFTRibbon
    {
        /// <summary>
        /// The UI application given to OnStartup; its ActiveAddInId registers the updater.
        /// </summary>
        internal static UIControlledApplication externalApplication;

        /// <summary>
        /// Units of the dock's split settings, "imperial" or "metric".
        /// </summary>
        internal static string unitSystem;

        /// <summary>
        /// Display units of the document, UnicodeSymbols.UNIT_FEET or UNIT_INCHES; set once by
        /// ConduitTools.SetDisplayUnits.
        /// </summary>
        internal static string cd;

        /// <summary>
        /// True once the dock has been built; the split commands then keep its run table current.
        /// </summary>
        internal static bool Start;

        /// <summary>
        /// True when the run remarks are to be refreshed with each auto number.
        /// </summary>
        internal static bool controlPressed;

        /// <summary>
        /// Licence flag, set by LicenseCheck.LicenseManager.
        /// </summary>
        internal static bool 눚;

        /// <summary>
        /// The product the licence is held for, shown by the settings window.
        /// </summary>
        internal static Calrerel.Licensing.Web.LicensedProduct licenseProdData;

        /// <summary>
        /// Holds m_MyDockableWindow. Typed object so that this class loads where the window's
        /// library (WPF) is missing: Mono resolves the types of all fields when it loads a class.
        /// </summary>
        private static object m_DockableWindow;

        /// <summary>
        /// Name of the panel that holds the split commands.
        /// </summary>
        private const string splitPanelName = "Conduit Splitting";

        /// <summary>
        /// Revit calls this once when it loads the add-in.
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                externalApplication = application;
                m_controlledApp = application.ControlledApplication;

                DiagnosticsLog.InitializeFile();
                Logger.Info(Strings.External_786); //Conduit Studio has started

                // Settings come first: the dock reads them when it is built.
                LFTSettings.GetSettings();
                unitSystem = LFTSettings.lftSettings.isImperial ? "imperial" : "metric";
                SetBendProfiles();

                licenseProdData = new Calrerel.Licensing.Web.LicensedProduct
                {
                    ProductId = 0x57070, ProductName = electrical_conduit_studio.bu.눚눣(), ProductVersion = electrical_conduit_studio.bu.눚눘()
                };

                CreateRibbon(application);

                application.ControlledApplication.DocumentOpened += OnDocumentOpened;
                application.ControlledApplication.DocumentCreated += OnDocumentCreated;
                application.ControlledApplication.ApplicationInitialized += OnApplicationInitialized;
                application.ControlledApplication.FailuresProcessing += OnFailureEvent;
                application.ViewActivated += OnViewActivated;
                application.DockableFrameVisibilityChanged += OnPaneChange;

                selectionChangedWatcher = new SelectionChangedWatcher(application);
                selectionChangedWatcher.SelectionChanged += OnSelectionChange;

                if (!m_DisableRegister)
                {
                    RegisterDockableWindow(application);
                }

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, Strings.OnStartupIssue_642 + ex.Message);
                return Result.Failed;
            }
        }

        /// <summary>
        /// The Conduit Studio tab with the main panel and the split panel. The split panel stays
        /// hidden until conduits are selected (OnSelectionChange).
        /// </summary>
        private void CreateRibbon(UIControlledApplication application)
        {
            try
            {
                application.CreateRibbonTab(tabName);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // The tab already exists.
            }

            RibbonPanel mainPanel = application.CreateRibbonPanel(tabName, panelName);
            AddButton(mainPanel, typeof(ShowDockableWindow), "Conduit\nStudio", "Shows the Conduit Studio window.");
            AddButton(mainPanel, typeof(ApplicationSettings), "Settings", "Application settings.");
            AddButton(mainPanel, typeof(SplitSettings), "Split\nSettings", "Lengths and units for splitting.");
            AddButton(mainPanel, typeof(AutoNumber), "Auto\nNumber", "Numbers conduit runs by picking.");
            AddButton(mainPanel, typeof(SyncSelection), "Sync\nSelection", "Copies run data along the selected conduits.");
            AddButton(mainPanel, typeof(ConnectOffset), "Connect\nOffset", "Connects two conduits with elbows.");
            AddButton(mainPanel, typeof(UpdateAvailable), "Update", "Opens the update page.");

            conduitSplittingPanel = application.CreateRibbonPanel(tabName, splitPanelName);
            AddButton(conduitSplittingPanel, typeof(SingleSplit), "Single\nSplit", "Splits picked conduits once.");
            AddButton(conduitSplittingPanel, typeof(SplitRun), "Split\nRun", "Splits picked conduits along the run.");
            AddButton(conduitSplittingPanel, typeof(SplitToFitting), "Split to\nFitting", "Splits picked conduits up to the next fitting.");
            AddButton(conduitSplittingPanel, typeof(SplitMultiple), "Split\nMultiple", "Splits the selected conduits.");
            AddButton(conduitSplittingPanel, typeof(SplitMultipleAligned), "Split Multiple\nAligned", "Splits the selected conduits with aligned couplings.");
            AddButton(conduitSplittingPanel, typeof(SplitMultipleToFitting), "Split Multiple\nto Fitting", "Splits the selected runs up to the fittings.");
            AddButton(conduitSplittingPanel, typeof(SplitMultipleToFittingAligned), "Split to Fitting\nAligned", "Splits the selected runs up to the fittings with aligned couplings.");
            AddButton(conduitSplittingPanel, typeof(SplitRunMultiple), "Split Run\nMultiple", "Splits the selected runs.");
            AddButton(conduitSplittingPanel, typeof(SplitRunMultipleAligned), "Split Run\nAligned", "Splits the selected runs with aligned couplings.");
            AddButton(conduitSplittingPanel, typeof(AlignCouplings), "Align\nCouplings", "Lines up the selected couplings.");
            AddButton(conduitSplittingPanel, typeof(DecoupleRun), "Decouple\nRun", "Removes couplings and joins the conduits.");
            conduitSplittingPanel.Visible = false;
        }

        private static void AddButton(RibbonPanel panel, Type command, string text, string toolTip)
        {
            PushButtonData buttonData = new PushButtonData(command.Name, text, typeof(LFTRibbon).Assembly.Location, command.FullName);
            PushButton button = panel.AddItem(buttonData) as PushButton;
            button.ToolTip = toolTip;
        }

        /// <summary>
        /// The request handler, its external event and the dock built on them, registered as the
        /// Conduit Studio pane.
        /// </summary>
        private static void RegisterDockableWindow(UIControlledApplication application)
        {
            LFTRequestHandler handler = new LFTRequestHandler();
            ExternalEvent exEvent = ExternalEvent.Create(handler);
            m_MyDockableWindow = new frmLFTDock(exEvent, handler);
            m_MyDockableWindow.ScaleValue = LFTSettings.lftSettings.dockScale;
            application.RegisterDockablePane(new DockablePaneId(new Guid(Strings.CLSID_frmLFTDock)), applicationName, m_MyDockableWindow);
        }
    }
}
