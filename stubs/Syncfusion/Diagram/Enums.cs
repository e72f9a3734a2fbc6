// Stand-in for the paid Syncfusion WPF controls (SfDiagram): the enumerations the project uses.
using System;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>Behaviours of the diagram as a whole.</summary>
    [Flags]
    public enum GraphConstraints
    {
        None = 0,
        /// <summary>The page background is drawn.</summary>
        PageBackground = 1,
        /// <summary>Ctrl + mouse wheel zooms the diagram.</summary>
        Zoom = 2,
        Default = PageBackground | Zoom
    }

    /// <summary>Behaviours of a node.</summary>
    [Flags]
    public enum NodeConstraints
    {
        None = 0,
        /// <summary>A click selects the node.</summary>
        Selectable = 1,
        /// <summary>Hovering shows the node content as a tool tip.</summary>
        Tooltip = 2,
        Default = Selectable | Tooltip
    }

    /// <summary>Behaviours of a connector.</summary>
    [Flags]
    public enum ConnectorConstraints
    {
        None = 0,
        /// <summary>A click selects the connector.</summary>
        Selectable = 1,
        /// <summary>Line bridges where connectors cross (not drawn by this stand-in).</summary>
        Bridge = 2,
        Default = Selectable | Bridge
    }

    /// <summary>Which extent the fit-to-page command fits.</summary>
    public enum FitToPage
    {
        Width,
        Height,
        Both
    }

    /// <summary>What the reset command resets.</summary>
    public enum Reset
    {
        Zoom,
        Pan,
        Both
    }

    /// <summary>Direction of the zoom command.</summary>
    public enum ZoomCommand
    {
        In,
        Out
    }

    /// <summary>Which area an export writes.</summary>
    public enum ExportMode
    {
        /// <summary>The page, PageWidth by PageHeight from the origin.</summary>
        PageSettings,
        /// <summary>The bounds of the content at its own size.</summary>
        Content,
        /// <summary>The bounds of the content stretched into PageWidth by PageHeight.</summary>
        FitSize
    }
}

namespace Syncfusion.UI.Xaml.Diagram.Controls
{
    /// <summary>Whether an annotation shows its view or its edit template.</summary>
    public enum ContentEditorMode
    {
        View,
        Edit
    }
}
