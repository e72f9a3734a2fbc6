// Stand-in for the paid Syncfusion WPF controls (SfDiagram): the diagram's interfaces, event data and segments.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>Handler of the item selected, unselected and double-tapped events.</summary>
    public delegate void DiagramEventHandler(object sender, DiagramEventArgs args);

    /// <summary>Handler of the connector target changed event.</summary>
    public delegate void ConnectorChangedEventHandler(object sender, ChangeEventArgs<object, ConnectorChangedEventArgs> args);

    /// <summary>The node or connector an event is about.</summary>
    public class DiagramEventArgs : EventArgs
    {
        public object Item { get; set; }
    }

    /// <summary>The item whose end changed.</summary>
    public class ChangeEventArgs<T, U> : EventArgs
    {
        public T Item { get; set; }

        public U NewValue { get; set; }
    }

    /// <summary>The node a connector end now points at.</summary>
    public class ConnectorChangedEventArgs
    {
        public object Node { get; set; }
    }

    /// <summary>The diagram's commands, scrolling and item events.</summary>
    public interface IGraphInfo
    {
        IGraphCommands Commands { get; }

        /// <summary>The visible part of the page in page coordinates; empty until the diagram has a size.</summary>
        Rect Viewport { get; }

        IScrollInfo ScrollInfo { get; }

        event DiagramEventHandler ItemSelectedEvent;

        event DiagramEventHandler ItemUnSelectedEvent;

        event DiagramEventHandler ItemDoubleTappedEvent;

        event ConnectorChangedEventHandler ConnectorTargetChangedEvent;
    }

    /// <summary>The view commands.</summary>
    public interface IGraphCommands
    {
        /// <summary>Takes a FitToPageParameter.</summary>
        ICommand FitToPage { get; }

        /// <summary>Takes a ResetParameter.</summary>
        ICommand Reset { get; }

        /// <summary>Takes a ZoomPositionParamenter.</summary>
        ICommand Zoom { get; }
    }

    /// <summary>Scrolling of the page view.</summary>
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

    /// <summary>A text label on a connector, shown through its view template.</summary>
    public class AnnotationEditorViewModel : Controls.IAnnotation, INotifyPropertyChanged
    {
        private Point offset;
        private object content;
        private Controls.ContentEditorMode mode;
        private DataTemplate editTemplate;
        private DataTemplate viewTemplate;

        /// <summary>Position along the connector, as fractions (0 to 1) of its horizontal and vertical extent.</summary>
        public Point Offset
        {
            get { return offset; }
            set { offset = value; OnPropertyChanged(nameof(Offset)); }
        }

        public object Content
        {
            get { return content; }
            set { content = value; OnPropertyChanged(nameof(Content)); }
        }

        public Controls.ContentEditorMode Mode
        {
            get { return mode; }
            set { mode = value; OnPropertyChanged(nameof(Mode)); }
        }

        public DataTemplate EditTemplate
        {
            get { return editTemplate; }
            set { editTemplate = value; OnPropertyChanged(nameof(EditTemplate)); }
        }

        public DataTemplate ViewTemplate
        {
            get { return viewTemplate; }
            set { viewTemplate = value; OnPropertyChanged(nameof(ViewTemplate)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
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
