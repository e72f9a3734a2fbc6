using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Calrerel.Electrical.Revit.DocumentManager;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.Electrical.Revit.RevitTools;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical;
using Calrerel.MepSystems.Logging;

namespace Calrerel.Electrical.Revit
{
    /// <summary>
    /// The add-in's application: registers the panes, the external event, the ribbon and the
    /// document events, and holds the state the commands and panes share. The pieces that drive
    /// the conduit cleanup, the schematic and the pull calculator sit in the partial files
    /// ElectricalApplication.Cleanup.cs, .Schematic.cs and .WirePull.cs.
    /// </summary>
    public partial class ElectricalApplication : IExternalApplication
    {
        private const string MessageBoxTitle = "VALRELIO WireWorks";
        private const string RibbonTabName = "WireWorks";
        private const string CommandNamespace = "Calrerel.Electrical.Revit.Commands.";

        /// <summary>
        /// The product the licence is validated for.
        /// </summary>
        private static readonly Calrerel.Licensing.Web.LicensedProduct _LicensedProduct = new Calrerel.Licensing.Web.LicensedProduct
        {
            ProductName = "WireWorks",
            ProductVersion = "2024"
        };

        /// <summary>
        /// Set once the licensing service reports the licence valid; cleared by a deactivation.
        /// </summary>
        private static bool _bLicensed = false;

        /// <summary>
        /// Set while the conduit run cleanup makes its own changes, so the DocumentChanged handler
        /// does not collect them for another automatic pass.
        /// </summary>
        public static bool _bInConduitRunCleanupCommand = false;

        /// <summary>
        /// True when the last model change was made in a schedule view; run values then win over
        /// the values on the run members.
        /// </summary>
        public static bool _bLastModifiedInScheduleView = false;

        /// <summary>
        /// Set during the automatic cleanup on Idling, so the single wire pull start and master
        /// flags are resolved even when the automatic pull calculations are off.
        /// </summary>
        public static bool _bAutomaticConduitWireParamSync = false;

        /// <summary>
        /// A schematic "place part" is pending: the next added equipment element is given
        /// _sPlacePartName.
        /// </summary>
        public static bool _bInPlacePart = false;
        public static string _sPlacePartName = "";

        /// <summary>
        /// Snapshot of the selected conduits and conduit fittings, taken before the user changes
        /// their type; the cleanup copies the values back onto the re-created run members.
        /// </summary>
        internal static List<Model.ConduitData> _SavedElements = new List<Model.ConduitData>();

        /// <summary>
        /// The external event and its handler shared by both panes; the request id carries the
        /// kind of request.
        /// </summary>
        internal static DockablePaneRequestHandler _DockablePaneRequestHandler;
        internal static ExternalEvent _ExternalEvent;
        internal static SelectionChangedWatcher _SelectionChangedWatcher;
        /// <summary>
        /// The conduit tools pane. Held by its pane interface: a field of a window type would make
        /// this class unloadable where WPF is missing.
        /// </summary>
        internal static IDockablePaneProvider _DockableRevitTools;

        /// <summary>
        /// Element ids collected by DocumentChanged for the next Idling pass.
        /// </summary>
        private static List<ElementId> _AddedElementIds = new List<ElementId>();
        private static List<ElementId> _ModifiedElementIds = new List<ElementId>();
        private static List<ElementId> _DeletedElementIds = new List<ElementId>();
        private static bool _bIsUndoModify = false;
        private static Document _ChangedDocument;

        /// <summary>
        /// Document key remembered between DocumentSavingAs and DocumentSavedAs.
        /// </summary>
        private static string _SavingAsDocumentKey;

