/*
 * Builds cable tray connectables from Revit elements and returns only the straight two-point
 * pieces that are not taps, while branch or tap pieces are recorded in the shared branch
 * dictionary.
 */
using Autodesk.Revit.DB;
using Calrerel.Revit.MepSystems.Settings;
using System.Collections.Generic;

namespace Calrerel.Revit.MepSystems.Model
{
    public class CableTrayConnectableFactory : IConnectableFactory
    {
        public List<ConnectableBase> CreateConnectables(List<Element> elements, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
        {
            var connectables = new List<ConnectableBase>();
            foreach (var element in elements)
            {
                ConnectableBase connectable = null;
                // An element already present in either dictionary is not rebuilt; without a
                // dictionary collection, every element is built fresh.
                if (dictCollection == null || !dictCollection.ConnectableDict.ContainsKey(element.UniqueId) && !dictCollection.BranchConnectableDict.ContainsKey(element.UniqueId))
                {
                    connectable = new CableTrayConnectable(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
                    // Over two points or a tap marks a branch, e.g. a three-point tee is added
                    // here and excluded from the result.
                    if ((connectable.GetConnectionPoints().Count > 2 || connectable.IsTap) && dictCollection != null && dictCollection.BranchConnectableDict != null)
                    {
                        dictCollection.BranchConnectableDict.Add(connectable.UniqueId, connectable);
                    }
                }
                else if (dictCollection != null && dictCollection.ConnectableDict.ContainsKey(element.UniqueId))
                {
                    // An element found only in the branch dictionary leaves connectable null and
                    // is skipped.
                    connectable = dictCollection.ConnectableDict[element.UniqueId];
                }
                if (connectable != null)
                {
                    // Exactly two points and no tap qualifies as a run piece.
                    if (connectable.GetConnectionPoints().Count.Equals(2) && !connectable.IsTap)
                        connectables.Add(connectable);
                }
            }
            return connectables;
        }
    }
}
