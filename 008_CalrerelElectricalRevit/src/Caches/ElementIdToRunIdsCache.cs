/*
 * Maps element ids to the conduit run ids each element belongs to, and gathers the conduits and
 * conduit fittings that lie on a given set of runs. GetConduitRunIds works out a run list once per
 * element id and keeps it in a static dictionary until Clear is called.
 * CollectConduitAndFittingsByRunId calls it for every conduit fitting in the document. A cached
 * list therefore shows the model as it was at the first lookup for that id.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Electrical.Revit.Caches
{
    public static class ElementIdToRunIdsCache
    {
        /// <summary>
        /// Keyed by element id. Each entry stays until Clear, even if the element is deleted or
        /// reconnected later.
        /// </summary>
        private static readonly Dictionary<ElementId, List<ElementId>> elementIdToRunIdsMap = new Dictionary<ElementId, List<ElementId>>();

        public static void Clear()
        {
            elementIdToRunIdsMap.Clear();
        }

        /// <summary>
        /// For each valid run, adds the conduits whose RunId equals the run's id, and the fittings
        /// whose run list contains it. Null and invalid runs are skipped. Conduits are appended
        /// without a duplicate check. Fittings go through the no-duplicates helper, so a fitting
        /// joining runs A and B, with both in the list, is added once.
        /// </summary>
        public static void CollectConduitAndFittingsByRunId(Document doc, List<Element> conduitRunList, out List<Element> conduitList, out List<Element> conduitFittingList)
        {
            conduitList = new List<Element>();
            conduitFittingList = new List<Element>();
            var conduits = new FilteredElementCollector(doc).OfClass(typeof(Conduit));
            var fittings = new FilteredElementCollector(doc)
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_ConduitFitting);

            foreach (var conduitRun in conduitRunList)
            {
                if (conduitRun == null || !conduitRun.IsValidObject)
                {
                    continue;
                }
                
                // The cast cannot fail because the collector was filtered with
                // OfClass(typeof(Conduit)). The collector is enumerated again for each run.
                conduitList.AddRange(conduits.Where(x => ((Conduit) x).RunId == conduitRun.Id));

                foreach (var fitting in fittings.Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(conduitRun.Id)))
                {
                    ConduitHelper.AddElementToListWithoutDuplicates(conduitFittingList, fitting);
                }
            }
        }

        /// <summary>
        /// Returns the cached list when there is one. Otherwise the branch is chosen by type. A
        /// ConduitRun maps to its own id. A Conduit maps to its RunId, or to nothing when that id
        /// is invalid. A conduit fitting maps to the distinct run ids of all conduits connected to
        /// any of its connectors. Other types and null return a new empty list and are not cached.
        /// Exceptions are logged and also give an empty list.
        /// </summary>
        public static List<ElementId> GetConduitRunIds(Element element)
        {
            try
            {
                if(element != null)
                {
                    if (elementIdToRunIdsMap.ContainsKey(element.Id))
                        return elementIdToRunIdsMap[element.Id];

                    if (element is ConduitRun)
                    {
                        var runId = (element as ConduitRun).Id;
                        var runIds = new List<ElementId> { runId };
                        elementIdToRunIdsMap[element.Id] = runIds;

                        return runIds;
                    }
                    else if (element is Conduit)
                    {
                        var runId = (element as Conduit).RunId;

                        // Set Empty List in the Dict to Cache Empty Values
                        elementIdToRunIdsMap[element.Id] = new List<ElementId>();
                        //Check for runid existing 
                        if (runId != ElementId.InvalidElementId)
                        {
                            var runIds = new List<ElementId> { runId };
                            elementIdToRunIdsMap[element.Id] = runIds;

                            return runIds;
                        }
                    }
                    else if (element is FamilyInstance)
                    {
                        var runIds = new List<ElementId>();
                        // The list is stored before it is filled, so the cache holds this same
                        // object and receives the ids added below. A family instance that is not a
                        // conduit fitting caches an empty list.
                        elementIdToRunIdsMap[element.Id] = runIds;

                        if (element.Category != null
                            && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting
                            && (element as FamilyInstance).MEPModel != null
                            && (element as FamilyInstance).MEPModel.ConnectorManager != null)
                        {
                            foreach (Connector connector in (element as FamilyInstance).MEPModel.ConnectorManager.Connectors)
                            {
                                foreach (Connector connected in connector.AllRefs)
                                {
                                    if (connected.Owner is Conduit)
                                    {
                                        var runId = (connected.Owner as Conduit).RunId;

                                        // Skips conduits with no run and avoids duplicates when
                                        // two connectors lead to the same run.
                                        if (runId != ElementId.InvalidElementId && !runIds.Contains(runId))
                                            runIds.Add(runId);
                                    }
                                }
                            }
                        }

                        return runIds;
                    }
                }
            }
            catch (Exception exc)
            {
                //Some API calls cause a fatal exception when called on items outside of the model, so we have to catch it.
                LogManager.Logger.Error(exc, "Exception in CommandConduitRunCleanup.GetConduitRunIds()");
            }

            return new List<ElementId>();
        }
    }
}
