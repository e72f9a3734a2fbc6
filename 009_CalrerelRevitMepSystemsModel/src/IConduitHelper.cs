namespace Calrerel.Revit.MepSystems.Model
{
    /// <summary>
    /// The add-in's conduit helper as handed to its connectable factory.
    /// </summary>
    public interface IConduitHelper
    {
    }
}