        /// <summary>
        /// Hooks for the pieces in the other partial files; each runs only when its file is built.
        /// </summary>
        static partial void RegisterWirePullPane(UIControlledApplication application);
        static partial void FindSelectionInPullResults(Document document, List<ElementId> selectedIds);
        static partial void RunAutomaticConduitCleanup(Document document, List<ElementId> changedIds, List<ElementId> selectedIds);
        static partial void UpdateSchematic(DocumentData documentData, List<ElementId> deletedIds, List<ElementId> addedIds, List<ElementId> modifiedIds, bool bIsUndoModify);
        static partial void UpdatePullCalculations(DocumentData documentData);

        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // One handler and one external event serve both panes.
                _DockablePaneRequestHandler = new DockablePaneRequestHandler();
                _ExternalEvent = ExternalEvent.Create(_DockablePaneRequestHandler);
                _SelectionChangedWatcher = new SelectionChangedWatcher(application);
                _SelectionChangedWatcher.SelectionChanged += SelectionChangedWatcher_SelectionChanged;

                // Panes can only be registered during startup. A pane that fails is logged and the
                // rest of the add-in still starts.
                RegisterPane("Wire Pull", () => RegisterWirePullPane(application));
                RegisterPane("Conduit Tools", () => RegisterConduitToolsPane(application));
                RegisterPane("Electrical Schematic", () => RegisterSchematicPane(application));

                CreateRibbon(application);

                application.ViewActivated += Application_ViewActivated;
                application.Idling += Application_Idling;
                application.ControlledApplication.DocumentClosing += ControlledApplication_DocumentClosing;
                application.ControlledApplication.DocumentSavingAs += ControlledApplication_DocumentSavingAs;
                application.ControlledApplication.DocumentSavedAs += ControlledApplication_DocumentSavedAs;
                application.ControlledApplication.DocumentChanged += ControlledApplication_DocumentChanged;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to start the WireWorks application.");
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            application.ViewActivated -= Application_ViewActivated;
            application.Idling -= Application_Idling;
            application.ControlledApplication.DocumentClosing -= ControlledApplication_DocumentClosing;
            application.ControlledApplication.DocumentSavingAs -= ControlledApplication_DocumentSavingAs;
            application.ControlledApplication.DocumentSavedAs -= ControlledApplication_DocumentSavedAs;
            application.ControlledApplication.DocumentChanged -= ControlledApplication_DocumentChanged;

            if (_SelectionChangedWatcher != null)
            {
                _SelectionChangedWatcher.SelectionChanged -= SelectionChangedWatcher_SelectionChanged;
                _SelectionChangedWatcher.Unregister(application);
            }

            if (_ExternalEvent != null)
            {
                _ExternalEvent.Dispose();
                _ExternalEvent = null;
            }

            return Result.Succeeded;
        }

        private static void RegisterPane(string paneName, Action register)
        {
            try
            {
                register();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to register the " + paneName + " pane.");
            }
        }

        private static void RegisterConduitToolsPane(UIControlledApplication application)
        {
            var revitToolsDialog = new RevitToolsDialog(_ExternalEvent, _DockablePaneRequestHandler, _SelectionChangedWatcher);
            _DockableRevitTools = revitToolsDialog;
            application.RegisterDockablePane(new DockablePaneId(RevitToolsDialog.DockableRevitToolsDialogGuid), "Conduit Tools", revitToolsDialog);
        }

