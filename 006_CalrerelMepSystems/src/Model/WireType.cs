namespace Calrerel.MepSystems.Model
{
    /// <summary>
    /// Role of a conductor in a run. The names are stored as text in element parameters, and
    /// Wire (0) is what a value without a role gets.
    /// </summary>
    public enum WireType
    {
        Wire,
        Load,
        Phase,
        Neutral,
        Ground
    }
}
