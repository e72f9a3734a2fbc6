/*
 * Admits elements to a host selection by their built-in category, with one switch per category
 * fixed when the filter is built. AllowElement reads the element's category id and returns the
 * matching switch, while AllowReference refuses every reference, so picks work only on whole
 * elements.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.Revit.MepSystems.Filters
{
    /// <summary>
    /// Lets conduits, conduit fittings and, when asked, flex pipes (used as flexible conduit) through.
    /// </summary>
    public class ConduitFilter : ISelectionFilter
    {
        private readonly bool _IncludeConduits;
        private readonly bool _IncludeConduitFittings;
        private readonly bool _IncludeFlexPipe;

        public ConduitFilter(bool includeConduits, bool includeConduitFittings, bool includeFlexPipe)
        {
            _IncludeConduits = includeConduits;
            _IncludeConduitFittings = includeConduitFittings;
            _IncludeFlexPipe = includeFlexPipe;
        }

        public bool AllowElement(Element elem)
        {
            // An element with no category cannot be matched and is refused before its id is read.
            if (elem == null || elem.Category == null)
                return false;
            switch ((BuiltInCategory)elem.Category.Id.IntegerValue)
            {
                case BuiltInCategory.OST_Conduit:
                    return _IncludeConduits;
                case BuiltInCategory.OST_ConduitFitting:
                    return _IncludeConduitFittings;
                case BuiltInCategory.OST_FlexPipeCurves:
                    return _IncludeFlexPipe;
                // Every other category is refused, whatever the switches say.
                default:
                    return false;
            }
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
