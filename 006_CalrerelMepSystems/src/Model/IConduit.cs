namespace Calrerel.MepSystems.Model
{
    /// <summary>
    /// A connectable that carries the names of the equipment its run goes from and to.
    /// </summary>
    public interface IConduit
    {
        string From { get; }
        string To { get; }
    }
}
