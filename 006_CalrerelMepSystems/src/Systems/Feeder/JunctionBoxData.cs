namespace Calrerel.MepSystems.Systems.Feeder
{
    /// <summary>
    /// A junction box as the wire-length report needs it: the id of its model element and
    /// whether wires are spliced (cut) in it or pass through.
    /// </summary>
    public class JunctionBoxData
    {
        public JunctionBoxData(string elementId, bool isSpliced)
        {
            ElementId = elementId;
            IsSpliced = isSpliced;
        }

        public string ElementId { get; private set; }

        public bool IsSpliced { get; private set; }
    }
}
