// Stand-in for the paid Syncfusion WPF controls (SfDiagram): a connector, drawn as a line between its nodes with an arrow and labels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>
    /// A line from the source node to the target node: straight, curved (CubicCurveSegment) or orthogonal
    /// (OrthogonalSegment) after the first entry of Segments, with an arrow at the target and its annotations
    /// placed along it. It sits at the page origin and draws in page coordinates.
    /// </summary>
    public class Connector : Canvas, IConnector, IGroupable
    {
        private const double ArrowSize = 8;

        private readonly Path hitLine;
        private readonly Path line;
        private readonly Path decorator;
        private readonly List<KeyValuePair<Controls.IAnnotation, ContentPresenter>> labels = new List<KeyValuePair<Controls.IAnnotation, ContentPresenter>>();

        private object sourceNode;
        private object targetNode;
        private object segments;
        private object annotations;
        private bool isSelected;
        private Point sourcePoint;
        private Point targetPoint;

        public Connector()
        {
            hitLine = new Path { Stroke = Brushes.Transparent, StrokeThickness = 8 };
            line = new Path { Stroke = Brushes.Black, StrokeThickness = 1 };
            decorator = new Path { Fill = Brushes.Black, Stroke = Brushes.Black };
            Children.Add(hitLine);
            Children.Add(line);
            Children.Add(decorator);
            Constraints = ConnectorConstraints.Default;
        }

        public object SourceNode
        {
            get { return sourceNode; }
            set { sourceNode = value; Refresh(); }
        }

        /// <summary>Setting the target on a connector in a diagram raises the diagram's connector target changed event.</summary>
        public object TargetNode
        {
            get { return targetNode; }
            set
            {
                targetNode = value;
                Refresh();
                Diagram?.OnConnectorTargetChanged(this);
            }
        }

        public object Content { get; set; }

        public object Segments
        {
            get { return segments; }
            set { segments = value; Refresh(); }
        }

        public Style TargetDecoratorStyle
        {
            get { return decorator.Style; }
            set { decorator.Style = value; }
        }

        public ConnectorConstraints Constraints { get; set; }

        /// <summary>Each IAnnotation is shown through its view (or edit) template at its Offset along the line.</summary>
        public object Annotations
        {
            get { return annotations; }
            set
            {
                foreach (KeyValuePair<Controls.IAnnotation, ContentPresenter> label in labels)
                {
                    Children.Remove(label.Value);
                    if (label.Key is INotifyPropertyChanged notifying)
                    {
                        notifying.PropertyChanged -= Annotation_PropertyChanged;
                    }
                }
                labels.Clear();
                annotations = value;
                if (value is IEnumerable items)
                {
                    foreach (Controls.IAnnotation annotation in items.OfType<Controls.IAnnotation>())
                    {
                        ContentPresenter presenter = new ContentPresenter();
                        labels.Add(new KeyValuePair<Controls.IAnnotation, ContentPresenter>(annotation, presenter));
                        Children.Add(presenter);
                        if (annotation is INotifyPropertyChanged notifying)
                        {
                            notifying.PropertyChanged += Annotation_PropertyChanged;
                        }
                    }
                }
                Refresh();
            }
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
                line.Stroke = value ? Brushes.DodgerBlue : Brushes.Black;
                line.StrokeThickness = value ? 2 : 1;
                Diagram?.OnItemSelectionChanged(this, value);
            }
        }

        /// <summary>The start of the line: the source node's bottom centre when the target lies below it, else its top centre.</summary>
        public Point SourcePoint
        {
            get { return (sourceNode is Node s && targetNode is Node t) ? Anchor(s, t) : sourcePoint; }
            set { sourcePoint = value; Refresh(); }
        }

        /// <summary>The end of the line: the target node's top centre when it lies below the source, else its bottom centre.</summary>
        public Point TargetPoint
        {
            get { return (sourceNode is Node s && targetNode is Node t) ? Anchor(t, s) : targetPoint; }
            set { targetPoint = value; Refresh(); }
        }

        /// <summary>The diagram whose Connectors hold this connector.</summary>
        internal SfDiagram Diagram { get; set; }

        /// <summary>Names both ends and the content, so two connectors for the same feeder between the same nodes read the same.</summary>
        public override string ToString()
        {
            return string.Format("{0} -> {1}: {2}", NodeText(sourceNode), NodeText(targetNode), Content);
        }

        /// <summary>Redraws the line, the arrow and the labels from the current node positions.</summary>
        internal void Refresh()
        {
            Point s = SourcePoint;
            Point t = TargetPoint;
            IConnectorSegment first = (segments as IEnumerable)?.OfType<IConnectorSegment>().FirstOrDefault();

            StreamGeometry geometry = new StreamGeometry();
            Vector arrival;
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(s, false, false);
                double midY = (s.Y + t.Y) / 2;
                if (first is CubicCurveSegment)
                {
                    ctx.BezierTo(new Point(s.X, midY), new Point(t.X, midY), t, true, false);
                    arrival = new Vector(0, t.Y >= s.Y ? 1 : -1);
                }
                else if (first is OrthogonalSegment)
                {
                    ctx.LineTo(new Point(s.X, midY), true, false);
                    ctx.LineTo(new Point(t.X, midY), true, false);
                    ctx.LineTo(t, true, false);
                    arrival = new Vector(0, t.Y >= s.Y ? 1 : -1);
                }
                else
                {
                    ctx.LineTo(t, true, false);
                    arrival = t - s;
                }
            }
            geometry.Freeze();
            line.Data = geometry;
            hitLine.Data = geometry;

            if (arrival.Length > 0)
            {
                arrival.Normalize();
            }
            Vector across = new Vector(-arrival.Y, arrival.X);
            Point back = t - arrival * ArrowSize;
            StreamGeometry arrow = new StreamGeometry();
            using (StreamGeometryContext ctx = arrow.Open())
            {
                ctx.BeginFigure(t, true, true);
                ctx.LineTo(back + across * (ArrowSize / 2), true, false);
                ctx.LineTo(back - across * (ArrowSize / 2), true, false);
            }
            arrow.Freeze();
            decorator.Data = arrow;

            foreach (KeyValuePair<Controls.IAnnotation, ContentPresenter> label in labels)
            {
                AnnotationEditorViewModel model = label.Key as AnnotationEditorViewModel;
                label.Value.Content = model != null ? model.Content : label.Key;
                label.Value.ContentTemplate = model == null ? null : (model.Mode == Controls.ContentEditorMode.Edit ? model.EditTemplate : model.ViewTemplate);
                Point offset = label.Key.Offset;
                SetLeft(label.Value, s.X + (t.X - s.X) * offset.X);
                SetTop(label.Value, s.Y + (t.Y - s.Y) * offset.Y);
            }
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
            else if ((Constraints & ConnectorConstraints.Selectable) == ConnectorConstraints.Selectable)
            {
                Diagram.Select(this);
            }
            e.Handled = true;
        }

        private void Annotation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh();
        }

        private static Point Anchor(Node node, Node other)
        {
            double centreX = node.OffsetX + node.UnitWidth / 2;
            bool otherBelow = other.OffsetY + other.UnitHeight / 2 > node.OffsetY + node.UnitHeight / 2;
            return new Point(centreX, otherBelow ? node.OffsetY + node.UnitHeight : node.OffsetY);
        }

        private static string NodeText(object node)
        {
            Node asNode = node as Node;
            return asNode != null && asNode.ID != null ? asNode.ID.ToString() : Convert.ToString(node);
        }
    }
}
