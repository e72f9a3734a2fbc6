namespace Calrerel.Revit.MepSystems.Settings
{
    /// <summary>
    /// Maps host systems to the project's system names. The connectable factories take it and hand it
    /// on to each connectable unchanged.
    /// </summary>
    public interface ISystemMappingManager
    {
    }
}