        /// <summary>
        /// One tab with a button per command. Buttons name their command class; the classes that
        /// the pane handler posts by id are registered in the manifest as well.
        /// </summary>
        private static void CreateRibbon(UIControlledApplication application)
        {
            string assemblyPath = Assembly.GetExecutingAssembly().Location;

            application.CreateRibbonTab(RibbonTabName);

            RibbonPanel conduitPanel = application.CreateRibbonPanel(RibbonTabName, "Conduit");
            AddButton(conduitPanel, assemblyPath, "ConduitRunCleanup", "Conduit Run\nCleanup", "CommandConduitRunCleanup");
            AddButton(conduitPanel, assemblyPath, "ClearParameterValues", "Clear Parameter\nValues", "CommandClearParameterValues");
            AddButton(conduitPanel, assemblyPath, "IdentifyOffsets", "Identify\nOffsets", "CommandIdentifyOffsets");
            AddButton(conduitPanel, assemblyPath, "DrawOffsets", "Draw\nOffsets", "CommandDrawOffsets");
            AddButton(conduitPanel, assemblyPath, "DrawKicks", "Draw\nKicks", "CommandDrawKicks");
            AddButton(conduitPanel, assemblyPath, "ConnectKick", "Connect\nKick", "CommandConnectKick");
            AddButton(conduitPanel, assemblyPath, "ConnectOffset", "Connect\nOffset", "CommandConnectOffset");
            AddButton(conduitPanel, assemblyPath, "PlaceVerticalConduit", "Place Vertical\nConduit", "CommandPlaceVerticalConduit");
            AddButton(conduitPanel, assemblyPath, "TrimConduitsToCorner", "Trim To\nCorner", "CommandMultiTrimConduitsToCorner");
            AddButton(conduitPanel, assemblyPath, "SpaceParallelConduits", "Space Parallel\nConduits", "CommandSpaceParallelConduits");
            AddButton(conduitPanel, assemblyPath, "ShowConduitTools", "Conduit\nTools", "CommandShowConduitTools");

            RibbonPanel wirePanel = application.CreateRibbonPanel(RibbonTabName, "Wire Pull");
            AddButton(wirePanel, assemblyPath, "WireSelection", "Wire\nSelection", "CommandWireSelection");
            AddButton(wirePanel, assemblyPath, "ShowPullCalculator", "Pull\nCalculator", "CommandShowPullCalculator");
            AddButton(wirePanel, assemblyPath, "ShowSchematic", "Electrical\nSchematic", "CommandShowSchematic");
            AddButton(wirePanel, assemblyPath, "ExportPanelSchedules", "Export Panel\nSchedules", "CommandExportPanelSchedules");

            RibbonPanel devicePanel = application.CreateRibbonPanel(RibbonTabName, "Devices");
            AddButton(devicePanel, assemblyPath, "InWallDevice", "In-Wall\nDevice", "CommandCreateAndLoadDeviceType");

            RibbonPanel settingsPanel = application.CreateRibbonPanel(RibbonTabName, "Settings");
            AddButton(settingsPanel, assemblyPath, "Setup", "Setup", "CommandSetup");
        }

        private static void AddButton(RibbonPanel panel, string assemblyPath, string name, string text, string className)
        {
            var buttonData = new PushButtonData(name, text, assemblyPath, CommandNamespace + className);
            panel.AddItem(buttonData);
        }

