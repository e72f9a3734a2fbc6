// Stand-in for the CAD host's ribbon library (AdWindows.dll, Autodesk.Windows): the host's one ribbon,
// its tabs and panels as plain in-memory lists that the UI stand-in fills when an add-in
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

    /// <summary>A ribbon tab: id and its panels.</summary>
    public class RibbonTab
    {
        public string Id { get; set; }
        public ObservableCollection<RibbonPanel> Panels { get; } = new ObservableCollection<RibbonPanel>();
    }

    /// <summary>A ribbon panel; its content and id live in <see cref="Source"/>.</summary>
    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; } = new RibbonPanelSource();
    }

    /// <summary>What a panel shows; only its id is kept.</summary>
    public class RibbonPanelSource
    {
        public string Id { get; set; }
    }
}
