// Stand-in for the paid Syncfusion WPF controls (SfDiagram): a connector; a plain stand-in that keeps its values and draws nothing.
using System;
using System.Windows;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>A line from the source node to the target node, with an arrow at the target and its annotations along it.</summary>
    public class Connector : FrameworkElement, IConnector, IGroupable
    {
        private object targetNode;
        private bool isSelected;

        public object SourceNode { get; set; }

        /// <summary>Setting the target on a connector in a diagram raises the diagram's connector target changed event.</summary>
        public object TargetNode
        {
            get { return targetNode; }
            set
            {
                targetNode = value;
                Diagram?.OnConnectorTargetChanged(this);
            }
        }

        public object Content { get; set; }

        public object Segments { get; set; }

        public Style TargetDecoratorStyle { get; set; }

        public ConnectorConstraints Constraints { get; set; } = ConnectorConstraints.Default;

        public object Annotations { get; set; }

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

        public Point SourcePoint { get; set; }

        public Point TargetPoint { get; set; }

        /// <summary>The diagram whose Connectors hold this connector.</summary>
        internal SfDiagram Diagram { get; set; }

        /// <summary>Names both ends and the content, so two connectors for the same feeder between the same nodes read the same.</summary>
        public override string ToString()
        {
            return string.Format("{0} -> {1}: {2}", NodeText(SourceNode), NodeText(targetNode), Content);
        }

        private static string NodeText(object node)
        {
            Node asNode = node as Node;
            return asNode != null && asNode.ID != null ? asNode.ID.ToString() : Convert.ToString(node);
        }
    }
}
