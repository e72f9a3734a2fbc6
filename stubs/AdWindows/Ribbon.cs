// Stand-in for the CAD host's ribbon library (AdWindows.dll, Autodesk.Windows): the host's one ribbon,
// its tabs, panels and items as plain in-memory lists that the UI stand-in fills when an add-in
// creates tabs and panels. No drawing.
using System.Collections.ObjectModel;

namespace Autodesk.Windows
{
    /// <summary>The host's component registry; holds the one ribbon.</summary>
    public static class ComponentManager
    {
        /// <summary>The host's ribbon (created on first use).</summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    /// <summary>The ribbon: an ordered list of tabs.</summary>
    public class RibbonControl
    {
        public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>();
    }

    /// <summary>A ribbon tab: id, title and its panels.</summary>
    public class RibbonTab
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public ObservableCollection<RibbonPanel> Panels { get; } = new ObservableCollection<RibbonPanel>();
    }

    /// <summary>A ribbon panel; its content and id live in <see cref="Source"/>.</summary>
    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; } = new RibbonPanelSource();
        public bool IsEnabled { get; set; } = true;
    }

    /// <summary>What a panel shows: id, title and items.</summary>
    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public ObservableCollection<RibbonItem> Items { get; } = new ObservableCollection<RibbonItem>();
    }

    /// <summary>One item on a panel.</summary>
    public class RibbonItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public object ToolTip { get; set; }
    }

    /// <summary>A button item.</summary>
    public class RibbonButton : RibbonItem
    {
    }
}
