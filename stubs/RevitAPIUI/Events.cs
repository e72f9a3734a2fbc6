// Stand-in for the CAD host's UI API (RevitAPIUI.dll): the arguments of the UI events the host raises.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    /// <summary>Raised while the host is idle (the host calls <see cref="UIApplication.RaiseIdling"/>).</summary>
    public class IdlingEventArgs : EventArgs
    {
    }

    /// <summary>Raised after the active view changed; the previous view may belong to another document or be null.</summary>
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document, View previousActiveView, View currentActiveView)
        {
            Document = document;
            PreviousActiveView = previousActiveView;
            CurrentActiveView = currentActiveView;
        }

        public Document Document { get; }
        public View PreviousActiveView { get; }
        public View CurrentActiveView { get; }
    }

    /// <summary>Raised when a dockable pane is shown or hidden.</summary>
    public class DockableFrameVisibilityChangedEventArgs : EventArgs
    {
        internal DockableFrameVisibilityChangedEventArgs(DockablePaneId paneId, bool shown)
        {
            PaneId = paneId;
            DockableFrameShown = shown;
        }

        public DockablePaneId PaneId { get; }
        public bool DockableFrameShown { get; }
    }

    /// <summary>Raised when the host is about to close.</summary>
    public class ApplicationClosingEventArgs : EventArgs
    {
    }
}
