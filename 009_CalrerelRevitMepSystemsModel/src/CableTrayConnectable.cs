using Autodesk.Revit.DB;
using Calrerel.Revit.MepSystems.Settings;

namespace Calrerel.Revit.MepSystems.Model
{
    /// <summary>
    /// A cable tray or cable tray fitting as a connectable.
    /// </summary>
    public class CableTrayConnectable : ConnectableBase
    {
        public CableTrayConnectable(Element element, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
            : base(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings)
        {
        }
    }
}
