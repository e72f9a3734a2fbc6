using Calrerel.MepSystems.Geometry;

namespace Calrerel.MepSystems.Model
{
    /// <summary>
    /// A joint between two connectables and where it lies.
    /// </summary>
    public class Connection
    {
        public IConnectable Connectable1 { get; set; }

        public IConnectable Connectable2 { get; set; }

        public ConnectionType ConnectionType { get; set; }

        public Point Point { get; set; }
    }
}
