using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;

namespace Calrerel.ConduitStudio.Revit
{
    /// <summary>
    /// starts the LFTDock. to Show the stuff.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ShowDockableWindow : IExternalCommand
    {
        /// <summary>
        /// Updates the various fields to show the dockable window.
        /// </summary>
        internal static UIApplication currUiApp;
        internal static UIDocument currUidoc;
        internal static Document currDoc;

        
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // These statics are overwritten every time the command runs, so they hold the
            // application and document from the latest run.
            currUiApp = commandData.Application;
            currUidoc = currUiApp.ActiveUIDocument;
            currDoc = currUidoc.Document;

            // Uses the same GUID string that OnPaneChange compares against to detect this pane.
            DockablePaneId lFT_DockablePaneId = new DockablePaneId(new Guid(Strings.CLSID_frmLFTDock));
            commandData.Application.GetDockablePane(lFT_DockablePaneId).Show();
            return Result.Succeeded;
        }
    }
}
