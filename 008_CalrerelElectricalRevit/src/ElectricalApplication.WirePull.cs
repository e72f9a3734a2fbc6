using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.DocumentManager;
using Calrerel.Electrical.Revit.WirePull;

namespace Calrerel.Electrical.Revit
{
    /// <summary>
    /// The wire pull pane and the automatic pull calculations.
    /// </summary>
    public partial class ElectricalApplication
    {
        /// <summary>
        /// The single wire pull pane; assigned before the pane first renders, because its image
        /// converter reads this field's assembly. Held by its pane interface: a field of a window
        /// type would make this class unloadable where WPF is missing.
        /// </summary>
        public static IDockablePaneProvider _DockablePullCalculator;

        static partial void RegisterWirePullPane(UIControlledApplication application)
        {
            var pullCalculatorDialog = new PullCalculatorDialog(_ExternalEvent, _DockablePaneRequestHandler, _SelectionChangedWatcher);
            _DockablePullCalculator = pullCalculatorDialog;
            application.RegisterDockablePane(new DockablePaneId(PullCalculatorDialog.DockablePullCalculatorDialogGuid), "Wire Pull", pullCalculatorDialog);
        }

        /// <summary>
        /// Shows the first selected element's run in the pull results.
        /// </summary>
        static partial void FindSelectionInPullResults(Document document, List<ElementId> selectedIds)
        {
            if (_DockablePullCalculator is PullCalculatorDialog pullCalculatorDialog && selectedIds.Count > 0)
            {
                pullCalculatorDialog.FindRevitElementInResults(document.GetElement(selectedIds[0]));
            }
        }

        static partial void UpdatePullCalculations(DocumentData documentData)
        {
            if (documentData.PullCalculator != null)
            {
                documentData.PullCalculator.UpdateProjectFromRevitModel(null, false);
            }
        }
    }
}
