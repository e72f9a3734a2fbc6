// Stand-in for the paid Syncfusion WPF controls (SfDiagram): the diagram's interfaces, event data and segments; a plain stand-in.
using System;
using System.Windows;
using System.Windows.Input;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>The node or connector an event is about.</summary>
    public class DiagramEventArgs : EventArgs
    {
        public object Item { get; set; }
    }

    /// <summary>The item whose end changed.</summary>
    public class ChangeEventArgs<T, U> : EventArgs
    {
        public T Item { get; set; }
    }

    /// <summary>What changed at a connector end.</summary>
    public class ConnectorChangedEventArgs
    {
    }

    /// <summary>The diagram's commands, scrolling and item events.</summary>
    public interface IGraphInfo
    {
        IGraphCommands Commands { get; }

        /// <summary>The visible part of the page; empty until the diagram has a size.</summary>
        Rect Viewport { get; }

        IScrollInfo ScrollInfo { get; }

        event EventHandler<DiagramEventArgs> ItemSelectedEvent;

        event EventHandler<DiagramEventArgs> ItemUnSelectedEvent;

        event EventHandler<DiagramEventArgs> ItemDoubleTappedEvent;

        event EventHandler<ChangeEventArgs<object, ConnectorChangedEventArgs>> ConnectorTargetChangedEvent;
    }

    /// <summary>The view commands (the type of IGraphInfo.Commands).</summary>
    public interface IGraphCommands
    {
        /// <summary>Takes a FitToPageParameter.</summary>
        ICommand FitToPage { get; }

        /// <summary>Takes a ResetParameter.</summary>
        ICommand Reset { get; }

        /// <summary>Takes a ZoomPositionParamenter.</summary>
        ICommand Zoom { get; }
    }

    /// <summary>Scrolling of the page view (the type of IGraphInfo.ScrollInfo).</summary>
    public interface IScrollInfo
    {
        /// <summary>Scrolls so that the centre of the rectangle (page coordinates) is in the centre of the view.</summary>
        void BringIntoCenter(Rect rect);

        /// <summary>Scrolls the view by the given screen distance.</summary>
        void Pan(Point delta);
    }

    /// <summary>A line between two nodes.</summary>
    public interface IConnector
    {
        object SourceNode { get; set; }

        object TargetNode { get; set; }

        object Segments { get; set; }

        Point SourcePoint { get; set; }

        Point TargetPoint { get; set; }
    }

    /// <summary>An item that carries annotations.</summary>
    public interface IGroupable
    {
        object Annotations { get; set; }
    }

    /// <summary>A segment kind of a connector's path.</summary>
    public interface IConnectorSegment
    {
    }

    /// <summary>A curved path.</summary>
    public class CubicCurveSegment : IConnectorSegment
    {
    }

    /// <summary>A path of horizontal and vertical lines.</summary>
    public class OrthogonalSegment : IConnectorSegment
    {
    }

    /// <summary>A text label on a connector.</summary>
    public class AnnotationEditorViewModel : Controls.IAnnotation
    {
        /// <summary>Position along the connector, as fractions (0 to 1) of its horizontal and vertical extent.</summary>
        public Point Offset { get; set; }

        public object Content { get; set; }

        public Controls.ContentEditorMode Mode { get; set; }

        public DataTemplate EditTemplate { get; set; }

        public DataTemplate ViewTemplate { get; set; }
    }
}

namespace Syncfusion.UI.Xaml.Diagram.Controls
{
    /// <summary>A label placed on a diagram item.</summary>
    public interface IAnnotation
    {
        Point Offset { get; set; }
    }
}
