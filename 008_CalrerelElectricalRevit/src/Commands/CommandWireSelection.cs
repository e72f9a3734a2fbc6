/*
 * Opens the wire dialog for the conduit parts in the current selection, after a license check.
 * Selected elements that pass the conduit filter are expanded into their conduits, fittings and
 * runs, and also their flex parts when that setting is on. Project parameters and filters are
 * created in their own transaction first, which happens even when nothing usable is selected. The
 * dialog then runs inside a second open transaction, and the update manager's result decides
 * whether that transaction is committed or rolled back.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Electrical.Revit.ParameterDefinitions;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Logging;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Filters;
using System;
using System.Collections.Generic;
using Calrerel.Electrical.Revit.Model;
using Calrerel.Electrical.Revit.WirePull;

namespace Calrerel.Electrical.Revit.Commands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandWireSelection : IExternalCommand
    {
        /// <summary>
        /// Reports success to Revit on every path, including the license failure and an empty
        /// selection.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            DoExecute(revit.Application.ActiveUIDocument);
            return Result.Succeeded;
        }

        /// <summary>
        /// Entry point for callers that already hold a UIDocument. It follows the same path as the
        /// Revit command.
        /// </summary>
        internal void Execute(UIDocument uidoc)
        {
            DoExecute(uidoc);
        }

        private void DoExecute(UIDocument uidoc)
        {
            if (!ElectricalApplication.ApplicationIsLicensed(true))
            {
                System.Windows.MessageBox.Show("License not found.  Contact Contoso Software for assistance activating your software.  www.contoso.example", "Contoso WireWorks", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                return;
            }

            List<Element> el = new List<Element>();
            List<ElementId> filterIds = new List<ElementId>();

            if (uidoc != null && uidoc.Selection != null)
            {
                // The third argument comes from the flex-pipe setting, the same setting that
                // decides below whether flex parts are kept.
                var conduitFilter = new ConduitFilter(true, true, Setup.Instance.CategoryFlexPipe);

                // check selection for conduit filter
                foreach (ElementId id in uidoc.Selection.GetElementIds())
                {
                    Element item = uidoc.Document.GetElement(id);
                    if (conduitFilter.AllowElement(item))
                    {
                        filterIds.Add(id);
                    }
                }

                List<Element> conduits;
                List<Element> fittings;
                List<Element> roots;
                List<Element> flexIds;

                // Expands the filtered ids into the full conduits, fittings and runs. Flex parts
                // come back separately and are added only if the setting is on.
                Revit.ConduitHelper.Instance.GetAllConduitsFittingsAndRunsFor(
                    uidoc.Document,
                    filterIds,
                    out conduits,
                    out fittings,
                    out roots,
                    out flexIds
                    );

                el.Clear();
                el.AddRange(conduits);
                el.AddRange(fittings);
                el.AddRange(roots);

                if (Setup.Instance.CategoryFlexPipe)
                {
                    el.AddRange(flexIds);
                }
            }
            //Addition of the Project parameters and parameter filters
            try
            {
                using (Transaction t = new Transaction(uidoc.Document, "Contoso WireWorks Create Wire Project Parameters"))
                {
                    t.Start();

                    // Keeps the parameter changes only when the helper returns true. An exception
                    // is logged and shown, and the command then continues.
                    if (WirePullDefinition.CreateConduitPullProjectParametersAndFilters(uidoc.Document))
                    {
                        t.Commit();
                    }
                    else
                    {
                        t.RollBack();
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.Logger.Error(exc, "There was a problem creating wire project parameters.");
                System.Windows.MessageBox.Show("There was a problem creating wire project parameters.\n\n" + exc.ToString(), "Contoso WireWorks");
            }

            if (el.Count == 0)
            {
                System.Windows.MessageBox.Show("Please select one or more conduit parts first.", "Contoso WireWorks");
                return;
            }

            try
            {
                using (Transaction t = new Transaction(uidoc.Document, "Contoso WireWorks Wire Selection"))
                {
                    // The preprocessor is attached before Start so it sees failures raised during
                    // this transaction. It is also handed to the dialog and to the update step.
                    var preprocessor = WorkSharingFailuresPreprocessor.ApplyToTransaction(t);
                    t.Start();

                    var frm = new WireDialog(uidoc.Document, el, preprocessor);
                    Helpers.WindowOwnerHelper.SetOwnerToApplicationWindow(frm);

                    // Closing the dialog without true ends the using block without Commit, so
                    // Revit rolls the transaction back on dispose.
                    if (frm.ShowDialog() == true)
                    {
                        var updateResult = ElementParameterUpdateManager.Instance.ExecuteElementUpdates(uidoc.Document, preprocessor);

                        // On partial success, lists each element skipped for worksharing as
                        // id:name:category and lets the user keep or discard the rest. On failure
                        // everything is rolled back. Any other result is committed.
                        if (updateResult.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.PartialSuccess)
                        {
                            var displayStringsForFailures = new List<string>();
                            foreach (var elem in updateResult.WorksharingElementFailures)
                            {
                                displayStringsForFailures.Add(elem.Id?.ToString() + ":" + elem.Name + ":" + elem.Category?.ToString());
                            }

                            var messageBox = new Helpers.WireWorksMessageBox(
                                "WireWorks Parameter Update Manager",
                                "The following items were not updated due to worksharing conflicts:", 
                                displayStringsForFailures,
                                true,
                                "Click yes to continue partially updated, or click no to rollback changes");

                            messageBox.ShowDialog();

                            if (messageBox.Result == System.Windows.MessageBoxResult.Yes)
                            {
                                t.Commit();
                            }
                            else
                            {
                                t.RollBack();
                            }
                        }
                        else if(updateResult.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failure)
                        {
                            System.Windows.MessageBox.Show("The current operation failed while updating parameters. All changes are being rolled back. Please try the command again",
                                "Failed to Update Parameters",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Warning);
                            t.RollBack();
                        }
                        else
                        {
                            t.Commit();
                        }
                    }                
                }           
            }
            catch (Exception exc)
            {
                LogManager.Logger.Error(exc, "There was a problem loading the wire selection dialog.");
                System.Windows.MessageBox.Show("There was a problem loading the wire selection dialog.\n\n" + exc.ToString(), "Contoso WireWorks");
            }
        }
    }
}
