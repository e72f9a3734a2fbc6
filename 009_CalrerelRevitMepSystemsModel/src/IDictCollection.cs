using System.Collections.Generic;

namespace Calrerel.Revit.MepSystems.Model
{
    /// <summary>
    /// The connectables built so far, by element unique id: straight pieces and branch pieces (tees,
    /// crosses, taps) apart, so a later pass reuses them instead of building them again.
    /// </summary>
    public interface IDictCollection
    {
        Dictionary<string, ConnectableBase> ConnectableDict { get; }
        Dictionary<string, ConnectableBase> BranchConnectableDict { get; }
    }
}
