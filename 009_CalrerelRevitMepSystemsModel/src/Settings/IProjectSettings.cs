namespace Calrerel.Revit.MepSystems.Settings
{
    /// <summary>
    /// The project's settings for graph tracing. The connectable factories take it and hand it on to
    /// each connectable unchanged.
    /// </summary>
    public interface IProjectSettings
    {
    }
}
