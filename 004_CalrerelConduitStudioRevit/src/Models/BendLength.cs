namespace Calrerel.ConduitStudio.Revit.Models
{
    /// <summary>
    /// Name of a fitting parameter that holds a bend's straight length.
    /// </summary>
    public class BendLength
    {
        public string bendLength { get; set; } = string.Empty;
    }
}
