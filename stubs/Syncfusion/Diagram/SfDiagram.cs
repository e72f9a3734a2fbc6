// Stand-in for the paid Syncfusion WPF controls (SfDiagram): the diagram control, a page of nodes and connectors with zoom, pan, selection, export and print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Syncfusion.UI.Xaml.Diagram.Layout;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>
    /// A diagram: Nodes and Connectors (by default empty ObservableCollection&lt;object&gt;) are drawn on Page, a
    /// canvas that the view commands scale and move. Info gives the commands, scrolling and item events.
    /// </summary>
    public class SfDiagram : Border
    {
        private readonly Canvas page;
        private readonly ScaleTransform scale = new ScaleTransform(1, 1);
        private readonly TranslateTransform translate = new TranslateTransform();
        private readonly GraphInfo info;
        private object nodes;
        private object connectors;
        private LayoutManager layoutManager;
        private GraphConstraints constraints;

        public SfDiagram()
        {
            TransformGroup transform = new TransformGroup();
            transform.Children.Add(scale);
            transform.Children.Add(translate);
            page = new Canvas { RenderTransform = transform };
            Child = page;
            ClipToBounds = true;

            info = new GraphInfo(this);
            PageSettings = new PageSettings();
            PrintingService = new PrintingService(this);
            Constraints = GraphConstraints.Default;
            Nodes = new ObservableCollection<object>();
            Connectors = new ObservableCollection<object>();
        }

        /// <summary>An IGraphInfo.</summary>
        public object Info => info;

        /// <summary>The canvas the items are drawn on; positions on it are page coordinates.</summary>
        public Canvas Page => page;

        public object Nodes
        {
            get { return nodes; }
            set { Attach(ref nodes, value); }
        }

        public object Connectors
        {
            get { return connectors; }
            set { Attach(ref connectors, value); }
        }

        /// <summary>Holds the layout that LayoutManager.Layout.UpdateLayout() applies to this diagram.</summary>
        public LayoutManager LayoutManager
        {
            get { return layoutManager; }
            set
            {
                if (layoutManager != null)
                {
                    layoutManager.Diagram = null;
                }
                layoutManager = value;
                if (layoutManager != null)
                {
                    layoutManager.Diagram = this;
                }
            }
        }

        public GraphConstraints Constraints
        {
            get { return constraints; }
            set
            {
                constraints = value;
                Background = (value & GraphConstraints.PageBackground) == GraphConstraints.PageBackground ? Brushes.White : Brushes.Transparent;
            }
        }

        public PageSettings PageSettings { get; set; }

        public ExportSettings ExportSettings { get; set; }

        public PrintingService PrintingService { get; private set; }

        /// <summary>Writes the image that ExportSettings describes.</summary>
        public void Export()
        {
            WithPageView(() => DiagramImageWriter.Write(this, ExportSettings));
        }

        internal IEnumerable<Node> NodeItems => (nodes as IEnumerable)?.OfType<Node>() ?? Enumerable.Empty<Node>();

        internal IEnumerable<Connector> ConnectorItems => (connectors as IEnumerable)?.OfType<Connector>() ?? Enumerable.Empty<Connector>();

        /// <summary>The union of the node boxes in page coordinates; empty without nodes.</summary>
        internal Rect GetContentBounds()
        {
            Rect bounds = Rect.Empty;
            foreach (Node node in NodeItems)
            {
                bounds.Union(node.Bounds);
            }
            return bounds;
        }

        /// <summary>Redraws the connectors at the node, or all connectors when no node is given.</summary>
        internal void RefreshConnectors(Node node = null)
        {
            foreach (Connector connector in ConnectorItems)
            {
                if (node == null || connector.SourceNode == node || connector.TargetNode == node)
                {
                    connector.Refresh();
                }
            }
        }

        /// <summary>Runs the action with the page unscaled and unmoved, as export and print need it.</summary>
        internal void WithPageView(Action action)
        {
            double scaleX = scale.ScaleX, scaleY = scale.ScaleY, x = translate.X, y = translate.Y;
            scale.ScaleX = scale.ScaleY = 1;
            translate.X = translate.Y = 0;
            try
            {
                action();
            }
            finally
            {
                scale.ScaleX = scaleX;
                scale.ScaleY = scaleY;
                translate.X = x;
                translate.Y = y;
            }
        }

        internal void OnItemSelectionChanged(object item, bool selected)
        {
            info.RaiseSelection(item, selected);
        }

        internal void OnItemDoubleTapped(object item)
        {
            info.RaiseDoubleTapped(item);
        }

        internal void OnConnectorTargetChanged(Connector connector)
        {
            info.RaiseConnectorTargetChanged(connector);
        }

        /// <summary>Makes the item the only selected one.</summary>
        internal void Select(object item)
        {
            foreach (Node node in NodeItems.Where(n => n != item && n.IsSelected).ToList())
            {
                node.IsSelected = false;
            }
            foreach (Connector connector in ConnectorItems.Where(c => c != item && c.IsSelected).ToList())
            {
                connector.IsSelected = false;
            }
            if (item is Node selectedNode)
            {
                selectedNode.IsSelected = true;
            }
            else if (item is Connector selectedConnector)
            {
                selectedConnector.IsSelected = true;
            }
        }

        /// <summary>After a layout, connectors are redrawn and each reports its target again.</summary>
        internal void OnLayoutUpdated()
        {
            foreach (Connector connector in ConnectorItems.ToList())
            {
                connector.Refresh();
                info.RaiseConnectorTargetChanged(connector);
            }
        }

        internal Rect Viewport
        {
            get
            {
                if (ActualWidth <= 0 || ActualHeight <= 0)
                {
                    return Rect.Empty;
                }
                GeneralTransform inverse = page.RenderTransform.Inverse;
                return inverse != null ? inverse.TransformBounds(new Rect(0, 0, ActualWidth, ActualHeight)) : Rect.Empty;
            }
        }

        internal void FitToPage(FitToPageParameter parameter)
        {
            Rect bounds = GetContentBounds();
            if (bounds.IsEmpty || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            Thickness margin = parameter != null ? parameter.Margin : new Thickness(0);
            FitToPage fit = parameter != null ? parameter.FitToPage : Diagram.FitToPage.Both;
            double width = Math.Max(1, ActualWidth - margin.Left - margin.Right);
            double height = Math.Max(1, ActualHeight - margin.Top - margin.Bottom);
            double scaleX = width / Math.Max(1, bounds.Width);
            double scaleY = height / Math.Max(1, bounds.Height);
            double factor = fit == Diagram.FitToPage.Width ? scaleX : fit == Diagram.FitToPage.Height ? scaleY : Math.Min(scaleX, scaleY);

            scale.ScaleX = scale.ScaleY = factor;
            translate.X = margin.Left + (width - bounds.Width * factor) / 2 - bounds.X * factor;
            translate.Y = margin.Top + (height - bounds.Height * factor) / 2 - bounds.Y * factor;
        }

        internal void Reset(ResetParameter parameter)
        {
            Reset reset = parameter != null ? parameter.Reset : Diagram.Reset.Both;
            if (reset != Diagram.Reset.Pan)
            {
                scale.ScaleX = scale.ScaleY = 1;
            }
            if (reset != Diagram.Reset.Zoom)
            {
                translate.X = translate.Y = 0;
            }
        }

        /// <summary>Scales by one step, keeping the focus point (page coordinates) where it is on screen.</summary>
        internal void Zoom(ZoomPositionParamenter parameter)
        {
            if (parameter == null)
            {
                return;
            }
            double step = 1 + parameter.ZoomFactor;
            double oldScale = scale.ScaleX;
            double newScale = parameter.ZoomCommand == ZoomCommand.In ? oldScale * step : oldScale / step;
            Point focus = parameter.FocusPoint;
            double screenX = focus.X * oldScale + translate.X;
            double screenY = focus.Y * oldScale + translate.Y;
            scale.ScaleX = scale.ScaleY = newScale;
            translate.X = screenX - focus.X * newScale;
            translate.Y = screenY - focus.Y * newScale;
        }

        internal void Pan(Point delta)
        {
            translate.X -= delta.X;
            translate.Y -= delta.Y;
        }

        internal void BringIntoCenter(Rect rect)
        {
            if (rect.IsEmpty)
            {
                return;
            }
            double centreX = rect.X + rect.Width / 2;
            double centreY = rect.Y + rect.Height / 2;
            translate.X = ActualWidth / 2 - centreX * scale.ScaleX;
            translate.Y = ActualHeight / 2 - centreY * scale.ScaleY;
        }

        /// <summary>A click on the empty page clears the selection.</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled)
            {
                Select(null);
            }
        }

        /// <summary>With the Zoom constraint, Ctrl + wheel zooms around the cursor.</summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!e.Handled && (constraints & GraphConstraints.Zoom) == GraphConstraints.Zoom && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                Zoom(new ZoomPositionParamenter { ZoomCommand = e.Delta > 0 ? ZoomCommand.In : ZoomCommand.Out, FocusPoint = e.GetPosition(page) });
                e.Handled = true;
            }
        }

        private void Attach(ref object field, object value)
        {
            if (field is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= Items_CollectionChanged;
            }
            field = value;
            if (field is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += Items_CollectionChanged;
            }
            SyncPage(null);
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncPage(e.Action == NotifyCollectionChangedAction.Add ? e.NewItems : null);
        }

        /// <summary>Puts every connector, then every node, on the page; newly added connectors report their target.</summary>
        private void SyncPage(IList added)
        {
            page.Children.Clear();
            foreach (Connector connector in ConnectorItems)
            {
                connector.Diagram = this;
                page.Children.Add(connector);
                connector.Refresh();
            }
            foreach (Node node in NodeItems)
            {
                node.Diagram = this;
                Canvas.SetLeft(node, node.OffsetX);
                Canvas.SetTop(node, node.OffsetY);
                page.Children.Add(node);
            }
            if (added != null)
            {
                foreach (Connector connector in added.OfType<Connector>())
                {
                    info.RaiseConnectorTargetChanged(connector);
                }
            }
        }

        /// <summary>The IGraphInfo of a diagram.</summary>
        private class GraphInfo : IGraphInfo, IGraphCommands, IScrollInfo
        {
            private readonly SfDiagram diagram;

            public GraphInfo(SfDiagram diagram)
            {
                this.diagram = diagram;
                FitToPage = new DiagramCommand(p => diagram.FitToPage(p as FitToPageParameter));
                Reset = new DiagramCommand(p => diagram.Reset(p as ResetParameter));
                Zoom = new DiagramCommand(p => diagram.Zoom(p as ZoomPositionParamenter));
            }

            public IGraphCommands Commands => this;

            public Rect Viewport => diagram.Viewport;

            public IScrollInfo ScrollInfo => this;

            public ICommand FitToPage { get; }

            public ICommand Reset { get; }

            public ICommand Zoom { get; }

            public event DiagramEventHandler ItemSelectedEvent;

            public event DiagramEventHandler ItemUnSelectedEvent;

            public event DiagramEventHandler ItemDoubleTappedEvent;

            public event ConnectorChangedEventHandler ConnectorTargetChangedEvent;

            public void BringIntoCenter(Rect rect)
            {
                diagram.BringIntoCenter(rect);
            }

            public void Pan(Point delta)
            {
                diagram.Pan(delta);
            }

            internal void RaiseSelection(object item, bool selected)
            {
                DiagramEventHandler handler = selected ? ItemSelectedEvent : ItemUnSelectedEvent;
                handler?.Invoke(diagram, new DiagramEventArgs { Item = item });
            }

            internal void RaiseDoubleTapped(object item)
            {
                ItemDoubleTappedEvent?.Invoke(diagram, new DiagramEventArgs { Item = item });
            }

            internal void RaiseConnectorTargetChanged(Connector connector)
            {
                ConnectorTargetChangedEvent?.Invoke(diagram, new ChangeEventArgs<object, ConnectorChangedEventArgs>
                {
                    Item = connector,
                    NewValue = new ConnectorChangedEventArgs { Node = connector.TargetNode }
                });
            }
        }

        private class DiagramCommand : ICommand
        {
            private readonly Action<object> execute;

            public DiagramCommand(Action<object> execute)
            {
                this.execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                execute(parameter);
            }
        }
    }
}
