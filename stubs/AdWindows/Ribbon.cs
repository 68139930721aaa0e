// Stand-in for the Revit host (AdWindows): written from this repository's callers; not Autodesk code.
// The host's ribbon as a plain object tree. WPF-typed values (brushes, images, orientation) are kept in
// object fields so that the tree itself also loads where no WPF exists (Mono); only their accessors need WPF.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.Windows
{
    /// <summary>The host's one ribbon (per process).</summary>
    public static class ComponentManager
    {
        private static readonly RibbonControl sm_ribbon = new RibbonControl();

        public static RibbonControl Ribbon
        {
            get { return sm_ribbon; }
        }

        /// <summary>Raised when the user activates a ribbon item, such as pressing a button, before its command runs.</summary>
        public static event EventHandler<UIElementActivatedEventArgs> UIElementActivated;

        /// <summary>Host: the user activates the item (see UIApplication.PressButton).</summary>
        public static void ActivateUIElement(RibbonItem item)
        {
            UIElementActivated?.Invoke(sm_ribbon, new UIElementActivatedEventArgs(item));
        }
    }

    public class UIElementActivatedEventArgs : EventArgs
    {
        public UIElementActivatedEventArgs(RibbonItem item)
        {
            Item = item;
        }

        /// <summary>The activated item.</summary>
        public RibbonItem Item { get; }
    }

    public class RibbonTabCollection : Collection<RibbonTab> { }
    public class RibbonPanelCollection : Collection<RibbonPanel> { }
    public class RibbonItemCollection : Collection<RibbonItem> { }

    public enum RibbonItemSize
    {
        Standard = 0,
        Large = 1
    }

    /// <summary>The ribbon: its tabs and the active one. The host starts with its own tab, active.</summary>
    public class RibbonControl
    {
        private readonly RibbonTabCollection m_tabs = new RibbonTabCollection();
        private RibbonTab m_activeTab;

        public RibbonControl()
        {
            RibbonTab hostTab = new RibbonTab { Id = "Modify", Name = "Modify", Title = "Modify" };
            m_tabs.Add(hostTab);
            m_activeTab = hostTab;
        }

        public RibbonTabCollection Tabs
        {
            get { return m_tabs; }
        }

        /// <summary>Setting another tab raises Deactivated on the old one and Activated on the new one.</summary>
        public RibbonTab ActiveTab
        {
            get { return m_activeTab; }
            set
            {
                if (ReferenceEquals(value, m_activeTab)) return;
                RibbonTab old = m_activeTab;
                m_activeTab = value;
                old?.RaiseDeactivated();
                value?.RaiseActivated();
            }
        }

        public RibbonTab FindTab(string id)
        {
            return m_tabs.FirstOrDefault((t) => t.Id == id);
        }
    }

    /// <summary>Colours of a tab's panels; unset values are null (the ribbon's defaults).</summary>
    public class TabTheme
    {
        private object m_panelTitleForeground;

        public System.Windows.Media.Brush PanelTitleForeground
        {
            get { return (System.Windows.Media.Brush)m_panelTitleForeground; }
            set { m_panelTitleForeground = value; }
        }
    }

    public class RibbonTab
    {
        private readonly RibbonPanelCollection m_panels = new RibbonPanelCollection();
        private readonly TabTheme m_theme = new TabTheme();

        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string KeyTip { get; set; }

        public RibbonPanelCollection Panels
        {
            get { return m_panels; }
        }

        public TabTheme ThemeInternal
        {
            get { return m_theme; }
        }

        public event EventHandler Activated;
        public event EventHandler Deactivated;

        internal void RaiseActivated()
        {
            Activated?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseDeactivated()
        {
            Deactivated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The panel whose source has this id.</summary>
        public RibbonPanel FindPanel(string id)
        {
            return m_panels.FirstOrDefault((p) => p.Source != null && p.Source.Id == id);
        }
    }

    public class RibbonPanel
    {
        private object m_titleBarBackground;

        public RibbonPanelSource Source { get; set; }

        public System.Windows.Media.Brush CustomPanelTitleBarBackground
        {
            get { return (System.Windows.Media.Brush)m_titleBarBackground; }
            set { m_titleBarBackground = value; }
        }

        /// <summary>The item with this id in the panel, also inside list and split buttons.</summary>
        public RibbonItem FindItem(string id)
        {
            return Source == null ? null : RibbonItem.Find(Source.Items, id);
        }
    }

    public class RibbonPanelSource
    {
        private readonly RibbonItemCollection m_items = new RibbonItemCollection();

        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }

        public RibbonItemCollection Items
        {
            get { return m_items; }
        }
    }

    public class RibbonItem
    {
        private string m_automationName;
        private object m_image;
        private object m_largeImage;

        public string Id { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string GroupName { get; set; }
        public string KeyTip { get; set; }
        public object ToolTip { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool ShowText { get; set; } = true;
        public bool ShowImage { get; set; } = true;
        public RibbonItemSize Size { get; set; } = RibbonItemSize.Standard;

        /// <summary>The name that UI automation sees: the text unless set otherwise.</summary>
        public string AutomationName
        {
            get { return m_automationName ?? Text; }
            set { m_automationName = value; }
        }

        public System.Windows.Media.ImageSource Image
        {
            get { return (System.Windows.Media.ImageSource)m_image; }
            set { m_image = value; }
        }

        public System.Windows.Media.ImageSource LargeImage
        {
            get { return (System.Windows.Media.ImageSource)m_largeImage; }
            set { m_largeImage = value; }
        }

        internal static RibbonItem Find(RibbonItemCollection items, string id)
        {
            foreach (RibbonItem item in items)
            {
                if (item.Id == id) return item;
                RibbonListButton list = item as RibbonListButton;
                RibbonItem sub = list == null ? null : Find(list.Items, id);
                if (sub != null) return sub;
            }
            return null;
        }
    }

    public class RibbonButton : RibbonItem
    {
        private object m_orientation;

        public object CommandParameter { get; set; }

        public System.Windows.Controls.Orientation Orientation
        {
            get { return m_orientation == null ? System.Windows.Controls.Orientation.Horizontal : (System.Windows.Controls.Orientation)m_orientation; }
            set { m_orientation = value; }
        }
    }

    /// <summary>A button that holds a list of buttons.</summary>
    public class RibbonListButton : RibbonButton
    {
        private readonly RibbonItemCollection m_items = new RibbonItemCollection();

        public RibbonItemCollection Items
        {
            get { return m_items; }
        }
    }

    public class RibbonSplitButton : RibbonListButton
    {
        public bool IsSynchronizedWithCurrentItem { get; set; } = true;
    }
}
