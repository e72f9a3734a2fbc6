using Autodesk.Revit.DB;
using Calrerel.Revit.MepSystems.Settings;

namespace Calrerel.Revit.MepSystems.Model
{
    /// <summary>
    /// A duct, duct fitting or tap as a connectable.
    /// </summary>
    public class DuctConnectable : ConnectableBase
    {
        public DuctConnectable(Element element, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
            : base(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings)
        {
        }
    }
}
