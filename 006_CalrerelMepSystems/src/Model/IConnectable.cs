namespace Calrerel.MepSystems.Model
{
    /// <summary>
    /// One piece of a traced system (a conduit, fitting, tray, ...), known by the unique id of the
    /// element it stands for.
    /// </summary>
    public interface IConnectable
    {
        string UniqueId { get; }
    }
}
