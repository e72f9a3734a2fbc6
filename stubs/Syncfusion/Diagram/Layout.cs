// Stand-in for the paid Syncfusion WPF controls (SfDiagram): the layout manager and the directed tree layout; a plain stand-in whose layout keeps the nodes where they are.
using System.Windows;

namespace Syncfusion.UI.Xaml.Diagram.Layout
{
    /// <summary>Holds the layout of one diagram.</summary>
    public class LayoutManager
    {
        public DirectedTreeLayout Layout { get; set; }
    }

    /// <summary>Direction from the roots to the leaves.</summary>
    public enum TreeOrientation
    {
        BottomToTop
    }

    /// <summary>A tree layout of the diagram's nodes; its settings are kept, the nodes are not moved.</summary>
    public class DirectedTreeLayout
    {
        public HorizontalAlignment HorizotalAlignment { get; set; } = HorizontalAlignment.Left;

        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Top;

        public double HorizontalSpacing { get; set; } = 30;

        public double VerticalSpacing { get; set; } = 30;

        public double SpaceBetweenSubTrees { get; set; } = 20;

        public Thickness Margin { get; set; }

        public TreeOrientation Orientation { get; set; }

        /// <summary>Keeps the nodes where they are.</summary>
        public void UpdateLayout()
        {
        }
    }
}
