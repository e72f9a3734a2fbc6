namespace Calrerel.ConduitStudio.Revit.Models
{
    /// <summary>
    /// One Data Manager column: the parameter it reads and how the column is used.
    /// </summary>
    public class DataParameter
    {
        public string dataParameter { get; set; } = string.Empty;

        public string columnHeader { get; set; } = string.Empty;

        public bool identifier { get; set; }

        public bool key { get; set; }

        public bool hide { get; set; }

        public bool updateable { get; set; }
    }
}
