namespace Calrerel.MepSystems.Model
{
    /// <summary>
    /// Point: two pieces joined end to end. Branch: a piece joined into the side of another.
    /// </summary>
    public enum ConnectionType
    {
        Point,
        Branch
    }
}
