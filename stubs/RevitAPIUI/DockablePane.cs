// Stand-in for the CAD host's UI API (RevitAPIUI.dll): dockable panes. Registered panes are kept per
// host session; Show/Hide change their state and raise DockableFrameVisibilityChanged. The pane content
// is kept as given (a WPF element) and never drawn.
using System;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum DockPosition
    {
        Top = 56,
        Left = 59420,
        Right = 59422,
        Bottom = 59421,
        Tabbed = 59423,
        Floating = 59424
    }

    /// <summary>The id of a pane (a GUID).</summary>
    public class DockablePaneId : IEquatable<DockablePaneId>
    {
        public DockablePaneId(Guid value)
        {
            Guid = value;
        }

        public Guid Guid { get; }

        public bool Equals(DockablePaneId other) => other != null && other.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as DockablePaneId);
        public override int GetHashCode() => Guid.GetHashCode();
    }

    /// <summary>Where a pane first docks.</summary>
    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; } = DockPosition.Tabbed;
        public DockablePaneId TabBehind { get; set; }

        /// <summary>Nothing is drawn, so the rectangle is not kept.</summary>
        public void SetFloatingRectangle(Rectangle rect) { }
    }

    /// <summary>What a pane provider fills in when the pane is registered.</summary>
    public class DockablePaneProviderData
    {
        private object m_element;

        public FrameworkElement FrameworkElement { get => (FrameworkElement)m_element; set => m_element = value; }
        public DockablePaneState InitialState { get; set; }
    }

    /// <summary>Gives a pane its content.</summary>
    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    /// <summary>A registered pane.</summary>
    public class DockablePane
    {
        private readonly UISession m_session;
        private readonly string m_title;
        private bool m_shown;

        internal DockablePane(UISession session, DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            m_session = session;
            Id = id;
            m_title = title;
            Provider = provider;
        }

        public DockablePaneId Id { get; }

        /// <summary>Stand-in: the provider and what it filled in.</summary>
        public IDockablePaneProvider Provider { get; }
        public DockablePaneProviderData ProviderData { get; internal set; }

        public string GetTitle() => m_title;

        public void Show() => SetShown(true);

        private void SetShown(bool shown)
        {
            if (m_shown == shown) return;
            m_shown = shown;
            m_session.Raise(m_session.DockableFrameVisibilityChanged, new UIApplication(m_session.Application), new DockableFrameVisibilityChangedEventArgs(Id, shown), "DockableFrameVisibilityChanged");
        }

        internal static bool PaneIsRegistered(DockablePaneId id) => UISession.Current != null && UISession.Current.Panes.Any(p => p.Id.Equals(id));
    }
}
