using Autodesk.Revit.DB;

namespace Calrerel.ConduitStudio.Revit.Models
{
    /// <summary>
    /// One connector of an element: the connector, its origin, and the element connected there
    /// (null when the connector is free).
    /// </summary>
    public class ConnectorInfo
    {
        public Connector con { get; set; }

        public XYZ conXyz { get; set; }

        public Element conOwner { get; set; }
    }
}
