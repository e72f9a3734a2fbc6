using Autodesk.Revit.UI;

namespace Calrerel.ConduitStudio.Revit.Lft
{
    /// <summary>
    /// State kept by the split commands between runs.
    /// </summary>
    internal static class ConduitManager
    {
        /// <summary>
        /// Clears what an earlier split left behind: the touched ids, start points and the
        /// length budgets that breakConduit carries from call to call.
        /// </summary>
        internal static void MarkConduitsForDeletion(UIApplication uiApp, UIDocument uiDoc)
        {
            Tools.ConduitSubdivision.touchedIds.Clear();
            Tools.ConduitSubdivision.startPoints.Clear();
            Tools.ConduitSubdivision.remainingLength = 0.0;
            Tools.ConduitSubdivision.reducedMaxLength = 0.0;
            Tools.ConduitSubdivision.lengthOffset = 0.0;
        }
    }
}
