namespace Calrerel.MepSystems.Electrical.System
{
    /// <summary>
    /// Where a piece of equipment stands, as names.
    /// </summary>
    public class EquipmentLocation
    {
        public string Level { get; set; }

        public string Zone { get; set; }

        public string Room { get; set; }
    }
}
