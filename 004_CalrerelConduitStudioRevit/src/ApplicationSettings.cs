/*
 * Ribbon command that loads bend offsets, shows the settings dialog modally over Revit, and on
 * confirmation registers or unregisters the parameter-update triggers according to
 * AutoSyncRunData. Cancelling returns before the trigger state is touched.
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
    public class ApplicationSettings : Autodesk.Revit.UI.IExternalCommand
    {
        internal static UIApplication revitApp;
        internal static UIDocument uiDoc;
        internal static Document rvtDoc;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            revitApp = commandData.Application;
            uiDoc = revitApp.ActiveUIDocument;
            rvtDoc = uiDoc.Document;

            LFTRibbon.Logger.Info(LoggingCodes.LogApplicationSettingsStart());

            AppLogic.GetRevitUserName(rvtDoc);
            // Runs before the dialog is built, so it happens even when the user cancels.
            UTL_Helper_v3.RunDataManager.LoadBendOffsets(revitApp);

            using (var frmAppSettings = new Views.frmAppSettings())
            {
                //Set the owner for a modal window.
                WindowInteropHelper windowHelper = new WindowInteropHelper(frmAppSettings);
                // Owning the dialog by Revit's main window keeps it modal above Revit.
                windowHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;

                frmAppSettings.ShowDialog();
                // Anything other than true, including null, counts as cancel, and returning here
                // still disposes the form through the using block.
                if (frmAppSettings.DialogResult != true)
                {
                    return Result.Cancelled;
                }
            }

            // Read after the dialog closes, so the value in effect at that point decides whether
            // triggers are registered on the active document or removed.
            if (LFTSettings.lftSettings.AutoSyncRunData)
            {
                LFTRibbon.ParameterUpdater.RegisterTriggers(rvtDoc);
            }
            else
            {
                LFTRibbon.ParameterUpdater.UnregisterTriggers();
            }

            return Result.Succeeded;



        }
    }
}
