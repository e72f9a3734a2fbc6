using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.Schematic;
using Calrerel.Electrical.Revit.WirePull;

namespace Calrerel.Electrical.Revit.DocumentManager
{
    /// <summary>
    /// What the add-in keeps per document: its electrical schematic and its pull calculator,
    /// each loaded from and stored into the document.
    /// </summary>
    public class DocumentData
    {
        public DocumentData(Document document)
        {
            Document = document;
            ElectricalSchematic = new SchematicControl(document);
            PullCalculator = new PullCalculator(document);
        }

        public Document Document { get; private set; }

        public SchematicControl ElectricalSchematic { get; private set; }

        public PullCalculator PullCalculator { get; private set; }
    }
}
