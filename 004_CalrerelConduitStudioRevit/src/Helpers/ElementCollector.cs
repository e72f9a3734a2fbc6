using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Collects model elements of one class and category.
    /// </summary>
    internal static class ElementCollector
    {
        /// <summary>
        /// Elements visible in the view, or in the whole model when viewId is InvalidElementId.
        /// Element types are left out.
        /// </summary>
        internal static IEnumerable<Element> Collect(Document document, Type type, BuiltInCategory category, ElementId viewId)
        {
            FilteredElementCollector collector = viewId == null || viewId == ElementId.InvalidElementId
                ? new FilteredElementCollector(document)
                : new FilteredElementCollector(document, viewId);
            return collector.OfClass(type).OfCategory(category).WhereElementIsNotElementType();
        }
    }
}
