using Autodesk.Revit.DB;
using Calrerel.Revit.MepSystems.Settings;
using System.Collections.Generic;

namespace Calrerel.Revit.MepSystems.Model
{
    /// <summary>
    /// Turns host elements of one kind (cable tray, conduit, duct, pipe) into connectables. Only
    /// straight two-ended pieces are returned; branches and taps go to the branch dictionary.
    /// </summary>
    public interface IConnectableFactory
    {
        List<ConnectableBase> CreateConnectables(List<Element> elements, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings);
    }
}
