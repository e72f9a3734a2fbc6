using Autodesk.Revit.DB;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Settings;

namespace Calrerel.Revit.MepSystems.Model
{
    /// <summary>
    /// A conduit or conduit fitting as a connectable.
    /// </summary>
    public class ConduitConnectable : ConnectableBase
    {
        /// <summary>
        /// With loadParameterValues every parameter that has a value is copied into ParameterDict by
        /// name (the first of a name wins); without it ParameterDict starts empty for the caller to fill.
        /// </summary>
        public ConduitConnectable(Element element, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings, bool loadParameterValues)
            : base(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings)
        {
            if (loadParameterValues)
            {
                foreach (Parameter parameter in element.Parameters)
                {
                    if (parameter.HasValue && !ParameterDict.ContainsKey(parameter.Definition.Name))
                    {
                        ParameterDict[parameter.Definition.Name] = parameter.GetParameterValue();
                    }
                }
            }
        }
    }
}
