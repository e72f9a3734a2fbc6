namespace Calrerel.MepSystems.Model
{
    /// <summary>
    /// The root of a traced system: the connectable the trace started from.
    /// </summary>
    public class SystemNode
    {
        public SystemNode() { }

        public SystemNode(IConnectable anchorConnectable)
        {
            AnchorConnectable = anchorConnectable;
        }

        public IConnectable AnchorConnectable { get; set; }
    }
}
