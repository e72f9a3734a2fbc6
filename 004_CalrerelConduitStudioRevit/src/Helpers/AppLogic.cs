using Autodesk.Revit.DB;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Application-level helpers shared by the ribbon commands.
    /// </summary>
    internal static class AppLogic
    {
        /// <summary>
        /// The name of the user signed in to Revit.
        /// </summary>
        internal static string GetRevitUserName(Document document)
        {
            return document.Application.Username;
        }
    }
}