        /// <summary>
        /// Switching views switches the per-document data, the Setup and the unit converter of the
        /// shared windows to the view's document.
        /// </summary>
        private void Application_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            try
            {
                Document document = e.Document;
                if (document == null || document.IsFamilyDocument)
                {
                    return;
                }

                DocumentDataManager.Instance.SetCurrentDocument(document, false);
                Calrerel.MepSystems.UI.Converters.ExternalConverters.FeetAndInchesConverter = new Revit.FeetAndInchesConverter(document);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to switch to the activated document.");
            }
        }

        private void ControlledApplication_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (e.Document != null)
            {
                DocumentDataManager.Instance.CloseDocument(DocumentDataManager.GetDocumentKey(e.Document));
            }
        }

        private void ControlledApplication_DocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
        {
            _SavingAsDocumentKey = e.Document != null ? DocumentDataManager.GetDocumentKey(e.Document) : null;
        }

        /// <summary>
        /// After a save-as the document's data is kept under its new path.
        /// </summary>
        private void ControlledApplication_DocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
        {
            if (e.Document != null && !string.IsNullOrEmpty(_SavingAsDocumentKey))
            {
                DocumentDataManager.Instance.ChangeDocumentKey(_SavingAsDocumentKey, DocumentDataManager.GetDocumentKey(e.Document));
            }

            _SavingAsDocumentKey = null;
        }

        /// <summary>
        /// Collects the changed ids for the next Idling pass; no transaction can be opened here.
        /// Changes made by the cleanup command itself are not collected.
        /// </summary>
        private void ControlledApplication_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (_bInConduitRunCleanupCommand)
            {
                return;
            }

            Document document = e.GetDocument();
            if (document == null || document.IsFamilyDocument)
            {
                return;
            }

            _ChangedDocument = document;
            AddWithoutDuplicates(_AddedElementIds, e.GetAddedElementIds());
            AddWithoutDuplicates(_ModifiedElementIds, e.GetModifiedElementIds());
            AddWithoutDuplicates(_DeletedElementIds, e.GetDeletedElementIds());

            _bIsUndoModify = _bIsUndoModify || e.Operation == UndoOperation.TransactionUndone || e.Operation == UndoOperation.TransactionRedone;

            try
            {
                UIApplication uiApplication = sender as UIApplication;
                if (uiApplication == null && sender is Autodesk.Revit.ApplicationServices.Application app)
                {
                    uiApplication = new UIApplication(app);
                }

                _bLastModifiedInScheduleView = uiApplication != null && uiApplication.ActiveUIDocument != null
                    && uiApplication.ActiveUIDocument.Document == document
                    && uiApplication.ActiveUIDocument.ActiveView is ViewSchedule;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to read the active view.");
            }
        }

        private static void AddWithoutDuplicates(List<ElementId> list, ICollection<ElementId> ids)
        {
            foreach (ElementId id in ids)
            {
                if (!list.Contains(id))
                {
                    list.Add(id);
                }
            }
        }

        /// <summary>
        /// Runs the automatic cleanup, the schematic update and the pull update for what changed
        /// since the last pass, then drops the collected ids.
        /// </summary>
        private void Application_Idling(object sender, IdlingEventArgs e)
        {
            if (_ChangedDocument == null
                || (_AddedElementIds.Count == 0 && _ModifiedElementIds.Count == 0 && _DeletedElementIds.Count == 0))
            {
                return;
            }

            Document document = _ChangedDocument;
            var addedIds = new List<ElementId>(_AddedElementIds);
            var modifiedIds = new List<ElementId>(_ModifiedElementIds);
            var deletedIds = new List<ElementId>(_DeletedElementIds);
            bool bIsUndoModify = _bIsUndoModify;
            ClearIdlingEventData();

            try
            {
                var documentData = DocumentDataManager.Instance.CurrentDocumentData;
                if (Setup.Instance == null || documentData == null || documentData.Document != document || document.IsReadOnly)
                {
                    return;
                }

                var changedIds = new List<ElementId>(addedIds);
                AddWithoutDuplicates(changedIds, modifiedIds);
                var selectedIds = _SelectionChangedWatcher != null ? _SelectionChangedWatcher.SelectedIds : new List<ElementId>();

                if (!bIsUndoModify)
                {
                    RunAutomaticConduitCleanup(document, changedIds, selectedIds);
                }

                UpdateSchematic(documentData, deletedIds, addedIds, modifiedIds, bIsUndoModify);

                if (Setup.Instance.AutomaticWirePullCalculations)
                {
                    UpdatePullCalculations(documentData);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to update the model after changes.");
            }
            finally
            {
                // The updates above change the model themselves; those changes are not collected
                // for another pass.
                ClearIdlingEventData();
            }
        }

        private void SelectionChangedWatcher_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                Document document = _SelectionChangedWatcher.CurrentDocument;
                if (document == null)
                {
                    return;
                }

                UpdateSavedElements(document, _SelectionChangedWatcher.SelectedIds);
                FindSelectionInPullResults(document, _SelectionChangedWatcher.SelectedIds);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to follow the selection.");
            }
        }

        /// <summary>
        /// Takes a new snapshot when conduits or conduit fittings are selected; an empty selection
        /// keeps the last one, because a type change clears the selection.
        /// </summary>
        private static void UpdateSavedElements(Document document, List<ElementId> selectedIds)
        {
            if (Setup.Instance == null || !Setup.Instance.FixRunAfterChangeType)
            {
                return;
            }

            var savedElements = new List<Model.ConduitData>();
            foreach (ElementId id in selectedIds)
            {
                Element element = document.GetElement(id);
                if (element is Autodesk.Revit.DB.Electrical.Conduit
                    || (element is FamilyInstance && element.Category != null && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting))
                {
                    savedElements.Add(new Model.ConduitData(element));
                }
            }

            if (savedElements.Count > 0)
            {
                _SavedElements = savedElements;
            }
        }

        /// <summary>
        /// Drops the element ids collected by DocumentChanged, so the add-in's own bulk edits do
        /// not start the automatic cleanup or the schematic and pull updates.
        /// </summary>
        public static void ClearIdlingEventData()
        {
            _AddedElementIds.Clear();
            _ModifiedElementIds.Clear();
            _DeletedElementIds.Clear();
            _bIsUndoModify = false;
            _ChangedDocument = null;
        }

        /// <summary>
        /// Fills the global wire databases: the default WireWorks database, then one database per
        /// workbook in the Setup's wire database folder, named after the file.
        /// </summary>
        public static void LoadWireDatabases()
        {
            WireDatabase.ResetGlobalWireDatabases();
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();

            if (Setup.Instance == null || string.IsNullOrEmpty(Setup.Instance.WireDatabasePath) || !Directory.Exists(Setup.Instance.WireDatabasePath))
            {
                return;
            }

            foreach (string filePath in Directory.GetFiles(Setup.Instance.WireDatabasePath, "*.xlsx").OrderBy(x => x))
            {
                // Office keeps "~$" lock files beside open workbooks.
                if (Path.GetFileName(filePath).StartsWith("~$"))
                {
                    continue;
                }

                try
                {
                    WireDatabase.GlobalWireDatabases.Add(new WireDatabase(Path.GetFileNameWithoutExtension(filePath), filePath));
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, "Unable to load wire database " + filePath);
                }
            }
        }

        /// <summary>
        /// Validates the licence with the licensing service; when it is not valid and
        /// bShowActivationDialog is set, offers the activation dialog and validates again.
        /// </summary>
        public static bool ApplicationIsLicensed(bool bShowActivationDialog)
        {
            if (_bLicensed)
            {
                return true;
            }

            try
            {
                Calrerel.Licensing.Web.ILicensingService licensingService = new Calrerel.Licensing.Web.OnlineLicensingService();
                ValidateLicense(licensingService);

                if (!_bLicensed && bShowActivationDialog)
                {
                    ShowLicenseActivationDialog(licensingService);
                    ValidateLicense(licensingService);
                }
            }
            catch (Exception ex)
            {
                _bLicensed = false;
                LogManager.Logger.Error(ex, "Unable to validate the license.");
            }

            if (!_bLicensed)
            {
                LogManager.Logger.Error("License not found.");
            }

            return _bLicensed;
        }

        private static void ValidateLicense(Calrerel.Licensing.Web.ILicensingService licensingService)
        {
            var result = licensingService.ValidateLicense(_LicensedProduct);
            _bLicensed = result != null && result.LicenseStatus == Calrerel.Licensing.Web.LicenseStatus.Valid;

            if (_bLicensed)
            {
                new Calrerel.Licensing.UI.LicensingUI(licensingService).WarnAboutApproachingExpiration(result.ExpirationDate, _LicensedProduct, MessageBoxTitle);
            }
        }

        private static void ShowLicenseActivationDialog(Calrerel.Licensing.Web.ILicensingService licensingService)
        {
            new Calrerel.Licensing.UI.LicensingUI(licensingService).ShowLicenseActivationDialog(_LicensedProduct);
        }

        /// <summary>
        /// Deactivates the licence on this computer; on failure message holds the service's
        /// error text.
        /// </summary>
        public static bool DeactivateLicense(out string message)
        {
            message = string.Empty;

            try
            {
                Calrerel.Licensing.Web.ILicensingService licensingService = new Calrerel.Licensing.Web.OnlineLicensingService();
                var result = licensingService.DeactivateLicense(_LicensedProduct);
                if (result != null)
                {
                    if (result.DeactivationStatus == Calrerel.Licensing.Web.DeactivationStatus.Success)
                    {
                        _bLicensed = false;
                        return true;
                    }

                    message = result.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to deactivate the license.");
                message = ex.Message;
            }

            return false;
        }
    }
}
