/*
 * Ribbon command that shows the auto-number dialog centred on screen and, only if the user
 * confirms, runs InitiateAutoNumberConduit on the application and records an analytics event. A
 * cancelled dialog returns Cancelled with no numbering and no analytics.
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
using System.Diagnostics;

namespace Calrerel.ConduitStudio.Revit
{
	[Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
	public class AutoNumber : Autodesk.Revit.UI.IExternalCommand
	{
		internal static UIApplication revitApp;
		internal static UIDocument uiDoc;
		internal static Document rvtDoc;

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			revitApp = commandData.Application;
			uiDoc = revitApp.ActiveUIDocument;
			rvtDoc = uiDoc.Document;

			LFTRibbon.Logger.Info(LoggingCodes.LogAutoNumberStart());

			AppLogic.GetRevitUserName(rvtDoc);

			using (var frmAutoNumber = new Views.frmAutoNumber(true))
			{
				//Set the owner for a modal window.
				WindowInteropHelper windowHelper = new WindowInteropHelper(frmAutoNumber);
				// Owning the dialog by Revit's main window keeps it modal above Revit;
				// CenterScreen then places it in the middle of the screen rather than relative to
				// that owner.
				windowHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;
				frmAutoNumber.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				frmAutoNumber.ShowDialog();

				// Anything but true, including null, is treated as cancel.
				if (frmAutoNumber.DialogResult != true)
				{
					return Result.Cancelled;
				}
			}
			AutoNumberCommand.InitiateAutoNumberConduit(revitApp);
			AnalyticsController.SubmitWebAnalytics(LFTRibbon.applicationName, LoggingCodes.LogCommandStart(), LoggingCodes.LogAutoNumberEnd());

			return Result.Succeeded;

		}
	}
}
