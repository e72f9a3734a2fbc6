// Stand-in for the paid Syncfusion WPF controls (SfDiagram): the enumerations the project uses; a plain stand-in, the values are only kept.
using System;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>Behaviours of the diagram as a whole.</summary>
    [Flags]
    public enum GraphConstraints
    {
        /// <summary>The page background is drawn.</summary>
        PageBackground = 1,
        /// <summary>Ctrl + mouse wheel zooms the diagram.</summary>
        Zoom = 2
    }

    /// <summary>Behaviours of a node.</summary>
    [Flags]
    public enum NodeConstraints
    {
        /// <summary>A click selects the node.</summary>
        Selectable = 1,
        /// <summary>Hovering shows the node content as a tool tip.</summary>
        Tooltip = 2
    }

    /// <summary>Behaviours of a connector.</summary>
    [Flags]
    public enum ConnectorConstraints
    {
        /// <summary>Line bridges where connectors cross.</summary>
        Bridge = 2,
        /// <summary>A click selects the connector (1), with line bridges.</summary>
        Default = 1 | Bridge
    }

    /// <summary>Which extent the fit-to-page command fits.</summary>
    public enum FitToPage
    {
        Both
    }

    /// <summary>What the reset command resets.</summary>
    public enum Reset
    {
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
        /// <summary>The bounds of the content stretched into PageWidth by PageHeight.</summary>
        FitSize
    }
}

namespace Syncfusion.UI.Xaml.Diagram.Controls
{
    /// <summary>Whether an annotation shows its view or its edit template.</summary>
    public enum ContentEditorMode
    {
        View
    }
}
