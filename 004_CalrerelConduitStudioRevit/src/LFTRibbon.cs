using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI.Events;
using Calrerel.ConduitStudio.Revit.Controllers;
using UTL_Helper_v3;
using Calrerel.ConduitStudio.Revit.Lft;
using Calrerel.ConduitStudio.Revit.calreRelServer;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Calrerel.ConduitStudio.Revit.Views;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Events;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;
using ComponentManager = Autodesk.Windows.ComponentManager;

namespace Calrerel.ConduitStudio.Revit
{
    /// <summary>
    /// Revit External Application Entry point ( Started on startup )
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    //Regeneration Manual - Required in order to be able to modify the document
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UserChoice)]
    //Journaling - Required in order to be able to allow mf autoloader from being reloaded after update incase user closes document before restarting.
    public partial class LFTRibbon : IExternalApplication
    {
        /// <summary>
        /// Stores the Addin name.
        /// </summary>
        public static string applicationName = calreRelServer.Strings.HardCoded_1739;// "Conduit Studio";
        internal static string ActiveDocName;

        string tabName = calreRelServer.Strings.HardCoded_1739;// "Conduit Studio";
        string panelName = calreRelServer.Strings.HardCoded_1739;// "Conduit Studio";

        string buttonPanelName = calreRelServer.Strings.HardCoded_1739;

        //used to temporarily store/hold the panel that we are moving to the other tab
        string movingPanelName = calreRelServer.Strings.HardCoded_1739;
        /// <summary>
        /// OnApplicationInitialized tests tabName before tabNameProd. If a tab's Id equals both, it
        /// is only ever taken as the tabName tab, and the panel move does not happen.
        /// </summary>
        string tabNameProd = "Conduit Studio";

        /// <summary>
        /// Global variable for the dockable window.
        /// </summary>
        public static frmLFTDock m_MyDockableWindow { get => m_DockableWindow as frmLFTDock; set => m_DockableWindow = value; }

        /// <summary>
        /// Bend profiles for Conduit Studio.
        /// </summary>
        public static List<BendProfile> bendProfiles;

        /// <summary>
        /// Controlled app for Revit.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.ControlledApplication m_controlledApp;

        /// <summary>
        /// Static Version of the Revit Contorlled App (To be used in other functions)
        /// </summary>
        static internal Autodesk.Revit.ApplicationServices.Application app;

        /// <summary>
        /// Revit RibbonPanel for the Conduit Studio Splitting Only section (Used for Mobile Banner)
        /// </summary>
        internal RibbonPanel conduitSplittingPanel;

        SelectionChangedWatcher selectionChangedWatcher;

        /// <summary>
        /// Logger for the application
        /// </summary>
        public static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        internal static bool m_DockPaneVisible = false; //Only used to detect if the dock is open

        internal static bool m_DisableRegister = false;

        /// <summary>
        /// Parameter updater registered for the current document.
        /// </summary>
        internal static ParameterUpdater ParameterUpdater = null;

        /// <summary>
        /// This was used to set full bend profiles into the list, this list is then referenced by the subsequent class that loops through the static list when the app loads.
        /// </summary>
        private void SetBendProfiles()
        {
            // The list is rebuilt on every call, so earlier entries are dropped. Profiles appear
            // in the order they are added below.
            bendProfiles = new List<BendProfile>();
            bendProfiles.Add(new BendProfile
                {
                    profileName = calreRelServer.Strings.EMT_Bend_Profile_3777, //EMT
                    bends = BendProfiles.currentBendOptions

                }
            );

            bendProfiles.Add(new BendProfile
            {
                profileName = calreRelServer.Strings.Liquitite_Bend_Profile_3260, //Zinc Die Cast Syntheti
                bends = BendProfiles.liquititeBendOptions

            }
            );

            bendProfiles.Add(new BendProfile
            {
                profileName = calreRelServer.Strings.Rigid1_Bend_Profile_3260, //Rigid1
                bends = BendProfiles.rigid1BendOptions

            }
            );

            bendProfiles.Add(new BendProfile
            {
                profileName = calreRelServer.Strings.Rigid2_Bend_Profile_3260, //Rigid2
                bends = BendProfiles.rigid2BendOptions

            }
            );

            bendProfiles.Add(new BendProfile
            {
                profileName = calreRelServer.Strings.Rigid3_Bend_Profile_3260, //Rigid3
                bends = BendProfiles.rigid3BendOptions

            }
            );

            bendProfiles.Add(new BendProfile
            {
                profileName = calreRelServer.Strings.Rigid4_Bend_Profile_3260, //Rigid4
                bends = BendProfiles.rigid4BendOptions

            }
            );
        }

        /// <summary>
        /// Starting point of the addin before the OnStartup
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void OnDocumentCreated(object a, Autodesk.Revit.DB.Events.DocumentCreatedEventArgs e)
        {
            Logger.Info(Strings.External_786); //Conduit Studio has started

            // Each document event overwrites the static app with its sender.
            app = a as Autodesk.Revit.ApplicationServices.Application;
            Autodesk.Revit.UI.UIApplication uiapp = new Autodesk.Revit.UI.UIApplication(app);
            // The created document itself: the host makes it active only after this event.
            Autodesk.Revit.DB.Document doc = e.Document;

            // Called when a document is created; OnDocumentOpened does not call it.
            SetBendProfiles();

            //Clear global variable list of conduitruns.
            RunDataManager.RunData.Clear();

            //if this is the family doc exit and do nothing.
            if (doc.IsFamilyDocument)
            {
                // Rows were already cleared above, so a family document leaves RunData empty and
                // isEnabled false. The previous ParameterUpdater stays in place.
                LFTRequestHandler.m_ConduitInfo.isEnabled = false;
                return;
            }
            else
            {
                LFTRequestHandler.m_ConduitInfo.isEnabled = true;
            }

           // The static updater is replaced for every project document created or opened. It
           // therefore belongs to the most recent of those documents, not necessarily the one in
           // the active view.
           Tools.ConduitTools.SetDisplayUnits(doc);
           ParameterUpdater = new ParameterUpdater(doc, app.ActiveAddInId);
        }

        /// <summary>
        /// Starting point of the addin when the OnStartup.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void OnDocumentOpened(object a, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
        {
            Logger.Info(Strings.External_784); //Conduit Studio has started, on OnDocumentOpened

            app = a as Autodesk.Revit.ApplicationServices.Application;
            Autodesk.Revit.UI.UIApplication uiapp = new Autodesk.Revit.UI.UIApplication(app);
            // doc is null whenever ActiveUIDocument is. The check below tests ActiveUIDocument
            // first, and || short-circuits before doc is dereferenced.
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument?.Document;

            //Clear global variable list of conduitruns. 
            RunDataManager.RunData.Clear();

            //if this is the family doc exit and do nothing.
            if (uiapp.ActiveUIDocument == null ||  doc.IsFamilyDocument)
            {
                LFTRequestHandler.m_ConduitInfo.isEnabled = false;
                return;
            }
            else
            {
                try
                {
                    LFTRequestHandler.m_ConduitInfo.isEnabled = true;
                    RunDataManager.PreprocessRunData(uiapp);
                }
                catch (Exception ex)
                {
                    // A failed load is shown in a message box, but the updater below is still
                    // created.
                    System.Windows.Forms.MessageBox.Show(Strings.OnStartupIssue_642 + ex.Message, applicationName); //Starting the app for OnStartup - System error
                }
            }

            Tools.ConduitTools.SetDisplayUnits(doc);
            ParameterUpdater = new ParameterUpdater(doc, app.ActiveAddInId);
        }

        /// <summary>
        /// Triggers when the application is done initializing. This should not be longer than the necessary items.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void OnApplicationInitialized(object a, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
        {
            //Add in the ApplicationInitialized so we can run updates that require the tabs to be setup already, while we havent opened a document yet.
            Autodesk.Windows.RibbonControl ribbon = ComponentManager.Ribbon;
            // Moves the collaboration panel from the tabNameProd tab onto the tabName tab, then
            // removes the tabNameProd tab.
            Autodesk.Windows.RibbonTab gtx_tab = null;
            Autodesk.Windows.RibbonPanel gtx_panel = null;
            Autodesk.Windows.RibbonTab conduitStudio_tab = null;
            Autodesk.Windows.RibbonPanel collaboration_panel = null;

            foreach (Autodesk.Windows.RibbonTab tab in ribbon.Tabs)
            {
                if (tab.Id == tabName)
                {
                    gtx_tab = tab;
                    foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
                    {
                        // If several panels match, the last one found wins.
                        if (panel.Source.Id == panelName)
                        {
                            gtx_panel = panel;
                        }
                    }
                }
                else if (tab.Id == tabNameProd)
                {
                    conduitStudio_tab = tab;
                    foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
                    {
                        // The panel's Source Id is three values joined by commas: the
                        // collaboration string, tabNameProd and buttonPanelName.
                        if (panel.Source.Id == Strings.Conduit_Studio_Prod_Collaboration + "," + tabNameProd + "," + buttonPanelName)
                        {
                            collaboration_panel = panel;
                        }
                    }
                }
            }

            if (gtx_tab != null && gtx_panel != null && conduitStudio_tab != null && collaboration_panel != null) //ensures that the move only runs when all elements are present
            {
                // The panel is added to the target tab before it is taken off the source tab.
                // Removing the tab then drops every other panel still on it as well.
                gtx_tab.Panels.Add(collaboration_panel); //adds panel to gtx_tab
                conduitStudio_tab.Panels.Remove(collaboration_panel); //removes panel from the conduit studio tab
                ribbon.Tabs.Remove(conduitStudio_tab); //removes entire tab
            }
        }


        private void OnSelectionChange(object sender, EventArgs e)
        {
            SelectionChangedWatcher sel = sender as SelectionChangedWatcher;
            bool isConduit = false;
            foreach (Element x in sel.Selection)
            {
                if (x.Category != null)
                {
                    // A single conduit or conduit fitting anywhere in the selection is enough.
                    // Elements without a category are skipped.
                    if ((x is Conduit || x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting))
                    {
                        isConduit = true;
                        break;
                    }
                }
            }

            // An empty selection, or one with no conduit elements, hides the splitting panel.
            if (isConduit == true)
            {
                conduitSplittingPanel.Visible = true;
            }
            else
            {
                conduitSplittingPanel.Visible = false;
            }
        }

        /// <summary>
        /// This is the shutdown event, when it begins to close Revit.
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            Logger.Info(Strings.External_787);//Conduit Studio has shut down

            // Keep this as the last logging call. After Shutdown NLog has flushed and closed its
            // targets, so later messages are not written.
            NLog.LogManager.Shutdown();
            return Result.Succeeded;
        }

        /// <summary>
        /// When the frmLFTDock is displayed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPaneChange(object sender, DockableFrameVisibilityChangedEventArgs e)
        {
            // Visibility events of other dockable panes leave the flag as it is.
            if (e.PaneId.Guid == new Guid(Strings.CLSID_frmLFTDock) && e.DockableFrameShown)
            {
                m_DockPaneVisible = true;
                Logger.Info(Strings.External_792); //Conduit studio window is now opened
            }
            else if (e.PaneId.Guid == new Guid(Strings.CLSID_frmLFTDock))
            {
                m_DockPaneVisible = false;
                Logger.Info(Strings.External_793); //Conduit studio window is now closed
            }
        }

        /// <summary>
        /// Attempts to ignore some failures on placements.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFailureEvent(object sender, FailuresProcessingEventArgs e)
        {
            FailuresAccessor accessor = e.GetFailuresAccessor();
            IList<FailureMessageAccessor> failures = accessor.GetFailureMessages();
            foreach (FailureMessageAccessor f in failures)
            {
                FailureDefinitionId id = f.GetFailureDefinitionId();

                // Only a too-short line is handled. It is an error, not a warning, so the whole
                // pending transaction is rolled back and the edit is not committed. All other
                // failures are left to Revit's normal processing.
                if (id == Autodesk.Revit.DB.BuiltInFailures.CurveFailures.LineTooShortError)
                {
                    e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
                    accessor.RollBackPendingTransaction();
                    return;
                }
            }

        }

        /// <summary>
        /// Event for every time the active view changes. When the view belongs to another document the conduit runs are reloaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            UIApplication uiapp = sender as UIApplication;
            // PreviousActiveView is null on the first activation, which skips the reload.
            // Otherwise documents are told apart by Title only.
            View previousView = e.PreviousActiveView;
            View currentView = e.CurrentActiveView;

            //Check if the old active view is from the same document, if it is, skip the section.
            if (previousView != null && previousView.Document.Title != currentView.Document.Title)
            {
                RunDataManager.RunData.Clear();

                //if this is the family doc exit and do nothing.
                if (currentView.Document.IsFamilyDocument)
                {
                    // Rows were already cleared, so switching to a family document leaves RunData
                    // empty.
                    LFTRequestHandler.m_ConduitInfo.isEnabled = false;
                    return;
                }
                else
                {
                    try
                    {
                        LFTRequestHandler.m_ConduitInfo.isEnabled = true;
                        RunDataManager.PreprocessRunData(uiapp);
                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(Strings.OnStartupIssue_642 + ex.Message, applicationName);
                    }
                }


            }

         
        }
    }
}
