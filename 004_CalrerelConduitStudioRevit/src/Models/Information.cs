namespace Calrerel.ConduitStudio.Revit.Models
{
    /// <summary>
    /// A row of the dock's information list. No member is read yet.
    /// </summary>
    public class Information
    {
    }
}
