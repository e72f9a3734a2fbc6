/*
 * Clears the values of a configured set of parameters on the conduit runs behind the current
 * selection. It checks the license, keeps the selected elements that pass a conduit filter, and
 * expands them into their conduits, fittings, secondary conduits and, if enabled, flex pipes. It
 * then collects parameter names from the from/to selections, the feeder schedule worksheet map and
 * the clean-up list. All writes happen in one manual transaction, and an exception outside the
 * per-parameter write is logged and shown to the user.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Logging;
using Calrerel.Revit.MepSystems.Filters;
using System;
using System.Collections.Generic;
using System.Windows;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Extensions;
using Calrerel.Electrical.Revit.Revit;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for this command, so DoExecute starts its own
    /// before writing any value.
    /// </summary>
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CommandClearParameterValues : Autodesk.Revit.UI.IExternalCommand
    {
        /// <summary>
        /// DoExecute reports its problems through message boxes, so Revit always receives
        /// Succeeded, even when licensing fails or nothing is cleared.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            DoExecute(revit.Application.ActiveUIDocument);

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Lets callers that already hold a UIDocument run the same path as the Revit command.
        /// </summary>
        internal void Execute(UIDocument uidoc)
        {
            DoExecute(uidoc);
        }

        private void DoExecute(UIDocument uidoc)
        {
            if (!ElectricalApplication.ApplicationIsLicensed(true))
            {
                MessageBox.Show("License not found.  Contact Contoso Software for assistance activating your software.  www.contoso.example", "Contoso WireWorks", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            List<Element> elements = new List<Element>();
            List<ElementId> ids = new List<ElementId>();

            if (uidoc != null && uidoc.Selection != null)
            {
                // Only selected elements that this filter accepts are passed on, and the flex pipe
                // setting is handed to the filter as well.
                ConduitFilter filter = new ConduitFilter(true, true, Setup.Instance.CategoryFlexPipe);

                foreach (ElementId id in uidoc.Selection.GetElementIds())
                {
                    Element element = uidoc.Document.GetElement(id);
                    if (filter.AllowElement(element))
                    {
                        ids.Add(id);
                    }
                }

                List<Element> conduits; List<Element> fittings; List<Element> secondaryConduits; List<Element> flexes;

                // Expands the accepted ids into four separate lists, with flex pipes in their own
                // list so they can be left out below.
                ConduitHelper.Instance.GetAllConduitsFittingsAndRunsFor(uidoc.Document, ids,
                    out conduits, out fittings, out secondaryConduits, out flexes);

                elements.Clear();
                elements.AddRange(conduits);
                elements.AddRange(fittings);
                elements.AddRange(secondaryConduits);

                // Flex pipes are cleared only when the setup includes that category, even though
                // the helper always returns them.
                if (Setup.Instance.CategoryFlexPipe) elements.AddRange(flexes);
            }

            // The list is also empty when there is no UI document or selection, because the block
            // above is then skipped.
            if (elements.Count == 0)
            {
                MessageBox.Show("Please select one or more conduit parts first.", "Contoso WireWorks");
                return;
            }

            // Names can repeat across these sources, and a repeated name is simply looked up and
            // written again.
            List<string> parameters = new List<string>();
            foreach (SetupParameter param in Setup.Instance.SelectedParametersFrom)
            {
                parameters.Add(param.Name);
            }
            foreach (SetupParameter param in Setup.Instance.SelectedParametersTo)
            {
                parameters.Add(param.Name);
            }

            // The worksheet map adds names only when current document data with a schematic
            // project exists. Otherwise only the setup lists contribute.
            if (Setup.Instance != null && DocumentManager.DocumentDataManager.Instance.CurrentDocumentData != null && DocumentManager.DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic != null && DocumentManager.DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project != null)
            {
                Calrerel.MepSystems.FeederSchedule.ExcelImportConfiguration config = DocumentManager.DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project.GetConfiguration();

                if (config != null && config.WorksheetMap != null)
                {
                    parameters.AddRange(config.WorksheetMap.GetAllMappedParameterNames());
                }

            }

            if (Setup.Instance != null)
            {
                foreach (SetupParameter param in Setup.Instance.AllCleanUpParameters)
                {
                    parameters.Add(param.Name);
                }
            }

            if (parameters.Count == 0)
            {
                MessageBox.Show("No parameters found to clear from settings.", "Contoso WireWorks");
                return;
            }

            try
            {
                // One transaction covers every element, so an exception outside the inner try
                // leaves the using block before Commit and none of the changes are kept.
                using (Transaction t = new Transaction(uidoc.Document, "Contoso WireWorks Clear Parameter Values"))
                {
                    WorkSharingFailuresPreprocessor.ApplyToTransaction(t);
                    t.Start();

                    foreach (Element element in elements)
                    {
                        foreach (string param in parameters)
                        {
                            // An element that lacks the named parameter returns null and is
                            // skipped.
                            Parameter p = ParameterHelper.LookupParameter(element, param);
                            if (p != null)
                            {
                                // An exception while setting one value is swallowed, so the
                                // remaining parameters and elements are still processed.
                                try
                                {
                                    ParameterHelper.SetParameterValue(p, string.Empty);
                                }
                                catch (Exception)
                                {
                                }

                            }
                        }
                    }

                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                // The full exception text is both logged and shown in the message box.
                LogManager.Logger.Error(ex, "There was a problem in the clear parameter values command.");
                MessageBox.Show("There was a problem in the clear parameter values command.\n\n" + ex.ToString(), "Contoso WireWorks");
            }
        }
    }

}
