/*
 * GetSystemGraphs picks start elements, asks one shared Tracer for each one's connectable, and
 * walks from it both ways through neighbouring connectables into an ordered run. Each run becomes
 * a SystemGraph with its length and bend totals. The Tracer caches connectables by UniqueId and
 * remembers the elements that got none, so each element's factory is asked only until it has
 * answered once per call. A shared set of traced ids keeps a run from being emitted again from
 * another of its elements. A failure at one start element is logged and the loop goes on.
 */
using Autodesk.Revit.DB;
using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.Model;
using Calrerel.Revit.MepSystems.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Revit.MepSystems.Model
{
    /// <summary>
    /// Traces runs of connected conduits, trays, ducts and pipes with their fittings into system
    /// graphs. A run goes from element to element through joined connectors and stops where the
    /// configured factory gives no connectable: a tee, a tap, a junction, equipment or an open end.
    /// </summary>
    public static class SystemGraphHelper
    {
        /// <summary>
        /// The runs through the given elements, or every run in the document when allIds is null.
        /// Each run starts at the end its first traced element (the anchor) points away from, and
        /// carries the sum of its pieces' lengths (feet) and bends (radians). The factories and
        /// the connectables made reuse and fill dictCollection when one is given.
        /// </summary>
        public static List<SystemGraph> GetSystemGraphs(Document document, ILogger logger, SystemGraphConfiguration configuration, IEnumerable<ElementId> allIds = null, IDictCollection dictCollection = null, ISystemMappingManager systemMappingManager = null, IFabricationPartHelper fabricationPartHelper = null, IProjectSettings projectSettings = null)
        {
            // One Tracer serves the whole call, so connectables built while tracing one run are
            // reused by later runs, and UpdateConnections sees every connectable built so far.
            var tracer = new Tracer(configuration, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
            var systemGraphs = new List<SystemGraph>();
            // Holds the UniqueIds of every piece already placed in a graph, so a run of five
            // pieces gives one graph, not five.
            var traced = new HashSet<string>();

            // With no ids, every element with a factory is sorted by integer id, so the output
            // order repeats from call to call. With ids, they keep their given order and ids the
            // document does not resolve are dropped, but elements without a factory are left in
            // and fall out at the null check below.
            IEnumerable<Element> startElements = allIds == null
                ? new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements().Where(e => tracer.HasFactory(e)).OrderBy(e => e.Id.IntegerValue).ToList()
                : allIds.Select(id => document.GetElement(id)).Where(e => e != null).ToList();

            foreach (Element element in startElements)
            {
                try
                {
                    if (traced.Contains(element.UniqueId))
                        continue;
                    ConnectableBase anchor = tracer.GetConnectable(element);
                    // Null when no factory applies or the factory gave nothing, such as a tee or
                    // tap; such elements only ever end runs and never start one.
                    if (anchor == null)
                        continue;

                    // Ordered from the far start-side end, through the anchor, to the far end-side
                    // piece.
                    List<ConnectableBase> run = tracer.TraceRun(anchor);
                    var systemGraph = new SystemGraph { SystemNode = new SystemNode(anchor) };
                    foreach (ConnectableBase connectable in run)
                    {
                        traced.Add(connectable.UniqueId);
                        // Gets the tracer's whole cache, including connectables from runs traced
                        // earlier in this call.
                        connectable.UpdateConnections(tracer.Connectables);
                        systemGraph.Connectables.Add(connectable);
                        // Example: pieces of 10, 4.5 and 10 ft with bends 0, π/2 and 0 give a
                        // TotalLength of 24.5 and a TotalBendAngle of π/2.
                        systemGraph.TotalLength += connectable.Length;
                        systemGraph.TotalBendAngle += connectable.BendAngle;
                    }
                    systemGraphs.Add(systemGraph);
                }
                catch (Exception ex)
                {
                    logger?.Error(ex, "Error tracing the system graph of element " + element.Id);
                }
            }
            logger?.InfoFormat("Traced {0} system graphs", systemGraphs.Count);
            return systemGraphs;
        }

        /// <summary>
        /// Builds each element's connectable once, with the factory for its category.
        /// </summary>
        private class Tracer
        {
            private readonly SystemGraphConfiguration _Configuration;
            private readonly IDictCollection _DictCollection;
            private readonly ISystemMappingManager _SystemMappingManager;
            private readonly IFabricationPartHelper _FabricationPartHelper;
            private readonly IProjectSettings _ProjectSettings;
            /// <summary>
            /// UniqueIds whose factory gave no connectable; a tee touched by three runs is sent to
            /// its factory once, not three times.
            /// </summary>
            private readonly HashSet<string> _Rejected = new HashSet<string>();

            public Tracer(SystemGraphConfiguration configuration, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
            {
                _Configuration = configuration;
                _DictCollection = dictCollection;
                _SystemMappingManager = systemMappingManager;
                _FabricationPartHelper = fabricationPartHelper;
                _ProjectSettings = projectSettings;
            }

            /// <summary>
            /// Every connectable this tracer has built, by UniqueId; it grows as GetNeighbours
            /// reaches new elements, including ones outside the start list.
            /// </summary>
            public Dictionary<string, ConnectableBase> Connectables { get; } = new Dictionary<string, ConnectableBase>();

            public bool HasFactory(Element element)
            {
                // A conduit counts as traceable also when only the wire-works factory is
                // configured.
                return GetFactory(element) != null || (IsConduit(element) && _Configuration.WireWorksConduitConnectableFactory != null);
            }

            /// <summary>
            /// The element's straight-piece connectable, or null when its factory returns none.
            /// </summary>
            public ConnectableBase GetConnectable(Element element)
            {
                ConnectableBase connectable;
                if (Connectables.TryGetValue(element.UniqueId, out connectable))
                    return connectable;
                if (_Rejected.Contains(element.UniqueId))
                    return null;

                List<ConnectableBase> created = null;
                var elements = new List<Element> { element };
                // For conduits and conduit fittings the wire-works factory, when set, takes
                // precedence over ConduitConnectableFactory; it takes only the element list, not
                // the dictionaries or settings.
                if (IsConduit(element) && _Configuration.WireWorksConduitConnectableFactory != null)
                {
                    created = _Configuration.WireWorksConduitConnectableFactory.CreateConnectables(elements);
                }
                else
                {
                    IConnectableFactory factory = GetFactory(element);
                    if (factory != null)
                        created = factory.CreateConnectables(elements, _DictCollection, _SystemMappingManager, _FabricationPartHelper, _ProjectSettings);
                }

                // Only the first connectable returned is used; a null or empty result counts as a
                // rejection.
                connectable = created?.FirstOrDefault();
                if (connectable == null)
                {
                    _Rejected.Add(element.UniqueId);
                    return null;
                }
                Connectables[element.UniqueId] = connectable;
                // An entry already in the shared dictionary is kept, even though this tracer goes
                // on using the one it just built.
                if (_DictCollection != null && _DictCollection.ConnectableDict != null && !_DictCollection.ConnectableDict.ContainsKey(element.UniqueId))
                    _DictCollection.ConnectableDict.Add(element.UniqueId, connectable);
                return connectable;
            }

            /// <summary>
            /// The run through the anchor: back from the side of its start point, the anchor, then on
            /// from the side of its end point. A closed loop is walked once round.
            /// </summary>
            public List<ConnectableBase> TraceRun(ConnectableBase anchor)
            {
                var inRun = new HashSet<ConnectableBase> { anchor };
                List<ConnectableBase> neighbours = GetNeighbours(anchor);
                // Example: if neighbours [A, B] meet the anchor at its end and at its start, then
                // startSide is B and endSide is A. With only A at the end, startSide is null and
                // endSide is A.
                ConnectableBase startSide = neighbours.FirstOrDefault(n => IsOnStartSide(anchor, n));
                ConnectableBase endSide = neighbours.FirstOrDefault(n => n != startSide);

                // Pieces walked here are marked in inRun first. In a closed loop this walk goes
                // all the way round to the end-side neighbour, and the second walk then stops at
                // once.
                List<ConnectableBase> before = Walk(anchor, startSide, inRun);
                List<ConnectableBase> after = Walk(anchor, endSide, inRun);
                // Reversed so the pieces read from the far start end toward the anchor.
                before.Reverse();
                before.Add(anchor);
                before.AddRange(after);
                return before;
            }

            private List<ConnectableBase> Walk(ConnectableBase from, ConnectableBase first, HashSet<ConnectableBase> inRun)
            {
                var result = new List<ConnectableBase>();
                ConnectableBase previous = from;
                ConnectableBase current = first;
                // Stops at an open end, at a neighbour with no connectable, or at a piece already
                // in the run.
                while (current != null && !inRun.Contains(current))
                {
                    inRun.Add(current);
                    result.Add(current);
                    // Only the first neighbour that is neither the piece just left nor already in
                    // the run is followed.
                    ConnectableBase next = GetNeighbours(current).FirstOrDefault(n => n != previous && !inRun.Contains(n));
                    previous = current;
                    current = next;
                }
                return result;
            }

            private List<ConnectableBase> GetNeighbours(ConnectableBase connectable)
            {
                var result = new List<ConnectableBase>();
                foreach (Element element in connectable.GetConnectedElements())
                {
                    // Neighbours are built and cached on demand, which is how tracing reaches
                    // elements beyond the start list.
                    ConnectableBase neighbour = GetConnectable(element);
                    // Connectables are cached per element, so an element reached twice yields the
                    // same object and is counted once.
                    if (neighbour != null && !result.Contains(neighbour))
                        result.Add(neighbour);
                }
                return result;
            }

            private static bool IsOnStartSide(ConnectableBase connectable, ConnectableBase neighbour)
            {
                XYZ point = connectable.GetConnectionPointTo(neighbour);
                // Without a connection point or a start point, the neighbour is treated as being
                // on the end side.
                if (point == null || connectable.ConnectionStartPoint == null)
                    return false;
                // A point at equal distance from both ends counts as the start side.
                return point.DistanceTo(connectable.ConnectionStartPoint) <= point.DistanceTo(connectable.ConnectionEndPoint);
            }

            private IConnectableFactory GetFactory(Element element)
            {
                // An element with no category has no factory and is never traced.
                if (element.Category == null)
                    return null;
                // Fittings and flex pieces go to the same factory as their straight kind; any
                // category not listed gives null.
                switch ((BuiltInCategory)element.Category.Id.IntegerValue)
                {
                    case BuiltInCategory.OST_Conduit:
                    case BuiltInCategory.OST_ConduitFitting:
                        return _Configuration.ConduitConnectableFactory;
                    case BuiltInCategory.OST_CableTray:
                    case BuiltInCategory.OST_CableTrayFitting:
                        return _Configuration.CableTrayConnectableFactory;
                    case BuiltInCategory.OST_DuctCurves:
                    case BuiltInCategory.OST_DuctFitting:
                    case BuiltInCategory.OST_FlexDuctCurves:
                        return _Configuration.DuctConnectableFactory;
                    case BuiltInCategory.OST_PipeCurves:
                    case BuiltInCategory.OST_PipeFitting:
                    case BuiltInCategory.OST_FlexPipeCurves:
                        return _Configuration.PipeConnectableFactory;
                    default:
                        return null;
                }
            }

            private static bool IsConduit(Element element)
            {
                // Both conduit and conduit fitting categories count, so fittings also go to the
                // wire-works factory.
                return element.Category != null
                    && (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Conduit || element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting);
            }
        }
    }
}
