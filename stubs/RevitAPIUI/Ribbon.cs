// Stand-in for the CAD host's UI API (RevitAPIUI.dll): ribbon panels and their buttons. A panel keeps the
// items added to it (the registry the host reports) and mirrors itself onto the host's ribbon
// (Autodesk.Windows.ComponentManager.Ribbon). Button images are kept as given and never drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public enum RibbonItemType
    {
        PushButton,
        PulldownButton,
        SplitButton,
        ToggleButton,
        RadioButtonGroup,
        ComboBoxMember,
        ComboBox,
        TextBox
    }

    public enum ContextualHelpType
    {
        None,
        Url,
        ChmFile,
        ContextId,
        HelpTopicUrl
    }

    /// <summary>Help shown for a ribbon item (F1).</summary>
    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpType = helpType;
            HelpPath = helpPath;
        }

        public ContextualHelpType HelpType { get; set; }
        public string HelpPath { get; set; }
    }

    /// <summary>A panel on a ribbon tab.</summary>
    public class RibbonPanel
    {
        /// <summary>Every panel made through the UI API (the host's registry).</summary>
        internal static readonly List<RibbonPanel> Registry = new List<RibbonPanel>();

        private readonly List<RibbonItem> m_items = new List<RibbonItem>();
        private readonly Autodesk.Windows.RibbonPanel m_adPanel;
        private bool m_visible = true;
        private bool m_enabled = true;

        internal RibbonPanel(Autodesk.Windows.RibbonTab tab, string name)
        {
            TabName = tab.Id;
            Name = name;
            Title = name;
            m_adPanel = new Autodesk.Windows.RibbonPanel();
            m_adPanel.Source.Id = name;
            m_adPanel.Source.Name = name;
            m_adPanel.Source.Title = name;
            tab.Panels.Add(m_adPanel);
        }

        /// <summary>Stand-in: the tab the panel was made on.</summary>
        public string TabName { get; }
        public string Name { get; set; }
        public string Title { get; set; }
        public bool Visible { get => m_visible; set { m_visible = value; m_adPanel.IsVisible = value; } }
        public bool Enabled { get => m_enabled; set { m_enabled = value; m_adPanel.IsEnabled = value; } }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = Create(itemData);
            m_items.Add(item);
            return item;
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2)
        {
            return new List<RibbonItem> { AddItem(item1), AddItem(item2) };
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3)
        {
            return new List<RibbonItem> { AddItem(item1), AddItem(item2), AddItem(item3) };
        }

        public void AddSeparator() { }
        public void AddSlideOut() { }

        public IList<RibbonItem> GetItems() => m_items.ToList();

        private RibbonItem Create(RibbonItemData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (m_items.Any(i => i.Name == data.Name)) throw new Autodesk.Revit.Exceptions.ArgumentException("An item named " + data.Name + " already exists on the panel " + Name + ".");
            RibbonItem item;
            if (data is PushButtonData push) item = new PushButton(push);
            else if (data is SplitButtonData split) item = new SplitButton(split);
            else if (data is PulldownButtonData pulldown) item = new PulldownButton(pulldown);
            else throw new Autodesk.Revit.Exceptions.ArgumentException("Unsupported ribbon item data.");
            item.Panel = this;
            m_adPanel.Source.Items.Add(item.AdItem);
            return item;
        }
    }

    /// <summary>What a ribbon item is made from.</summary>
    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        internal object m_toolTipImage;
        public ImageSource ToolTipImage { get => (ImageSource)m_toolTipImage; set => m_toolTipImage = value; }
        internal ContextualHelp m_help;
        public void SetContextualHelp(ContextualHelp contextualHelp) { m_help = contextualHelp; }
        public ContextualHelp GetContextualHelp() => m_help;
    }

    /// <summary>Data with a text and images.</summary>
    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name)
        {
            Text = text;
        }

        public string Text { get; set; }
        internal object m_image;
        internal object m_largeImage;
        public ImageSource Image { get => (ImageSource)m_image; set => m_image = value; }
        public ImageSource LargeImage { get => (ImageSource)m_largeImage; set => m_largeImage = value; }
    }

    /// <summary>A button that runs an external command class from an assembly.</summary>
    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
    }

    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text) { }
    }

    /// <summary>An item on a panel.</summary>
    public abstract class RibbonItem
    {
        internal readonly Autodesk.Windows.RibbonItem AdItem;
        private bool m_visible = true;
        private bool m_enabled = true;

        internal RibbonItem(RibbonItemData data, RibbonItemType type)
        {
            Name = data.Name;
            ItemType = type;
            ToolTip = data.ToolTip;
            LongDescription = data.LongDescription;
            m_toolTipImage = data.m_toolTipImage;
            m_help = data.m_help;
            AdItem = new Autodesk.Windows.RibbonButton { Id = data.Name, Name = data.Name, ToolTip = data.ToolTip };
        }

        public string Name { get; }
        public RibbonItemType ItemType { get; }
        public RibbonPanel Panel { get; internal set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public bool Visible { get => m_visible; set { m_visible = value; AdItem.IsVisible = value; } }
        public bool Enabled { get => m_enabled; set { m_enabled = value; AdItem.IsEnabled = value; } }
        internal object m_toolTipImage;
        public ImageSource ToolTipImage { get => (ImageSource)m_toolTipImage; set => m_toolTipImage = value; }
        internal ContextualHelp m_help;
        public void SetContextualHelp(ContextualHelp contextualHelp) { m_help = contextualHelp; }
        public ContextualHelp GetContextualHelp() => m_help;
    }

    /// <summary>An item with a text and images.</summary>
    public abstract class RibbonButton : RibbonItem
    {
        private string m_text;

        internal RibbonButton(ButtonData data, RibbonItemType type) : base(data, type)
        {
            ItemText = data.Text;
            m_image = data.m_image;
            m_largeImage = data.m_largeImage;
        }

        public string ItemText { get => m_text; set { m_text = value; AdItem.Text = value; } }
        internal object m_image;
        internal object m_largeImage;
        public ImageSource Image { get => (ImageSource)m_image; set => m_image = value; }
        public ImageSource LargeImage { get => (ImageSource)m_largeImage; set => m_largeImage = value; }
    }

    /// <summary>A button bound to an external command class.</summary>
    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data, RibbonItemType.PushButton)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
    }

    /// <summary>A button that drops down a list of push buttons.</summary>
    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> m_buttons = new List<PushButton>();

        internal PulldownButton(PulldownButtonData data) : this(data, RibbonItemType.PulldownButton) { }
        internal PulldownButton(PulldownButtonData data, RibbonItemType type) : base(data, type) { }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            if (m_buttons.Any(b => b.Name == buttonData.Name)) throw new Autodesk.Revit.Exceptions.ArgumentException("An item named " + buttonData.Name + " already exists.");
            PushButton button = new PushButton(buttonData) { Panel = Panel };
            m_buttons.Add(button);
            return button;
        }

        public void AddSeparator() { }
        public IList<RibbonItem> GetItems() => m_buttons.Cast<RibbonItem>().ToList();
    }

    /// <summary>A pulldown whose face runs the current button.</summary>
    public class SplitButton : PulldownButton
    {
        private PushButton m_current;

        internal SplitButton(SplitButtonData data) : base(data, RibbonItemType.SplitButton) { }

        public bool IsSynchronizedWithCurrentItem { get; set; } = true;

        public PushButton CurrentButton
        {
            get => m_current ?? GetItems().OfType<PushButton>().FirstOrDefault();
            set => m_current = value;
        }
    }
}
