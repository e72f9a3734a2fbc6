using System.Collections.Generic;
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.DocumentManager;

namespace Calrerel.Electrical.Revit
{
    /// <summary>
    /// Keeps the document's electrical schematic in step with model changes.
    /// </summary>
    public partial class ElectricalApplication
    {
        static partial void UpdateSchematic(DocumentData documentData, List<ElementId> deletedIds, List<ElementId> addedIds, List<ElementId> modifiedIds, bool bIsUndoModify)
        {
            if (documentData.ElectricalSchematic != null && documentData.ElectricalSchematic.Project != null)
            {
                documentData.ElectricalSchematic.OnRevitDocumentChange(deletedIds, addedIds, modifiedIds, bIsUndoModify);
            }
        }
    }
}
