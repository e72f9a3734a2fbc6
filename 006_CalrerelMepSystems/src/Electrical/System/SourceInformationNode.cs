/*
 * Holds source data for an equipment node: its element id, panel details, a splice flag and a
 * makeup length, with defaults set at construction.
 */
namespace Calrerel.MepSystems.Electrical.System
{
    public class SourceInformationNode : SourceInformationBase
    {
        public string ElementId
        {
            set;
            get;
        }

        public bool IsSpliced
        {
            set;
            get;
        }

        public string EquipmentSizeLabel
        {
            set;
            get;
        }

        public string PanelType
        {
            set;
            get;
        }

        public string Voltage
        {
            set;
            get;
        }

        public string PanelAicRating
        {
            set;
            get;
        }

        public string PanelFeedLocation
        {
            set;
            get;
        }

        public double TotalWireMakeupLength
        {
            set;
            get;
        }

        // when reading from Revit
        public SourceInformationNode() :
            this(null)
        {
            // Chains to the node constructor with a null owner, so IsSpliced and the makeup length
            // get the same defaults as any other node.
            this.IsSpliced = true;
        }

        public SourceInformationNode(EquipmentNode node)
        {
            this.Owner = node;
            // Every new node starts with a makeup length of 10.0 and IsSpliced true until a caller
            // overwrites them.
            this.TotalWireMakeupLength = 10.0;
            this.IsSpliced = true;
        }
    }
}
