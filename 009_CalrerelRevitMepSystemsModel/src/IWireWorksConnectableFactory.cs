using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Calrerel.Revit.MepSystems.Model
{
    /// <summary>
    /// Turns conduits and conduit fittings into the wiring connectables of the pull calculation and
    /// the schematic; elements it returns nothing for split the traced runs.
    /// </summary>
    public interface IWireWorksConnectableFactory
    {
        List<ConnectableBase> CreateConnectables(List<Element> elements);
    }
}
