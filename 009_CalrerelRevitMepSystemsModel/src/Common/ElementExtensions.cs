using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Revit.Common
{
    /// <summary>
    /// Lookups on documents and elements.
    /// </summary>
    public static class ElementExtensions
    {
        /// <summary>
        /// The element's location (point or curve), or null.
        /// </summary>
        public static Location GetLocation(this Element element)
        {
            return element?.Location;
        }

        /// <summary>
        /// The document's elements of this class (types included when the class is a type class).
        /// </summary>
        public static IEnumerable<Element> GetElements(this Document document, Type elementClass)
        {
            return new FilteredElementCollector(document).OfClass(elementClass).ToElements();
        }

        /// <summary>
        /// The elements with these ids that belong to the category, a conduit run counting for the
        /// conduit category; with validOnly, ids that no longer resolve are skipped quietly instead of
        /// failing.
        /// </summary>
        public static IEnumerable<Element> GetElements(this Document document, BuiltInCategory category, List<ElementId> elementIds, bool validOnly)
        {
            foreach (ElementId id in elementIds)
            {
                Element element = document.GetElement(id);
                if (element == null || !element.IsValidObject)
                {
                    if (validOnly)
                        continue;
                    throw new ArgumentException("No element with id " + id + " in the document.", nameof(elementIds));
                }
                bool inCategory = element.Category != null && element.Category.Id.IntegerValue == (int)category;
                if (inCategory || (category == BuiltInCategory.OST_Conduit && element is ConduitRun))
                    yield return element;
            }
        }
    }
}
