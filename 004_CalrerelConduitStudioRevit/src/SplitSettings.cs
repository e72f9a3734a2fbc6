/*
 * Ribbon command that logs a start code, looks up the Revit user name and shows the split settings
 * dialog modally over Revit. The result mirrors the dialog: Cancelled unless it closes with
 * DialogResult true, otherwise Succeeded; no analytics event is sent.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Calrerel.ConduitStudio.Revit.Controllers;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Calrerel.ConduitStudio.Revit.Views;
using NLog;
using System.Diagnostics;
using System.Windows.Interop;

namespace Calrerel.ConduitStudio.Revit
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class SplitSettings : Autodesk.Revit.UI.IExternalCommand
    {
        internal static UIApplication revitApp;
        internal static UIDocument uiDoc;
        internal static Document rvtDoc;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            revitApp = commandData.Application;
            uiDoc = revitApp.ActiveUIDocument;
            rvtDoc = uiDoc.Document;

            LFTRibbon.Logger.Info(LoggingCodes.LogSplitSettingsStart());

            AppLogic.GetRevitUserName(rvtDoc);

            using (var frmSplitSettings = new Views.frmSplitSettings())
            {
                //Set the owner for a modal window.
                WindowInteropHelper windowHelper = new WindowInteropHelper(frmSplitSettings);
                // Owning the dialog by Revit's main window keeps it in front of Revit while it is
                // open.
                windowHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;

                frmSplitSettings.ShowDialog();
                // Anything but true, including null, counts as cancel; the return still disposes
                // the form via the using block.
                if (frmSplitSettings.DialogResult != true)
                {
                    return Result.Cancelled;
                }
            }

            return Result.Succeeded;

        }
    }
}
