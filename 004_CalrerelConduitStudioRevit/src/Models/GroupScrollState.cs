namespace Calrerel.ConduitStudio.Revit.Models
{
    /// <summary>
    /// Whether a group of the run grid was expanded, kept across refreshes by group name.
    /// </summary>
    public class GroupScrollState
    {
        public string Group { get; set; }

        public bool IsExpanded { get; set; }
    }
}
