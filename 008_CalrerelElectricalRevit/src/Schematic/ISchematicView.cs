using Calrerel.MepSystems.Electrical.System;

namespace Calrerel.Electrical.Revit.Schematic
{
    /// <summary>
    /// What the schematic asks of the view that shows it (SchematicView, around the shared
    /// ElectricalSchematicControl).
    /// </summary>
    public interface ISchematicView
    {
        void RebuildCurrentDiagram(bool preserveZoomAndLocation);

        void DeleteEquipmentNode(EquipmentNode node);

        void DeleteEquipmentConnector(EquipmentConnector connector);
    }
}
