using System.Collections.Generic;
using System.Linq;

namespace Calrerel.MepSystems.Model
{
    /// <summary>
    /// One traced run: its connectables in order from the start of the run to its end, with the
    /// run's total length and total bend angle (radians) as the tracer measured them.
    /// </summary>
    public class SystemGraph
    {
        public SystemGraph()
        {
            Connectables = new List<IConnectable>();
        }

        public SystemNode SystemNode { get; set; }

        /// <summary>
        /// The connectables of the run, in run order.
        /// </summary>
        public List<IConnectable> Connectables { get; private set; }

        public double TotalLength { get; set; }

        /// <summary>
        /// Sum of the bend angles along the run, in radians.
        /// </summary>
        public double TotalBendAngle { get; set; }

        /// <summary>
        /// First connectable of the run; null for an empty run.
        /// </summary>
        public IConnectable StartConnectable => Connectables.FirstOrDefault();

        /// <summary>
        /// Last connectable of the run; null for an empty run.
        /// </summary>
        public IConnectable LastConnectable()
        {
            return Connectables.LastOrDefault();
        }

        public IEnumerable<IConnectable> GetAllConnectables()
        {
            return Connectables;
        }

        public List<string> GetAllConnectableUniqueIds()
        {
            return Connectables.Select(x => x.UniqueId).ToList();
        }

        public string GetFirstConnectableUniqueId()
        {
            return StartConnectable?.UniqueId;
        }
    }
}
