using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace UTL_Helper_v3
{
    internal partial class RunDataManager
    {
        /// <summary>
        /// Name of the first assembly that holds one of the elements, or empty when none is in
        /// an assembly.
        /// </summary>
        internal static string GetAssemblyName(Document document, List<ElementId> elementIds)
        {
            foreach (ElementId elementId in elementIds)
            {
                Element element = document.GetElement(elementId);
                if (element != null && element.AssemblyInstanceId != ElementId.InvalidElementId)
                {
                    Element assembly = document.GetElement(element.AssemblyInstanceId);
                    if (assembly != null)
                    {
                        return assembly.Name;
                    }
                }
            }
            return string.Empty;
        }
    }
}
