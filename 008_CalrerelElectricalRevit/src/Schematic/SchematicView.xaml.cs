/*
 * Hosts the schematic diagram in a dockable pane and sends the user's actions to Revit. Diagram
 * events and button clicks run in the UI: they save what a request needs in _UniqueIds,
 * _SelectedEquipmentNode or _PartFamilyToPlace, record a request id on the handler and raise the
 * external event. Revit later calls the matching Request method in its API context, and that
 * method reads the saved fields, so they must be set before the event is raised. When the active
 * document changes, the pane switches to that document's SchematicControl and redraws it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.DocumentManager;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.UI.Controls;

namespace Calrerel.Electrical.Revit.Schematic
{
    /// <summary>
    /// The schematic pane: the shared ElectricalSchematicControl showing the current document's
    /// schematic. Its buttons and the diagram's selections post requests through the external
    /// event; the posted commands call the Request methods below in Revit's API context.
    /// </summary>
    public partial class SchematicView : UserControl, IDockablePaneProvider, ISchematicView
    {
        public static readonly Guid DockableSchematicViewGuid = new Guid("6A3E8F21-4C5B-4D7A-9E12-3F0B8C6D5A47");
        private SchematicControl _Schematic;
        private ExternalEvent _ExEvent;
        private DockablePaneRequestHandler _Handler;
        /// <summary>
        /// Unique ids for the select and zoom requests. A request made with null ids leaves this
        /// list unchanged, so it keeps the ids of the last selection.
        /// </summary>
        private List<string> _UniqueIds = new List<string>();
        /// <summary>
        /// Set by a diagram tap or by the search dialog, and read when a part is placed. It keeps
        /// its value until another node is picked.
        /// </summary>
        private EquipmentNode _SelectedEquipmentNode;
        private PartFamilyData _PartFamilyToPlace;

        public SchematicView(ExternalEvent exEvent, DockablePaneRequestHandler handler)
        {
            InitializeComponent();
            _ExEvent = exEvent;
            _Handler = handler;
            DocumentDataManager.Instance.DocumentSwitched += DocumentDataManager_DocumentSwitched;
            SchematicDiagram.EquipmentNodeSelected += SchematicDiagram_EquipmentNodeSelected;
            SchematicDiagram.EquipmentNodeDoubleTapped += SchematicDiagram_EquipmentNodeDoubleTapped;
            SchematicDiagram.EquipmentConnectorSelected += SchematicDiagram_EquipmentConnectorSelected;
            SchematicDiagram.EquipmentConnectorDoubleTapped += SchematicDiagram_EquipmentConnectorDoubleTapped;
        }

        /// <summary>
        /// Each document keeps its own schematic; the pane shows the current one.
        /// </summary>
        private void DocumentDataManager_DocumentSwitched(object sender, DocumentDataManager.DocumentSwitchedEventArgs e)
        {
            if (_Schematic != null)
            {
                _Schematic.Dialog = null;
            }
            // Only the control for the current document points back to this view. The previous
            // control's Dialog is cleared first, so it no longer calls into the pane.
            _Schematic = e.CurrentDocumentData.ElectricalSchematic;
            _Schematic.Dialog = this;
            DataContext = _Schematic;
            // A switch redraws with a fresh zoom and position, because the previous document's
            // view doesn't apply to the new one.
            RebuildCurrentDiagram(false);
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Bottom;
        }

        #region ISchematicView

        /// <summary>
        /// Draws the project again from its root nodes, those no feeder supplies.
        /// </summary>
        public void RebuildCurrentDiagram(bool preserveZoomAndLocation)
        {
            if (_Schematic == null || _Schematic.Project == null)
            {
                return;
            }
            SchematicDiagram.PreserveZoomAndLocation = preserveZoomAndLocation;
            // A node is a root when every in-connector has a null Origin. All is true on an empty
            // list, so a node with no in-connectors is a root too. A node with one supplied feeder
            // and one unsupplied feeder is not a root.
            SchematicDiagram.RootEquipmentNodes = _Schematic.Project.AllEquipmentNodes.Values.Where(x => x.InConnectors.All(c => c.Origin == null)).ToList();
        }

        public void DeleteEquipmentNode(EquipmentNode node)
        {
            SchematicDiagram.DeleteEquipmentNode(node);
        }

        public void DeleteEquipmentConnector(EquipmentConnector connector)
        {
            SchematicDiagram.DeleteEquipmentConnector(connector);
        }

        #endregion

        #region Diagram and buttons

        private void SchematicDiagram_EquipmentNodeSelected(object sender, EquipmentNodeEventArgs e)
        {
            _SelectedEquipmentNode = e.EquipmentNode;
            // If NodeUniqueIds gives an empty list, because no handle belongs to the host
            // document, MakeRequest sends nothing.
            MakeRequest(DockablePaneRequestId.SchematicSelectElement, NodeUniqueIds(e.EquipmentNode));
        }

        private void SchematicDiagram_EquipmentNodeDoubleTapped(object sender, EquipmentNodeEventArgs e)
        {
            _SelectedEquipmentNode = e.EquipmentNode;
            MakeRequest(DockablePaneRequestId.SchematicZoomElement, NodeUniqueIds(e.EquipmentNode));
        }

        private void SchematicDiagram_EquipmentConnectorSelected(object sender, EquipmentConnectorEventArgs e)
        {
            MakeRequest(DockablePaneRequestId.SchematicSelectElement, e.EquipmentConnector != null ? e.EquipmentConnector.AllRevitUniqueHandles() : null);
        }

        private void SchematicDiagram_EquipmentConnectorDoubleTapped(object sender, EquipmentConnectorEventArgs e)
        {
            MakeRequest(DockablePaneRequestId.SchematicZoomElement, e.EquipmentConnector != null ? e.EquipmentConnector.AllRevitUniqueHandles() : null);
        }

        private void ButtonClickLoadFeederSchedule(object sender, RoutedEventArgs e)
        {
            MakeRequest(DockablePaneRequestId.SchematicLoadFeederSchedule, null);
        }

        private void ButtonClickExportConduitLength(object sender, RoutedEventArgs e)
        {
            MakeRequest(DockablePaneRequestId.SchematicExportConduitLength, null);
        }

        private void ButtonClickSearch(object sender, RoutedEventArgs e)
        {
            if (_Schematic == null)
            {
                return;
            }
            // The search stays in the UI: the node it finds becomes the target for placing a part
            // and is brought into view in the diagram, but nothing is selected in Revit.
            var searchDialog = new EquipmentSearchDialog(_Schematic.Project.AllEquipmentNodes);
            WindowOwnerHelper.SetOwnerToApplicationWindow(searchDialog);
            searchDialog.ShowDialog();
            if (searchDialog.SelectedEquipmentNode != null)
            {
                _SelectedEquipmentNode = searchDialog.SelectedEquipmentNode;
                SchematicDiagram.FindEquipmentNodeInSchematic(searchDialog.SelectedEquipmentNode);
            }
        }

        /// <summary>
        /// Picks the family type to place for the selected node; the node's name goes to the
        /// element placed.
        /// </summary>
        private void ButtonClickPlacePart(object sender, RoutedEventArgs e)
        {
            if (_Schematic == null || _SelectedEquipmentNode == null)
            {
                // Placing a part needs a node, because the placed element takes that node's key as
                // its name.
                MessageBox.Show("Select the equipment to place in the schematic first.", "VALRELIO WireWorks");
                return;
            }
            var partFamilyDialog = new PartFamilyDialog(_Schematic.Document);
            WindowOwnerHelper.SetOwnerToApplicationWindow(partFamilyDialog);
            partFamilyDialog.ShowDialog();
            if (partFamilyDialog.PartFamilyDataToPlace != null)
            {
                _PartFamilyToPlace = partFamilyDialog.PartFamilyDataToPlace;
                MakeRequest(DockablePaneRequestId.SchematicPlaceElement, null);
            }
        }

        /// <summary>
        /// The node's elements in the host document.
        /// </summary>
        private List<string> NodeUniqueIds(EquipmentNode node)
        {
            if (node == null || _Schematic == null)
            {
                return null;
            }
            Dictionary<string, List<string>> handles = node.AllRevitUniqueHandles();
            // Handles are grouped by source document key. Only the groups whose document is the
            // schematic's own document are kept, so elements from any other source document are
            // dropped.
            return handles.Where(x => _Schematic.GetDocumentForProjectSourceDocument(x.Key) == _Schematic.Document).SelectMany(x => x.Value).ToList();
        }

        private void MakeRequest(DockablePaneRequestId requestId, List<string> uniqueIds)
        {
            if (uniqueIds != null)
            {
                // An empty list means the selection has nothing in the host document. The request
                // is dropped, so the select and zoom requests never run with an empty set. Null
                // means the request takes no ids.
                if (uniqueIds.Count == 0)
                {
                    return;
                }
                _UniqueIds = uniqueIds;
            }
            // The request id is recorded before the event is raised, so the handler finds it when
            // Revit calls back.
            _Handler.Request.Make(requestId);
            _ExEvent.Raise();
        }

        #endregion

        // NOTE: Requests are made from the ExternalEvent.
        #region Request Execution

        public void RequestLoadFeederSchedule(UIApplication uiapp)
        {
            Calrerel.Common.UI.ProgressDialog progressDialog = null;
            try
            {
                if (_Schematic == null)
                {
                    return;
                }
                // The load reads the feeder configuration's workbook and maps values through its
                // worksheet map.
                ExcelImportConfiguration configuration = Setup.Instance.GetDefaultFeederConfiguration();
                if (configuration == null || configuration.WorksheetMap == null)
                {
                    MessageBox.Show("Set up a feeder schedule configuration first (Setup).", "VALRELIO WireWorks");
                    return;
                }
                // ResetProject has to run first: it collects the keys of hand-reconciled nodes
                // from the old project before replacing it. Those keys go to
                // InitializeProjectFromRevitModel after the feeder schedule has been added.
                List<string> manuallyReconciledNodeKeys = _Schematic.ResetProject(configuration);
                _Schematic.AddFeederScheduleToProject(configuration);
                // The progress dialog is shown only after the reset and the feeder schedule have
                // been added, and it stays open during the model pass.
                progressDialog = new Calrerel.Common.UI.ProgressDialog("Load Feeder Schedule", 0);
                progressDialog.Show();
                _Schematic.InitializeProjectFromRevitModel(configuration, progressDialog, manuallyReconciledNodeKeys);
                RebuildCurrentDiagram(false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestLoadFeederSchedule");
            }
            finally
            {
                // The dialog is closed even when loading throws, so a failed load leaves no window
                // open.
                if (progressDialog != null)
                {
                    progressDialog.Close();
                }
            }
        }

        public void RequestExportConduitLength(UIApplication uiapp)
        {
            try
            {
                if (_Schematic == null)
                {
                    return;
                }
                // The report is built before the dialog is shown. It is null when writing failed,
                // and then the && in the condition below never opens the save dialog;
                // GetConduitLengthReport has already logged the error.
                byte[] report = _Schematic.GetConduitLengthReport();
                var dlg = new System.Windows.Forms.SaveFileDialog();
                dlg.Filter = "Excel Files (*.xlsx)|*.xlsx";
                dlg.Title = "Specify a name for the conduit length spreadsheet.";
                // The suggested name starts with the document title, or with "Schematic" when the
                // title is empty. For a document titled Plant A this gives "Plant A - Conduit
                // Length.xlsx".
                dlg.FileName = (string.IsNullOrEmpty(_Schematic.Document.Title) ? "Schematic" : _Schematic.Document.Title) + " - Conduit Length.xlsx";
                if (report != null && dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    System.IO.File.WriteAllBytes(dlg.FileName, report);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestExportConduitLength");
            }
        }

        /// <summary>
        /// The next equipment added takes the selected node's name (SchematicControl updates it on
        /// the document change), then the user places the picked family type.
        /// </summary>
        public void RequestPlaceElement(UIApplication uiapp)
        {
            try
            {
                if (_PartFamilyToPlace == null || _SelectedEquipmentNode == null || uiapp.ActiveUIDocument == null)
                {
                    return;
                }
                // The family type is matched by both family name and type name in the active
                // document. If no type matches, the request does nothing.
                FamilySymbol symbol = new FilteredElementCollector(uiapp.ActiveUIDocument.Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                    .FirstOrDefault(x => x.Family != null && x.Family.Name == _PartFamilyToPlace.FamilyName && x.Name == _PartFamilyToPlace.SymbolName);
                if (symbol == null)
                {
                    return;
                }
                // These static values are set before the placement prompt, so the document-change
                // handling that runs while elements are placed can give each new element the
                // node's key.
                ElectricalApplication._sPlacePartName = _SelectedEquipmentNode.Key;
                ElectricalApplication._bInPlacePart = true;
                try
                {
                    uiapp.ActiveUIDocument.PromptForFamilyInstancePlacement(symbol);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Esc ends the placement.
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestPlaceElement");
            }
        }

        /// <summary>
        /// A node or feeder edited in the schematic: the percent complete and the warnings are
        /// worked out again and the diagram redrawn where it was.
        /// </summary>
        public void RequestPropertyChanged(UIApplication uiapp)
        {
            try
            {
                if (_Schematic != null)
                {
                    // This calls the control's own RebuildCurrentDiagram, not this view's method
                    // of the same name.
                    _Schematic.RebuildCurrentDiagram();
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestPropertyChanged");
            }
        }

        public void RequestSelectElement(UIApplication uiapp)
        {
            try
            {
                // Selecting differs from RequestZoomElement only in the last argument passed to
                // SelectElements. Both act on the ids saved by the last MakeRequest that carried
                // any.
                Calrerel.Revit.Common.ZoomHelper.SelectElements(uiapp, _UniqueIds, true, false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestSelectElement");
            }
        }

        public void RequestZoomElement(UIApplication uiapp)
        {
            try
            {
                Calrerel.Revit.Common.ZoomHelper.SelectElements(uiapp, _UniqueIds, true, true);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestZoomElement");
            }
        }

        #endregion // Request Execution
    }
}
