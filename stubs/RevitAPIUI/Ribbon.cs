// Stand-in for the Revit host (RevitAPIUI): written from this repository's callers; not Autodesk code.
// The add-in ribbon API. Every tab, panel and button made here is also an item of the host's ribbon tree
// (Autodesk.Windows.ComponentManager.Ribbon), and the two views share one state: Enabled is the tree item's
// IsEnabled, and what is removed from the tree is gone from GetRibbonPanels/GetItems too.
// Ids in the tree: panel source "CustomCtrl_%<tab>%<panel>", button "CustomCtrl_%<panel source id>%<name>".
using System;
using System.Collections.Generic;
using System.Linq;
using AW = Autodesk.Windows;

namespace Autodesk.Revit.UI
{
    /// <summary>The host's record of the tabs and panels that add-ins created (one per process).</summary>
    internal static class RibbonHost
    {
        private static readonly Dictionary<string, List<RibbonPanel>> sm_tabs = new Dictionary<string, List<RibbonPanel>>();

        internal static void CreateTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName)) throw new ArgumentNullException(nameof(tabName));
            if (sm_tabs.ContainsKey(tabName) || AW.ComponentManager.Ribbon.FindTab(tabName) != null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A tab named " + tabName + " already exists.");
            }
            sm_tabs.Add(tabName, new List<RibbonPanel>());
            TreeTab(tabName);
        }

        internal static List<RibbonPanel> GetPanels(string tabName)
        {
            List<RibbonPanel> panels;
            if (tabName == null || !sm_tabs.TryGetValue(tabName, out panels))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("There is no tab named " + tabName + ".");
            }
            AW.RibbonTab adTab = AW.ComponentManager.Ribbon.FindTab(tabName);
            return panels.Where((p) => adTab != null && adTab.Panels.Contains(p.m_adPanel)).ToList();
        }

        internal static RibbonPanel CreatePanel(string tabName, string panelName)
        {
            if (string.IsNullOrEmpty(panelName)) throw new ArgumentNullException(nameof(panelName));
            if (GetPanels(tabName).Any((p) => p.Name == panelName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The tab " + tabName + " already has a panel named " + panelName + ".");
            }
            AW.RibbonPanel adPanel = new AW.RibbonPanel();
            adPanel.Source = new AW.RibbonPanelSource { Id = "CustomCtrl_%" + tabName + "%" + panelName, Name = panelName, Title = panelName };
            TreeTab(tabName).Panels.Add(adPanel);
            RibbonPanel panel = new RibbonPanel(panelName, adPanel);
            sm_tabs[tabName].Add(panel);
            return panel;
        }

        /// <summary>The tree's tab with this id, added to the tree when it is not there.</summary>
        private static AW.RibbonTab TreeTab(string tabName)
        {
            AW.RibbonTab adTab = AW.ComponentManager.Ribbon.FindTab(tabName);
            if (adTab == null)
            {
                adTab = new AW.RibbonTab { Id = tabName, Name = tabName, Title = tabName };
                AW.ComponentManager.Ribbon.Tabs.Add(adTab);
            }
            return adTab;
        }

        /// <summary>Makes the tree item of a button: ids and texts as the host gives them.</summary>
        internal static T TreeItem<T>(string parentId, RibbonItemData data) where T : AW.RibbonButton, new()
        {
            ButtonData buttonData = data as ButtonData;
            T item = new T();
            item.Id = "CustomCtrl_%" + parentId + "%" + data.Name;
            item.Name = data.Name;
            item.Text = buttonData?.Text;
            item.ToolTip = data.ToolTip;
            item.Size = AW.RibbonItemSize.Large;
            if (buttonData != null && (buttonData.m_image != null || buttonData.m_largeImage != null)) SetImages(item, buttonData);
            return item;
        }

        private static void SetImages(AW.RibbonItem item, ButtonData buttonData)
        {
            item.Image = buttonData.Image;
            item.LargeImage = buttonData.LargeImage;
        }
    }

    public class RibbonPanel
    {
        internal readonly AW.RibbonPanel m_adPanel;
        private readonly List<RibbonItem> m_items = new List<RibbonItem>();

        internal RibbonPanel(string name, AW.RibbonPanel adPanel)
        {
            Name = name;
            m_adPanel = adPanel;
        }

        public string Name { get; }

        /// <summary>Adds a push button or a split button; names are unique in a panel.</summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (itemData == null) throw new ArgumentNullException(nameof(itemData));
            if (GetItems().Any((i) => i.Name == itemData.Name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The panel " + Name + " already has an item named " + itemData.Name + ".");
            }
            RibbonItem item;
            if (itemData is PushButtonData)
            {
                item = new PushButton((PushButtonData)itemData, RibbonHost.TreeItem<AW.RibbonButton>(m_adPanel.Source.Id, itemData));
            }
            else if (itemData is SplitButtonData)
            {
                item = new SplitButton((SplitButtonData)itemData, RibbonHost.TreeItem<AW.RibbonSplitButton>(m_adPanel.Source.Id, itemData));
            }
            else
            {
                // Only push buttons and split buttons are built here; anything else throws,
                // including a plain PulldownButtonData. Revit's AddItem also accepts pulldown
                // buttons, radio button groups, combo boxes and text boxes.
                throw new Autodesk.Revit.Exceptions.ArgumentException("This kind of item can't be added to a panel.");
            }
            m_adPanel.Source.Items.Add(item.m_adItem);
            m_items.Add(item);
            return item;
        }

        /// <summary>The panel's items in the order they were added.</summary>
        public List<RibbonItem> GetItems()
        {
            return m_items.Where((i) => m_adPanel.Source.Items.Contains(i.m_adItem)).ToList();
        }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string ToolTip { get; set; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name)
        {
            Text = text;
        }

        // object fields: the class also loads where no WPF exists (Mono)
        internal object m_image;
        internal object m_largeImage;

        public string Text { get; set; }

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
    }

    public class PushButtonData : ButtonData
    {
        /// <summary>assemblyName: the path of the assembly; className: the full name of its IExternalCommand.</summary>
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text)
        {
        }
    }

    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text)
        {
        }
    }

    /// <summary>A ribbon item; its state is that of its item in the host's ribbon tree.</summary>
    public abstract class RibbonItem
    {
        internal readonly AW.RibbonButton m_adItem;

        internal RibbonItem(string name, AW.RibbonButton adItem)
        {
            Name = name;
            m_adItem = adItem;
        }

        public string Name { get; }

        public bool Enabled
        {
            get { return m_adItem.IsEnabled; }
            set { m_adItem.IsEnabled = value; }
        }

        public string ToolTip
        {
            get { return m_adItem.ToolTip as string; }
            set { m_adItem.ToolTip = value; }
        }
    }

    public abstract class RibbonButton : RibbonItem
    {
        internal RibbonButton(string name, AW.RibbonButton adItem) : base(name, adItem)
        {
        }

        public System.Windows.Media.ImageSource Image
        {
            get { return m_adItem.Image; }
            set { m_adItem.Image = value; }
        }

        public System.Windows.Media.ImageSource LargeImage
        {
            get { return m_adItem.LargeImage; }
            set { m_adItem.LargeImage = value; }
        }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data, AW.RibbonButton adItem) : base(data.Name, adItem)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> m_buttons = new List<PushButton>();

        internal PulldownButton(string name, AW.RibbonListButton adItem) : base(name, adItem)
        {
        }

        internal AW.RibbonListButton ListItem
        {
            get { return (AW.RibbonListButton)m_adItem; }
        }

        /// <summary>Adds a push button to the list; names are unique in it.</summary>
        public PushButton AddPushButton(PushButtonData buttonData)
        {
            if (buttonData == null) throw new ArgumentNullException(nameof(buttonData));
            if (GetItems().Any((b) => b.Name == buttonData.Name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The button " + Name + " already has an item named " + buttonData.Name + ".");
            }
            PushButton button = new PushButton(buttonData, RibbonHost.TreeItem<AW.RibbonButton>(m_adItem.Id, buttonData));
            ListItem.Items.Add(button.m_adItem);
            m_buttons.Add(button);
            return button;
        }

        public IList<PushButton> GetItems()
        {
            return m_buttons.Where((b) => ListItem.Items.Contains(b.m_adItem)).ToList();
        }
    }

    public class SplitButton : PulldownButton
    {
        internal SplitButton(SplitButtonData data, AW.RibbonSplitButton adItem) : base(data.Name, adItem)
        {
        }

        public bool IsSynchronizedWithCurrentItem
        {
            get { return ((AW.RibbonSplitButton)m_adItem).IsSynchronizedWithCurrentItem; }
            set { ((AW.RibbonSplitButton)m_adItem).IsSynchronizedWithCurrentItem = value; }
        }
    }
}
