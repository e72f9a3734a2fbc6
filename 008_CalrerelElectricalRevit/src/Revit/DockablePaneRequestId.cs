/*
 * Identifies the kinds of request sent to a dockable pane. None through SpaceParallelConduits take
 * the values 0 to 11 by position.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace Calrerel.Electrical.Revit.Revit
{
    public enum DockablePaneRequestId
    {
        None,
        SchematicLoadFeederSchedule,
        SchematicPlaceElement,
        SchematicPropertyChanged,
        SchematicSelectElement,
        SchematicZoomElement,
        PullCalculatorExecute,
        PullCalculatorSelectRun,
        PullCalculatorZoomRun,
        SchematicExportConduitLength,
        MultiTrimConduitsToCorner,
        SpaceParallelConduits,
        /// <summary>
        /// Values 12 and 13 are skipped. Adding a member above this line would renumber the ones
        /// before it.
        /// </summary>
        ConnectOffset = 14,
        ConnectKick = 15,
        PlaceVerticalConduit = 16,
        DrawParallelConduits = 17,
        DrawKicks = 18,
        DrawOffsets = 19,
        ExportPanelSchedules=20
        
    }
}
