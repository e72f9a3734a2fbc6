/*
 * Runs as a Revit external command that exits quietly when no document is open, shows an error box
 * when the licence check fails, and otherwise tags conduits in the active view with offset
 * properties. ExecuteOnDocument gathers the conduits first and reads the offset-tails setting
 * once. It then opens one transaction, asks ConduitRoutingHelper for each conduit's offset data
 * and has the same helper write it back to the conduit. Any exception is caught and shown to the
 * user, so Execute returns Succeeded in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.Settings;

namespace Calrerel.Electrical.Revit.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class CommandIdentifyOffsets : IExternalCommand
    {
        private const string MessageBoxTitle = "Contoso WireWorks";

        public Result Execute(
          ExternalCommandData revit,
          ref string message,
          ElementSet elements)
        {
            // Check that we have a document
            if (revit == null || revit.Application == null || revit.Application.ActiveUIDocument == null || revit.Application.ActiveUIDocument.Document == null)
                return Result.Succeeded;

            // Check if application is licensed
            if (!ElectricalApplication.ApplicationIsLicensed(true))
            {
                System.Windows.MessageBox.Show("License not found.  Contact Contoso Software for assistance activating your software.  www.contoso.example",
                    MessageBoxTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // Returns Succeeded rather than Failed, so the message box is the only sign that
                // the command did not run.
                return Result.Succeeded;
            }

            // Execute the command
            ExecuteOnDocument(revit.Application.ActiveUIDocument);

            return Result.Succeeded;
        }

        internal void ExecuteOnDocument(UIDocument uiDoc)
        {
            #region Get Revit Document, Creation Document, and Conduits list

            // The document is read from the application's active UI document, not from the uiDoc
            // argument directly.
            Document doc = uiDoc.Application.ActiveUIDocument.Document;
            // The collector is scoped to the active view, so conduits not visible in that view are
            // never processed.
            List<Element> conduits = new FilteredElementCollector(doc, doc.ActiveView.Id).OfClass(typeof(Conduit)).ToList();
          
            #endregion

            // Read once before the loop so every conduit in this run uses the same setting.
            var shouldWriteToOffsetTails = Setup.Instance.WriteToOffsetTails;

            try
            {
                #region Calculate and apply offset values to conduits

                using (Transaction trans = new Transaction(doc, "Contoso Identify Offsets"))
                {
                    trans.Start();

                    foreach (Element conduit in conduits)
                    {
                        OffsetData offsets = ConduitRoutingHelper.GetOffsetData(doc, conduit as Conduit);
                        // A null result means the helper found no offset data for this conduit, so
                        // it is skipped.
                        if (offsets == null)
                            continue;
                        ConduitRoutingHelper.AddOffsetPropertiesToConduitElements(doc, offsets, conduit as Conduit, shouldWriteToOffsetTails);
                    }

                    // One commit for all conduits makes the whole run a single undoable change.
                    trans.Commit();
                }

                #endregion
            }
            catch (Exception e)
            {
                // If an exception escapes the loop, Commit is never reached and the transaction is
                // disposed uncommitted by the using block.
                System.Windows.MessageBox.Show("There was an unexpected error in the identify offsets command.\n\n" + e.ToString(), MessageBoxTitle);
            }
        }
    }
}
