using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.WirePull;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Selects and zooms to the run or part picked in the pull results (posted by the pane).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandPullCalculatorZoomRun : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            PullCalculatorDialog pullCalculatorDialog = ElectricalApplication._DockablePullCalculator as PullCalculatorDialog;
            if (pullCalculatorDialog != null)
            {
                pullCalculatorDialog.RequestZoomRun(commandData.Application);
            }
            return Result.Succeeded;
        }
    }
}
