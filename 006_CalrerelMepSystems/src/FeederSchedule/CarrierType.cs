namespace Calrerel.MepSystems.FeederSchedule
{
    /// <summary>
    /// What carries a feeder's wires.
    /// </summary>
    public enum CarrierType
    {
        Conduit,
        FlexConduit
    }
}
