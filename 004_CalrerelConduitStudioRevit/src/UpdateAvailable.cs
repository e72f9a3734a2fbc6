using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;

namespace Calrerel.ConduitStudio.Revit
{
    /// <summary>
    /// opens the most recent link in a web browser.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class UpdateAvailable : IExternalCommand
    {
        /// <summary>
        /// Updates the various fields to show the dockable window.
        /// </summary>
        internal static UIApplication currUiApp;
        internal static UIDocument currUidoc;
        internal static Document currDoc;

    
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The statics are refreshed on each run, the same way as in ShowDockableWindow.
            currUiApp = commandData.Application;
            currUidoc = currUiApp.ActiveUIDocument;
            currDoc = currUidoc.Document;
            // Process.Start passes the string to the Windows shell, which opens it with its
            // default handler. Any failure throws out of Execute.
            System.Diagnostics.Process.Start(Strings.Updater_2810);
            return Result.Succeeded;
        }
    }
}
