using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Revit.Common
{
    /// <summary>
    /// Selects and shows elements of the active document given by unique id.
    /// </summary>
    public static class ZoomHelper
    {
        /// <summary>
        /// Ids that no longer resolve are skipped; select replaces the selection with the elements,
        /// zoom fits the active view to them.
        /// </summary>
        public static void SelectElements(UIApplication uiApplication, List<string> uniqueIds, bool select, bool zoom)
        {
            UIDocument uiDocument = uiApplication?.ActiveUIDocument;
            if (uiDocument == null || uniqueIds == null)
                return;
            List<ElementId> elementIds = uniqueIds
                .Select(uid => uiDocument.Document.GetElement(uid))
                .Where(e => e != null)
                .Select(e => e.Id)
                .ToList();
            if (select)
                uiDocument.Selection.SetElementIds(elementIds);
            if (zoom && elementIds.Count > 0)
                uiDocument.ShowElements(elementIds);
        }
    }
}
