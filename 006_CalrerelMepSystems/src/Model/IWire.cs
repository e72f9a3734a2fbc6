namespace Calrerel.MepSystems.Model
{
    /// <summary>
    /// A conductor kind pulled in a run: its wire database identity and how many of it.
    /// </summary>
    public interface IWire
    {
        string Database { get; set; }
        string Gauge { get; set; }
        string Insulation { get; set; }
        string Material { get; set; }
        string ID { get; }
        int Quantity { get; }
        double ReelTension { get; }
        WireType WireType { get; }
    }
}
