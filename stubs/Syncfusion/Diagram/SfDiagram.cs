// Stand-in for the paid Syncfusion WPF controls (SfDiagram): the diagram control; a plain stand-in that keeps its nodes, connectors and settings, raises the item events, and neither draws, zooms, pans, exports nor prints.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Diagram.Layout;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>
    /// A diagram: Nodes and Connectors (empty ObservableCollection&lt;object&gt; at first) hold the items; a node
    /// or connector added to them belongs to this diagram, and an added connector reports its target. Info gives
    /// the commands, scrolling and item events.
    /// </summary>
    public class SfDiagram : Border
    {
        private readonly GraphInfo info;

        public SfDiagram()
        {
            Child = Page;
            info = new GraphInfo(this);
            ObservableCollection<object> nodes = new ObservableCollection<object>();
            nodes.CollectionChanged += Items_CollectionChanged;
            Nodes = nodes;
            ObservableCollection<object> connectors = new ObservableCollection<object>();
            connectors.CollectionChanged += Items_CollectionChanged;
            Connectors = connectors;
        }

        /// <summary>An IGraphInfo.</summary>
        public object Info => info;

        /// <summary>The canvas of the page; positions on it are page coordinates.</summary>
        public Canvas Page { get; } = new Canvas();

        public object Nodes { get; }

        public object Connectors { get; }

        public LayoutManager LayoutManager { get; set; }

        public GraphConstraints Constraints { get; set; } = GraphConstraints.PageBackground | GraphConstraints.Zoom;

        public PageSettings PageSettings { get; set; } = new PageSettings();

        public ExportSettings ExportSettings { get; set; }

        public PrintingService PrintingService { get; } = new PrintingService();

        /// <summary>Writes nothing in this stand-in.</summary>
        public void Export()
        {
        }

        internal void OnItemSelectionChanged(object item, bool selected)
        {
            info.RaiseSelection(item, selected);
        }

        internal void OnConnectorTargetChanged(Connector connector)
        {
            info.RaiseConnectorTargetChanged(connector);
        }

        /// <summary>Added nodes and connectors belong to this diagram; added connectors report their target.</summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }
            foreach (object item in e.NewItems)
            {
                if (item is Node node)
                {
                    node.Diagram = this;
                }
                else if (item is Connector connector)
                {
                    connector.Diagram = this;
                    info.RaiseConnectorTargetChanged(connector);
                }
            }
        }

        /// <summary>The IGraphInfo of a diagram; its commands and scrolling do nothing.</summary>
        private class GraphInfo : IGraphInfo, IGraphCommands, IScrollInfo
        {
            private readonly SfDiagram diagram;
            private readonly ICommand none = new NoCommand();

            internal GraphInfo(SfDiagram diagram)
            {
                this.diagram = diagram;
            }

            public IGraphCommands Commands => this;

            /// <summary>The control's area; empty until it has a size.</summary>
            public Rect Viewport => diagram.ActualWidth > 0 && diagram.ActualHeight > 0 ? new Rect(0, 0, diagram.ActualWidth, diagram.ActualHeight) : Rect.Empty;

            public IScrollInfo ScrollInfo => this;

            public ICommand FitToPage => none;

            public ICommand Reset => none;

            public ICommand Zoom => none;

            public event EventHandler<DiagramEventArgs> ItemSelectedEvent;

            public event EventHandler<DiagramEventArgs> ItemUnSelectedEvent;

            /// <summary>Raised by a double click in the real control; nothing raises it here.</summary>
            public event EventHandler<DiagramEventArgs> ItemDoubleTappedEvent;

            public event EventHandler<ChangeEventArgs<object, ConnectorChangedEventArgs>> ConnectorTargetChangedEvent;

            public void BringIntoCenter(Rect rect)
            {
            }

            public void Pan(Point delta)
            {
            }

            internal void RaiseSelection(object item, bool selected)
            {
                EventHandler<DiagramEventArgs> handler = selected ? ItemSelectedEvent : ItemUnSelectedEvent;
                handler?.Invoke(diagram, new DiagramEventArgs { Item = item });
            }

            internal void RaiseConnectorTargetChanged(Connector connector)
            {
                ConnectorTargetChangedEvent?.Invoke(diagram, new ChangeEventArgs<object, ConnectorChangedEventArgs> { Item = connector });
            }
        }

        private class NoCommand : ICommand
        {
            event EventHandler ICommand.CanExecuteChanged
            {
                add { }
                remove { }
            }

            bool ICommand.CanExecute(object parameter)
            {
                return true;
            }

            void ICommand.Execute(object parameter)
            {
            }
        }
    }
}
