/*
 * Turns Revit elements into conduit connectables and returns only the straight runs, meaning those
 * with exactly two connection points that are not taps. Elements already in ConnectableDict are
 * reused, and unseen elements are built new. New branch-like ones (more than two points, or a tap)
 * go into BranchConnectableDict and are left out of the result.
 */
using Autodesk.Revit.DB;
using Calrerel.Revit.MepSystems.Settings;
using System.Collections.Generic;

namespace Calrerel.Revit.MepSystems.Model
{
    public class ConduitConnectableFactory : IConnectableFactory
    {
        public List<ConnectableBase> CreateConnectables(List<Element> elements, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
        {
            var result = new List<ConnectableBase>();
            foreach (var element in elements)
            {
                ConnectableBase connectable = null;
                // With a null dictCollection every element is built fresh; an element found only
                // in BranchConnectableDict matches neither branch, stays null and is skipped.
                if (dictCollection == null || (!dictCollection.ConnectableDict.ContainsKey(element.UniqueId) && !dictCollection.BranchConnectableDict.ContainsKey(element.UniqueId)))
                {
                    connectable = new ConduitConnectable(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings, true);
                    if((connectable.GetConnectionPoints().Count > 2 || connectable.IsTap) && (dictCollection != null && dictCollection.BranchConnectableDict != null))
                    {
                        dictCollection.BranchConnectableDict.Add(connectable.UniqueId, connectable);
                    }                    
                }
                else if (dictCollection != null && dictCollection.ConnectableDict.ContainsKey(element.UniqueId))
                {
                    connectable = dictCollection.ConnectableDict[element.UniqueId];
                }

                if (connectable != null)
                {
                    // A tee with three points, or any tap, is left out here even when it came from
                    // ConnectableDict.
                    if (connectable.GetConnectionPoints().Count.Equals(2) && !connectable.IsTap)
                    {
                        result.Add(connectable);
                    }
                }
            }
            return result;
        }
    }
}
