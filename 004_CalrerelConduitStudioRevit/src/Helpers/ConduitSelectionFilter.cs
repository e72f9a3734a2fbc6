/*
 * Two Revit selection filters limit interactive picking. One admits conduits and any conduit
 * fitting. The other admits only conduit fittings whose part type, read through
 * Tools.ConduitTools.GetPartType, is 13. Both refuse every reference, so a pick takes whole
 * elements and never faces or edges.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Lets the user pick conduits and conduit fittings only.
    /// </summary>
    internal class ConduitSelectionFilter : ISelectionFilter
    {
        private readonly Document m_Document;

        internal ConduitSelectionFilter(Document document)
        {
            m_Document = document;
        }

        public bool AllowElement(Element elem)
        {
            // A null element, or one without a category, fails the fitting test through the
            // null-conditional check instead of throwing; a conduit passes by its type alone.
            return elem is Conduit
                || (elem?.Category != null && elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }

    /// <summary>
    /// Lets the user pick couplings only: conduit fittings of part type 13.
    /// </summary>
    internal class CouplingSelectionFilter : ISelectionFilter
    {
        private readonly Document m_Document;

        internal CouplingSelectionFilter(Document document)
        {
            m_Document = document;
        }

        public bool AllowElement(Element elem)
        {
            // The category test comes first, so GetPartType is only reached for conduit fittings.
            return elem?.Category != null
                && elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting
                && Tools.ConduitTools.GetPartType(elem) == 13;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
