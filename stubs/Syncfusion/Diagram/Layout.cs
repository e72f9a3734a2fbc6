// Stand-in for the paid Syncfusion WPF controls (SfDiagram): the layout manager and the directed tree layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Syncfusion.UI.Xaml.Diagram.Layout
{
    /// <summary>Holds the layout of one diagram.</summary>
    public class LayoutManager
    {
        private LayoutBase layout;

        public LayoutBase Layout
        {
            get { return layout; }
            set
            {
                layout = value;
                if (layout != null)
                {
                    layout.Manager = this;
                }
            }
        }

        /// <summary>The diagram this manager was given to.</summary>
        internal SfDiagram Diagram { get; set; }
    }

    /// <summary>A layout that places the nodes of its manager's diagram.</summary>
    public abstract class LayoutBase
    {
        internal LayoutManager Manager { get; set; }

        /// <summary>Places the nodes now.</summary>
        public abstract void UpdateLayout();
    }

    /// <summary>Direction from the roots to the leaves.</summary>
    public enum TreeOrientation
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft
    }

    /// <summary>
    /// Places each tree of the diagram (roots are nodes no connector points at) level by level: a parent is
    /// centred over its children, siblings are HorizontalSpacing apart, levels VerticalSpacing apart and trees
    /// SpaceBetweenSubTrees apart, starting at Margin. A node reached twice is placed once, by its first parent.
    /// </summary>
    public class DirectedTreeLayout : LayoutBase
    {
        public HorizontalAlignment HorizotalAlignment { get; set; } = HorizontalAlignment.Left;

        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Top;

        public double HorizontalSpacing { get; set; } = 30;

        public double VerticalSpacing { get; set; } = 30;

        public double SpaceBetweenSubTrees { get; set; } = 20;

        public Thickness Margin { get; set; }

        public TreeOrientation Orientation { get; set; } = TreeOrientation.TopToBottom;

        public override void UpdateLayout()
        {
            SfDiagram diagram = Manager?.Diagram;
            if (diagram == null)
            {
                return;
            }
            List<Node> nodes = diagram.NodeItems.ToList();
            if (nodes.Count == 0)
            {
                return;
            }
            bool vertical = Orientation == TreeOrientation.TopToBottom || Orientation == TreeOrientation.BottomToTop;

            Dictionary<Node, List<Node>> children = nodes.ToDictionary(n => n, n => new List<Node>());
            HashSet<Node> hasParent = new HashSet<Node>();
            foreach (Connector connector in diagram.ConnectorItems)
            {
                if (connector.SourceNode is Node source && connector.TargetNode is Node target && source != target
                    && children.ContainsKey(source) && children.ContainsKey(target))
                {
                    children[source].Add(target);
                    hasParent.Add(target);
                }
            }

            Dictionary<Node, double> across = new Dictionary<Node, double>();
            Dictionary<Node, int> depth = new Dictionary<Node, int>();
            double cursor = 0;
            bool firstTree = true;
            // Roots first, then whatever a cycle left unplaced.
            foreach (Node root in nodes.Where(n => !hasParent.Contains(n)).Concat(nodes))
            {
                if (depth.ContainsKey(root))
                {
                    continue;
                }
                if (!firstTree)
                {
                    cursor += SpaceBetweenSubTrees;
                }
                cursor = Place(root, 0, cursor, vertical, children, across, depth);
                firstTree = false;
            }

            // Each level is as deep as its deepest node.
            int maxDepth = depth.Values.Max();
            double[] levelStart = new double[maxDepth + 2];
            for (int level = 0; level <= maxDepth; level++)
            {
                double levelSize = nodes.Where(n => depth[n] == level).Select(n => vertical ? n.UnitHeight : n.UnitWidth).DefaultIfEmpty(0).Max();
                levelStart[level + 1] = levelStart[level] + levelSize + VerticalSpacing;
            }
            double total = levelStart[maxDepth + 1] - VerticalSpacing;

            foreach (Node node in nodes)
            {
                int level = depth[node];
                double along = levelStart[level];
                if (Orientation == TreeOrientation.BottomToTop || Orientation == TreeOrientation.RightToLeft)
                {
                    along = total - along - (vertical ? node.UnitHeight : node.UnitWidth);
                }
                if (vertical)
                {
                    node.OffsetX = Margin.Left + across[node];
                    node.OffsetY = Margin.Top + along;
                }
                else
                {
                    node.OffsetX = Margin.Left + along;
                    node.OffsetY = Margin.Top + across[node];
                }
            }

            Align(diagram, nodes);
            diagram.OnLayoutUpdated();
        }

        /// <summary>Places a subtree from the given start across the levels; returns where the next subtree may start.</summary>
        private double Place(Node node, int level, double start, bool vertical, Dictionary<Node, List<Node>> children, Dictionary<Node, double> across, Dictionary<Node, int> depth)
        {
            depth[node] = level;
            across[node] = start;
            double size = vertical ? node.UnitWidth : node.UnitHeight;

            double cursor = start;
            bool first = true;
            foreach (Node child in children[node])
            {
                if (depth.ContainsKey(child))
                {
                    continue;
                }
                if (!first)
                {
                    cursor += HorizontalSpacing;
                }
                cursor = Place(child, level + 1, cursor, vertical, children, across, depth);
                first = false;
            }
            if (first)
            {
                return start + size;
            }
            double centred = (start + cursor) / 2 - size / 2;
            across[node] = Math.Max(start, centred);
            return Math.Max(cursor, across[node] + size);
        }

        /// <summary>Moves the placed nodes within the page by the alignments, when the page is larger than they are.</summary>
        private void Align(SfDiagram diagram, List<Node> nodes)
        {
            Rect bounds = diagram.GetContentBounds();
            double spareX = diagram.PageSettings.PageWidth - Margin.Left - Margin.Right - bounds.Width;
            double spareY = diagram.PageSettings.PageHeight - Margin.Top - Margin.Bottom - bounds.Height;
            double shiftX = spareX <= 0 ? 0 : HorizotalAlignment == HorizontalAlignment.Center ? spareX / 2 : HorizotalAlignment == HorizontalAlignment.Right ? spareX : 0;
            double shiftY = spareY <= 0 ? 0 : VerticalAlignment == VerticalAlignment.Center ? spareY / 2 : VerticalAlignment == VerticalAlignment.Bottom ? spareY : 0;
            foreach (Node node in nodes)
            {
                node.OffsetX += shiftX;
                node.OffsetY += shiftY;
            }
        }
    }
}
