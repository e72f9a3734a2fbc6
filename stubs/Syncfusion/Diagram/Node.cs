// Stand-in for the paid Syncfusion WPF controls (SfDiagram): a node; a plain stand-in that keeps its values and draws nothing.
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>
    /// A box on the diagram page. OffsetX/OffsetY place its top-left corner, UnitWidth/UnitHeight size it, and
    /// Content is shown through ContentTemplate.
    /// </summary>
    public class Node : ContentControl
    {
        private bool isSelected;

        /// <summary>The node's identity.</summary>
        public object ID { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public double UnitWidth { get; set; }

        public double UnitHeight { get; set; }

        public NodeConstraints Constraints { get; set; } = NodeConstraints.Selectable | NodeConstraints.Tooltip;

        /// <summary>Selecting or unselecting raises the diagram's item selected / unselected event.</summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                {
                    return;
                }
                isSelected = value;
                Diagram?.OnItemSelectionChanged(this, value);
            }
        }

        /// <summary>The diagram whose Nodes hold this node.</summary>
        internal SfDiagram Diagram { get; set; }
    }
}
