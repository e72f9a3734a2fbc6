// Stand-in for the paid Syncfusion WPF controls (SfDiagram): a node, drawn as a bordered box at its offset on the page.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>
    /// A box on the diagram page. OffsetX/OffsetY place its top-left corner, UnitWidth/UnitHeight size it, and
    /// Content is shown through ContentTemplate.
    /// </summary>
    public class Node : ContentControl
    {
        public static readonly DependencyProperty OffsetXProperty = DependencyProperty.Register(
            "OffsetX", typeof(double), typeof(Node), new PropertyMetadata(0.0, OnOffsetChanged));

        public static readonly DependencyProperty OffsetYProperty = DependencyProperty.Register(
            "OffsetY", typeof(double), typeof(Node), new PropertyMetadata(0.0, OnOffsetChanged));

        private double unitWidth;
        private double unitHeight;
        private bool isSelected;
        private NodeConstraints constraints = NodeConstraints.Default;

        public Node()
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(Node)) { VisualTree = border };

            Background = Brushes.White;
            BorderBrush = Brushes.Black;
            BorderThickness = new Thickness(1);
            UpdateToolTip();
        }

        /// <summary>The node's identity.</summary>
        public object ID { get; set; }

        public double OffsetX
        {
            get { return (double)GetValue(OffsetXProperty); }
            set { SetValue(OffsetXProperty, value); }
        }

        public double OffsetY
        {
            get { return (double)GetValue(OffsetYProperty); }
            set { SetValue(OffsetYProperty, value); }
        }

        public double UnitWidth
        {
            get { return unitWidth; }
            set { unitWidth = value; Width = value; Diagram?.RefreshConnectors(); }
        }

        public double UnitHeight
        {
            get { return unitHeight; }
            set { unitHeight = value; Height = value; Diagram?.RefreshConnectors(); }
        }

        public NodeConstraints Constraints
        {
            get { return constraints; }
            set { constraints = value; UpdateToolTip(); }
        }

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
                BorderBrush = value ? Brushes.DodgerBlue : Brushes.Black;
                BorderThickness = new Thickness(value ? 2 : 1);
                Diagram?.OnItemSelectionChanged(this, value);
            }
        }

        /// <summary>The diagram whose Nodes hold this node.</summary>
        internal SfDiagram Diagram { get; set; }

        /// <summary>The box in page coordinates.</summary>
        internal Rect Bounds => new Rect(OffsetX, OffsetY, UnitWidth, UnitHeight);

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            UpdateToolTip();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Diagram == null)
            {
                return;
            }
            if (e.ClickCount == 2)
            {
                Diagram.OnItemDoubleTapped(this);
            }
            else if ((Constraints & NodeConstraints.Selectable) == NodeConstraints.Selectable)
            {
                Diagram.Select(this);
            }
            e.Handled = true;
        }

        /// <summary>The content's text, so that nodes can be told apart by what they show.</summary>
        public override string ToString()
        {
            return Content != null ? Content.ToString() : (ID != null ? ID.ToString() : base.ToString());
        }

        private void UpdateToolTip()
        {
            if ((constraints & NodeConstraints.Tooltip) == NodeConstraints.Tooltip && Content != null)
            {
                ToolTip toolTip = new ToolTip { Content = Content };
                toolTip.SetBinding(ContentTemplateProperty, new Binding(nameof(ContentTemplate)) { Source = this });
                ToolTip = toolTip;
            }
            else
            {
                ToolTip = null;
            }
        }

        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Node node = (Node)d;
            Canvas.SetLeft(node, node.OffsetX);
            Canvas.SetTop(node, node.OffsetY);
            node.Diagram?.RefreshConnectors(node);
        }
    }
}
