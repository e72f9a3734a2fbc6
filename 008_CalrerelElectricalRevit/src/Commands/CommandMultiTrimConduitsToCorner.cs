/*
 * Runs as a Revit external command that joins conduits to each other. It takes the current
 * selection if there is one, and otherwise asks the user to pick conduits. A chain of helper calls
 * turns the chosen ids into endpoint data and pairs the closest connectors. The pairs are then
 * connected inside one transaction. Both document fields are reassigned at the start of every
 * Execute call, and the creation document is what the connecting helper uses to build the joins.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Electrical.Revit.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Electrical.Revit.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class CommandMultiTrimConduitsToCorner : IExternalCommand
    {
        private Autodesk.Revit.DB.Document _document = null;
        private Autodesk.Revit.Creation.Document _creationDocument = null;

        public Result Execute( ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _document = commandData.Application.ActiveUIDocument.Document;
            _creationDocument = _document.Create;

            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Dictionary<Element, Element> pairedConduits;
            Dictionary<Connector, Connector> pairedConnectors;

            //Selection Logic
            //Resolution:  if user has current selection and does not re-select it will use the exisiting selection.
            Autodesk.Revit.UI.Selection.Selection selection = uidoc.Selection;
            IList<Autodesk.Revit.DB.ElementId> idSet;
            ICollection<Autodesk.Revit.DB.ElementId> existingSelectionIds = uidoc.Selection.GetElementIds();
            // An existing selection is used as is and is not passed through
            // ConduitSelectionFilter, unlike the interactive pick below.
            if (existingSelectionIds.Any())
            {
                idSet = existingSelectionIds.ToList();
            }
            else
            {
                try
                {
                    // Pressing Escape during the pick throws OperationCanceledException, which is
                    // reported back to Revit as Cancelled.
                    idSet = selection.PickObjects(ObjectType.Element, new ConduitSelectionFilter(), "Select the conduits to connect").Select(x => x.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return Result.Cancelled; }
            }
            // Read from the inside out: ids become elements, then conduit sets, then endpoint
            // lists, then the closest connector matches, which are split into the two out
            // dictionaries.
            ConduitRoutingHelper.GetConnectorsFromPointSet(ConduitRoutingHelper.CompareConnectorSetsAndReturnClosest
                (ConduitSelectionHelper.GetEndPointLists(ConduitSelectionHelper.GetConduitSets(ConduitSelectionHelper.GetElementList(_document, idSet)))), out pairedConduits, out pairedConnectors);
            
            // Only the connecting step runs inside the transaction; the selection and pairing work
            // before it only reads the model.
            Autodesk.Revit.DB.Transaction tx = new Autodesk.Revit.DB.Transaction(_document, "Contoso Multi Trim Conduits");
            tx.Start();
            ConduitRoutingHelper.connectConduitsToEachOther(pairedConduits, pairedConnectors, _creationDocument);
            tx.Commit();
            // Returns Succeeded even when no conduit pairs were found.
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }



}
