/*
 * Ribbon command that records the application and active documents, logs a start code, looks up
 * the Revit user name, and calls ConduitSubdivision.splitMultipleToFittingAligned before
 * submitting an analytics event.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Windows;

using Calrerel.ConduitStudio.Revit.Controllers;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Calrerel.ConduitStudio.Revit.Views;
using System.Windows.Interop;

namespace Calrerel.ConduitStudio.Revit
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class SplitMultipleToFittingAligned : Autodesk.Revit.UI.IExternalCommand
    {
        /// <summary>
        /// Static fields shared by every invocation of this class; each run overwrites them.
        /// </summary>
        internal static UIApplication revitApp;
        internal static UIDocument uiDoc;
        internal static Document rvtDoc;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            revitApp = commandData.Application;
            uiDoc = revitApp.ActiveUIDocument;
            rvtDoc = uiDoc.Document;

            LFTRibbon.Logger.Info(LoggingCodes.LogSplitMultipleToFittingStart());

            AppLogic.GetRevitUserName(rvtDoc);
            Tools.ConduitSubdivision.splitMultipleToFittingAligned(revitApp);
            // Submitted only after splitMultipleToFittingAligned returns without throwing.
            AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, LoggingCodes.LogCommandStart(), LoggingCodes.LogSplitMultipleToFittingAlignedEnd());

            // No result from the split is checked before reporting Succeeded.
            return Result.Succeeded;

        }
    }
}
