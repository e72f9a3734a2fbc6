/*
 * Builds the list of two-ended, non-tap duct connectables for a set of elements. It reuses entries
 * already cached in the dictionary collection and registers newly built branch-like ones (more
 * than two connection points, or taps) in its branch dictionary. Elements found only in the branch
 * dictionary, and any branch-like result, are left out of the returned list.
 */
using Autodesk.Revit.DB;
using Calrerel.Revit.MepSystems.Settings;
using System.Collections.Generic;

namespace Calrerel.Revit.MepSystems.Model
{
    public class DuctConnectableFactory : IConnectableFactory
    {
        public List<ConnectableBase> CreateConnectables(List<Element> elements, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
        {
            List<ConnectableBase> conns = new List<ConnectableBase>();

            foreach (Element element in elements)
            {
                ConnectableBase conn = null;

                // This reads as "null collection OR in neither dictionary", so a null collection
                // always builds a fresh connectable.
                if (dictCollection == null || !dictCollection.ConnectableDict.ContainsKey(element.UniqueId) && !dictCollection.BranchConnectableDict.ContainsKey(element.UniqueId))
                {
                    conn = new DuctConnectable(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
                    if (conn.GetConnectionPoints().Count > 2 || conn.IsTap)
                    {
                        if (dictCollection != null && dictCollection.BranchConnectableDict != null)
                            dictCollection.BranchConnectableDict.Add(conn.UniqueId, conn);
                    }
                }
                else if (dictCollection != null && dictCollection.ConnectableDict.ContainsKey(element.UniqueId))
                {
                    conn = dictCollection.ConnectableDict[element.UniqueId];
                }
                
                // Only exactly two connection points and not a tap passes; for example, a
                // three-point tee is registered above but dropped here.
                if (conn != null && conn.GetConnectionPoints().Count.Equals(2) && !conn.IsTap)
                {
                    conns.Add(conn);
                }
            }

            return conns;
        }
    }
}
