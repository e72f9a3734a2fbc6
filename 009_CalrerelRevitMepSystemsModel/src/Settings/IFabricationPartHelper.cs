namespace Calrerel.Revit.MepSystems.Settings
{
    /// <summary>
    /// Reads fabrication parts for the connectables. The connectable factories take it and hand it on
    /// to each connectable unchanged.
    /// </summary>
    public interface IFabricationPartHelper
    {
    }
}
