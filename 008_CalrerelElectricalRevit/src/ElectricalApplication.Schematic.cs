using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.DocumentManager;
using Calrerel.Electrical.Revit.Schematic;

namespace Calrerel.Electrical.Revit
{
    /// <summary>
    /// The schematic pane, and keeping the document's electrical schematic in step with model
    /// changes.
    /// </summary>
    public partial class ElectricalApplication
    {
        /// <summary>
        /// The single schematic pane, held by its pane interface like the wire pull pane.
        /// </summary>
        public static IDockablePaneProvider _DockableSchematic;

        static partial void RegisterSchematicPane(UIControlledApplication application);

        static partial void RegisterSchematicPane(UIControlledApplication application)
        {
            var schematicView = new SchematicView(_ExternalEvent, _DockablePaneRequestHandler);
            _DockableSchematic = schematicView;
            application.RegisterDockablePane(new DockablePaneId(SchematicView.DockableSchematicViewGuid), "Electrical Schematic", schematicView);
        }

        static partial void UpdateSchematic(DocumentData documentData, List<ElementId> deletedIds, List<ElementId> addedIds, List<ElementId> modifiedIds, bool bIsUndoModify)
        {
            if (documentData.ElectricalSchematic != null && documentData.ElectricalSchematic.Project != null)
            {
                documentData.ElectricalSchematic.OnRevitDocumentChange(deletedIds, addedIds, modifiedIds, bIsUndoModify);
            }
        }
    }
}
