using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.Settings;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Opens the Setup dialog for the active document; after OK the wire databases are read again
    /// from the new Setup.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSetup : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (commandData.Application.ActiveUIDocument == null)
            {
                return Result.Cancelled;
            }

            var setupDialog = new SetupDialog(commandData.Application.ActiveUIDocument.Document);
            WindowOwnerHelper.SetOwnerToApplicationWindow(setupDialog);
            setupDialog.ShowDialog();

            if (setupDialog.ClickedOK)
            {
                ElectricalApplication.LoadWireDatabases();
            }

            return Result.Succeeded;
        }
    }
}
