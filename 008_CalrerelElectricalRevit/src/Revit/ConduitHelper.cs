/*
 * Rebuilds Revit conduit fittings and conduits so that their conduit runs are regenerated, and
 * recreates conduits and fittings that have no run. ChangeConduitDisplayToFittings and
 * CreateMissingConduitRuns both collect their targets first. Each then opens one transaction with
 * a WorkSharingFailuresPreprocessor and swaps each target for a copy through ReplaceConduits or
 * ReplaceConduitFittings. After that, each copies values onto the runs, regenerates, reconnects
 * loose connectors and clears ElementIdToRunIdsCache so later run lookups see the new elements.
 * GetAllConduitsFittingsAndRunsFor expands a set of changed ids into every run reachable through
 * shared fittings, together with those runs' conduits and fittings. Shared state is the
 * per-document-path element arrays, ElementIdToRunIdsCache and
 * ElectricalApplication._SavedElements.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Caches;
using Calrerel.Electrical.Revit.Model;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Document = Autodesk.Revit.DB.Document;
using LogManager = Calrerel.Electrical.Revit.Settings.LogManager;
using Calrerel.Revit.MepSystems.Model;
using Autodesk.Revit.UI.Selection;
using Calrerel.Revit.Common;
using Calrerel.Common.UI;

namespace Calrerel.Electrical.Revit.Revit
{
    class ConduitHelper : IConduitHelper
    {
        /// <summary>
        /// When true, GetAllConduitForDocument and GetAllConduitFittingsForDocument return one
        /// stored array per document path. That array is not refreshed when elements are created or
        /// deleted, until ClearCachedDocumentCollections empties both maps.
        /// </summary>
        public static bool UseCachedDocumentCollections { get; set; }

        /// <summary>
        /// Keyed by Document.PathName, so two documents reporting the same path share one entry.
        /// </summary>
        public static Dictionary<string, Element[]> AllDocumentConduitMap = new Dictionary<string, Element[]>();

        public static Dictionary<string, Element[]> AllDocumentConduitFittingsMap = new Dictionary<string, Element[]>();

        /// <summary>
        /// Empties both per-path arrays. The next cached lookup then collects fresh elements from
        /// the document.
        /// </summary>
        public static void ClearCachedDocumentCollections()
        {
            AllDocumentConduitMap.Clear();
            AllDocumentConduitFittingsMap.Clear();
        }

        private static ConduitHelper instance = null;

        /// <summary>
        /// Created lazily on first access. The constructor is private, so this property is the only
        /// way to get an instance.
        /// </summary>
        public static ConduitHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConduitHelper();
                }

                return instance;
            }
        }

        private ConduitHelper()
        {

        }

        /// <summary>
        /// Rebuilds the bends of affected runs so the runs are regenerated, and edits all four
        /// lists in place. If changedPartIds is given, only ungrouped bends among those ids that
        /// are outside any assembly are used. If it is null, the bends are taken from
        /// conduitFittingList. Returns true once at least one run has been processed and committed.
        /// Any exception is logged and shown, and the method returns false.
        /// </summary>
        public static bool ChangeConduitDisplayToFittings(Document document, List<Element> conduitList, List<Element> conduitFittingList, List<Element> conduitRunList, List<ElementId> changedPartIds)
        {
            bool updated = false;

            ProgressDialog progressDialog = null;

            try
            {
                // Maps each assembly member's id to its assembly id. Bends that belong to an
                // assembly are left alone.
                Dictionary<ElementId, ElementId> elementAssemblyMap = GetElementAssemblyMap(document);

                List<ElementId> conduitRunsNeedingDisplayChange = new List<ElementId>();

                // Bends waiting to be replaced. Entries are removed as each run takes them, so a
                // bend is not replaced twice.
                List<Element> BendsWithoutRuns = new List<Element>();

                if (changedPartIds != null)
                {
                    foreach (ElementId id in changedPartIds.Where(x => !elementAssemblyMap.Keys.Contains(x)))
                    {
                        Element el = document.GetElement(id);
                        // IsBend also rejects null or deleted elements, so a stale id in
                        // changedPartIds is skipped. Bends inside a group are excluded.
                        if (IsBend(el) && el.GroupId == ElementId.InvalidElementId)
                        {
                            BendsWithoutRuns.Add(el);
                            foreach (ElementId runId in ElementIdToRunIdsCache.GetConduitRunIds(el))
                            {
                                if (!conduitRunsNeedingDisplayChange.Contains(runId))
                                {
                                    conduitRunsNeedingDisplayChange.Add(runId);
                                    // For each newly found run, every changed id is scanned again
                                    // for conduits on that run. Those conduits are not recreated,
                                    // but they join newElements so their parameters and open
                                    // connectors are handled with the rebuilt bends.
                                    foreach (ElementId runId2 in changedPartIds)
                                    {
                                        var e = document.GetElement(runId2);
                                        if (e != null && e.IsValidObject && e is Conduit && ElementIdToRunIdsCache.GetConduitRunIds(e).Contains(runId))
                                        {
                                            AddElementToListWithoutDuplicates(conduitList, e);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                else // updateAll
                {
                    // The foreach cast means every entry in conduitFittingList must be a
                    // FamilyInstance. Otherwise the outer catch ends the whole operation.
                    foreach (FamilyInstance fi in conduitFittingList)
                    {
                        if (IsBend(fi) && !elementAssemblyMap.Keys.Contains(fi.Id) && fi.GroupId == ElementId.InvalidElementId)
                        {
                            BendsWithoutRuns.Add(fi);
                            foreach (ElementId runId in ElementIdToRunIdsCache.GetConduitRunIds(fi))
                            {
                                if (!conduitRunsNeedingDisplayChange.Contains(runId))
                                {
                                    conduitRunsNeedingDisplayChange.Add(runId);
                                }
                            }
                        }
                    }
                }

                // A progress dialog is shown only in the update-all mode, with one step per run.
                if (changedPartIds == null && conduitRunsNeedingDisplayChange.Count > 0)
                {
                    progressDialog = new ProgressDialog("WireWorks - Change Conduit Display to Fittings", conduitRunsNeedingDisplayChange.Count);
                    progressDialog.Show();
                }

                if (conduitRunsNeedingDisplayChange.Count > 0)
                {
                    updated = true;
                    using (Transaction t = new Transaction(document, "WireWorks Change Conduit to Display Fitting Lines"))
                    {
                        // The preprocessor is attached before Start. The same object later checks
                        // out each element before it is edited.
                        WorkSharingFailuresPreprocessor wsfp = WorkSharingFailuresPreprocessor.ApplyToTransaction(t);
                        t.Start();
                        foreach (ElementId runId in conduitRunsNeedingDisplayChange)
                        {
                            if (progressDialog != null)
                            {
                                progressDialog.Increment();
                            }
                            List<Element> newElements = new List<Element>();
                            Element runElement = document.GetElement(runId);
                            // The old run is taken out of the caller's list. The runs found on the
                            // rebuilt elements are added back at the end of this iteration.
                            RemoveElementFromList(conduitRunList, runElement);

                            List<Element> conduitsToReMake = conduitList.Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(runId)).ToList();
                            newElements.AddRange(conduitsToReMake);
                            var conduitFittingSublist = new List<Element>();
                            foreach (Element conduitFitting in BendsWithoutRuns)
                            {
                                var cturi = ElementIdToRunIdsCache.GetConduitRunIds(conduitFitting);
                                // Only a bend's first run id is compared. A bend that reports
                                // several runs is therefore handled under the first one only.
                                if (cturi.Count > 0 && cturi[0] == runId)
                                {
                                    conduitFittingSublist.Add(conduitFitting);
                                }
                            }

                            // remove from list to keep to stop possible iteration exception
                            RemoveElementListFromList(conduitFittingList, conduitFittingSublist);
                            // Dropping the bends here keeps a later run from trying to replace an
                            // element that has already been deleted.
                            RemoveElementListFromList(BendsWithoutRuns, conduitFittingSublist);

                            // Creates a copy of each bend and deletes the original inside the
                            // call. Only the copies come back.
                            List<Element> conduitFittingsToReplace = ReplaceConduitFittings(document, conduitFittingSublist, wsfp);
                            // The copies are appended so the caller's fitting list refers to live
                            // elements again.
                            conduitFittingList.AddRange(conduitFittingsToReplace);
                            newElements.AddRange(conduitFittingsToReplace);

                            UpdateNewConduitRunParameterValues(document, newElements);

                            // Regeneration errors are ignored. The regeneration updates connector
                            // positions before CloseNewConnections compares their origins.
                            try
                            {
                                document.Regenerate();
                            }
                            catch (Exception)
                            {
                            }

                            CloseNewConnections(newElements);

                            try
                            {
                                document.Regenerate();
                            }
                            catch (Exception)
                            {
                            }

                            // Run membership changed when elements were deleted and created.
                            // Clearing here, after reconnection and before the lookups below,
                            // makes those lookups see the new runs.
                            ElementIdToRunIdsCache.Clear();

                            // Set the conduitRunList to the new conduits made. These will have the new annotation settings.
                            foreach (Element newElement in newElements)
                            {
                                foreach (ElementId id in ElementIdToRunIdsCache.GetConduitRunIds(newElement))
                                {
                                    Element e = document.GetElement(id);
                                    if (e != null && e.IsValidObject)
                                    {
                                        AddElementToListWithoutDuplicates(conduitRunList, e);
                                    }
                                }
                            }

                        }

                        // All runs are committed together. If an exception occurs before this
                        // point, the using block disposes the uncommitted transaction, which rolls
                        // back every change.
                        t.Commit();
                    }
                }

                if (progressDialog != null)
                {
                    progressDialog.Close();
                    progressDialog = null;
                }
            }
            catch (Exception ex)
            {
                // The dialog is closed before the message box, so the box is not shown behind it.
                LogManager.Logger.Error(ex, "There was an unexpected error in the conduit change display to fittings function");
                if (progressDialog != null)
                {
                    progressDialog.Close();
                    progressDialog = null;
                }
                MessageBox.Show("There was an unexpected error in the conduit change display to fittings function.\n\n" + ex.ToString(), "WireWorks");
                updated = false;
            }

            return updated;
        }

        /// <summary>
        /// Finds conduits whose RunId is invalid and fittings that report no run ids, and replaces
        /// them in one transaction. It then fills conduitRunsCreated with the runs the new elements
        /// belong to after commit. Returns true whenever any such element was found. Exceptions are
        /// swallowed, so true can come back even if the transaction did not commit.
        /// </summary>
        public static bool CreateMissingConduitRuns(Document document, List<Element> conduitList, List<Element> conduitFittingList, out List<Element> conduitRunsCreated)
        {
            bool updated = false;
            conduitRunsCreated = new List<Element>();
            try
            {
                List<Element> invalidConduits = new List<Element>();
                List<Element> invalidFittings = new List<Element>();
                // Every entry in conduitList must be a Conduit, or the cast throws and the method
                // stops with its current result.
                foreach (Conduit conduit in conduitList)
                {
                    if (conduit.RunId == ElementId.InvalidElementId && conduit.IsValidObject)
                    {
                        invalidConduits.Add(conduit);
                        updated = true;
                    }
                }

                foreach (FamilyInstance fi in conduitFittingList)
                {
                    if (ElementIdToRunIdsCache.GetConduitRunIds(fi).Count == 0 && fi.IsValidObject)
                    {
                        invalidFittings.Add(fi);
                        updated = true;
                    }
                }


                if (updated)
                {
                    using (Transaction t = new Transaction(document, "WireWorks Fix Conduit Run After Change Type"))
                    {
                        WorkSharingFailuresPreprocessor wsfp = WorkSharingFailuresPreprocessor.ApplyToTransaction(t);
                        t.Start();
                        List<Element> NewElements = new List<Element>();

                        // Conduits are replaced before fittings, in the same transaction, so both
                        // sets exist when connections are closed.
                        var newConduits = ReplaceConduits(document, invalidConduits, wsfp);
                        NewElements.AddRange(newConduits);


                        var newFittings = ReplaceConduitFittings(document, invalidFittings, wsfp);
                        NewElements.AddRange(newFittings);

                        UpdateNewConduitRunParameterValues(document, NewElements);

                        try
                        {
                            document.Regenerate();
                        }
                        catch (Exception)
                        {
                        }

                        // Pairs up the open connectors of the new conduits and fittings, so the
                        // replacements are joined to one another.
                        CloseNewConnections(NewElements);

                        try
                        {
                            document.Regenerate();
                        }
                        catch (Exception)
                        {
                        }

                        // Cleared because the deleted and new elements changed run membership. The
                        // lookups after commit recompute it.
                        ElementIdToRunIdsCache.Clear();

                        foreach (Element newElement in NewElements)
                        {
                            // Replace* already applied saved values once, at creation. When
                            // FixRunAfterChangeType is set, they are applied again here, after
                            // regeneration and reconnection.
                            if (Setup.Instance.FixRunAfterChangeType)
                                CloneParametersFromSavedElements(newElement, wsfp);
                        }

                        t.Commit();

                        // Set the conduitRunList to the new conduits made. These will have the new annotation settings.
                        foreach (Element newElement in NewElements.Where(x => x.IsValidObject))
                        {
                            foreach (ElementId id in ElementIdToRunIdsCache.GetConduitRunIds(newElement))
                            {
                                Element e = document.GetElement(id);
                                if (e != null && e.IsValidObject)
                                {
                                    AddElementToListWithoutDuplicates(conduitRunsCreated, e);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return updated;
        }

        /// <summary>
        /// For each conduit that can be checked out and has a curve location, creates a conduit of
        /// the same type and level between the same end points, copies its parameters and applies
        /// the nearest saved values. Originals are deleted only after the loop, and only if still
        /// valid. Conduits that fail checkout or lack a curve location stay as they are and are not
        /// returned.
        /// </summary>
        private static List<Element> ReplaceConduits(Document document, List<Element> conduitsToReplace, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            List<Element> NewElements = new List<Element>();
            List<Element> ElementsToRemove = new List<Element>();
            foreach (Conduit conduit in conduitsToReplace)
            {
                if (workSharingFailuresPreprocessor.CheckoutElement(conduit))
                {
                    LocationCurve location = conduit.GetLocation() as LocationCurve;
                    if (location != null)
                    {
                        XYZ p0 = location.Curve.GetEndPoint(0);
                        XYZ p1 = location.Curve.GetEndPoint(1);

                        Conduit newConduit = Conduit.Create(document, conduit.GetTypeId(), p0, p1, conduit.LevelId);
                        NewElements.Add(newConduit);
                        ParameterHelper.CloneParameterValues(conduit, newConduit);

                        LocationCurve newLocation = newConduit.GetLocation() as LocationCurve;
                        if (newLocation != null)
                        {
                            XYZ p3 = newLocation.Curve.GetEndPoint(0);
                            XYZ p4 = newLocation.Curve.GetEndPoint(1);

                            // Only the start point is checked. For example, if the new start lands
                            // 0.01 away from p0, the whole conduit is moved by p0 - p3 so the
                            // starts coincide.
                            if (p0.DistanceTo(p3) > 0.0001)
                            {
                                newConduit.GetLocation().Move(p0 - p3);
                            }
                        }

                        CloneParametersFromSavedElements(newConduit, workSharingFailuresPreprocessor);

                        ElementsToRemove.Add(conduit);
                    }
                }
            }

            foreach (Element e in ElementsToRemove)
            {
                if (e.IsValidObject)
                {
                    document.Delete(e.Id);
                }
            }

            return NewElements;
        }

        /// <summary>
        /// For each fitting that can be checked out and has a symbol and a point location, places
        /// the same symbol at the origin, rotates it to match the original's axes and moves it to
        /// the original origin. It then copies parameters and applies the nearest saved values.
        /// Originals are deleted only after the loop.
        /// </summary>
        private static List<Element> ReplaceConduitFittings(Document document, List<Element> conduitFittingsToReplace, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            List<Element> NewElements = new List<Element>();
            List<Element> ElementsToRemove = new List<Element>();

            foreach (FamilyInstance fi in conduitFittingsToReplace)
            {
                if (workSharingFailuresPreprocessor.CheckoutElement(fi) && fi.Symbol != null)
                {
                    LocationPoint location = fi.GetLocation() as LocationPoint;
                    if (location != null)
                    {
                        // Check if there's a level ID
                        Level level = null;
                        // The level stays null when the fitting has no level id.
                        if (fi.LevelId != ElementId.InvalidElementId)
                        {
                            level = document.GetElement(fi.LevelId) as Level;
                        }

                        // Create the new family instance with the level
                        FamilyInstance newFi = document.Create.NewFamilyInstance(XYZ.Zero, fi.Symbol, level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                        NewElements.Add(newFi);

                        // Get the transformations
                        Transform fiTransform = fi.GetTransform();
                        Transform newFiTransform = newFi.GetTransform();

                        // Align X axis
                        if (!newFiTransform.BasisX.IsAlmostEqualTo(fiTransform.BasisX, 1e-07))
                        {
                            // When the two X vectors are opposite, their cross product is zero and
                            // cannot serve as an axis, so the rotation is made about the new
                            // instance's Z basis instead.
                            if (newFiTransform.BasisX.IsAlmostEqualTo(-fiTransform.BasisX, 1e-07))
                            {
                                // Handle case where vectors are opposite
                                double angle = newFiTransform.BasisX.AngleOnPlaneTo(fiTransform.BasisX, newFiTransform.BasisZ);
                                Line axis = Line.CreateBound(XYZ.Zero, newFiTransform.BasisZ);
                                newFi.GetLocation().Rotate(axis, angle);
                            }
                            else
                            {
                                // Normal rotation
                                XYZ normal = newFiTransform.BasisX.CrossProduct(fiTransform.BasisX).Normalize();
                                double angle = newFiTransform.BasisX.AngleOnPlaneTo(fiTransform.BasisX, normal);
                                Line axis = Line.CreateBound(XYZ.Zero, normal);
                                newFi.GetLocation().Rotate(axis, angle);
                            }
                        }

                        // Align Y axis
                        newFiTransform = newFi.GetTransform();
                        double angleY = newFiTransform.BasisY.AngleOnPlaneTo(fiTransform.BasisY, newFiTransform.BasisX);
                        if (Math.Abs(angleY) > 0.0001)
                        {
                            Line axis = Line.CreateBound(XYZ.Zero, newFiTransform.BasisX);
                            newFi.GetLocation().Rotate(axis, angleY);
                        }

                        // Move to match points
                        newFi.GetLocation().Move(fiTransform.Origin);

                        // Another transform update
                        newFiTransform = newFi.GetTransform();

                        ParameterHelper.CloneParameterValues(fi, newFi);

                        // After regeneration, the location point is compared with the original's.
                        // If the two are more than 0.0001 apart, the copy is moved back onto it.
                        document.Regenerate();

                        var pt3 = newFi.GetLocation() as LocationPoint;

                        if (pt3 != null && location.Point.DistanceTo(pt3.Point) > 0.0001)
                        {
                            newFi.GetLocation().Move(location.Point - pt3.Point);
                        }

                        document.Regenerate();

                        CloneParametersFromSavedElements(newFi, workSharingFailuresPreprocessor);

                        ElementsToRemove.Add(fi);
                    }
                }
            }

            foreach (Element e in ElementsToRemove)
            {
                if (e.IsValidObject)
                {
                    document.Delete(e.Id);
                }
            }

            return NewElements;
        }

        /// <summary>
        /// For each run of each new element, copies the element's value for every cleanup parameter
        /// in Setup onto the run. An ID of exactly 36 characters is read as a GUID and matches only
        /// a shared parameter with that GUID. Any other ID matches only a non-shared parameter
        /// whose integer Id, written as text, equals it; for example, "12345" matches Id 12345.
        /// </summary>
        private static void UpdateNewConduitRunParameterValues(Document document, List<Element> NewElements)
        {
            foreach (Element newElement in NewElements)
            {
                // Update conduit run parameter values
                foreach (ElementId id in ElementIdToRunIdsCache.GetConduitRunIds(newElement))
                {
                    var conduitRun = document.GetElement(id) as ConduitRun;
                    if (conduitRun != null)
                    {
                        foreach (SetupParameter cp in Setup.Instance.AllCleanUpParameters)
                        {
                            bool isGuid = cp.ID.Length == 36;
                            Guid guid = Guid.Empty;
                            if (isGuid)
                            {
                                guid = new Guid(cp.ID);
                            }
                            foreach (Autodesk.Revit.DB.Parameter crp in conduitRun.Parameters)
                            {
                                // Falls through to the value copy only on a GUID match, or on a
                                // non-GUID ID equal to a non-shared parameter's Id. Every other
                                // parameter is skipped.
                                if (!isGuid || ((!crp.IsShared) || crp.GUID != guid))
                                {
                                    if (isGuid || crp.IsShared )
                                        continue;

                                    if (crp.Id.IntegerValue.ToString() != cp.ID)
                                        continue;
                                }

                                // If the element has no matching parameter, value keeps this
                                // initial string, and that string is still compared with and
                                // written to the run.
                                string value = "";
                                // Add value from element to conduitRun
                                foreach (Autodesk.Revit.DB.Parameter p in newElement.Parameters)
                                {
                                    if (!isGuid || ((!p.IsShared) || p.GUID != guid))
                                    {
                                        if (isGuid || p.IsShared)
                                            continue;

                                        if (p.Id.IntegerValue.ToString() != cp.ID)
                                            continue;
                                    }

                                    value = p.AsString();
                                    break;
                                }

                                // Only the first matching run parameter is handled. It is left
                                // unchanged when it already holds the value or is read-only.
                                if (crp.GetParameterValue() == value || crp.IsReadOnly)
                                    break;

                                try
                                {
                                    crp.SetParameterValue(value);
                                }
                                catch (Exception e)
                                {
                                    // A failed set is logged at info level, and the loop moves on
                                    // to the next cleanup parameter.
                                    LogManager.Logger.InfoFormat("Error setting parameter value {0}: {1}", value, e.Message);
                                }

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects every unconnected connector on the given conduits and on fittings that have an
        /// MEPModel. It then joins pairs that sit within 0.0001 of each other, have radii within
        /// 1e-06 and belong to different elements. Only connectors of the listed elements are
        /// considered.
        /// </summary>
        private static void CloseNewConnections(List<Element> NewElements)
        {
            List<Connector> connectorsToConnect = new List<Connector>();

            foreach (Element newElement in NewElements)
            {
                if (!newElement.IsValidObject)
                    continue;

                ConnectorManager connectorManager = null;
                if (newElement is Conduit)
                    connectorManager = (newElement as Conduit).ConnectorManager;
                else if (newElement is FamilyInstance && (newElement as FamilyInstance).MEPModel != null)
                    connectorManager = (newElement as FamilyInstance).MEPModel.ConnectorManager;
                
                if (connectorManager != null)
                {
                    foreach (Connector c in connectorManager.Connectors)
                    {
                        if (!c.IsConnected)
                        {
                            connectorsToConnect.Add(c);
                        }
                    }
                }
            }

            // Connect close replaced connections together
            foreach (Connector inCon in connectorsToConnect)
            {
                foreach (Connector conCon in connectorsToConnect)
                {
                    // IsConnected is checked again because an earlier ConnectTo in the loop
                    // changes it. The break means each connector is joined at most once. The pair
                    // search is quadratic in the number of open connectors.
                    if (inCon != conCon && // Don't want to connect to self
                        !inCon.IsConnected && 
                        !conCon.IsConnected &&
                        inCon.Origin.DistanceTo(conCon.Origin) < 0.0001 &&
                        Math.Abs(inCon.Radius - conCon.Radius) < 1e-06 &&
                        inCon.Owner.Id != conCon.Owner.Id) // Don't want to connect new family instance to itself
                    {
                        inCon.ConnectTo(conCon);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up saved ConduitData near toElement with a limit of 0.25. If data is found and
        /// toElement can be checked out, its stored values are applied. Otherwise nothing changes.
        /// </summary>
        public static void CloneParametersFromSavedElements(Element toElement, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            ConduitData cd = ConduitData.FindNearestConduitData(ElectricalApplication._SavedElements, toElement, 0.25);
            if (cd != null)
            {
                if (workSharingFailuresPreprocessor.CheckoutElement(toElement))
                {
                    ApplyParameterValuesTo(toElement, cd.Parameters);
                }
            }
        }

        /// <summary>
        /// Each saved value is written to the first parameter it matches. GUID matching follows the
        /// same rule as UpdateNewConduitRunParameterValues, except the GUID comes from cp.GUID and
        /// plain matching uses cp.ID.
        /// </summary>
        private static void ApplyParameterValuesTo(Element toElement, IEnumerable<Model.ConduitParameter> conduitParameters)
        {
            foreach (Model.ConduitParameter cp in conduitParameters)
            {
                bool isGuid = false;
                Guid guid = Guid.Empty;
                // A missing, empty or wrongly sized GUID falls back to matching by integer
                // parameter Id.
                if (!string.IsNullOrEmpty(cp.GUID) && cp.GUID.Length == 36)
                {
                    isGuid = true;
                    guid = new Guid(cp.GUID);
                }
                foreach (Autodesk.Revit.DB.Parameter p in toElement.Parameters)
                {
                    if (!isGuid || ((!p.IsShared) || p.GUID != guid))
                    {
                        if (isGuid || p.IsShared)
                            continue;

                        if (p.Id.IntegerValue.ToString() != cp.ID)
                            continue;
                    }

                    try
                    {
                        // A failed set is ignored, and the loop moves on to the next saved value.
                        p.SetParameterValue(cp.Value);
                    }
                    catch
                    {

                    }
                    break;
                }
            }
        }


        /// <summary>
        /// Get all conduits, fittings, and runs. The runs will be limited to those of the conduit and fitting changed parts.
        /// </summary>
        public void GetAllConduitsFittingsAndRunsFor(Document doc, 
            List<ElementId> changedPartIds,
            out List<Element> conduitList, out List<Element> conduitFittingList, out List<Element> conduitRunList, out List<Element> flexPipeList)
        {
            // With a null changedPartIds nothing below runs, so all four lists come back empty.
            conduitList = new List<Element>();
            conduitFittingList = new List<Element>();
            conduitRunList = new List<Element>();
            flexPipeList = new List<Element>();

            List<ElementId> runIds = new List<ElementId>();

            if (changedPartIds != null)
            {
                // This gets any run that is associated with a conduit that changed in an assembly.
                foreach (ElementId id in changedPartIds)
                {
                    Element el = doc.GetElement(id);
                    foreach (ElementId id2 in ElementIdToRunIdsCache.GetConduitRunIds(el))
                    {
                        if (!runIds.Contains(id2))
                            runIds.Add(id2);
                    }

                    // Flex pipes are taken only from the changed ids themselves. They are not
                    // expanded through runs.
                    if (el is FlexPipe)
                    {
                        flexPipeList.Add(el);
                    }

                }

                // These arrays may come from the per-path cache, so they can be out of date unless
                // the cache was cleared.
                Element[] allConduits = GetAllConduitForDocument(doc);
                Element[] allFittings = GetAllConduitFittingsForDocument(doc);

                // This gets any fitting that is associated with a run, and then adds all fittings associated with that run.
                // We do this until we find no more new runs to add, or we get into a loop that never stops.
                int maxLoop = 0;
                // For example, a changed conduit on run A and a fitting shared by A and B add B. A
                // fitting shared by B and C adds C, either in the same pass or the next. A pass
                // that adds nothing ends the loop.
                int startSize = runIds.Count;
                bool done = false;
                while (!done)
                {
                    foreach (Element fitting in allFittings)
                    {
                        foreach (ElementId id in ElementIdToRunIdsCache.GetConduitRunIds(fitting))
                        {
                            if (runIds.Contains(id))
                            {
                                foreach (ElementId id2 in ElementIdToRunIdsCache.GetConduitRunIds(fitting))
                                {
                                    if (!runIds.Contains(id2))
                                        runIds.Add(id2);
                                }
                                break;
                            }
                        }
                    }

                    // maxLoop is tested before it is incremented, so the loop makes at most 1002
                    // passes.
                    if (runIds.Count == startSize || maxLoop > 1000)
                    {
                        done = true;
                    }

                    startSize = runIds.Count;
                    maxLoop++;
                }

                foreach (ElementId id in runIds)
                {
                    ConduitRun cr = doc.GetElement(id) as ConduitRun;
                    if (cr != null)
                    {
                        AddElementToListWithoutDuplicates(conduitRunList,cr);
                    }
                }

                foreach (ConduitRun conduitRun in conduitRunList)
                {
                    if (conduitRun != null)
                    {
                        // Every run appears once and a conduit has only one RunId, so conduitList
                        // gets no duplicates even without a check.
                        foreach (Conduit conduit in allConduits.Where(x => ((Conduit)x).RunId == conduitRun.Id))
                        {
                            conduitList.Add(conduit);
                        }

                        foreach (Element fitting in allFittings.Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(conduitRun.Id)))
                        {
                            AddElementToListWithoutDuplicates(conduitFittingList, fitting);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects all Conduit elements. When caching is on, the array is stored under the
        /// document path on first use.
        /// </summary>
        internal static Element[] GetAllConduitForDocument(Document doc)
        {
            if (UseCachedDocumentCollections)
            {
                if (!AllDocumentConduitMap.ContainsKey(doc.PathName))
                {
                    AllDocumentConduitMap[doc.PathName] = new FilteredElementCollector(doc).OfClass(typeof(Conduit)).ToArray();
                }
                return AllDocumentConduitMap[doc.PathName];
            }
            else
            {
                return new FilteredElementCollector(doc).OfClass(typeof(Conduit)).ToArray();
            }
        }

        /// <summary>
        /// Same as GetAllConduitForDocument, but for conduit fitting family instances, stored in
        /// the second map.
        /// </summary>
        internal static Element[] GetAllConduitFittingsForDocument(Document doc)
        {
            if (UseCachedDocumentCollections)
            {
                if (!AllDocumentConduitFittingsMap.ContainsKey(doc.PathName))
                {
                    AllDocumentConduitFittingsMap[doc.PathName] = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).ToArray();
                }
                return AllDocumentConduitFittingsMap[doc.PathName];
            }
            else
            {
                return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).ToArray();
            }
        }

        internal static Element[] GetAllConduitRunsForDocument(Document doc)
        {
            // We will not cache document conduit runs
            return new FilteredElementCollector(doc).OfClass(typeof(ConduitRun)).ToArray();
        }

        /// <summary>
        /// Collected fresh on every call. It never uses the per-path cache.
        /// </summary>
        internal static Element[] GetAllElectricalEquipmentForDocument(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ElectricalEquipment).ToArray();
        }

        /// <summary>
        /// Maps each assembly member's id to its assembly id. A member listed in more than one
        /// assembly keeps the last assembly seen.
        /// </summary>
        private static Dictionary<ElementId, ElementId> GetElementAssemblyMap(Document doc)
        {
            Dictionary<ElementId, ElementId> ret = new Dictionary<ElementId, ElementId>();
            var assemblies = new FilteredElementCollector(doc).OfClass(typeof(AssemblyInstance)).OfCategory(BuiltInCategory.OST_Assemblies).ToElements();
            foreach (var assembly in assemblies)
            {
                AssemblyInstance assemblyInstance = assembly as AssemblyInstance;
                var ids = assemblyInstance.GetMemberIds();
                foreach (var id in ids)
                {
                    ret[id] = assembly.Id;
                }
            }
            return ret;
        }

        /// <summary>
        /// True only for a valid conduit fitting family instance whose "Bend or Fitting" parameter
        /// displays exactly "Bend". The comparison is case-sensitive.
        /// </summary>
        private static bool IsBend(Element element)
        {
            if (element != null && element.IsValidObject && element is FamilyInstance && element.Category != null && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
            {
                Parameter param = ParameterHelper.LookupParameter(element, "Bend or Fitting");
                if (param != null)
                {
                    if (param.AsValueString() == "Bend")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static void AddElementsToListWithoutDuplicates(List<Element> list, IEnumerable<Element> elements)
        {
            foreach (Element element in elements)
            {
                AddElementToListWithoutDuplicates(list, element);
            }
        }

        /// <summary>
        /// Ignores a null list or element. Duplicates are detected by element Id with a linear
        /// scan.
        /// </summary>
        public static void AddElementToListWithoutDuplicates(List<Element> list, Element element)
        {
            if (list != null && element != null && !ElementListContains(list, element))
            {
                list.Add(element);
            }
        }

        /// <summary>
        /// Compares by Id, not by reference, so a different Element object for the same element
        /// counts as present.
        /// </summary>
        public static bool ElementListContains(List<Element> list, Element element)
        {
            foreach (Element e in list)
            {
                if (e.Id == element.Id)
                {
                    return true;
                }
            }
            return false;
        }

        public static void RemoveElementListFromList(List<Element> list, List<Element> elementsToRemove)
        {
            foreach (var element in elementsToRemove)
            {
                RemoveElementFromList(list, element);
            }
        }

        /// <summary>
        /// Steps the index back after each removal, so every entry with the same Id is removed, not
        /// just the first.
        /// </summary>
        public static void RemoveElementFromList(List<Element> list, Element element)
        {
            if (list != null && element != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Id == element.Id)
                    {
                        list.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
    }
}
