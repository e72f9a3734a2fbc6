using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.Electrical.Revit.Helpers
{
    /// <summary>
    /// Lets only conduits be picked.
    /// </summary>
    public class ConduitSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            return element is Conduit;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            // Only whole elements can be picked, never a face, edge or point of one.
            return false;
        }
    }
}
