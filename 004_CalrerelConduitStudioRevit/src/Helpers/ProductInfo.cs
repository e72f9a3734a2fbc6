namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Product folder name under the common folder.
    /// </summary>
    internal static class ProductInfo
    {
        internal const string Name = "Conduit Studio";
    }
}
