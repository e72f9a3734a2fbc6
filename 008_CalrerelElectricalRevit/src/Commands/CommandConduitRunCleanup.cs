/*
 * Synchronizes chosen parameter values, and optionally worksets and wire pull start/master flags,
 * across the members of conduit runs in a Revit document. Revit calls Execute, which asks the user
 * to confirm and then goes through DoExecuteOnDocument. Internal callers use ExecuteOnDocument for
 * a whole-document pass or ExecuteOnElementIds for changed parts, which goes through
 * DoExecuteOnList. Both paths collect conduits, fittings and runs, may convert conduit display and
 * create missing runs, and then hand off to ProcessRunList. ProcessRunList groups runs that are
 * joined by couplings, queues parameter writes in ElementParameterUpdateManager and applies them
 * in one transaction. The static ElementIdToRunIdsCache is shared by every step and is cleared
 * whenever run membership may have changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.Common.UI;
using Calrerel.Electrical.Revit.Caches;
using Calrerel.Electrical.Revit.DocumentManager;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.Model;
using Calrerel.Electrical.Revit.ParameterDefinitions;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Calrerel.Revit.Common;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for the command; DoExecuteOnList
    /// and ProcessRunList start and end their own. Manual regeneration is why DoExecuteOnList calls
    /// doc.Regenerate itself.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandConduitRunCleanup : IExternalCommand
    {
        /// <summary>
        /// Caption for this class's message boxes, except the parameter-update failure warning,
        /// which has its own caption.
        /// </summary>
        private const string MessageBoxTitle = "VALRELIO WireWorks";

        public CommandConduitRunCleanup()
        {
        }

        /// <summary>
        /// Every exit returns Result.Succeeded, including a missing document, a missing license and
        /// a declined prompt, so Revit never sees the command as cancelled or failed.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            if(revit != null &&
               revit.Application != null &&
               revit.Application.ActiveUIDocument != null &&
               revit.Application.ActiveUIDocument.Document != null)
            {
                // Unlicensed use stops here with a message, before any prompt or model change.
                if(!ElectricalApplication.ApplicationIsLicensed(true))
                {
                    MessageBox.Show("License not found.  Contact VALRELIO Software for assistance activating your software.  www.gogtp.example", MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return Result.Succeeded;
                }

                // Any answer other than Yes ends the command without collecting or changing
                // elements.
                if(MessageBox.Show("This command may take several minutes for large projects." + Environment.NewLine + Environment.NewLine + "Are you ready to begin?", MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The static flag is raised only for the duration of the cleanup and lowered
                    // straight after DoExecuteOnDocument returns.
                    ElectricalApplication._bInConduitRunCleanupCommand = true;
                    DoExecuteOnDocument(revit.Application.ActiveUIDocument);
                    ElectricalApplication._bInConduitRunCleanupCommand = false;
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Runs the whole-document cleanup without the license check or the confirmation prompt.
        /// The try/finally clears the in-progress flag even if an exception escapes. Passing
        /// cleanupByProjectOverride as true makes an empty selection fall through to whole-project
        /// scope, even when the by-view setting is on.
        /// </summary>
        internal void ExecuteOnDocument(UIDocument uiDoc, bool cleanupByProjectOverride = false)
        {
            try
            {
                ElectricalApplication._bInConduitRunCleanupCommand = true;
                DoExecuteOnDocument(uiDoc, cleanupByProjectOverride);
            }
            finally
            {
                ElectricalApplication._bInConduitRunCleanupCommand = false;
            }
        }

        /// <summary>
        /// Runs the cleanup incrementally for changed parts and returns every element that
        /// ProcessRunList grouped into a run. The list is empty when no run was found or when
        /// DoExecuteOnList caught an error. The finally block guarantees that the in-progress flag
        /// is lowered.
        /// </summary>
        internal List<Element> ExecuteOnElementIds(Document document, List<ElementId> changedPartIds, List<ElementId> selectedElementIds)
        {
            List<Element> updatedElements = new List<Element>();

            try
            {
                ElectricalApplication._bInConduitRunCleanupCommand = true;
                updatedElements = DoExecuteOnList(document, changedPartIds, selectedElementIds);
            }
            finally
            {
                ElectricalApplication._bInConduitRunCleanupCommand = false;
            }

            return updatedElements;
        }

        /// <summary>
        /// Picks a scope (the selection, the active view or the whole project), runs the optional
        /// repair steps and then processes the runs behind a progress dialog. Errors inside the try
        /// block are shown to the user and not rethrown.
        /// </summary>
        private void DoExecuteOnDocument(UIDocument uiDoc, bool cleanUpByProjectOverride = false)
        {
            Document doc = uiDoc.Document;
            // Starts from an empty element-to-run cache, so that no membership cached by an
            // earlier call or before later model edits is reused.
            ElementIdToRunIdsCache.Clear();

            ProgressDialog dialog = null;

            try
            {
                // This is only a warning: the command goes on after the message box is closed.
                if(Setup.Instance.SelectedParameters.Count == 0)
                {
                    MessageBox.Show("Run Setup first and specify parameters to synchronize across conduit runs.", MessageBoxTitle);
                }

                List<Element> conduitRunList = new List<Element>();
                List<Element> conduitList = new List<Element>();
                List<Element> conduitFittingList = new List<Element>();

                // With a selection, the scope is limited to conduits and fittings that are both
                // selected and visible in the active view. Runs are derived only from the selected
                // conduits, so a selection holding only fittings or run elements yields no runs.
                List<ElementId> selection = uiDoc.Selection.GetElementIds().ToList();
                if(selection.Count > 0)
                {
                    conduitList = new FilteredElementCollector(doc, doc.ActiveView.Id).OfClass(typeof(Conduit)).Where(x => selection.Contains(x.Id)).ToList();
                    conduitFittingList = new FilteredElementCollector(doc, doc.ActiveView.Id).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).Where(x => selection.Contains(x.Id)).ToList();
                    conduitRunList = GetConduitRunListFromConduitList(doc, conduitList);
                }
                else if(Setup.Instance.ConduitCleanupByView && !cleanUpByProjectOverride)
                {
                    conduitList = new FilteredElementCollector(doc, doc.ActiveView.Id).OfClass(typeof(Conduit)).ToList();
                    conduitFittingList = new FilteredElementCollector(doc, doc.ActiveView.Id).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).ToList();
                    conduitRunList = GetConduitRunListFromConduitList(doc, conduitList);
                }
                else
                {
                    // Whole-project scope collects run elements directly, so runs are included
                    // even if no conduit in the list points to them.
                    conduitList = new FilteredElementCollector(doc).OfClass(typeof(Conduit)).ToList();
                    conduitFittingList = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).ToList();
                    conduitRunList = new FilteredElementCollector(doc).OfClass(typeof(ConduitRun)).ToList();
                }

                // If the display conversion reports that it changed the model, cached run
                // memberships may be stale, so the cache is emptied. Passing null instead of
                // changed ids lets the helper work from the lists alone.
                if(Setup.Instance.AutomaticChangeConduitDisplayToFittings)
                {
                    if(ConduitHelper.ChangeConduitDisplayToFittings(doc, conduitList, conduitFittingList, conduitRunList, null))
                    {
                        ElementIdToRunIdsCache.Clear();
                    }
                }

                // When missing runs are created, all three lists are recollected from the whole
                // document, whatever scope was chosen above. A selection or view scope therefore
                // widens to the project from this point on.
                if(Setup.Instance.FixRunAfterChangeType)
                {
                    List<Element> newRunElements;
                    if(ConduitHelper.CreateMissingConduitRuns(doc, conduitList, conduitFittingList, out newRunElements))
                    {
                        conduitList = new FilteredElementCollector(doc).OfClass(typeof(Conduit)).ToList();
                        conduitFittingList = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).ToList();
                        conduitRunList = new FilteredElementCollector(doc).OfClass(typeof(ConduitRun)).ToList();
                    }
                }

                // The "none found" message appears only when the project-scope setting is on.
                // Otherwise an empty run list still opens a zero-step progress dialog and calls
                // ProcessRunList, which opens and finishes a transaction with nothing queued.
                if(conduitRunList.Count == 0 && Setup.Instance.ConduitCleanupByProject)
                {
                    MessageBox.Show("No conduit runs found.", MessageBoxTitle);
                }
                else
                {
                    // The dialog total equals the run count because ProcessRunList calls the step
                    // callback once for every list entry, including runs it skips.
                    dialog = new ProgressDialog("VALRELIO WireWorks - Conduit Run Cleanup", conduitRunList.Count);
                    dialog.Show();
                    // An empty selection list turns off the selection fallback in value resolution
                    // and the selection search for wire pull flags, so values come from the
                    // master, the run element or a vote.
                    ProcessRunList(doc, conduitRunList, conduitList, conduitFittingList, dialog.Increment, new List<ElementId>());
                }

                return;
            }
            catch(Exception e)
            {
                // The full exception text is shown to the user instead of being passed to Revit,
                // so Execute still reports success.
                MessageBox.Show("There was an unexpected error in the conduit run cleanup command.\n\n" + e.ToString(), MessageBoxTitle);
            }
            finally
            {
                // The finally block closes the dialog on success, on an early return and after a
                // caught error alike.
                if(dialog != null)
                {
                    dialog.Close();
                    dialog = null;
                }
            }
        }

        /// <summary>
        /// Incremental path. Each changed part adds the runs it belongs to, looked up through the
        /// cache. Parts that belong to no run become candidates for the display conversion and run
        /// creation steps only. Returns the elements ProcessRunList handled, or an empty list.
        /// </summary>
        private List<Element> DoExecuteOnList(Document doc, List<ElementId> changedPartIds, List<ElementId> selectedElementIds)
        {
            List<Element> updatedElements = new List<Element>();

            ElementIdToRunIdsCache.Clear();
            try
            {
                List<Element> conduitRunList = new List<Element>();
                List<Element> conduitList = new List<Element>();
                List<Element> conduitFittingList = new List<Element>();

                // When changedPartIds is null, all three lists stay empty and the method returns
                // an empty list without opening a transaction.
                if(changedPartIds != null)
                {
                    foreach(ElementId changedPartId in changedPartIds)
                    {
                        Element element = doc.GetElement(changedPartId);

                        // A part can map to several run ids. Each existing run is added once,
                        // because the helper skips duplicates.
                        var runIds = ElementIdToRunIdsCache.GetConduitRunIds(element);
                        if(runIds.Count > 0)
                        {
                            foreach(var runId in runIds)
                            {
                                Element conduitRun = doc.GetElement(runId);

                                if(conduitRun != null)
                                {
                                    ConduitHelper.AddElementToListWithoutDuplicates(conduitRunList, conduitRun);
                                }
                            }
                        }
                        else if(element is Conduit)
                        {
                            // A conduit with no run is kept as a repair candidate only when
                            // IsWithFitting returns false.
                            if(!(element as Conduit).IsWithFitting())
                            {
                                conduitList.Add(element);
                            }
                        }
                        else if(element is FamilyInstance && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
                        {
                            // A fitting with no run is kept when it lacks the "Bend or Fitting"
                            // parameter or when the parameter's display string is exactly "Bend".
                            // Any other value leaves it out.
                            Parameter param = ParameterHelper.LookupParameter(element, "Bend or Fitting");
                            if(param == null || param.AsValueString() == "Bend")
                            {
                                conduitFittingList.Add(element);
                            }
                        }
                    }

                    if(Setup.Instance.AutomaticChangeConduitDisplayToFittings)
                    {
                        // Unlike the document path, this call gets the changed ids, so the
                        // conversion can work from the changed parts.
                        if(ConduitHelper.ChangeConduitDisplayToFittings(doc, conduitList, conduitFittingList, conduitRunList, changedPartIds))
                        {
                            ElementIdToRunIdsCache.Clear();
                        }
                    }

                    if(Setup.Instance.FixRunAfterChangeType)
                    {
                        List<Element> newRunElements;
                        if(ConduitHelper.CreateMissingConduitRuns(doc, conduitList, conduitFittingList, out newRunElements))
                        {
                            //elements may have adjusted -- clear the cache
                            ElementIdToRunIdsCache.Clear();
                            // Newly created runs join the run list, so their members are gathered
                            // and synchronized in the same pass.
                            conduitRunList.AddRange(newRunElements);
                        }
                    }

                    // The out arguments replace both candidate lists built above. From here on,
                    // conduitList and conduitFittingList are whatever the cache collects for
                    // conduitRunList.
                    ElementIdToRunIdsCache.CollectConduitAndFittingsByRunId(doc, conduitRunList, out conduitList, out conduitFittingList);

                    // Saved parameter values are restored only when run repair is on and the
                    // application holds saved elements. This happens in its own committed
                    // transaction, so ProcessRunList reads the restored values.
                    if(Setup.Instance.FixRunAfterChangeType && ElectricalApplication._SavedElements.Any())
                    {
                        using(Transaction tRx = new Transaction(doc, "VALRELIO WireWorks Fix Parameters After Change Type"))
                        {
                            // The failures preprocessor is attached before Start and also does the
                            // checkout below.
                            var fhp = WorkSharingFailuresPreprocessor.ApplyToTransaction(tRx);

                            tRx.Start();

                            // Brings the model up to date after the repair steps before any values
                            // are read or copied, which manual regeneration does not do on its
                            // own.
                            doc.Regenerate();

                            // In a workshared document, checkout is requested for the elements
                            // about to be edited. Elements removed by the earlier steps fail
                            // IsValidObject and are left out, and no invalid id is sent.
                            if(doc.IsWorkshared)
                            {
                                List<ElementId> checkoutIds = new List<ElementId>();

                                checkoutIds.AddRange(conduitList.Where(x => x.IsValidObject).Select(x => x.Id).Where(x => x != ElementId.InvalidElementId));
                                checkoutIds.AddRange(conduitFittingList.Where(x => x.IsValidObject).Select(x => x.Id).Where(x => x != ElementId.InvalidElementId));

                                fhp.CheckoutElements(doc, checkoutIds);
                            }

                            foreach(Element e in conduitList)
                            {
                                // Copies the saved values onto each collected conduit, using the
                                // same preprocessor.
                                ConduitHelper.CloneParametersFromSavedElements(e, fhp);
                            }

                            foreach(Element e in conduitFittingList)
                            {
                                ConduitHelper.CloneParametersFromSavedElements(e, fhp);
                            }

                            tRx.Commit();
                        }
                    }
                }

                // Processing is skipped when no run was found, which leaves the empty result list.
                if(conduitRunList.Count > 0)
                {
                    updatedElements = ProcessRunList(doc, conduitRunList, conduitList, conduitFittingList, null, selectedElementIds);
                }
            }
            catch(Exception e)
            {
                MessageBox.Show("There was an unexpected error in the conduit run cleanup command.\n\n" + e.ToString(), MessageBoxTitle);
            }

            return updatedElements;
        }

        /// <summary>
        /// Core pass. Each not-yet-processed run is merged with every run joined to it by
        /// couplings. Each cleanup parameter is resolved to a single value for that group, and
        /// writes are queued for that value, for the dominant workset and for single wire pull
        /// start/master flags. All queued writes are then applied in one transaction, which is
        /// committed or rolled back according to the update result. Returns every grouped element,
        /// whatever the transaction outcome.
        /// </summary>
        private List<Element> ProcessRunList(Document doc, List<Element> conduitRunList, List<Element> conduitList, List<Element> conduitFittingList, Action onProgressStep, List<ElementId> selectedElementIds)
        {
            ElementParameterUpdateManager pm = ElementParameterUpdateManager.Instance;

            ExcelImportConfiguration config = null;
            string bookmarkRunIDName = string.Empty;

            try
            {
                // The spreadsheet Run ID parameter name is looked up only when the warn-on-change
                // setting is on and project data exists.
                if(Setup.Instance != null
                    && Setup.Instance.WarnAboutRunIDChange
                    && DocumentDataManager.Instance.CurrentDocumentData != null
                    && DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic != null
                    && DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project != null)
                {
                    // Attempt to read the bookmark excel settings

                    config = DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project.GetConfiguration();
                    if(config != null
                        && config.WorksheetMap != null
                        && config.WorksheetMap.RunIDMapping != null)
                    {
                        bookmarkRunIDName = config.WorksheetMap.RunIDMapping.ParameterName;
                    }
                }
            }
            catch(Exception)
            {
                // Any failure while reading the configuration leaves the name empty, which turns
                // off the Run ID prompt below without stopping the cleanup.
                config = null;
                bookmarkRunIDName = string.Empty;
            }

            // Collects every group member across all runs, each element once.
            var resultElements = new List<Element>();

            // Keys are master conduits or fittings, and each value lists the ids reachable from
            // that master through connectors. It is empty when master application is off.
            var conduitToFittingsListCollection = ProcessWirePullMasterList(conduitList, conduitFittingList);
            // Union is a deferred LINQ query: every Any or FirstOrDefault below enumerates both
            // lists again and drops duplicates.
            var allConduitAllElements = conduitList.Union(conduitFittingList);

            // Lets a run that was already merged as a connected run skip its own turn, and skips
            // repeated entries in conduitRunList.
            List<ElementId> processedRunIds = new List<ElementId>();

            using(Transaction tRx = new Transaction(doc, "VALRELIO WireWorks Conduit Run Cleanup"))
            {
                // The preprocessor is attached before Start, and the same instance is passed to
                // ExecuteElementUpdates at the end.
                var fhp = WorkSharingFailuresPreprocessor.ApplyToTransaction(tRx);

                tRx.Start();

                foreach(Element runElement in conduitRunList)
                {
                    ConduitRun conduitRun = runElement as ConduitRun;

                    // The step runs before any skip check, so the progress count advances once for
                    // every list entry.
                    if(onProgressStep != null)
                    {
                        onProgressStep();
                    }

                    // Runs removed by earlier steps fail IsValidObject and are skipped.
                    if(conduitRun.IsValidObject && !processedRunIds.Contains(conduitRun.Id))
                    {
                        // Members are taken only from the passed lists, using cached run ids, so
                        // an element listed under several runs can join several groups.
                        List<Element> runConduitAndFittings = conduitList.Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(conduitRun.Id)).ToList();
                        runConduitAndFittings.AddRange(conduitFittingList.Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(conduitRun.Id)));

                        // A run with no members in the lists is not marked processed, so a later
                        // run can still pull it in as a connected run.
                        if(runConduitAndFittings.Count == 0)
                        {
                            continue;
                        }

                        // The run element takes part like any member: its values count in the vote
                        // and it receives the chosen values.
                        runConduitAndFittings.Add(conduitRun);
                        processedRunIds.Add(conduitRun.Id);

                        List<ElementId> connectedRunIds = new List<ElementId>();
                        // The result list starts with this run's own id, which the next loop
                        // skips.
                        GetConnectedConduitRuns(doc, conduitRun, ref connectedRunIds);
                        foreach(ElementId runId in connectedRunIds)
                        {
                            if(runId == conduitRun.Id) continue;
                            ConduitRun cond1 = doc.GetElement(runId) as ConduitRun;
                            if(cond1 != null && cond1.IsValidObject)
                            {
                                // Members of connected runs are gathered from the whole document,
                                // not only from the passed lists, so in selection or view scope
                                // the group can reach beyond that scope.
                                runConduitAndFittings.AddRange(new FilteredElementCollector(doc).OfClass(typeof(Conduit))
                                    .Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(runId)).ToList());

                                foreach(Element element1 in new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting)
                                    .Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(runId)).ToList())
                                {
                                    ConduitHelper.AddElementToListWithoutDuplicates(runConduitAndFittings, element1);
                                }

                                runConduitAndFittings.Add(cond1);
                                // Marking the connected run processed makes it share this group's
                                // values and skip its own turn in the outer loop.
                                processedRunIds.Add(cond1.Id);
                            }
                        }

                        runConduitAndFittings.ForEach(x => ConduitHelper.AddElementToListWithoutDuplicates(resultElements, x));

                        //collect all available parameter values on the conduit run members
                        //  prioritize values found on the conduit run element
                        //  fallback to the values found on the associated master conduit or fitting
                        //  fallback to the values found on the selection
                        //  fallback to the most used values on the conduit run member elements
                        foreach(SetupParameter sp in Setup.Instance.AllCleanUpParameters)
                        {
                            // An ID of exactly 36 characters is read as a hyphenated
                            // shared-parameter GUID. Any other ID is compared with the parameter's
                            // integer id as text: for example, ID "123456" matches a non-shared
                            // parameter whose Id.IntegerValue prints as "123456".
                            bool bIsGuid = sp.ID.Length == 36;
                            Guid sharedParamId = Guid.Empty;
                            if(bIsGuid)
                            {
                                sharedParamId = new Guid(sp.ID);
                            }

                            string currentValue = null;
                            // The run element's own value takes priority only after an edit in a
                            // schedule view. Otherwise it is just one vote in the count at the
                            // end.
                            if(ElectricalApplication._bLastModifiedInScheduleView)
                            {
                                //find the parameter from the conduit run -- use it regardless
                                foreach(Parameter parameter in conduitRun.LookupParameters(sp.Name))
                                {
                                    // LookupParameters can return several parameters with the same
                                    // name, so this identity test picks the one configured in
                                    // setup. The same test is repeated at each step below.
                                    if((bIsGuid && parameter.IsShared && parameter.GUID == sharedParamId) ||
                                        (!bIsGuid && !parameter.IsShared && parameter.Id.IntegerValue.ToString() == sp.ID))
                                    {
                                        currentValue = parameter.GetParameterValue();
                                        break;
                                    }
                                }
                            }

                            // Master fallback: the first group member, in list order, found in any
                            // master's reachable set decides which master's value is used. The
                            // master itself may be outside this run.
                            if(string.IsNullOrEmpty(currentValue) && conduitToFittingsListCollection.Count > 0)
                            {
                                // find the parameter from the associated conduit or fittings
                                ElementId validMaster = ElementId.InvalidElementId;
                                foreach(Element backupElement in runConduitAndFittings)
                                {
                                    foreach(var cf in conduitToFittingsListCollection)
                                    {
                                        if(cf.Value.Contains(backupElement.Id))
                                        {
                                            validMaster = cf.Key;
                                            break;
                                        }
                                    }

                                    // Stops at the first member tied to a master, so later members
                                    // cannot choose a different master.
                                    if(validMaster != ElementId.InvalidElementId)
                                        break;
                                }

                                if(validMaster != ElementId.InvalidElementId)
                                {
                                    var validMasterElement = doc.GetElement(validMaster);
                                    if(validMasterElement != null)
                                    {
                                        foreach(Parameter parameter in validMasterElement.LookupParameters(sp.Name))
                                        {
                                            if((bIsGuid && parameter.IsShared && parameter.GUID == sharedParamId) ||
                                                (!bIsGuid && !parameter.IsShared && parameter.Id.IntegerValue.ToString() == sp.ID))
                                            {
                                                currentValue = parameter.GetParameterValue();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            //find the most expected value from the selection where applicable
                            if(string.IsNullOrEmpty(currentValue))
                            {
                                // Selection fallback: the first selected id that is a group member
                                // and has a non-empty value wins, in the order of the selection
                                // list.
                                foreach(ElementId elementId in selectedElementIds)
                                {
                                    foreach(var backupElement in runConduitAndFittings.Where(x => x.Id == elementId))
                                    {
                                        foreach(Parameter parameter in backupElement.LookupParameters(sp.Name))
                                        {
                                            if((bIsGuid && parameter.IsShared && parameter.GUID == sharedParamId) ||
                                                (!bIsGuid && !parameter.IsShared && parameter.Id.IntegerValue.ToString() == sp.ID))
                                            {
                                                currentValue = parameter.GetParameterValue();
                                                break;
                                            }
                                        }

                                        // check if we have a value
                                        if(!string.IsNullOrEmpty(currentValue))
                                            break;
                                    }

                                    // check if we have a value
                                    if(!string.IsNullOrEmpty(currentValue))
                                        break;
                                }
                            }

                            // Majority vote: each element votes at most once, and empty or "0"
                            // values are not counted. For example, the values "A", "A", "B", "0"
                            // and "" give A=2 and B=1, so "A" is chosen.
                            if(string.IsNullOrEmpty(currentValue))
                            {
                                Dictionary<string, int> parameterCountDictionary = new Dictionary<string, int>();
                                foreach(Element element in runConduitAndFittings)
                                {
                                    foreach(Parameter parameter in element.LookupParameters(sp.Name))
                                    {
                                        if((bIsGuid && parameter.IsShared && parameter.GUID == sharedParamId) ||
                                            (!bIsGuid && !parameter.IsShared && parameter.Id.IntegerValue.ToString() == sp.ID))
                                        {
                                            string value = parameter.GetParameterValue();

                                            if(!string.IsNullOrEmpty(value) && value != "0")
                                            {
                                                if(!parameterCountDictionary.Keys.Contains(value))
                                                {
                                                    parameterCountDictionary.Add(value, 0);
                                                }

                                                parameterCountDictionary[value] += 1;
                                            }
                                            break;
                                        }
                                    }
                                }

                                // On a tie, whichever key the dictionary lists first wins, because
                                // OrderByDescending keeps input order for equal counts. With no
                                // votes, FirstOrDefault returns a default pair whose Key is null,
                                // so nothing is written for this parameter.
                                currentValue = parameterCountDictionary.OrderByDescending(x => x.Value).FirstOrDefault().Key;
                            }

                            //now apply the parameter value that seems most applicable
                            if(!string.IsNullOrEmpty(currentValue))
                            {
                                // Run ID guard. The first member whose writable, non-empty value
                                // differs from the chosen one triggers a prompt. Answering No
                                // keeps that member's original value for the whole group, and only
                                // one prompt is shown per parameter per group.
                                if(!string.IsNullOrEmpty(bookmarkRunIDName) && bookmarkRunIDName == sp.Name)
                                {
                                    bool bFoundSignificantValue = false;

                                    foreach(var element in runConduitAndFittings)
                                    {
                                        if(!bFoundSignificantValue)
                                        {
                                            foreach(Parameter parameter in element.LookupParameters(sp.Name))
                                            {
                                                if((bIsGuid && parameter.IsShared && parameter.GUID == sharedParamId) ||
                                                    (!bIsGuid && !parameter.IsShared && parameter.Id.IntegerValue.ToString() == sp.ID))
                                                {
                                                    string originalValue = parameter.GetParameterValue();

                                                    // A read-only differing value does not set the found
                                                    // flag, so the scan moves on to the next member.
                                                    if(!string.IsNullOrEmpty(originalValue) && originalValue != currentValue)
                                                    {
                                                        if(!parameter.IsReadOnly)
                                                        {
                                                            if(MessageBox.Show($"Should the Run ID be changed from '{@originalValue}' to '{@currentValue}'?", MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                                            {
                                                                currentValue = originalValue;
                                                            }

                                                            bFoundSignificantValue = true;
                                                        }
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Queues a write for each member whose matching parameter is
                                // writable and differs from the chosen value. Nothing changes in
                                // the model until ExecuteElementUpdates runs.
                                foreach(var element in runConduitAndFittings)
                                {
                                    foreach(Parameter parameter in element.LookupParameters(sp.Name))
                                    {
                                        if((bIsGuid && parameter.IsShared && parameter.GUID == sharedParamId) ||
                                            (!bIsGuid && !parameter.IsShared && parameter.Id.IntegerValue.ToString() == sp.ID))
                                        {
                                            if(parameter.GetParameterValue() != currentValue && !parameter.IsReadOnly)
                                            {
                                                try
                                                {
                                                    // Record the deferred parameter update
                                                    pm.AddUpdateData(element, parameter, currentValue.ToString());
                                                }
                                                catch(Exception ex)
                                                {
                                                    // A write that cannot be queued is logged and
                                                    // skipped, and the other members are still queued.
                                                    Electrical.Revit.Settings.LogManager.Logger.InfoFormat("Could not set parameter value {0}: {1}", currentValue, ex.Message);
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Workset Sync does not simply need to apply to each Part, but also check if the Parts on a run are in different Worksets.
                        if(Setup.Instance.WorksetSynchronization)
                        {
                            // Collects the workset of each group member. Members whose workset id
                            // is invalid are left out, and a group where none remain is left
                            // unchanged.
                            List<Int32> worksetIdIntegers = new List<int>();

                            // Collect all the available Workset ID's in the Worksets being used by all of the Elements.
                            foreach(Element element in runConduitAndFittings)
                            {
                                if(element.WorksetId != WorksetId.InvalidWorksetId)
                                {
                                    worksetIdIntegers.Add(element.WorksetId.IntegerValue);
                                }
                            }

                            // Determine the most used Workset.
                            if(worksetIdIntegers.Count > 0)
                            {
                                // Picks the most common workset, and on a tie the one seen first,
                                // because GroupBy keeps first-appearance order and the sort is
                                // stable. For example, worksets [5, 7, 5] give 5.
                                Int32 finalWorksetID =
                                    worksetIdIntegers.GroupBy(z => z)
                                        .OrderByDescending(grp => grp.Count())
                                        .Select(grp => grp.Key)
                                        .First();

                                foreach(Element element in runConduitAndFittings)
                                {
                                    Parameter parameter = element.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM);
                                    // Members that differ from the chosen workset have their
                                    // workset parameter queued with that workset's integer id as
                                    // text. Read-only parameters are skipped.
                                    if(parameter != null && element.WorksetId.IntegerValue != finalWorksetID && !parameter.IsReadOnly)
                                    {
                                        try
                                        {
                                            // Record the deferred parameter update
                                            pm.AddUpdateData(element, parameter, finalWorksetID.ToString());
                                        }
                                        catch(Exception ex)
                                        {
                                            LogManager.Logger.InfoFormat("Could not set parameter value {0}: {1}", finalWorksetID, ex.Message);
                                        }
                                    }
                                }
                            }
                        }

                        // The wire pull flag step is skipped when both passed lists are empty.
                        if(allConduitAllElements.Any())
                        {
                            //resolve WireWorks WirePull Start and Master parameters across the run
                            if(ElectricalApplication._bAutomaticConduitWireParamSync || Setup.Instance.AutomaticWirePullCalculations)
                            {
                                // At most one element keeps each flag. Selected elements are
                                // searched first and group members after, and each id is set only
                                // by the first element found with a value of "1".
                                ElementId wireWorksStartId = ElementId.InvalidElementId; //only set 1
                                ElementId wireWorksMasterId = ElementId.InvalidElementId; //only set 1

                                //search selection
                                foreach(var selectedElementId in selectedElementIds)
                                {
                                    // Only selected ids present in the passed conduit or fitting
                                    // lists are checked.
                                    if(allConduitAllElements.Any(x => x.Id == selectedElementId))
                                    {
                                        var currentElement = allConduitAllElements.FirstOrDefault(x => x.Id == selectedElementId);
                                        if(currentElement == null)
                                            continue;

                                        var startParameter = ParameterHelper.LookupParameter(currentElement, WirePullDefinition.WirePullStartParameterName);
                                        if(wireWorksStartId == ElementId.InvalidElementId &&
                                            startParameter != null && startParameter.HasValue && startParameter.GetParameterValue() == "1")
                                        {
                                            wireWorksStartId = currentElement.Id;
                                        }

                                        var masterParameter = ParameterHelper.LookupParameter(currentElement, WirePullDefinition.MasterConduitParameterName);
                                        if(wireWorksMasterId == ElementId.InvalidElementId &&
                                            masterParameter != null && masterParameter.HasValue && masterParameter.GetParameterValue() == "1")
                                        {
                                            wireWorksMasterId = currentElement.Id;
                                        }
                                    }
                                    if(wireWorksStartId != ElementId.InvalidElementId && wireWorksMasterId != ElementId.InvalidElementId)
                                        break;
                                }

                                // Falls back to group members when the selection did not supply
                                // both flags. Members gathered from connected runs that are
                                // missing from the passed lists are skipped.
                                if(wireWorksStartId == ElementId.InvalidElementId || wireWorksMasterId == ElementId.InvalidElementId)
                                {
                                    foreach(var element in runConduitAndFittings)
                                    {
                                        if(allConduitAllElements.Any(x => x.Id == element.Id))
                                        {
                                            var startParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.WirePullStartParameterName);
                                            if(wireWorksStartId == ElementId.InvalidElementId &&
                                                startParameter != null && startParameter.HasValue && startParameter.GetParameterValue() == "1")
                                            {
                                                wireWorksStartId = element.Id;
                                            }

                                            var masterParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.MasterConduitParameterName);
                                            if(wireWorksMasterId == ElementId.InvalidElementId &&
                                                masterParameter != null && masterParameter.HasValue && masterParameter.GetParameterValue() == "1")
                                            {
                                                wireWorksMasterId = element.Id;
                                            }
                                        }

                                        if(wireWorksStartId != ElementId.InvalidElementId && wireWorksMasterId != ElementId.InvalidElementId)
                                            break;
                                    }
                                }

                                // Only the flags that found a keeper are normalized: every other
                                // group member holding "1" is queued to "0". A group where no
                                // element has "1" is left as it is.
                                if(wireWorksStartId != ElementId.InvalidElementId || wireWorksMasterId != ElementId.InvalidElementId)
                                {
                                    foreach(Element element in runConduitAndFittings)
                                    {
                                        if(wireWorksStartId != ElementId.InvalidElementId && element.Id != wireWorksStartId)
                                        {
                                            var startParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.WirePullStartParameterName);
                                            if(startParameter != null && startParameter.HasValue && startParameter.GetParameterValue() == "1")
                                            {
                                                try
                                                {
                                                    // Record the deferred parameter update
                                                    pm.AddUpdateData(element, startParameter, "0");
                                                }
                                                catch(Exception ex)
                                                {
                                                    LogManager.Logger.InfoFormat("Could not set parameter value {0}: {1}", "0", ex.Message);
                                                }
                                            }
                                        }

                                        if(wireWorksMasterId != ElementId.InvalidElementId && element.Id != wireWorksMasterId)
                                        {
                                            var masterParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.MasterConduitParameterName);
                                            if(masterParameter != null && masterParameter.HasValue && masterParameter.GetParameterValue() == "1")
                                            {
                                                try
                                                {
                                                    // Record the deferred parameter update
                                                    pm.AddUpdateData(element, masterParameter, "0");
                                                }
                                                catch(Exception ex)
                                                {
                                                    LogManager.Logger.InfoFormat("Could not set parameter value {0}: {1}", "0", ex.Message);
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

                //apply deferred updates to handle sharing conflicts
                ElementParameterUpdateManager.ParameterUpdateResult result = pm.ExecuteElementUpdates(doc, fhp);

                // After a partial success the user sees the elements blocked by worksharing. Yes
                // commits the writes that succeeded, and No rolls back everything in this
                // transaction.
                if(result.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.PartialSuccess)
                {
                    List<string> reportMessagesFromFailures = new List<string>();
                    foreach(Element failedElement in result.WorksharingElementFailures)
                    {
                        reportMessagesFromFailures.Add(failedElement.Id + ":" + failedElement.Name + ":" + failedElement.Category.Name);
                    }

                    WireWorksMessageBox dlg = new WireWorksMessageBox("WireWorks Parameter Update Manager", "The following items were not updated due to worksharing conflicts:", reportMessagesFromFailures, true, "Click yes to continue partially updated, or click no to rollback changes");
                    dlg.ShowDialog();

                    if(dlg.Result == MessageBoxResult.Yes)
                    {
                        tRx.Commit();
                    }
                    else
                    {
                        tRx.RollBack();
                    }
                }
                else if(result.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failure)
                {
                    MessageBox.Show("The current operation failed while updating parameters. All changes are being rolled back. Please try the command again", "Failed to Update Parameters", MessageBoxButton.OK, MessageBoxImage.Warning);

                    // On failure the whole transaction is rolled back, so no queued write from any
                    // run is kept.
                    tRx.RollBack();
                }
                else
                {
                    tRx.Commit();
                }
            }

            return resultElements;
        }

        /// <summary>
        /// Builds the master lookup from conduits and fittings whose shared master parameter,
        /// identified by its GUID, equals "1". A master with no connected neighbours gets no key,
        /// because entries are created only when another owner is reached.
        /// </summary>
        private Dictionary<ElementId, List<ElementId>> ProcessWirePullMasterList(List<Element> conduitList, List<Element> conduitFittingList)
        {
            List<Element> wireWorksMasterConduitAndFittings = new List<Element>();

            var masterLookupList = new Dictionary<ElementId, List<ElementId>>();

            if(Setup.Instance.ApplyMasterConduit)
            {
                foreach(Element element in conduitList)
                {
                    foreach(Parameter parameter in element.LookupParameters(WirePullDefinition.MasterConduitParameterName))
                    {
                        if(parameter.IsShared && parameter.GUID == WirePullDefinition.MasterConduitParameterGuid)
                        {
                            // Only the first parameter matching the GUID is checked, whether or
                            // not its value is "1".
                            if(parameter.GetParameterValue() != "1")
                                break;

                            wireWorksMasterConduitAndFittings.Add(element);
                            AddToMasterLookupList(element, masterLookupList);
                            break;
                        }
                    }
                }

                foreach(Element element in conduitFittingList)
                {
                    foreach(Parameter parameter in element.LookupParameters(WirePullDefinition.MasterConduitParameterName))
                    {
                        if(parameter.IsShared && parameter.GUID == WirePullDefinition.MasterConduitParameterGuid)
                        {
                            if(parameter.GetParameterValue() != "1")
                                break;

                            wireWorksMasterConduitAndFittings.Add(element);
                            AddToMasterLookupList(element, masterLookupList);
                            break;
                        }
                    }
                }
            }

            return masterLookupList;
        }

        /// <summary>
        /// Depth-first search that adds this run's id and then follows conduit fittings on the run
        /// whose family name contains "coupling" in any letter case. Conduits reached through those
        /// couplings' connectors lead on to their runs. Because connectedRunIds also serves as the
        /// visited set, loops of runs end. Each call scans every conduit fitting in the document
        /// through the cache.
        /// </summary>
        private void GetConnectedConduitRuns(Document doc, ConduitRun conduitRun, ref List<ElementId> connectedRunIds)
        {
            if(conduitRun != null)
            {
                connectedRunIds.Add(conduitRun.Id);

                foreach(Element element in new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting)
                    .Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(conduitRun.Id)))
                {
                    if(element is FamilyInstance)
                    {
                        FamilyInstance fi = element as FamilyInstance;
                        // Only couplings join runs; elbows and other fittings never link one run
                        // to another here.
                        if(fi != null && fi.Symbol != null && fi.Symbol.Family != null && fi.Symbol.Family.Name.ToUpper().Contains("COUPLING") && fi.MEPModel != null && fi.MEPModel.ConnectorManager != null)
                        {
                            foreach(Connector connector in fi.MEPModel.ConnectorManager.Connectors)
                            {
                                foreach(Connector connection in connector.AllRefs)
                                {
                                    if(connection.Owner is Conduit)
                                    {
                                        ElementId connectedElementRunId = (connection.Owner as Conduit).RunId;
                                        // Conduits with no run, or with a run already visited, are
                                        // not followed.
                                        if(connectedElementRunId != ElementId.InvalidElementId && !connectedRunIds.Contains(connectedElementRunId))
                                        {
                                            ConduitRun connectedElement = doc.GetElement(connectedElementRunId) as ConduitRun;
                                            if(connectedElement != null && connectedElement.IsValidObject)
                                            {
                                                GetConnectedConduitRuns(doc, connectedElement, ref connectedRunIds);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a connector traversal from one master. Conduits and MEP family instances give a
        /// connector manager; any other element adds nothing. Each master gets its own visited
        /// list, so an element reachable from two masters appears under both.
        /// </summary>
        private void AddToMasterLookupList(Element element, Dictionary<ElementId, List<ElementId>> masterLookupList)
        {
            ConnectorManager connectorManager = null;

            if(element is Conduit)
            {
                connectorManager = (element as Conduit).ConnectorManager;
            }
            else if(element is FamilyInstance && ((element as FamilyInstance).MEPModel != null))
            {
                connectorManager = (element as FamilyInstance).MEPModel.ConnectorManager;
            }

            if(connectorManager != null)
            {
                List<string> connectorsProcessed = new List<string>();
                foreach(Connector conn in connectorManager.Connectors)
                {
                    TraverseConnectionAndAddToMasterLookupList(element, conn, masterLookupList, ref connectorsProcessed);
                }
            }
        }

        /// <summary>
        /// Records every owner reachable from the master through connected connectors, with no stop
        /// at run boundaries or at other masters. For example, master conduit A joined to elbow B
        /// joined to conduit C gives masterLookupList[A] = [B, C]. A connector counts as visited by
        /// its owner id and origin text, which ends the recursion on loops.
        /// </summary>
        private void TraverseConnectionAndAddToMasterLookupList(
            Element master,
            Connector connector,
            Dictionary<ElementId, List<ElementId>> masterLookupList,
            ref List<string> connectorsProcessed)
        {
            // Unconnected connectors are ignored, so the search stops at open ends.
            if(connector.IsConnected && !connectorsProcessed.Contains(connector.Owner.Id.ToString() + "_" + connector.Origin.ToString()))
            {
                connectorsProcessed.Add(connector.Owner.Id.ToString() + "_" + connector.Origin.ToString());

                // The master's own connectors are walked but never added, so a master does not
                // appear in its own list.
                if(connector.Owner.Id != master.Id)
                {
                    if(masterLookupList.ContainsKey(master.Id))
                    {
                        if(!masterLookupList[master.Id].Contains(connector.Owner.Id))
                        {
                            masterLookupList[master.Id].Add(connector.Owner.Id);
                        }
                    }
                    else
                    {
                        masterLookupList[master.Id] = new List<ElementId>();
                        masterLookupList[master.Id].Add(connector.Owner.Id);
                    }

                    ConnectorManager connectorManager = null;

                    if(connector.Owner is Conduit)
                    {
                        connectorManager = (connector.Owner as Conduit).ConnectorManager;
                    }
                    else if(connector.Owner is FamilyInstance && (connector.Owner as FamilyInstance).MEPModel != null)
                    {
                        connectorManager = (connector.Owner as FamilyInstance).MEPModel.ConnectorManager;
                    }

                    if(connectorManager != null)
                    {
                        foreach(Connector conn in connectorManager.Connectors)
                        {
                            TraverseConnectionAndAddToMasterLookupList(master, conn, masterLookupList, ref connectorsProcessed);
                        }
                    }
                }

                // Following the references of every connected connector crosses onto neighbouring
                // elements. Visiting the owner's other connectors above then carries the walk
                // through that element.
                foreach(Connector connection in connector.AllRefs)
                {
                    TraverseConnectionAndAddToMasterLookupList(master, connection, masterLookupList, ref connectorsProcessed);
                }
            }
        }

        /// <summary>
        /// Maps conduits to their distinct run elements, in first-seen order, using a linear search
        /// of the results to skip repeats. Non-conduit entries are ignored, and so is any run id
        /// for which GetElement returns null.
        /// </summary>
        private List<Element> GetConduitRunListFromConduitList(Document document, List<Element> conduitList)
        {
            List<Element> result = new List<Element>();
            foreach(Element conduitBase in conduitList)
            {
                Conduit conduit = conduitBase as Conduit;

                if(conduit != null && result.FirstOrDefault(x => x.Id == conduit.RunId) == null)
                {
                    Element runElement = document.GetElement(conduit.RunId);
                    if(runElement != null)
                    {
                        result.Add(runElement);
                    }
                }
            }

            return result;
        }
    }
}
