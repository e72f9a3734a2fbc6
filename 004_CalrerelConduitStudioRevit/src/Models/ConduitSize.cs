namespace Calrerel.ConduitStudio.Revit.Models
{
    /// <summary>
    /// A conduit type and one of its sizes. NominalDiameter is in feet; Size is its display text.
    /// </summary>
    public class ConduitSize
    {
        public string ConduitType { get; set; } = string.Empty;

        public double NominalDiameter { get; set; }

        public string Size { get; set; } = string.Empty;
    }
}
