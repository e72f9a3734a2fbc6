/*
 * Opens the in-wall device dialog for the active document with the Revit application window as its
 * owner, and reports success however the dialog is closed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.InWallDevice;

namespace Calrerel.Electrical.Revit.Commands
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Throwaway)]
    public class CommandCreateAndLoadDeviceType : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            InWallDeviceDialog inWallDeviceDialog = new InWallDeviceDialog(commandData.Application.ActiveUIDocument.Document);
            WindowOwnerHelper.SetOwnerToApplicationWindow(inWallDeviceDialog);
            inWallDeviceDialog.ShowDialog();

            // The result does not depend on how the dialog closed.
            return Result.Succeeded;
        }
    }
}
