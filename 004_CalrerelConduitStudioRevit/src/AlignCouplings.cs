/*
 * Ribbon command that stores the Revit application and active documents in static fields, logs a
 * start code, then calls rNumberFuse and submits an analytics event once it returns.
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
using System.Windows.Interop;

namespace Calrerel.ConduitStudio.Revit
{
    /// <summary>
    /// Manual mode: Revit opens no transaction, so rNumberFuse must start its own before changing
    /// the model.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class AlignCouplings : Autodesk.Revit.UI.IExternalCommand
    {
        internal static UIApplication revitApp;
        internal static UIDocument uiDoc;
        internal static Document rvtDoc;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            revitApp = commandData.Application;
            uiDoc = revitApp.ActiveUIDocument;
            rvtDoc = uiDoc.Document;

            LFTRibbon.Logger.Info(LoggingCodes.LogAlignCouplingsStart());

            AppLogic.GetRevitUserName(rvtDoc);
            Tools.ConduitSubdivision.rNumberFuse(revitApp);
            // Skipped if rNumberFuse throws, since the exception leaves Execute first.
            AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, LoggingCodes.LogCommandStart(), LoggingCodes.LogAlignCouplingsEnd());

            return Result.Succeeded;

        }
    }
}
