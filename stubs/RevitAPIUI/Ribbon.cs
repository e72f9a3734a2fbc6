// Stand-in for the CAD host's UI API (RevitAPIUI.dll): ribbon panels and their buttons. A panel keeps the
// items added to it (the registry the host reports) and adds itself to its tab on the host's ribbon
// (Autodesk.Windows.ComponentManager.Ribbon).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public enum RibbonItemType
    {
        PushButton,
        PulldownButton
    }

    /// <summary>A panel on a ribbon tab.</summary>
    public class RibbonPanel
    {
        /// <summary>Every panel made through the UI API (the host's registry).</summary>
        internal static readonly List<RibbonPanel> Registry = new List<RibbonPanel>();

        private readonly List<RibbonItem> m_items = new List<RibbonItem>();

        internal RibbonPanel(Autodesk.Windows.RibbonTab tab, string name)
        {
            TabName = tab.Id;
            Name = name;
            Autodesk.Windows.RibbonPanel adPanel = new Autodesk.Windows.RibbonPanel();
            adPanel.Source.Id = name;
            tab.Panels.Add(adPanel);
        }

        /// <summary>Stand-in: the tab the panel was made on.</summary>
        internal string TabName { get; }
        public string Name { get; set; }
        public bool Visible { get; set; } = true;

        public RibbonItem AddItem(PushButtonData itemData)
        {
            RibbonItem item = Create(itemData);
            m_items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => m_items.ToList();

        private RibbonItem Create(PushButtonData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (m_items.Any(i => i.Name == data.Name)) throw new Autodesk.Revit.Exceptions.ArgumentException("An item named " + data.Name + " already exists on the panel " + Name + ".");
            RibbonItem item = new PushButton(data);
            return item;
        }
    }

    /// <summary>What a button that runs an external command class from an assembly is made from.</summary>
    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        internal string Name { get; }
        internal string Text { get; }
        internal string AssemblyName { get; }
        internal string ClassName { get; }
    }

    /// <summary>An item on a panel.</summary>
    public abstract class RibbonItem
    {
        internal RibbonItem(string name, string toolTip, RibbonItemType type)
        {
            Name = name;
            ItemType = type;
            ToolTip = toolTip;
        }

        public string Name { get; }
        public RibbonItemType ItemType { get; }
        public string ToolTip { get; set; }
    }

    /// <summary>An item with a text.</summary>
    public abstract class RibbonButton : RibbonItem
    {
        internal RibbonButton(string name, string toolTip, string text, RibbonItemType type) : base(name, toolTip, type)
        {
            ItemText = text;
        }

        public string ItemText { get; set; }
    }

    /// <summary>A button bound to an external command class.</summary>
    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data.Name, null, data.Text, RibbonItemType.PushButton)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    /// <summary>A button that drops down a list of push buttons (the project adds none, so none is made and none holds buttons).</summary>
    public class PulldownButton : RibbonButton
    {
        private PulldownButton() : base(null, null, null, RibbonItemType.PulldownButton) { }

        public IList<RibbonItem> GetItems() => new List<RibbonItem>();
    }
}
