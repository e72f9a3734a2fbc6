namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Reflection helpers.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// The value of the named public property, or null when the object has no such property.
        /// </summary>
        internal static object GetProperty(object item, string propertyName)
        {
            return item?.GetType().GetProperty(propertyName)?.GetValue(item, null);
        }
    }
}
