/*
 * Connects a host program to a running Revit session through one class whose state is almost
 * entirely static. The first instance built with a UIApplication fills the shared application,
 * command handler, schema, unit table, paths and selection stores, and later instances reuse them.
 * Ribbon buttons are built from command descriptions and kept in a registry keyed by command code,
 * so the enable, disable, toggle and remove calls can find them again. Model changes go through
 * one shared transaction slot that StartTransaction fills and CommitTransaction or
 * RollbackTransaction empties, so nested calls join the outer transaction. Element queries create
 * numbered selections with cursors, and property reads, filter scripts and aggregates walk those
 * cursors and format parameter values in the requested units.
 */
using PlatformUtilsMgd;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using ExtensibleStorage = Autodesk.Revit.DB.ExtensibleStorage;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;



namespace PlatformUtilsMgd
{
    /// <summary>
    /// Each instance holds only m_brOrigPtF. Everything else is static, so all instances see the
    /// same application, registry, selections, configuration and transaction.
    /// </summary>
    public class RevitUtilsMgd : IPitPlatformUtilsMgd
    {
        /// <summary>
        /// Aggregate that eval picks from the script prefix "sum((", "avg((", "min((" or "max((".
        /// kNone makes eval return an empty string.
        /// </summary>
        enum Funcs_e : int
        {
            kNone = 0,
            kSum,
            kAvg,
            kMin,
            kMax
        }

        /// <summary>
        /// Comparison that evalSel reads from the first of ==, !=, &lt; or &gt; after the arrow.
        /// selectElements applies it to text values.
        /// </summary>
        enum Op_e : int
        {
            kNoOp = 0,
            kEq,
            kNotEq,
            kLess,
            kMore
        }

        /// <summary>
        /// Reuses the static state of an earlier instance. It throws until an instance has been
        /// built with a UIApplication, so the add-in must create the first instance through the
        /// other constructor.
        /// </summary>
        internal RevitUtilsMgd()
        {
            if (sm_uiApp == null)
            {
                throw new Exception("This Object must be instanciated directly from the Addin first.");
            }
        }

        /// <summary>
        /// The first call fills the shared static state, and later calls refresh only the per-call
        /// parts; see init.
        /// </summary>
        internal RevitUtilsMgd(UIApplication pi_App)
        {
            init(pi_App);
        }

        /// <summary>
        /// Process.MainWindowHandle is zero when the process has no visible main window.
        /// </summary>
        public IntPtr GetMainApplicationWindowHandle()
        {
            
            Process currentProcess = Process.GetCurrentProcess();
            return currentProcess.MainWindowHandle;
        }        

        /// <summary>
        /// Modal: the call blocks until the dialog closes. The tab activation handler also calls
        /// it.
        /// </summary>
        public void ShowInfoDlg()
        {
            InfoForm infodlg = new InfoForm();
            infodlg.ShowDialog();
        }

        public bool Test()
        {
            return false;
        }

        /// <summary>
        /// Adds a test button to a "Test" panel of the pitFM tab and restyles its AdWindows
        /// counterpart using images taken from a sibling item. Returns false unless an assembly is
        /// registered under "Pit.Test.TestUm".
        /// </summary>
        public bool Test(object pi_oCmdData)
        {
            string cRibbonTab = "pitFM";
            ExternalCommandData pi_cmdData = null;
            
            if (pi_oCmdData != null)
            {
                // The cast throws InvalidCastException for any object other than
                // ExternalCommandData.
                pi_cmdData = (ExternalCommandData)pi_oCmdData;
            }

            UIDocument uiDoc = sm_uiApp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uiDoc.Document;

            bool bRes = true;

            Assembly assTest;
            // The registered assembly supplies the file path that the new button loads its command
            // class from.
            if (!sm_DynamicCommandClasses.TryGetValue("Pit.Test.TestUm", out assTest)) return false;
            

            // Finds or creates the Revit panel; getRibbonPanel also makes sure the tab exists
            // first.
            RibbonPanel ribbonPanel = getRibbonPanel(cRibbonTab, "Test");

            // Revit loads the named class from assTest.Location when the button is pressed. The
            // class name is fixed, so the registered assembly must contain it.
            PushButton button = ribbonPanel.AddItem(new PushButtonData("Test_Mgd", "Test-Mgd", assTest.Location, "PitISRevitInterfaceAddinDynamic" + ".PIT_AppCommand_Pit_Test_TestUm")) as PushButton;

            // The AdWindows panel must exist, because its lookup does not tolerate a missing tab.
            Autodesk.Windows.RibbonPanel panel = getPanelADWIN(cRibbonTab, "Test");
            // button1 is expected to be another item of the same panel. Its images are copied onto
            // button2 below, so a missing item ends in NullReferenceException.
            Autodesk.Windows.RibbonButton button1 = panel.FindItem("CustomCtrl_%CustomCtrl_%Pit%Test%TestMgd") as Autodesk.Windows.RibbonButton;
            Autodesk.Windows.RibbonButton button2 = panel.FindItem("CustomCtrl_%CustomCtrl_%Pit%Test%Test_Mgd") as Autodesk.Windows.RibbonButton;

            // Renames and restyles only the AdWindows side of the button. The Revit-side
            // PushButton keeps the name "Test_Mgd".
            button2.Id = "Pit.Test.TEST1";
            button2.IsEnabled = true;
            button2.GroupName = "Test";
            button2.Name = "TEST1";
            button2.Text = button2.Name;
            button2.ShowImage = true;
            button2.ShowText = true;
            button2.LargeImage = button1.LargeImage;
            button2.Image = button1.Image;
            button2.Size = Autodesk.Windows.RibbonItemSize.Large;
            button2.Orientation = System.Windows.Controls.Orientation.Vertical;
            button2.KeyTip = "T1";


            return bRes;
        }

        /// <summary>
        /// Creates ribbon items for each description in list order and skips item types other than
        /// push and split buttons. createPushButton swallows its own failures, but
        /// createSplitButton does not, so an exception there stops the loop and leaves later
        /// descriptions unprocessed. The method returns true whenever it reaches the end.
        /// </summary>
        public bool CreateCommandMenu(List<PitAppMgdCommand> pi_alCommands)
        {
            // The registry is created once and survives across calls, so commands that are already
            // registered are not created twice.
            if (sm_RibbonCommands == null)
            {
                sm_RibbonCommands = new Dictionary<string, PitAppMgdCommand>();
            }

            foreach (PitAppMgdCommand Cmd in pi_alCommands)
            {
                switch (Cmd.ItemType)
                {
                    case PitAppMgdCommand.ItemType_e.kItemPushButton:
                        // Sub-commands of split buttons are handled inside createSplitButton; a
                        // push button description goes straight to the panel.
                        createPushButton(Cmd);
                        break;
                    case PitAppMgdCommand.ItemType_e.kItemSplitButton:
                        createSplitButton(Cmd);
                        break;
                    default:
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the AdWindows tab named pi_cTabName. The tab is created through Revit first, and
        /// directly in AdWindows as a fallback. The result is null only when no AdWindows ribbon
        /// exists. RemoveUiCommand calls this too, so a lookup there can create the tab as a side
        /// effect.
        /// </summary>
        private Autodesk.Windows.RibbonTab getRibbonTab(string pi_cTabName)
        {
            if (Autodesk.Windows.ComponentManager.Ribbon == null)
            {
                return null;
            }

            Autodesk.Windows.RibbonTab pitTab = null;

            // GetRibbonPanels throws when Revit has no tab of that name, and the catch then
            // creates the tab. The call serves only as that probe.
            try
            {
                List<RibbonPanel> dummyPanels = sm_uiApp.GetRibbonPanels(pi_cTabName);
            }
            catch
            {
                sm_uiApp.CreateRibbonTab(pi_cTabName);
            }

            // A tab that Revit knows is normally found here. The manual creation below covers the
            // case where AdWindows does not report it.
            pitTab = Autodesk.Windows.ComponentManager.Ribbon.FindTab(pi_cTabName);
            if (pitTab == null)
            {
                pitTab = new Autodesk.Windows.RibbonTab();
                pitTab.Title = pi_cTabName;
                pitTab.Id = pi_cTabName;
                Autodesk.Windows.ComponentManager.Ribbon.Tabs. Add(pitTab);
            }

            // Reset on every call, so each lookup reassigns the keytip.
            pitTab.KeyTip = "PIT";

            return pitTab;
        }

        /// <summary>
        /// Looks up the Revit-side panel by exact, case-sensitive name and creates it when missing.
        /// getRibbonTab runs first so the tab exists before GetRibbonPanels and CreateRibbonPanel
        /// are called on it.
        /// </summary>
        private RibbonPanel getRibbonPanel(string pi_cRibbonTab, string pi_cName)
        {
            Autodesk.Windows.RibbonTab pitTab = getRibbonTab(pi_cRibbonTab);
            List<RibbonPanel> panels = sm_uiApp.GetRibbonPanels(pi_cRibbonTab);

            foreach (RibbonPanel rp in panels)
            {
                if (rp.Name.Equals(pi_cName))
                {
                    return rp;
                }
            }

            // A new panel is appended at the end of the tab's panel list.
            return sm_uiApp.CreateRibbonPanel(pi_cRibbonTab, pi_cName);
        }

        /// <summary>
        /// Gets the AdWindows view of a panel: first by id through FindPanel, then by matching the
        /// source title. Returns null when neither matches. The tab must exist, because a null
        /// FindTab result is dereferenced on the next line.
        /// </summary>
        private Autodesk.Windows.RibbonPanel? getPanelADWIN(string pi_cRibbonTab, string pi_cName)
        {
            Autodesk.Windows.RibbonTab? pitTab = Autodesk.Windows.ComponentManager.Ribbon.FindTab(pi_cRibbonTab);
            Autodesk.Windows.RibbonPanel? res = pitTab.FindPanel(pi_cName);
            if (res != null) return res;

            foreach (var panel in pitTab.Panels)
            {
                // Revit-created panels may carry an id other than their name, so the title
                // comparison catches panels that FindPanel misses.
                if (panel.Source.Title.Equals(pi_cName)) return panel;
            }

            return null;
        }

        /// <summary>
        /// Checks the command registry, not the ribbon. A button counts as existing once
        /// createPushButton or createSplitButton has registered its code. The returned button is
        /// the Revit-side item stored in the CommandTarget.
        /// </summary>
        private bool pushButtonExists(string pi_cCmdName, out PushButton po_Button)
        {
            po_Button = null;
            PitAppMgdCommand Cmd;
            if (sm_RibbonCommands.TryGetValue(pi_cCmdName, out Cmd))
            {
                // CommandTarget.m_RevitButton holds the Revit PushButton. A registered entry whose
                // Target is not a CommandTarget would throw NullReferenceException here.
                po_Button = (Cmd.Target as CommandTarget).m_RevitButton as PushButton;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike pushButtonExists, this looks at the live ribbon: the tab, then the Revit panel
        /// named GroupName, then an item whose name equals CommandName. When the matching item is
        /// not a split button, it still returns true and po_Button is null.
        /// </summary>
        private bool splitButtonExists(PitAppMgdCommand pi_Cmd, out SplitButton po_Button)
        {
            po_Button = null;
            Autodesk.Windows.RibbonTab pitTab = Autodesk.Windows.ComponentManager.Ribbon.FindTab(pi_Cmd.MenuName);
            if (pitTab == null) return false;

            RibbonPanel rPanel = null;
            // Panel and item names are compared with Equals, so the match is exact and
            // case-sensitive.
            List<RibbonPanel> panels = sm_uiApp.GetRibbonPanels(pi_Cmd.MenuName);
            foreach (RibbonPanel rp in panels)
            {
                if (rp.Name.Equals(pi_Cmd.GroupName))
                {
                    rPanel = rp;
                    break;
                }
            }
            if (rPanel == null) return false;

            List<RibbonItem> items = rPanel.GetItems();
            foreach (RibbonItem item in items)
            {
                if (item.Name.Equals(pi_Cmd.CommandName))
                {
                    po_Button = item as SplitButton;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds one Revit push button for a command and links it to its AdWindows twin. The command
        /// class is the first type in the add-in assembly whose CPITCommandNameAttribute name is a
        /// suffix of CommandCode. Every exception is swallowed. Because the registry entry is
        /// written last, a command is registered only when every step before it succeeded.
        /// </summary>
        private void createPushButton(PitAppMgdCommand pi_Cmd)
        {
            try
            {
                PushButton rb = null;
                // A code that is already registered is left unchanged, so duplicate descriptions
                // in one list create one button.
                if (pushButtonExists(pi_Cmd.CommandCode, out rb))
                {
                    return;
                }

                // With no add-in assembly found at init, typesOfThisModule is null and the method
                // returns on the next line before using it.
                Type[] typesOfThisModule = sm_PitISRevitInterfaceAddinAssembly?.GetTypes();
                Type typeFound = null;
                if (sm_PitISRevitInterfaceAddinAssembly == null) return;

                foreach (Type type in typesOfThisModule)
                {
                    // Check our custom attribute on each type to find a match
                    string cName = type.GetCustomAttribute<CPITCommandNameAttribute>()?.CommandName;
                    // Suffix match: code "Pit.Test.Run" matches attribute names "Run" or
                    // "Test.Run", and the first type in GetTypes order wins. Types without the
                    // attribute yield null and are skipped.
                    if (!string.IsNullOrEmpty(cName) && pi_Cmd.CommandCode.EndsWith(cName))
                    {
                        typeFound = type;
                        break;
                    }
                }
                // No matching command class means no button at all; nothing is added to the ribbon
                // or the registry.
                if (typeFound == null) return;


                RibbonPanel rPanel = getRibbonPanel(pi_Cmd.MenuName, pi_Cmd.GroupName);
                // CommandName is the internal item name and CommandText the label. Revit loads
                // typeFound from the add-in assembly file when the button is pressed.
                PushButtonData pbd = new PushButtonData(pi_Cmd.CommandName, pi_Cmd.CommandText, sm_PitISRevitInterfaceAddinAssembly.Location, typeFound.FullName);
                rb = rPanel.AddItem(pbd) as PushButton;
                rb.ToolTip = pi_Cmd.ToolTip;
                // The Uri constructor needs an absolute path. A relative one throws
                // UriFormatException after the button has been added, and the outer catch swallows
                // it, leaving the command unregistered.
                rb.Image = new BitmapImage(new Uri(pi_Cmd.CommandIconSmallFqnPath));
                rb.LargeImage = new BitmapImage(new Uri(pi_Cmd.CommandIconLargeFqnPath));
                rb.Enabled = pi_Cmd.Enabled;

                // THIS IS A HACK - SEARCH FOR THE ACTUAL COMMAND BUTTON BEHIND THE REVIT RIBBON ITEM
                Autodesk.Windows.RibbonPanel panel = getPanelADWIN(pi_Cmd.MenuName, pi_Cmd.GroupName);
                // Finds the AdWindows button whose AutomationName equals CommandText, so two
                // buttons with the same label in one panel resolve to the first. First throws when
                // nothing matches, which ends in the outer catch.
                Autodesk.Windows.RibbonButton button2 = panel.Source.Items.Where((e) => (e as Autodesk.Windows.RibbonButton).AutomationName.Equals(pi_Cmd.CommandText)).First() as Autodesk.Windows.RibbonButton;
                // The AdWindows item carries the command code, so the code is available wherever
                // the button is handled.
                button2.CommandParameter = pi_Cmd.CommandCode;

                // CommandTarget pairs the Revit PushButton, which enable, disable and toggle use,
                // with the AdWindows button, which RemoveUiCommand uses.
                pi_Cmd.Target = new CommandTarget(rb, button2);
                // Dictionary.Add throws on a duplicate code. pushButtonExists ran at the start, so
                // this is reached only for new codes.
                sm_RibbonCommands.Add(pi_Cmd.CommandCode, pi_Cmd);
            }
            catch (Exception ex)
            {}
        }

        /// <summary>
        /// Creates or reuses a split button named CommandName in the GroupName panel, then adds
        /// each unregistered sub-command as a push button inside it. Nothing is caught here, so
        /// failures reach the caller of CreateCommandMenu. A sub-command without a matching command
        /// class ends the whole method, and later sub-commands are not added.
        /// </summary>
        private void createSplitButton(PitAppMgdCommand pi_Cmd)
        {
            // The Revit panel is created before the AdWindows lookup so getPanelADWIN can find it.
            // panel is the live object, so items added below show up in panel.Source.Items.
            RibbonPanel rPanel = getRibbonPanel(pi_Cmd.MenuName, pi_Cmd.GroupName);
            Autodesk.Windows.RibbonPanel panel = getPanelADWIN(pi_Cmd.MenuName, pi_Cmd.GroupName);

            SplitButton sb = null;
            if (!splitButtonExists(pi_Cmd, out sb))
            {
                // Name and label are both CommandName. The AdWindows search below relies on this,
                // because it matches the split button by Text.
                SplitButtonData sbd = new SplitButtonData(pi_Cmd.CommandName, pi_Cmd.CommandName);
                sb = rPanel.AddItem(sbd) as SplitButton;
                // When true, the split button's top button follows the last sub-command used.
                sb.IsSynchronizedWithCurrentItem = pi_Cmd.SplitButtonSynchronized;
            }

            // Sub-commands are added in list order, which is also their order in the drop-down.
            foreach (PitAppMgdCommand cmd in pi_Cmd.SubCommands)
            {
                PushButton pb = null;
                // Sub-commands that are already registered are skipped, so calling again with the
                // same tree adds only the new ones.
                if (!pushButtonExists(cmd.CommandCode, out pb))
                {

                    Type[] typesOfThisModule = sm_PitISRevitInterfaceAddinAssembly?.GetTypes();
                    Type typeFound = null;
                    if (sm_PitISRevitInterfaceAddinAssembly == null) return;

                    foreach (Type type in typesOfThisModule)
                    {
                        // Check our custom attribute on each type to find a match
                        string cName = type.GetCustomAttribute<CPITCommandNameAttribute>()?.CommandName;
                        // Same suffix rule as in createPushButton: the first type whose attribute
                        // name ends the code wins.
                        if (!string.IsNullOrEmpty(cName) && cmd.CommandCode.EndsWith(cName))
                        {
                            typeFound = type;
                            break;
                        }
                    }
                    if (typeFound == null) return;


                    PushButtonData pbd = new PushButtonData(cmd.CommandName, cmd.CommandText, sm_PitISRevitInterfaceAddinAssembly.Location, typeFound.FullName);
                    // AddPushButton places the button inside the split button instead of directly
                    // on the panel.
                    pb = sb.AddPushButton(pbd);
                    pb.ToolTip = cmd.ToolTip;
                    pb.Image = new BitmapImage(new Uri(cmd.CommandIconSmallFqnPath));
                    pb.LargeImage = new BitmapImage(new Uri(cmd.CommandIconLargeFqnPath));
                    pb.Enabled = cmd.Enabled;

                    // THIS IS A HACK - NEED TO SEARCH ACTUAL SPLIT BUTTON BEHIND REVIT RIBBON ITEM
                    Autodesk.Windows.RibbonSplitButton sb2 = panel.Source.Items.Where((e) => e.GetType().Equals(typeof(Autodesk.Windows.RibbonSplitButton)) && (e as Autodesk.Windows.RibbonSplitButton).Text != null && (e as Autodesk.Windows.RibbonSplitButton).Text.Equals(pi_Cmd.CommandName)).First() as Autodesk.Windows.RibbonSplitButton;
                    // Inside the split button, the child is found by AutomationName equal to
                    // CommandText, the same rule createPushButton uses for panel buttons.
                    Autodesk.Windows.RibbonButton button2 = sb2.Items.Where((e) => (e as Autodesk.Windows.RibbonButton).AutomationName.Equals(cmd.CommandText)).First() as Autodesk.Windows.RibbonButton;
                    button2.CommandParameter = cmd.CommandCode;
                    cmd.Target = new CommandTarget(pb, button2);
                    // The sub-command is registered on its own code, so enable, disable, toggle
                    // and remove can address it like a plain push button.
                    sm_RibbonCommands.Add(cmd.CommandCode, cmd);
                }
            }
        }

        /// <summary>
        /// Runs on each activation of a tab formatted by FormatCommandMenu. Panel titles turn
        /// white, and then the info dialog opens modally, so the handler does not return until the
        /// dialog is closed.
        /// </summary>
        private void ComponentManager_RibbonTabUIElementActivated(object sender, EventArgs e)
        {
            Autodesk.Windows.RibbonTab senderTab = sender as Autodesk.Windows.RibbonTab;
            SolidColorBrush brush = new SolidColorBrush();
            brush.Color = Colors.White;
            // The Deactivated handler writes back the brush that init saved, undoing this change
            // when the tab loses focus.
            senderTab.ThemeInternal.PanelTitleForeground = brush;


            // LEGACY HACK
            ShowInfoDlg();
        }

        /// <summary>
        /// Restores the panel title brush that init read from the tab that was active at that time.
        /// That brush may differ from this tab's own original.
        /// </summary>
        private void ComponentManager_RibbonTabUIElementDeactivated(object sender, EventArgs e)
        {
            Autodesk.Windows.RibbonTab senderTab = sender as Autodesk.Windows.RibbonTab;
            senderTab.ThemeInternal.PanelTitleForeground = m_brOrigPtF;
        }

        /// <summary>
        /// Returns the code that SetActivatedUiElement stored. It is static, so the last value set
        /// by any instance wins.
        /// </summary>
        public string GetActivatedUiElement()
        {
            return sm_cActivatedUiElem;
        }

        /// <summary>
        /// CommandResultFeedback uses this value as its registry key, so it must be set before
        /// feedback is reported.
        /// </summary>
        public void SetActivatedUiElement(string pi_cCmdElement)
        {
            sm_cActivatedUiElem = pi_cCmdElement;
        }

        /// <summary>
        /// Looks up a command by index within a group. First throws InvalidOperationException when
        /// nothing matches, and a null registry throws before that. With several matches, the first
        /// in registry order is used.
        /// </summary>
        public void EnableUiCommand(int pi_cCommandIndex, string groupName)
        {
            PitAppMgdCommand Cmd = sm_RibbonCommands.Values.Where((cmd) => cmd.CommandIndex == pi_cCommandIndex && cmd.GroupName.Equals(groupName)).First();
            EnableUiCommand(Cmd.CommandCode);
        }

        /// <summary>
        /// Returns quietly when the code is empty or unknown, or when no menu has been built yet.
        /// </summary>
        public void EnableUiCommand(string pi_cCommand)
        {
            if (string.IsNullOrEmpty(pi_cCommand) || sm_RibbonCommands == null) return;

            PitAppMgdCommand Cmd;
            // Only registered codes can be enabled; buttons added outside createPushButton and
            // createSplitButton are out of reach.
            if (!sm_RibbonCommands.TryGetValue(pi_cCommand, out Cmd)) return;

            if (Cmd == null) return;


            ((Cmd.Target as CommandTarget).m_RevitButton as PushButton).Enabled = true; // enable command
        }

        /// <summary>
        /// Same lookup rule as EnableUiCommand(int, string), with the same exceptions when nothing
        /// matches.
        /// </summary>
        public void DisableUiCommand(int pi_cCommandIndex, string groupName)
        {
            PitAppMgdCommand Cmd = sm_RibbonCommands.Values.Where((cmd) => cmd.CommandIndex == pi_cCommandIndex && cmd.GroupName.Equals(groupName)).First();
            DisableUiCommand(Cmd.CommandCode);
        }

        /// <summary>
        /// Expects CreateCommandMenu to have run: the registry is used without a null check, so an
        /// earlier call throws NullReferenceException.
        /// </summary>
        public void DisableUiCommand(string pi_cCommand)
        {
            if (string.IsNullOrEmpty(pi_cCommand)) return;

            PitAppMgdCommand Cmd;
            if (!sm_RibbonCommands.TryGetValue(pi_cCommand, out Cmd)) return;

            if (Cmd == null) return;


            ((Cmd.Target as CommandTarget).m_RevitButton as PushButton).Enabled = false; // disable command
        }

        /// <summary>
        /// Same lookup rule as EnableUiCommand(int, string).
        /// </summary>
        public void ToggleUiCommand(int pi_cCommandIndex, string groupName)
        {
            PitAppMgdCommand Cmd = sm_RibbonCommands.Values.Where((cmd) => cmd.CommandIndex == pi_cCommandIndex && cmd.GroupName.Equals(groupName)).First();
            ToggleUiCommand(Cmd.CommandCode);
        }

        /// <summary>
        /// Flips the Revit button's Enabled state, so two calls restore the original state. An
        /// unknown code is ignored.
        /// </summary>
        public void ToggleUiCommand(string pi_cCommand)
        {
            if (string.IsNullOrEmpty(pi_cCommand)) return;

            PitAppMgdCommand Cmd;
            if (!sm_RibbonCommands.TryGetValue(pi_cCommand, out Cmd)) return;

            if (Cmd == null) return;


            ((Cmd.Target as CommandTarget).m_RevitButton as PushButton).Enabled = !((Cmd.Target as CommandTarget).m_RevitButton as PushButton).Enabled; // toggle command
        }

        /// <summary>
        /// Removes a command's AdWindows item from the ribbon and drops the command from the
        /// registry. Containers left empty are pruned upward: the split button, then the panel,
        /// then the tab. Only the AdWindows collections are changed.
        /// </summary>
        public void RemoveUiCommand(string pi_cCommand)
        {
            if (string.IsNullOrEmpty(pi_cCommand)) return;

            PitAppMgdCommand Cmd;
            if (!sm_RibbonCommands.TryGetValue(pi_cCommand, out Cmd)) return;

            if (Cmd == null) return;

            // This is the AdWindows half of the CommandTarget; all removals below work on
            // AdWindows collections.
            Autodesk.Windows.RibbonItem button = (Cmd.Target as CommandTarget).m_AdButton as Autodesk.Windows.RibbonButton;
            // getRibbonTab creates the tab when it is missing and returns null only when there is
            // no AdWindows ribbon. In that case only the registry entry is dropped.
            Autodesk.Windows.RibbonTab pitTab = getRibbonTab(Cmd.MenuName);
            if (pitTab == null)
            {
                sm_RibbonCommands.Remove(pi_cCommand);
                return;
            }

            // The panel must exist: a missing one makes the Items access below throw
            // NullReferenceException.
            Autodesk.Windows.RibbonPanel panel = getPanelADWIN(Cmd.MenuName, Cmd.GroupName);
            // Example: a split button holds A and B. Removing A takes it out of the split, which
            // still has one item, and the panel-level Remove then finds nothing. Removing B
            // empties the split, so button becomes the split button itself and the panel drops it.
            if (-1 == panel.Source.Items.IndexOf(button)) // might be a button that lays within a list button or split button
            {
                foreach (var panelItem in panel.Source.Items)
                {
                    if (panelItem.GetType().Equals(typeof(Autodesk.Windows.RibbonSplitButton)))
                    {
                        Autodesk.Windows.RibbonSplitButton splitButton = panelItem as Autodesk.Windows.RibbonSplitButton;
                        int nIdx = splitButton.Items.IndexOf(button);
                        if (-1 != nIdx)
                        {
                            splitButton.Items.RemoveAt(nIdx);
                            // The split button still has items, so it stays. The panel-level
                            // Remove below then does nothing, because the nested button is not a
                            // direct child.
                            if (0 != splitButton.Items.Count) break;
                            button = splitButton;
                            break;
                        }
                    }
                }
            }
            // Remove returns false and changes nothing when button is not a direct child of the
            // panel.
            panel.Source.Items.Remove(button);
            // A panel left without items is taken off the tab, and a tab left without panels is
            // taken off the ribbon.
            if (panel.Source.Items.Count == 0)
            {
                pitTab.Panels.Remove(panel);
            }
            if (pitTab.Panels.Count == 0)
            {
                Autodesk.Windows.ComponentManager.Ribbon.Tabs.Remove(pitTab);
            }

            sm_RibbonCommands.Remove(pi_cCommand);
        }

        /// <summary>
        /// Applies the toggle rules of the last activated command after it has run.
        /// SetActivatedUiElement must have been called before: with a null key, TryGetValue throws
        /// ArgumentNullException.
        /// </summary>
        public void CommandResultFeedback(bool pi_bSuccess)
        {
            PitAppMgdCommand Cmd;
            if (!sm_RibbonCommands.TryGetValue(sm_cActivatedUiElem, out Cmd)) return;

            if (Cmd == null) return;


            // ToggleOnAction flips the command's own button. ToggleOtherOnAction names a second
            // command whose button is flipped as well. Each flip is a plain negation, so applying
            // the feedback twice restores both states.
            if (Cmd.ToggleOnAction)
            {
                ((Cmd.Target as CommandTarget).m_RevitButton as PushButton).Enabled = !((Cmd.Target as CommandTarget).m_RevitButton as PushButton).Enabled; // toggle command
            }
            // ToggleOtherOnAction must hold a registered PitAppMgdCommand with a CommandTarget;
            // any other object makes the chain below throw NullReferenceException.
            if (Cmd.ToggleOtherOnAction != null)
            {
                (((Cmd.ToggleOtherOnAction as PitAppMgdCommand).Target as CommandTarget).m_RevitButton as PushButton).Enabled = !(((Cmd.ToggleOtherOnAction as PitAppMgdCommand).Target as CommandTarget).m_RevitButton as PushButton).Enabled; // toggle other command
            }
        }

        /// <summary>
        /// Hooks the activation handlers to the tab and colors the title bars of its current
        /// panels. Each call adds another pair of handlers, so calling it twice shows the info
        /// dialog twice per activation. Panels added later keep the default title bar. A missing
        /// tab throws NullReferenceException.
        /// </summary>
        public bool FormatCommandMenu(string pi_cMenuName)
        {
            Autodesk.Windows.RibbonTab pitTab = Autodesk.Windows.ComponentManager.Ribbon.FindTab(pi_cMenuName);
            pitTab.Activated += ComponentManager_RibbonTabUIElementActivated;
            pitTab.Deactivated += ComponentManager_RibbonTabUIElementDeactivated;

            SolidColorBrush brush = new SolidColorBrush();
            // ColorConverter parses the hex text into a Color, and the same brush object is shared
            // by every panel.
            brush.Color = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#ef181e");


            // Only the panels present now are colored; the loop is not repeated when panels are
            // added later.
            foreach (var panel in pitTab.Panels)
            {
                panel.CustomPanelTitleBarBackground = brush;
            }

            return true;
        }

        /// <summary>
        /// Stamps the project information with the current time in the shared parameter
        /// pit_LastPitExchange, when a shared parameter file is set, and then stores pi_cValue as
        /// its metadata.
        /// </summary>
        public bool AttachMetaDataToFile(string pi_cValue)
        {
            // If a transaction is already open, StartTransaction joins it, and the
            // CommitTransaction below commits that outer transaction.
            StartTransaction("Set_ProjectInformation_LastPitExchange");

            try
            {
                if (SharedParameter.SharedParameterFileIsSet(sm_uiApp))
                {
                    // DateTime.Now.ToString uses the current culture, so the stored text follows
                    // the user's date format.
                    SharedParameter.SetSharedParameter(sm_uiApp,
                            sm_uiApp.ActiveUIDocument.Document.ProjectInformation,
                            "pit",
                            "pit_LastPitExchange",
                            DateTime.Now.ToString(),
                            Autodesk.Revit.DB.SpecTypeId.String.Text,
                            false,
                            true);
                }
                // Committed before the metadata call so that AttachMetaDataToElement_Elem finds no
                // open transaction and opens and commits its own.
                CommitTransaction();
             
                // The metadata step catches its own errors and reports them as false, so this
                // catch handles only failures before the commit.
                return AttachMetaDataToElement_Elem(sm_uiApp.ActiveUIDocument.Document.ProjectInformation, pi_cValue);
            }
            catch (Exception e)
            {
                RollbackTransaction();
                return false;
            }
        }

        public bool DeleteMetaDataFromFile()
        {
            // ProjectInformation is the document's single project information element, so
            // file-level metadata lives on it.
            return DeleteMetaDataFromElement_Elem(sm_uiApp.ActiveUIDocument.Document.ProjectInformation);
        }

        public string GetMetaDataFromFile()
        {
            // Returns "" when the project information carries no PIT entity.
            return GetMetaDataFromElement_Elem(sm_uiApp.ActiveUIDocument.Document.ProjectInformation);
        }

        public string GetCurrentAddinDataPath()
        {
            // Set once by initAddinDataPath to the data path followed by bin, the Revit version
            // and data.
            return sm_dataPath;
        }

        public string GetRevitVersion()
        {
            // Revit's version number string. The path init steps use it, so each Revit version
            // gets its own folders.
            return sm_uiApp.Application.VersionNumber;
        }

        public string GetPitISRevitInterfaceVersion()
        {
            // Major and minor parts of the informational version, joined with a dot; the build
            // parts are left out.
            return GlobalStrings.AssemblyInformationalVersion.Major + "." + GlobalStrings.AssemblyInformationalVersion.Minor;
        }

        public string GetInstallDirectoryCompanyBit()
        {
            return GlobalStrings.CompanyNameDirectory;
        }

        public string GetInstallDirectoryProductBit()
        {
            return GlobalStrings.ProductNameDirectory;
        }

        public string GetProgPathFromRegistry()
        {
            // The value comes from GlobalStrings; this method does no registry access itself.
            return GlobalStrings.ProgramPath;
        }

        public string GetDataPathFromRegistry()
        {
            // Read from GlobalStrings; initTempPath and initAddinDataPath build their folders
            // under this path.
            return GlobalStrings.DataPath;
        }

        public string GetUserPathFromRegistry()
        {
            // Read from GlobalStrings, like the other path getters.
            return GlobalStrings.UserPath;
        }

        public string GetActiveAddinName()
        {
            return sm_uiApp.ActiveAddInId.GetAddInName();
        }

        /// <summary>
        /// Saves to the document's existing path. Document.Save throws for a document that has
        /// never been saved, and that ends in false.
        /// </summary>
        public bool SaveCurrentFile()
        {
            try
            {
                sm_uiApp.ActiveUIDocument.Document.Save();
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the document's length display unit to meters per unit; for example, feet and
        /// fractional inches give 0.3048. Meters-and-centimeters counts as meters, and any unit not
        /// listed falls back to the inch factor 0.0254.
        /// </summary>
        public double GetCurrentConversionFactor2Meter()
        {            
            FormatOptions fo = null;
            // GetFormatOptions for SpecTypeId.Length gives the document's length formatting,
            // including its display unit.
            fo = sm_uiApp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(Autodesk.Revit.DB.SpecTypeId.Length);

            ForgeTypeId fid = fo.GetUnitTypeId();
            if (fid == UnitTypeId.Millimeters) return 0.001;
            if (fid == UnitTypeId.Centimeters) return 0.01;
            if (fid == UnitTypeId.Meters) return 1.0;
            if (fid == UnitTypeId.Feet) return 0.3048;
            if (fid == UnitTypeId.FeetFractionalInches) return 0.3048;
            if (fid == UnitTypeId.Decimeters) return 0.1;
            if (fid == UnitTypeId.MetersCentimeters) return 1.0;
            if (fid == UnitTypeId.Inches) return 0.0254;

            return 0.0254;
        }

        public bool PrepareCurrentModel(string cmdCode)
        {
            UIDocument uiDoc = sm_uiApp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uiDoc.Document;

            // PrepareModellForFMExchange runs its own transactions and saves the document.
            return SharedParameter.PrepareModellForFMExchange(sm_uiApp);
        }

        public bool ReprepareCurrentModel(string cmdCode)
        {
            // Makes the same call as PrepareCurrentModel.
            return SharedParameter.PrepareModellForFMExchange(sm_uiApp);
        }

        /// <summary>
        /// Wraps BIMVisualization.InkCurrentModel in the shared transaction: commit and view
        /// refresh on success, rollback on failure. Because StartTransaction joins an open
        /// transaction, a caller's transaction is committed or rolled back here as well.
        /// </summary>
        public bool InkCurrentModel(string cmdCode)
        {
            UIDocument uiDoc = sm_uiApp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uiDoc.Document;

            StartTransaction("InkCurrentModel");

            if (BIMVisualization.InkCurrentModel(sm_uiApp))
            {
                CommitTransaction();
                // The refresh comes after the commit, so the view shows the committed state.
                uiDoc.RefreshActiveView();
                return true;
            }
            else
            {
                RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Same transaction pattern as InkCurrentModel, around BIMVisualization.FilterCurrentView.
        /// </summary>
        public bool FilterElements(string cmdCode)
        {
            UIDocument uiDoc = sm_uiApp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uiDoc.Document;

            StartTransaction("FilterElements");
            if (BIMVisualization.FilterCurrentView(sm_uiApp))
            {
                CommitTransaction();
                uiDoc.RefreshActiveView();
                return true;
            }
            else
            {
                RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Builds an area plan and a schedule in one transaction, with AreaIntersectsPreprocessor
        /// handling failures, and then switches the active view to the new plan. Returns true as
        /// soon as the creation call succeeded; the follow-up steps do not change the result.
        /// </summary>
        public bool CreateAreaPlan(string cmdCode)
        {
            UIDocument uiDoc = sm_uiApp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uiDoc.Document;

            StartTransaction("CreateAreaPlan");

            // ADD FAILURE HANDLING IF AREAS MIGHT BE DELETED BECAUSE OF OTHER JOINED AREA
            FailureHandlingOptions failOpt = _trans.GetFailureHandlingOptions();
            AreaIntersectsPreprocessor preproc = new AreaIntersectsPreprocessor();
            failOpt.SetFailuresPreprocessor(preproc);
            _trans.SetFailureHandlingOptions(failOpt);

            // CREATE AREA PLAN
            ViewPlan? viewArchitecturalAreaPlan = null;
            ViewSchedule? sAreasSchedule = null;
            bool bNotSuccedeed = false;
            // bNotSuccedeed reports a failure inside an otherwise successful run, and it triggers
            // the follow-up block below.
            if (BIMVisualization.CreateAreaPlan(sm_uiApp, out viewArchitecturalAreaPlan, out sAreasSchedule, out bNotSuccedeed))
            {
                CommitTransaction();


                // REMOVE REDUNDANT AREAS IF A FAILURE OCCURED EARLIER
                if (bNotSuccedeed)
                {
                    // PostCommand only queues Cancel; Revit runs it after the current API call
                    // returns.
                    if (sm_uiApp.CanPostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Cancel)))
                    {
                        sm_uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Cancel));
                    }

                    // Committed at once: the active view can only be switched with no transaction
                    // open.
                    StartTransaction("CreateAreaPlan2");
                    CommitTransaction();
                }

                // SET CURRENT VIEW TO NEW PLAN
                if (viewArchitecturalAreaPlan != null && sAreasSchedule != null)
                {
                    // Reached only when both the plan and the schedule came back.
                    uiDoc.ActiveView = viewArchitecturalAreaPlan;
                    uiDoc.RefreshActiveView();

                    StartTransaction("DeleteRedundantAreas");
                    TableData tData = sAreasSchedule.GetTableData();
                    for (int i = 0; i < tData.NumberOfSections; ++i)
                    {
                        TableSectionData tsdSub = tData.GetSectionData(i);
                    }
                    CommitTransaction();
                }

                return true;
            }
            else
            {
                // The transaction opened above is rolled back, together with any caller's
                // transaction it joined.
                RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Dispatches numbered commands and ends with one commit or rollback of the shared
        /// transaction, whichever case opened it. Cases that open no transaction still reach that
        /// final step, which then closes a transaction a caller left open, or does nothing.
        /// </summary>
        public bool ExecuteCmdId(string cmdCode, int id, string[]? args = null)
        {
            UIDocument uiDoc = sm_uiApp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uiDoc.Document;

            // Stays false unless a case sets it, so early breaks lead to the rollback below.
            bool bSuccess = false;

            // Ids 14 to 16 only show the same message as ShowNotImplementedMessageBox and count as
            // success. Id 19 and unknown ids report failure.
            switch (id)
            {
                case 13: // SCHEDULE_CREATION
                    StartTransaction("ExecuteCmdId_" + id.ToString());
                    // The schedule creation runs inside the transaction opened just above and is
                    // committed or rolled back at the end.
                    bSuccess = ScheduleCreationUtility.ExecuteScheduleCreation(uiDoc);
                    break;
                case 14: // STRING_PROCESSING
                    MessageBox.Show("Noch nicht implementiert.");
                    bSuccess = true;
                    break;
                case 15: // EXPORT_CONFIGURATION
                    MessageBox.Show("Noch nicht implementiert.");
                    bSuccess = true;
                    break;
                case 16: // IMPORT_CONFIGURATION
                    MessageBox.Show("Noch nicht implementiert.");
                    bSuccess = true;
                    break;
                case 17: // AUTO_SET_CONFIGURATION
                    {
                        // Without args the case fails before opening a transaction, so the final
                        // rollback has nothing of its own to undo.
                        if (args == null) break;

                        StartTransaction("ExecuteCmdId_" + id.ToString());

                        // args[0] is the configuration key; an empty array throws
                        // IndexOutOfRangeException, which this method does not catch.
                        string uuid = args[0];
                        RevitConfig inputConfig = new RevitConfig();
                        bool success = ConfigCreationUitility.GetOrCreateRevitConfig(uuid, uiDoc, out inputConfig);
                        if (!success) break;

                        // _conf is static, so this configuration applies to all later selections
                        // and property reads from any instance.
                        _conf = inputConfig;

                        bSuccess = true;

                        break;
                    }
                case 18: // SHOW_CONFIGURATION_CREATOR
                    {
                        if (args == null) break;

                        StartTransaction("ExecuteCmdId_" + id.ToString());

                        BIMCollectors.GetPhases(uiDoc.Document);

                        string uuid = args[0];
                        RevitConfig inputConfig = new RevitConfig();
                        // The dialog path fills inputConfig the same way as case 17, and a
                        // cancelled or failed dialog leaves _conf unchanged.
                        bool success = ConfigCreationUitility.ShowConfigDialog(uuid, uiDoc, out inputConfig);
                        if (!success) break;

                        _conf = inputConfig;

                        bSuccess = true;

                        break;
                    }
                case 20: // CLOSE_CONFIGURATION_CREATOR
                    {
                        if (args == null) break;

                        string uuid = args[0];
                        // Needs two arguments; fewer throw IndexOutOfRangeException. The case
                        // succeeds without opening a transaction, so the final commit only closes
                        // one that a caller opened earlier.
                        string win_uuid = args[1];

                        bSuccess = true;
                        break;
                    }
                case 24: // REMOVE SHARED PARAMETERS
                    {
                        try
                        {
                            StartTransaction("ExecuteCmdId_" + id.ToString());

                            // Visits every non-type element of the document and deletes the PIT
                            // schema entity where one exists. Per-element failures are ignored, so
                            // one failing element does not stop the rest.
                            FilteredElementCollector colE = new FilteredElementCollector(doc);
                            colE = colE.WhereElementIsNotElementType();
                            List<Autodesk.Revit.DB.Element> elements = colE.ToElements().ToList<Autodesk.Revit.DB.Element>();
                            foreach (Autodesk.Revit.DB.Element element in elements)
                            {
                                try
                                {
                                    ExtensibleStorage.Entity entity = element.GetEntity(sm_pitSchema);
                                    // GetEntity returns an entity for which IsValid is false when
                                    // the element holds no data for the schema.
                                    if (entity.IsValid())
                                    {
                                        element.DeleteEntity(sm_pitSchema);
                                    }
                                }
                                catch (Exception e)
                                {
                                }
                            }
                            // Regenerates inside the still-open transaction, before the final
                            // commit.
                            doc.Regenerate();

                            bSuccess = true;
                        }
                        catch
                        {
                            bSuccess = false;
                        }
                        break;
                    }
                case 19: // SHOW_NOT_IMPLEMENTED_COMMAND
                    {
                        break;
                    }
                default:
                    {
                        bSuccess = false;
                        break;
                    }
            }
            // The single exit for all cases: success commits and failure rolls back the shared
            // transaction.
            if (bSuccess)
            {
                CommitTransaction();
                return true;
            }
            else
            {
                RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Parses "id;argb" entries into a map; for example, "1234;4278190335" maps ElementId 1234
        /// to 4278190335. Fields after the second are ignored, entries that do not parse are
        /// skipped, and a repeated id keeps the last value.
        /// </summary>
        private bool ParseColorData(string[] _arrStrColorData, out Dictionary<ElementId, long> _dictColorData)
        {
            _dictColorData = new Dictionary<ElementId, long>();

            // Process at first color data
            if (_arrStrColorData == null || _arrStrColorData.Any((o) => string.IsNullOrEmpty(o))) return false;

            foreach (string strColorData in _arrStrColorData)
            {
                if (String.IsNullOrEmpty(strColorData)) continue;
                string[] arrStrColorDataElems = strColorData.Split(';');
                if (arrStrColorDataElems.Length >= 2 &&
                    long.TryParse(arrStrColorDataElems[0], out long val) &&
                    long.TryParse(arrStrColorDataElems[1], out long argb))
                {
                    ElementId id = new ElementId(val);
                    // The indexer overwrites, so a later entry for the same id replaces the
                    // earlier value.
                    _dictColorData[id] = argb;
                }
            }
            return true;
        }
        /// <summary>
        /// Parses "legend;int" entries and splits at the last semicolon, so the legend text may
        /// itself contain semicolons: "Zone;A;255" maps "Zone;A" to 255. A null array fails. Empty,
        /// unparsable or negative entries and repeated legends are skipped, and the first
        /// occurrence wins.
        /// </summary>
        private bool ParseLegendData(string[] _arrStrLegendData, out Dictionary<string, int> _dictLegendData)
        {
            _dictLegendData = new Dictionary<string, int>();

            if (_arrStrLegendData == null) return false;

            foreach (string strLegendData in _arrStrLegendData)
            {
                // split on last semicolon
                if (String.IsNullOrEmpty(strLegendData)) continue;

                int lastIndex = strLegendData.LastIndexOf(';');
                if (lastIndex >= 0 && (lastIndex <= strLegendData.Length))
                {
                    try
                    {
                        string strLegend = strLegendData.Substring(0, lastIndex);
                        // Everything after the last semicolon is the number, so a trailing
                        // semicolon leaves an empty number and the entry is skipped.
                        string strArgbInt = strLegendData.Substring(lastIndex + 1, strLegendData.Length - lastIndex - 1);

                        // Duplicate legends are not overwritten, unlike duplicate ids in
                        // ParseColorData.
                        if (!string.IsNullOrEmpty(strLegend) &&
                            int.TryParse(strArgbInt, out int nArgbInt) &&
                            (!_dictLegendData.Keys.Contains(strLegend)) &&
                            (nArgbInt >= 0))
                        {
                            _dictLegendData[strLegend] = nArgbInt;
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Checks the title and both arrays, then hands the parsed maps and the document path to
        /// the command handler. True tells only that both inputs parsed and the call returned.
        /// </summary>
        public bool ColorEntities(string _strTitle, string[] _arrStrColorData, string[] _arrStrLegendData)
        {
            if (string.IsNullOrEmpty(_strTitle)) return false;

            Dictionary<ElementId, long> dictColorData;
            Dictionary<string, int> dictLegendData;
            if (!ParseColorData(_arrStrColorData, out dictColorData) ||
                !ParseLegendData(_arrStrLegendData, out dictLegendData)) return false;

            // PathName identifies the document for the handler; it is empty for a document that
            // has never been saved.
            sm_cmdHnd.NewColorCommand(sm_uiApp.ActiveUIDocument.Document.PathName, _strTitle, dictColorData, dictLegendData); 

            return true;
        }

        public void ShowNotImplementedMessageBox()
        {
            MessageBox.Show("Noch nicht implementiert.");
        }

        /// <summary>
        /// Extends pi_cModelOutputPath to the model file and regenerates it only when the document
        /// file is newer. Example: "out" and document "House.rvt" give
        /// "out\RevitProjectDigitalModel_House.rvt.xml". Every path through the method returns
        /// true, also when nothing was written.
        /// </summary>
        public bool GetCurrentDigitalModel(ref string po_cModelOutputPath)
        {
            UIDocument uiDoc = sm_uiApp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uiDoc.Document;

            // ADD TO BAKED PATH
            if (po_cModelOutputPath.Length != 0)
            {
                // Adds a backslash only to a non-empty path, so an empty path yields a bare file
                // name relative to the working directory.
                if (!po_cModelOutputPath.Last().Equals('\\'))
                {
                    po_cModelOutputPath += @"\";
                }
            }
            // Keeps the document's extension inside the file name and appends .xml.
            po_cModelOutputPath += "RevitProjectDigitalModel_" + System.IO.Path.GetFileName(doc.PathName) + ".xml";

            // CHECK TIME STAMP TO AVOID UNNECESSARY EXECUTIONS
            DateTime dModelSourceModificationDate = File.GetLastWriteTime(doc.PathName);
            // MinValue stands for a missing output file and makes any source time newer, which
            // forces creation.
            DateTime dModelDestModifiationDate = DateTime.MinValue;
            if (File.Exists(po_cModelOutputPath))
            {
                dModelDestModifiationDate = File.GetLastWriteTime(po_cModelOutputPath);
            }

            // IF FILE CHANGED - REGET DIGITAL MODEL
            if (SharedParameter.SharedParameterFileIsSet(sm_uiApp))
            {
                // Only a strictly newer source regenerates; equal times skip. Without a shared
                // parameter file nothing is regenerated, even when the output is missing.
                if (dModelSourceModificationDate.CompareTo(dModelDestModifiationDate) > 0)
                {
                    SharedParameter.PrepareModellForFMExchange(sm_uiApp);
                    // Uses the static _conf, which stays null until ExecuteCmdId 17 or 18 stores
                    // one.
                    BIMModel.CreateModelDescription(doc, po_cModelOutputPath, _conf);
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the single shared transaction on the active document. When one is already held, it
        /// returns true without starting anything, so nested callers join the outer transaction and
        /// the first Commit or Rollback closes it for all of them. The return value tells whether
        /// Start reported Started; the new transaction is kept in _trans even when it did not
        /// start.
        /// </summary>
        public bool StartTransaction(string pi_cName)
        {
            if (_trans != null)
            {
                return true;
            }
            if (pi_cName == null)
            {
                // Revit requires a transaction name, so null is replaced with a fixed one.
                pi_cName = "Name for one and only transaction";
            }
            _trans = new Autodesk.Revit.DB.Transaction(sm_uiApp.ActiveUIDocument.Document, pi_cName);
            return TransactionStatus.Started == _trans.Start();
        }

        /// <summary>
        /// Commits when the transaction has started, then disposes it and clears _trans so the next
        /// StartTransaction opens a fresh one. Errors are shown in a message box instead of being
        /// thrown, and _trans then stays set.
        /// </summary>
        public void CommitTransaction()
        {
            if (_trans != null)
            {
                try
                {
                    if (_trans.HasStarted())
                    {
                        _trans.Commit();
                    }
                    // Disposal also runs for a transaction that never started, so a failed Start
                    // is cleaned up by the next commit or rollback.
                    _trans.Dispose();
                    _trans = null;
                }
                catch (Exception e)
                {
                    var dialog = MessageBox.Show(e.Message, "Error (pit)");
                }
            }
        }

        /// <summary>
        /// Mirror of CommitTransaction using RollBack; a no-op when no transaction is held.
        /// </summary>
        public void RollbackTransaction()
        {
            if (_trans != null)
            {
                try
                {
                    if (_trans.HasStarted())
                    {
                        _trans.RollBack();
                    }
                    _trans.Dispose();
                    _trans = null;
                }
                catch (Exception e)
                {
                    var dialog = MessageBox.Show(e.Message, "Error (pit)");
                }
            }
        }

        /// <summary>
        /// Identity mapping: with ForgeTypeId, the id is returned unchanged.
        /// </summary>
        public ForgeTypeId GetUnitTypeByParamType(ForgeTypeId pi_eParamType)
        {
            return pi_eParamType;
        }

        public ForgeTypeId GetParamTypeByUnitType(ForgeTypeId pi_eUnitType)
        {
            return pi_eUnitType;
        }
        
        /// <summary>
        /// Finds a built-in parameter by scanning ParametersMap and comparing each definition's
        /// BuiltInParameter; the first match wins. With pi_bFromFamilySymbol, the search moves to
        /// the instance's FamilySymbol, and only an element whose runtime type is exactly
        /// FamilyInstance qualifies; anything else gives null.
        /// </summary>
        public Parameter? GetElemParam(Autodesk.Revit.DB.Element pi_rElem, BuiltInParameter pi_eParam, bool pi_bFromFamilySymbol)
        {
            // -1 is the value of BuiltInParameter.INVALID, used throughout as "no built-in
            // parameter".
            if (null == pi_rElem || -1 == (long)pi_eParam)
            {
                return null;
            }

            Autodesk.Revit.DB.Element rElem = pi_rElem;
            if (pi_bFromFamilySymbol)
            {
                // GetType().Equals is an exact type test, so subclasses of FamilyInstance are
                // refused here.
                if (!rElem.GetType().Equals(typeof(Autodesk.Revit.DB.FamilyInstance)))
                {
                    return null;
                }

                Autodesk.Revit.DB.FamilyInstance rInst = rElem as Autodesk.Revit.DB.FamilyInstance;
                rElem = rInst.Symbol;
            }

            foreach (Parameter param in rElem.ParametersMap)
            {
                // Each definition is cast to InternalDefinition to read its BuiltInParameter;
                // non-built-in parameters compare as INVALID and never match a valid request.
                if (pi_eParam == ((InternalDefinition)param.Definition).BuiltInParameter)
                {
                    return param;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Compares names case-insensitively through ToLower, so "area" finds "Area". The first
        /// parameter in ParametersMap order with that name wins.
        /// </summary>
        public Parameter? GetElemParam_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, bool pi_bFromFamilySymbol)
        {
            if (null == pi_rElem || string.Empty == pi_cName)
            {
                return null;
            }

            Autodesk.Revit.DB.Element rElem = pi_rElem;
            if (pi_bFromFamilySymbol)
            {
                if (!rElem.GetType().Equals(typeof(Autodesk.Revit.DB.FamilyInstance)))
                {
                    return null;
                }

                Autodesk.Revit.DB.FamilyInstance rInst = rElem as Autodesk.Revit.DB.FamilyInstance;
                rElem = rInst.Symbol;
            }

            foreach (Parameter param in rElem.ParametersMap)
            {
                if (param.Definition.Name.ToLower() == pi_cName.ToLower())
                {
                    return param;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the parameter's own display unit. Only Double and Integer storage yield a value;
        /// other storage gives null.
        /// </summary>
        public double? GetElemParamValueAsReal(Autodesk.Revit.DB.Element pi_rElem, BuiltInParameter pi_eParam, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam(pi_rElem, pi_eParam, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            if (StorageType.Double == param.StorageType ||
                StorageType.Integer == param.StorageType)
            {
                ForgeTypeId fidDUT = param.GetUnitTypeId();
                // The parameter's own unit is passed as the target, so no conversion beyond
                // formatting takes place.
                return getElemParamValueAsReal(param, fidDUT);
            }
            return null;
        }

        /// <summary>
        /// By-name counterpart of GetElemParamValueAsReal, using the parameter's own unit.
        /// </summary>
        public double? GetElemParamValueAsReal_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam_ByName(pi_rElem, pi_cName, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            if (StorageType.Double == param.StorageType ||
                StorageType.Integer == param.StorageType)
            {
                ForgeTypeId fidDUT = param.GetUnitTypeId();
                return getElemParamValueAsReal(param, fidDUT);
            }
            return null;
        }

        /// <summary>
        /// Converts to pi_eForDUT. getElemParamValueAsReal returns null for non-numeric storage and
        /// for a unit that the parameter's spec cannot take.
        /// </summary>
        public double? GetElemParamValueAsReal(Autodesk.Revit.DB.Element pi_rElem, BuiltInParameter pi_eParam, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam(pi_rElem, pi_eParam, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            return getElemParamValueAsReal(param, pi_eForDUT);
        }

        public double? GetElemParamValueAsReal_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam_ByName(pi_rElem, pi_cName, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            return getElemParamValueAsReal(param, pi_eForDUT);
        }

        /// <summary>
        /// Integer result: double values are rounded by getElemParamValueAsInt.
        /// </summary>
        public int? GetElemParamValueAsInt(Autodesk.Revit.DB.Element pi_rElem, BuiltInParameter pi_eParam, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam(pi_rElem, pi_eParam, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            if (StorageType.Double == param.StorageType ||
                StorageType.Integer == param.StorageType)
            {
                ForgeTypeId fidDUT = param.GetUnitTypeId();
                return getElemParamValueAsInt(param, fidDUT);
            }
            return null;
        }

        public int? GetElemParamValueAsInt_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam_ByName(pi_rElem, pi_cName, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            if (StorageType.Double == param.StorageType ||
                StorageType.Integer == param.StorageType)
            {
                ForgeTypeId fidDUT = param.GetUnitTypeId();
                return getElemParamValueAsInt(param, fidDUT);
            }
            return null;
        }

        /// <summary>
        /// Converts to pi_eForDUT before rounding, so the same parameter can give different
        /// integers for different units.
        /// </summary>
        public int? GetElemParamValueAsInt(Autodesk.Revit.DB.Element pi_rElem, BuiltInParameter pi_eParam, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam(pi_rElem, pi_eParam, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            return getElemParamValueAsInt(param, pi_eForDUT);
        }

        public int? GetElemParamValueAsInt_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam_ByName(pi_rElem, pi_cName, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            return getElemParamValueAsInt(param, pi_eForDUT);
        }

        /// <summary>
        /// Numeric values are formatted in the parameter's own unit through the unit-aware helper;
        /// strings, ids and other storage go through the unitless helper.
        /// </summary>
        public string GetElemParamValueAsString(Autodesk.Revit.DB.Element pi_rElem, BuiltInParameter pi_eParam, bool pi_bFromFamilysymbol)
        {
            Parameter param = GetElemParam(pi_rElem, pi_eParam, pi_bFromFamilysymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            if (StorageType.Double == param.StorageType ||
                StorageType.Integer == param.StorageType)
            {
                ForgeTypeId fidDUT = param.GetUnitTypeId();
                return getElemParamValueAsString(param, fidDUT);
            }
            else
            {
                return getElemParamValueAsString(param);
            }
        }

        /// <summary>
        /// By-name read. Yes/No parameters come back as "0" or "1" instead of formatted text. A
        /// numeric parameter without a unit makes GetUnitTypeId throw InvalidOperationException,
        /// and the unitless helper is used instead.
        /// </summary>
        public string GetElemParamValueAsString_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam_ByName(pi_rElem, pi_cName, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            string cVal = "";
            // The Yes/No check comes first because such parameters also have Integer storage and
            // would otherwise take the numeric branch.
            if (StorageType.Integer == param.StorageType && param.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
            {
                cVal = param.AsInteger().ToString();
            }
            else if (StorageType.Double == param.StorageType || StorageType.Integer == param.StorageType)
            {
                try
                {
                    ForgeTypeId fidDUT = param.GetUnitTypeId();
                    cVal = getElemParamValueAsString(param, fidDUT);
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
                {
                    // Unitless numbers fall back to AsValueString, which uses the document's own
                    // formatting.
                    cVal = getElemParamValueAsString(param);
                }
            }
            else
            {
                cVal = getElemParamValueAsString(param);
            }

            return cVal;
        }

        /// <summary>
        /// Any formatting failure gives null.
        /// </summary>
        public string GetElemParamValueAsString(Autodesk.Revit.DB.Element pi_rElem, BuiltInParameter pi_eParam, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam(pi_rElem, pi_eParam, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            try
            {
                return getElemParamValueAsString(param, pi_eForDUT);
            }
            catch(Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// By-name counterpart of the unit-aware string read; a formatting failure gives null.
        /// </summary>
        public string GetElemParamValueAsString_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol)
        {
            Parameter param = GetElemParam_ByName(pi_rElem, pi_cName, pi_bFromFamilySymbol);
            if (null == param || !param.HasValue)
            {
                return null;
            }

            try
            {
                return getElemParamValueAsString(param, pi_eForDUT);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public void EnqueueDetachedCommand(string pi_cCmd)
        {
            // Hands the text unchanged to sm_cmdHnd.
            sm_cmdHnd.NewDetachedCommand(pi_cCmd);
        }

        /// <summary>
        /// Always returns true once the request has been passed to the handler.
        /// </summary>
        public bool Hilite(int pi_iElemId, int pi_iColor, string pi_cFileName)
        {
            sm_cmdHnd.NewShowObjectCommand(pi_cFileName, pi_iElemId);
            return true;
        }

        public bool HiliteMore(List<int> pi_alElemIds, int pi_iColor, string pi_cFileName)
        {
            // The whole id list goes in one request, with the file name identifying the document.
            sm_cmdHnd.NewShowObjectsCommand(pi_cFileName, pi_alElemIds);
            return true;
        }

        public AsyncCommandHandler GetAsyncCmdHandler()
        {
            return sm_cmdHnd;
        }

        public UIApplication GetUiApp()
        {
            return sm_uiApp;
        }

        public UIDocument GetUiDoc()
        {
            return sm_uiApp.ActiveUIDocument;
        }

        /// <summary>
        /// Returns PathName, which is empty for a document never saved; also "" when no document is
        /// active.
        /// </summary>
        public string GetDoc()
        {
            
            if (sm_uiApp.ActiveUIDocument != null)
            {
                return sm_uiApp.ActiveUIDocument.Document.PathName;
            }
                                
            return "";
        }

        /// <summary>
        /// An active UI document exists only while a document is open in the UI.
        /// </summary>
        public bool IsAnyDocumentOpened()
        {
            if (sm_uiApp.ActiveUIDocument != null)
            {
                return true;
            }
            return false;
        }

        public bool IsFirstFMExchange()
        {
            return SharedParameter.isFirstFMExchange(sm_uiApp);                
        }

        /// <summary>
        /// False until a configuration with ignoreDeleted set is stored in _conf.
        /// </summary>
        public bool IgnoreDeleted()
        {
            return _conf != null && _conf.ignoreDeleted;
        }

        public LanguageType GetLang()
        {
            return sm_lang;
        }
        
        /// <summary>
        /// Builds an ElementId from a long; any failure, including a missing element, gives "".
        /// </summary>
        public string GetMetaDataFromElement_Int(long pi_iElemId)
        {
            try
            {
                ElementId elemId = new ElementId(pi_iElemId);
                return GetMetaDataFromElement_ElemId(elemId);
            }
            catch (Exception e)
            {
                return "";
            }
        }

        public string GetMetaDataFromElement_ElemId(ElementId pi_Id)
        {
            try
            {
                // GetElement returns null for an unknown id, and the next call turns that into "".
                Autodesk.Revit.DB.Element element = sm_uiApp.ActiveUIDocument.Document.GetElement(pi_Id);
                return GetMetaDataFromElement_Elem(element);
            }
            catch (Exception e)
            {
                return "";
            }
        }

        /// <summary>
        /// Reads the "PIT" string field of the schema entity. A missing entity, a null element or
        /// any exception gives "", so callers cannot tell an empty value from a missing one.
        /// </summary>
        public string GetMetaDataFromElement_Elem(Autodesk.Revit.DB.Element pi_E)
        {
            try
            {
                ExtensibleStorage.Entity entity = pi_E.GetEntity(sm_pitSchema);
                // GetEntity returns an entity whose IsValid is false when the element has no data
                // for this schema.
                if (entity.IsValid())
                {
                    return entity.Get<string>("PIT");
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
            {
            }
            catch (NullReferenceException e)
            {
            }
            catch (Exception e)
            {
            }
            return "";
        }

        public bool AttachMetaDataToElement_Int(long pi_iElemId, string pi_cVal)
        {
            try
            {
                // Builds an ElementId from a long; any failure gives false.
                ElementId elemId = new ElementId(pi_iElemId);
                return AttachMetaDataToElement_ElemId(elemId, pi_cVal);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public bool AttachMetaDataToElement_ElemId(ElementId pi_Id, string pi_cVal)
        {
            try
            {
                // An unknown id gives a null element, and the metadata call then fails and returns
                // false.
                Autodesk.Revit.DB.Element element = sm_uiApp.ActiveUIDocument.Document.GetElement(pi_Id);
                return AttachMetaDataToElement_Elem(element, pi_cVal);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the element's PIT entity with pi_cVal and copies the value into a shared
        /// parameter through SharedParameter.UpdateOrCreateMetaDataParameter. It opens and commits
        /// its own transaction only when none is held; inside a caller's transaction it regenerates
        /// and leaves the commit to the caller.
        /// </summary>
        public bool AttachMetaDataToElement_Elem(Autodesk.Revit.DB.Element pi_E, string pi_cVal)
        {
            
            bool bSuccess = true;
            bool bLocalTransCreated = false;

            try
            {
                // DELETE IT FIRST
                DeleteMetaDataFromElement_Elem(pi_E);

                // CREATE LOCAL TRANSACTION IF NOT EXISTING
                if (_trans == null)
                {
                    StartTransaction("meta data");
                    bLocalTransCreated = true;
                }

                // ATTACH METADATA
                ExtensibleStorage.Entity entity = pi_E.GetEntity(sm_pitSchema);
                if (!entity.IsValid())
                {
                    // A fresh entity of the PIT schema; Set fills its only field.
                    entity = new ExtensibleStorage.Entity(sm_pitSchema);
                }

                entity.Set<string>("PIT", pi_cVal);
                // SetEntity writes the entity to the element, and the open transaction is what
                // allows this change.
                pi_E.SetEntity(entity);

                // The shared parameter copy is written in the same transaction, so both copies
                // commit or roll back together.
                SharedParameter.UpdateOrCreateMetaDataParameter(sm_uiApp, pi_E, pi_cVal);

                // COMMIT TRANSACTION IF LOCALLY CREATED
                if (bLocalTransCreated)
                {
                    CommitTransaction();
                }
                else
                {
                    pi_E.Document.Regenerate();
                    // From here the flag means "finished", which keeps the finally block from
                    // rolling back the caller's transaction.
                    bLocalTransCreated = true;
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                bLocalTransCreated = false;
            }
            catch (NullReferenceException e)
            {
                bLocalTransCreated = false;
            }
            catch (Exception e)
            {
                bLocalTransCreated = false;
            }
            finally
            {
                // ROLLBACK TRANSACTION IF LOCALLY CREATED AND FAILED TO COMPLETE
                if (!bLocalTransCreated)
                {
                    // After any exception the flag is false, so this rolls back the shared
                    // transaction, including a caller's, and the method returns false.
                    RollbackTransaction();
                    bSuccess = false;
                }
            }
            return bSuccess;
        }

        public bool DeleteMetaDataFromElement_Int(long pi_iElemId)
        {
            try
            {
                ElementId elemId = new ElementId(pi_iElemId);
                // Same long-to-ElementId wrapping as the other _Int methods; any failure gives
                // false.
                return DeleteMetaDataFromElement_ElemId(elemId);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public bool DeleteMetaDataFromElement_ElemId(ElementId pi_Id)
        {
            try
            {
                Autodesk.Revit.DB.Element element = sm_uiApp.ActiveUIDocument.Document.GetElement(pi_Id);
                return DeleteMetaDataFromElement_Elem(element);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds an ElementId from a long and shows that element's metadata; any failure gives
        /// false.
        /// </summary>
        public bool ShowMetaDataFromElement_Int(long pi_iElemId)
        {
            try
            {
                ElementId elemId = new ElementId(pi_iElemId);
                return ShowMetaDataFromElement_ElemId(elemId);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public bool ShowMetaDataFromElement_ElemId(ElementId pi_Id)
        {
            try
            {
                // The dialog receives the text only; an element without metadata shows "".
                MetaDataDialog metadatadlg = new MetaDataDialog(GetMetaDataFromElement_ElemId(pi_Id));
                // Show is modeless, so the method returns while the dialog stays open.
                metadatadlg.Show();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the PIT entity if one is present, inside a local transaction when none is held.
        /// An element without an entity still counts as success.
        /// </summary>
        public bool DeleteMetaDataFromElement_Elem(Autodesk.Revit.DB.Element pi_E)
        {
            bool bSuccess = true;
            bool bLocalTransCreated = false;

            try
            {
                // CREATE LOCAL TRANSACTION IF NOT EXISTING
                if (_trans == null)
                {
                    StartTransaction("meta data");
                    bLocalTransCreated = true;
                }

                // DELETE IT FIRST
                ExtensibleStorage.Entity entity = pi_E.GetEntity(sm_pitSchema);
                if (entity.IsValid())
                {
                    pi_E.DeleteEntity(sm_pitSchema);
                }

                // COMMIT TRANSACTION IF LOCALLY CREATED
                if (bLocalTransCreated)
                {
                    CommitTransaction();
                }
                else
                {
                    // Inside a caller's transaction only a regeneration happens; the caller
                    // commits.
                    pi_E.Document.Regenerate();
                    bLocalTransCreated = true;
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                bLocalTransCreated = false;
            }
            catch (NullReferenceException e)
            {
                bLocalTransCreated = false;
            }
            catch (Exception e)
            {
                bLocalTransCreated = false;
            }
            finally
            {
                // ROLLBACK TRANSACTION IF LOCALLY CREATED AND FAILED TO COMPLETE
                if (!bLocalTransCreated)
                {
                    // Same rule as in AttachMetaDataToElement_Elem: any exception rolls back the
                    // shared transaction, a caller's included.
                    RollbackTransaction();
                    bSuccess = false;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Clears both stores together. Selection ids restart at 0 afterwards, because new ids are
        /// the store's current count.
        /// </summary>
        public void FreeSelections()
        {
            sm_selections.Clear();
            sm_iters.Clear();
        }

        /// <summary>
        /// Collects elements by category, class and family rules, applies the stored configuration,
        /// and registers the list as a new selection whose id it returns, or -1. The cursor of the
        /// new selection starts before the first element.
        /// </summary>
        public int SelectElements(string pi_cCategoryId, string pi_cType, string pi_cFamily, bool pi_bInclude, List<string> pi_alSymbols)
        {
            // Builds an assembly-qualified name: "Autodesk.Revit.DB.Wall" becomes
            // "Autodesk.Revit.DB.Wall,RevitApi". An unresolved type gives -1. The suffixed text is
            // also the key into sm_problemTypes.
            pi_cType += ",RevitApi";
            Type type = Type.GetType(pi_cType);
            if (null == type) return -1;
            Type ogType = type;

            Autodesk.Revit.DB.BuiltInCategory builtInCats = (BuiltInCategory)(-1);
            try
            {
                // Empty text means no category filter. Text that is not a number or overflows int
                // is swallowed and also leaves -1.
                builtInCats = (BuiltInCategory)((pi_cCategoryId.Equals("")) ? -1 : Convert.ToInt32(pi_cCategoryId));
            }
            catch (FormatException e)
            {
            }
            catch (OverflowException e)
            {
            }

            Autodesk.Revit.DB.FilteredElementCollector col = null;

            // With applyViewPhaseFilter, only elements visible in the active view are collected,
            // and the configured phase rule below is not added.
            if (_conf != null && _conf.applyViewPhaseFilter)
            {
                col = new Autodesk.Revit.DB.FilteredElementCollector(sm_uiApp.ActiveUIDocument.Document, sm_uiApp.ActiveUIDocument.ActiveView.Id).WhereElementIsNotElementType();
            }
            if (col == null)
            {
                // Without a view restriction, the whole document's non-type elements are
                // collected.
                col = new Autodesk.Revit.DB.FilteredElementCollector(sm_uiApp.ActiveUIDocument.Document).WhereElementIsNotElementType();
            }

            if (-1 != (long)builtInCats)
            {
                col = col.OfCategory(builtInCats);
            }
            // Category as type means no class filter. Listed API classes are widened to their base
            // type, and subclasses of sm_problemSubTypes entries to that entry, because
            // ElementClassFilter, which OfClass uses, does not accept them. The exact type returns
            // as ogType and is checked per element at the end.
            if (!type.Equals(typeof(Autodesk.Revit.DB.Category)))
            {
                if (sm_problemTypes.ContainsKey(pi_cType))
                {
                    // Example: "Autodesk.Revit.DB.Architecture.Room,RevitApi" is filtered as
                    // Room's base class.
                    type = type.BaseType;
                }
                else
                {
                    foreach (var problemType in sm_problemSubTypes)
                    {
                        if (problemType.Value.IsAssignableFrom(type))
                        {
                            type = problemType.Value;
                            break;
                        }
                    }
                }
                // Element itself needs no class filter, since every collected item is an Element.
                if (!type.Equals(typeof(Autodesk.Revit.DB.Element)))
                {
                    col = col.OfClass(type);
                }
            }


            //********************************************************
            // APPLY PHASE AND BUILDING FILTERS
            //********************************************************
            if (_conf != null)
            {
                List<FilterRule> rules = new List<FilterRule>();
                // A phaseId of -1 yields InvalidElementId, which disables the phase rule.
                ElementId PhaseElemId = new ElementId(_conf.phaseId);
                if (!PhaseElemId.Equals(ElementId.InvalidElementId) && !_conf.applyViewPhaseFilter)
                {
                    ParameterValueProvider pvp = null;
                    // type may already be widened to Room's base class here, so IsSubclassOf
                    // catches that case as well as Room itself. Spaces and areas are widened to
                    // the same base and take this branch too.
                    if (typeof(Autodesk.Revit.DB.Architecture.Room).IsSubclassOf(type) ||
                        typeof(Autodesk.Revit.DB.Architecture.Room).Equals(type))
                    {
                        pvp = new ParameterValueProvider(new ElementId(BuiltInParameter.ROOM_PHASE_ID));
                        // ROOM_PHASE replaces ROOM_PHASE_ID as soon as the collector yields any
                        // Room; FirstOrDefault runs the collector once for this check.
                        Autodesk.Revit.DB.Architecture.Room sRoom = col.FirstOrDefault() as Autodesk.Revit.DB.Architecture.Room;
                        if (sRoom != null)
                        {
                            pvp = new ParameterValueProvider(new ElementId(BuiltInParameter.ROOM_PHASE));
                        }
                    }
                    else
                    {
                        // Non-room elements are matched on the phase they were created in.
                        pvp = new ParameterValueProvider(new ElementId(BuiltInParameter.PHASE_CREATED));
                    }

                    FilterNumericRuleEvaluator fvp = new FilterNumericEquals();

                    // The rule keeps elements whose phase parameter holds exactly the configured
                    // phase id.
                    FilterElementIdRule felemIdRule = new FilterElementIdRule(pvp, fvp, PhaseElemId);
                    rules.Add(felemIdRule);
                }

                if (_conf.buildinglevelsOnly && type.Equals(typeof(Autodesk.Revit.DB.Level)))
                {
                    ParameterValueProvider pvp = new ParameterValueProvider(new ElementId(BuiltInParameter.LEVEL_IS_BUILDING_STORY));
                    FilterNumericRuleEvaluator fvp = new FilterNumericEquals();

                    // Convert.ToInt32(true) is 1, so only levels flagged as building stories pass.
                    FilterIntegerRule intRule = new FilterIntegerRule(pvp, fvp, Convert.ToInt32(_conf.buildinglevelsOnly));
                    rules.Add(intRule);
                }

                if (rules.Count > 0)
                {
                    // All rules go into one ElementParameterFilter, which an element passes only
                    // when it meets every rule.
                    ElementParameterFilter standardParameterFilter = new ElementParameterFilter(rules);
                    col = col.WherePasses(standardParameterFilter);
                }
            }


            // From here the exact requested type drives the list, not the widened filter class.
            if (!type.Equals(ogType)) type = ogType;
            List<Autodesk.Revit.DB.Element> list = null;

            // FamilyInstance branches: pi_bInclude chooses keep or drop, pi_cFamily names a single
            // family, and pi_alSymbols holds "Family::Symbol" pairs or, when a family is given,
            // plain symbol names.
            if (type.Equals(typeof(Autodesk.Revit.DB.FamilyInstance)))
            {
                if (pi_bInclude)
                {
                    if (String.IsNullOrEmpty(pi_cFamily))
                    {
                        if (pi_alSymbols.Count < 1)
                        {
                            // Including with neither family nor symbols keeps every collected
                            // instance.
                            list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                        }
                        else
                        {
                            List<string> alFamilies = new List<string>();
                            List<string> alSymbols = new List<string>();
                            foreach (string cSymbol in pi_alSymbols)
                            {
                                // Symbols are given as "Family::Symbol". A name without "::"
                                // throws ArgumentOutOfRangeException.
                                int indexOfN = cSymbol.IndexOf("::");
                                string cFamName = cSymbol.Substring(0, indexOfN);
                                string cSymbName = cSymbol.Substring(indexOfN + 2);
                                alFamilies.Add(cFamName);
                                alSymbols.Add(cSymbName);
                            }

                            // Family and symbol names are matched as two separate lists, so the
                            // pairs "A::X" and "B::Y" also accept an instance of family A with
                            // symbol Y.
                            list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => alFamilies.Contains(e.Symbol.Family.Name)).Where((e) => alSymbols.Contains(e.Symbol.Name)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                        }
                    }
                    else
                    {
                        if (pi_alSymbols.Count < 1)
                        {
                            // The family name must match exactly and case-sensitively.
                            list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => e.Symbol.Family.Name.Equals(pi_cFamily)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                        }
                        else
                        {
                            // With a family given, pi_alSymbols holds bare symbol names, not
                            // "Family::Symbol" pairs.
                            list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => e.Symbol.Family.Name.Equals(pi_cFamily)).Where((e) => -1 != pi_alSymbols.IndexOf(e.Symbol.Name)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                        }
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(pi_cFamily))
                    {
                        if (pi_alSymbols.Count < 1)
                        {
                            // Excluding with neither a family nor symbols is refused with -1, and
                            // no selection is made.
                            return -1;
                        }
                        else
                        {
                            List<string> alFamilies = new List<string>();
                            List<string> alSymbols = new List<string>();
                            foreach (string cSymbol in pi_alSymbols)
                            {
                                int indexOfN = cSymbol.IndexOf("::");
                                // Same split as in the include branch; an entry without "::"
                                // throws ArgumentOutOfRangeException.
                                string cFamName = cSymbol.Substring(0, indexOfN);
                                string cSymbName = cSymbol.Substring(indexOfN + 2);
                                alFamilies.Add(cFamName);
                                alSymbols.Add(cSymbName);
                            }

                            // Keeps an instance only when neither its family nor its symbol name
                            // is listed.
                            list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => ((-1 == alFamilies.IndexOf(e.Symbol.Family.Name)) && (-1 == alSymbols.IndexOf(e.Symbol.Name)))).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                        }
                    }
                    else
                    {
                        if (pi_alSymbols.Count < 1)
                        {
                            // Dropping the family without symbols keeps every instance of any
                            // other family.
                            list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => !e.Symbol.Family.Name.Equals(pi_cFamily)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                        }
                        else
                        {
                            // Dropping listed symbols of the family keeps the family's instances
                            // whose symbol is not listed; instances of other families are not
                            // kept.
                            list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => (-1 == pi_alSymbols.IndexOf(e.Symbol.Name)) && e.Symbol.Family.Name.Equals(pi_cFamily)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                        }
                    }
                }
            }
            else if (type.Equals(typeof(Autodesk.Revit.DB.FamilySymbol)))
            {
                list = col.Cast<Autodesk.Revit.DB.FamilySymbol>().Where((e) => e.Family.Name.Equals(pi_cFamily)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
            }
            else
            {
                // An exact runtime type match narrows widened problem types back: a Room request
                // filtered as its base class keeps only Room objects.
                list = col.Where((e) => e.GetType().Equals(type)).ToList();
            }
            
            if (typeof(Autodesk.Revit.DB.Architecture.Room).IsSubclassOf(type) ||
                typeof(Autodesk.Revit.DB.Architecture.Room).Equals(type))
            {
                if (_conf != null && _conf.ignoreUnplacedRooms)
                {
                    int before = list.Count;
                    // Unplaced rooms have no Location and are dropped when the configuration asks
                    // for it.
                    list.RemoveAll((o) => ((o is Autodesk.Revit.DB.Architecture.Room) && (o.Location == null)));
                }
            }

            // The new selection id is the current count, for example 0 for the first selection
            // after FreeSelections. The enumerator starts before the first element, so
            // GoToNextElementInSelection must run once before Current is read.
            int sel = sm_selections.Count();
            sm_selections.Add(sel, list);
            sm_iters.Add(sel, sm_selections[sel].GetEnumerator());
            return sel;
        }

        /// <summary>
        /// Runs the same query as SelectElements, with the configuration rules and the list
        /// building moved into ApplyRevitConfigRules and CreateSelection. Unlike SelectElements, it
        /// skips the removal of unplaced rooms and returns -1 whenever CreateSelection yields null.
        /// </summary>
        public int SelectElements_X(string pi_cCategoryId, string pi_cType, string pi_cFamily, bool pi_bInclude, List<string> pi_alSymbols)
        {
            pi_cType += ",RevitApi";
            Type type = Type.GetType(pi_cType);
            if (null == type) return -1;
            Type ogType = type;

            Autodesk.Revit.DB.BuiltInCategory builtInCats = (BuiltInCategory)(-1);
            try
            {
                // Same category rule as SelectElements: empty or unparsable text means no category
                // filter.
                builtInCats = (BuiltInCategory)((pi_cCategoryId.Equals("")) ? -1 : Convert.ToInt32(pi_cCategoryId));
            }
            catch (FormatException e)
            {
            }
            catch (OverflowException e)
            {
            }

            Autodesk.Revit.DB.FilteredElementCollector col = null;

            if (_conf != null && _conf.applyViewPhaseFilter)
            {
                col = new Autodesk.Revit.DB.FilteredElementCollector(sm_uiApp.ActiveUIDocument.Document, sm_uiApp.ActiveUIDocument.ActiveView.Id).WhereElementIsNotElementType();
            }
            if (col == null)
            {
                col = new Autodesk.Revit.DB.FilteredElementCollector(sm_uiApp.ActiveUIDocument.Document).WhereElementIsNotElementType();
            }

            if (-1 != (long)builtInCats)
            {
                col = col.OfCategory(builtInCats);
            }
            if (!type.Equals(typeof(Autodesk.Revit.DB.Category)))
            {
                if (sm_problemTypes.ContainsKey(pi_cType))
                {
                    // Same widening as SelectElements; the rules helper below receives the widened
                    // class.
                    type = type.BaseType;
                }
                else
                {
                    foreach (var problemType in sm_problemSubTypes)
                    {
                        if (problemType.Value.IsAssignableFrom(type))
                        {
                            type = problemType.Value;
                            break;
                        }
                    }
                }
                if (!type.Equals(typeof(Autodesk.Revit.DB.Element)))
                {
                    col = col.OfClass(type);
                }
            }


            //********************************************************
            // APPLY PHASE AND BUILDING FILTERS
            //********************************************************
            ApplyRevitConfigRules(type, col);


            if (!type.Equals(ogType)) type = ogType;
            // type is back to the requested class here, while the rules above saw the widened one.
            List<Autodesk.Revit.DB.Element>? list = CreateSelection(col, type, pi_cFamily, pi_bInclude, pi_alSymbols);

            if (list == null) return -1;


            // Same id scheme as SelectElements: the id is the current count and the cursor starts
            // before the first element.
            int sel = sm_selections.Count();
            sm_selections.Add(sel, list);
            sm_iters.Add(sel, sm_selections[sel].GetEnumerator());
            return sel;
        }

        /// <summary>
        /// Adds the configured phase and building-story rules to col. WherePasses applies the
        /// filter to the collector object itself and returns it, so the caller's collector is
        /// narrowed even though the local reassignment is not passed back.
        /// </summary>
        private void ApplyRevitConfigRules(Type t, FilteredElementCollector col)
        {
            if (_conf == null) return;

            List<FilterRule> rules = new List<FilterRule>();
            ElementId PhaseElemId = new ElementId(_conf.phaseId);
            if (!PhaseElemId.Equals(ElementId.InvalidElementId) && !_conf.applyViewPhaseFilter)
            {
                ParameterValueProvider pvp = null;
                // t is the widened class when called from SelectElements_X, so rooms, spaces and
                // areas all arrive as their shared base class and take this branch.
                if (typeof(Autodesk.Revit.DB.Architecture.Room).IsSubclassOf(t) ||
                    typeof(Autodesk.Revit.DB.Architecture.Room).Equals(t))
                {
                    pvp = new ParameterValueProvider(new ElementId(BuiltInParameter.ROOM_PHASE_ID));
                    Autodesk.Revit.DB.Architecture.Room? sRoom = col.FirstOrDefault() as Autodesk.Revit.DB.Architecture.Room;
                    if (sRoom != null)
                    {
                        pvp = new ParameterValueProvider(new ElementId(BuiltInParameter.ROOM_PHASE));
                    }
                }
                else
                {
                    pvp = new ParameterValueProvider(new ElementId(BuiltInParameter.PHASE_CREATED));
                }

                FilterNumericRuleEvaluator fvp = new FilterNumericEquals();

                FilterElementIdRule felemIdRule = new FilterElementIdRule(pvp, fvp, PhaseElemId);
                rules.Add(felemIdRule);
            }

            // The level rule needs the exact Level class; widened classes never match it.
            if (_conf.buildinglevelsOnly && typeof(Level).Equals(t))
            {
                ParameterValueProvider pvp = new ParameterValueProvider(new ElementId(BuiltInParameter.LEVEL_IS_BUILDING_STORY));
                FilterNumericRuleEvaluator fvp = new FilterNumericEquals();

                FilterIntegerRule intRule = new FilterIntegerRule(pvp, fvp, Convert.ToInt32(_conf.buildinglevelsOnly));
                rules.Add(intRule);
            }

            if (rules.Count > 0)
            {
                ElementParameterFilter standardParameterFilter = new ElementParameterFilter(rules);
                col = col.WherePasses(standardParameterFilter);
            }

        }

        /// <summary>
        /// Builds the element list for SelectElements_X from the filtered collector. FamilySymbol
        /// requests match by family name, other non-instance types by exact runtime type, and
        /// FamilyInstance requests are decided by family, symbols and pi_bInclude. Null, which the
        /// caller turns into -1, comes only from excluding with neither a family nor symbols.
        /// </summary>
        private List<Autodesk.Revit.DB.Element>? CreateSelection(FilteredElementCollector col, Type t, string pi_cFamily, bool pi_bInclude, List<string> pi_alSymbols)
        {
            List<Autodesk.Revit.DB.Element>? list = null;

            if (t.Equals(typeof(Autodesk.Revit.DB.FamilySymbol)))
            {
                list = col.Cast<Autodesk.Revit.DB.FamilySymbol>().Where((e) => e.Family.Name.Equals(pi_cFamily)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                return list;
            }
            if (!t.Equals(typeof(Autodesk.Revit.DB.FamilyInstance)))
            {
                // An exact runtime type match, the same narrowing step as in SelectElements.
                list = col.Where((e) => e.GetType().Equals(t)).ToList();
                return list;
            }


            if (String.IsNullOrEmpty(pi_cFamily))
            {
                if (pi_alSymbols.Count() < 1)
                {
                    if (pi_bInclude)
                    {
                        list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                    }
                    else
                    {
                        // Excluding with nothing named yields null, which the caller reports as
                        // -1.
                        list = null;
                    }
                }
                else
                {
                    List<string> alFamilies = new List<string>();
                    List<string> alSymbols = new List<string>();
                    foreach (string cSymbol in pi_alSymbols)
                    {
                        // Entries are expected as "Family::Symbol"; without "::", IndexOf returns
                        // -1 and Substring throws ArgumentOutOfRangeException.
                        int indexOfN = cSymbol.IndexOf("::");
                        string cFamName = cSymbol.Substring(0, indexOfN);
                        string cSymbName = cSymbol.Substring(indexOfN + 2);
                        alFamilies.Add(cFamName);
                        alSymbols.Add(cSymbName);
                    }

                    if (pi_bInclude)
                    {
                        // As in SelectElements, family and symbol names are matched as separate
                        // lists, not as pairs.
                        list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => alFamilies.Contains(e.Symbol.Family.Name)).Where((e) => alSymbols.Contains(e.Symbol.Name)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                    }
                    else
                    {
                        // As in SelectElements: keeps an instance only when neither its family nor
                        // its symbol name is listed.
                        list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => ((-1 == alFamilies.IndexOf(e.Symbol.Family.Name)) && (-1 == alSymbols.IndexOf(e.Symbol.Name)))).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                    }
                }
            }
            else
            {
                if (pi_alSymbols.Count() < 1)
                {
                    list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => e.Symbol.Family.Name.Equals(pi_cFamily)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                }
                else
                {
                    list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => e.Symbol.Family.Name.Equals(pi_cFamily)).Where((e) => -1 != pi_alSymbols.IndexOf(e.Symbol.Name)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                }
            }

            // For a named family, this block recomputes the list set above. Include keeps the
            // family's instances, limited to listed symbols when there are any. Exclude drops the
            // family when no symbols are given, or else keeps only its unlisted symbols.
            if (pi_bInclude)
            {
                if (!String.IsNullOrEmpty(pi_cFamily))
                {
                    if (pi_alSymbols.Count() < 1)
                    {
                        list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => e.Symbol.Family.Name.Equals(pi_cFamily)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                    }
                    else
                    {
                        list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => (e.Symbol.Family.Name.Equals(pi_cFamily)) && (-1 != pi_alSymbols.IndexOf(e.Symbol.Name))).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                    }
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(pi_cFamily))
                {
                    if (pi_alSymbols.Count() < 1)
                    {
                        list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => !e.Symbol.Family.Name.Equals(pi_cFamily)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                    }
                    else
                    {
                        list = col.Cast<Autodesk.Revit.DB.FamilyInstance>().Where((e) => e.Symbol.Family.Name.Equals(pi_cFamily)).Where((e) => -1 == pi_alSymbols.IndexOf(e.Symbol.Name)).Select((e) => (Autodesk.Revit.DB.Element)e).ToList();
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Advances the selection's enumerator and returns false once it is past the end. The
        /// cursor is never reset, so each selection can be walked only once.
        /// </summary>
        public bool GoToNextElementInSelection(int pi_iSel)
        {
            return sm_iters[pi_iSel].MoveNext();
        }
        
        /// <summary>
        /// Maps a numeric unit code from the caller to a Revit unit and reads the property of the
        /// selection's current element in that unit. Ten codes read a fixed unit and scale the
        /// parsed number by a factor: code 45 reads liters per second and multiplies by 3600 ×
        /// 1e-6, so 2.5 becomes 0.009. All other codes use the table from initNativeMgdUnitMapping,
        /// and a code outside 0 to 108 throws KeyNotFoundException.
        /// </summary>
        public string GetElementPropertyValue_FromUnMgd(int pi_iSel, string pi_cName, string pi_cApiName, string pi_cId, string pi_cGuid, string pi_cStorageType, string pi_cPropertyType, string pi_cBuiltInParameter, string pi_cEval, int pi_eForDut)
        {
            string cVal = null;
            double rVal = 0;

            switch (pi_eForDut)
            {
                case 15: // UM_WeightDensityUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, UnitTypeId.Kilograms);
                    // Only a decimal point is allowed, so a value with a leading minus sign or
                    // group separators fails the parse and gives null.
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1000;
                    return rVal.ToString();
                case 25: // UM_FrequencyUnits // UNSURE!
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, UnitTypeId.Hertz);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    // Divides by 1000: 2500 read in hertz becomes 2.5.
                    rVal *= 1.0 / 1000;
                    return rVal.ToString();
                case 45: // UM_FlowUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, UnitTypeId.LitersPerSecond);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    // 3600 × 1e-6 is 0.0036, so 10 read in liters per second becomes 0.036.
                    rVal *= 3600 * 1e-6;
                    return rVal.ToString();
                case 50: // UM_PowerUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, UnitTypeId.Kilowatts);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1.0 / 1000;
                    return rVal.ToString();
                case 51: // UM_ElectricalPowerConsumptionUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, UnitTypeId.KilowattHours);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1.0 / 1000;
                    return rVal.ToString();
                case 53: // UM_PipeVelocityUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, UnitTypeId.MetersPerSecond);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1000;
                    return rVal.ToString();
                case 57: // UM_ReinforcementLinearDensityUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, UnitTypeId.Bars);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1000;
                    return rVal.ToString();
                case 59: // UM_StructuralDensityUnits // UNSURE!
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, UnitTypeId.KilogramsPerCubicMeter);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1000;
                    return rVal.ToString();
                case 60: // UM_MassUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, UnitTypeId.Kilograms);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1000;
                    return rVal.ToString();
                case 100: // UM_RotationUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, UnitTypeId.CyclesPerSecond);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    // Cycles per second times 60: 2.5 becomes 150.
                    rVal *= 60;
                    return rVal.ToString();
                default:
                    {
                        // Codes whose table entry is null pass null on, which makes the read use
                        // the parameter's own unit.
                        ForgeTypeId fid = sm_unitsUm2Mgd[pi_eForDut];
                        string filter = "54 38 39 41 42 84 86 88 89 61 107";
                        if (filter.Contains(pi_eForDut.ToString()) && pi_eForDut != 0)
                        {
                            return GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, fid);
                        }

                        return GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, fid);
                    }
            }
        }

        /// <summary>
        /// The same code-to-unit scaling as the overload above.
        /// </summary>
        public string GetElementPropertyValue_FromUnMgd(int pi_iSel, string pi_cName, string pi_cApiName, string pi_cEval, int pi_eForDut)
        {
            string cVal = null;
            double rVal = 0;

            switch (pi_eForDut)
            {
                case 15: // UM_WeightDensityUnits
                    // The same fixed units and factors as the full overload, so both read paths
                    // report equal numbers for one code.
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, UnitTypeId.Kilograms);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1000;
                    return rVal.ToString();
                case 25: // UM_FrequencyUnits // UNSURE!
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, UnitTypeId.Hertz);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1.0 / 1000;
                    return rVal.ToString();
                case 45: // UM_FlowUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, UnitTypeId.LitersPerSecond);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 3600 * 1e-6;
                    return rVal.ToString();
                case 50: // UM_PowerUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, UnitTypeId.Kilowatts);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1.0 / 1000;
                    return rVal.ToString();
                case 51: // UM_ElectricalPowerConsumptionUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, UnitTypeId.KilowattHours);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1.0 / 1000;
                    return rVal.ToString();
                case 53: // UM_PipeVelocityUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, UnitTypeId.MetersPerSecond);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1000;
                    return rVal.ToString();
                case 57: // UM_ReinforcementLinearDensityUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, UnitTypeId.Bars);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1000;
                    return rVal.ToString();
                case 59: // UM_StructuralDensityUnits // UNSURE!
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, UnitTypeId.KilogramsPerCubicMeter);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1000;
                    return rVal.ToString();
                case 60: // UM_MassUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, UnitTypeId.Kilograms);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 1000;
                    return rVal.ToString();
                case 100: // UM_RotationUnits
                    cVal = GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, UnitTypeId.CyclesPerSecond);
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                    {
                        return null;
                    }
                    rVal *= 60;
                    return rVal.ToString();
                default:
                    {
                        // Same table lookup as the full overload; null entries read in the
                        // parameter's own unit.
                        ForgeTypeId fid = sm_unitsUm2Mgd[pi_eForDut];
                        return GetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cEval, fid);
                    }
            }
        }

        /// <summary>
        /// Writes pi_cValue to a parameter of the element whose id is pi_iSel; here pi_iSel is an
        /// element id, not a selection index. pi_cId must be the integer value of a
        /// BuiltInParameter, and a non-empty pi_cGuid takes precedence and selects a shared
        /// parameter. Class properties are never written. Parameter.Set needs an open transaction,
        /// which this method does not start.
        /// </summary>
        public bool SetElementPropertyValue(long pi_iSel, string pi_cName, string pi_cApiName, string pi_cId, string pi_cGuid, string pi_cStorageType, string pi_cPropertyType, string pi_cBuiltInParameter, string pi_cEval, ForgeTypeId pi_eForDut, string pi_cValue)
        {
            try
            {
                if (!pi_cPropertyType.Equals("CLASS_PROPERTY"))
                {
                    // int.Parse throws FormatException for a non-numeric pi_cId, and the catch
                    // turns that into false.
                    BuiltInParameter bip = (BuiltInParameter)int.Parse(pi_cId);
                    Autodesk.Revit.DB.Element element = sm_uiApp.ActiveUIDocument.Document.GetElement(new ElementId(pi_iSel));

                    if (element != null)
                    {
                        Parameter parameter = null;

                        if (pi_cPropertyType.Equals("FAMILYSYMBOL_PARAMETER"))
                        {
                            FamilyInstance? familyInstance = element as FamilyInstance;
                            if (familyInstance != null)
                            {
                                if (!pi_cGuid.Equals(""))
                                {
                                    // The GUID constructor throws for malformed text, which also
                                    // ends in false.
                                    parameter = familyInstance.Symbol.get_Parameter(new System.Guid(pi_cGuid));
                                }
                                else
                                {
                                    parameter = familyInstance.Symbol.get_Parameter(bip);
                                }
                            }
                        }
                        else
                        {
                            if (!pi_cGuid.Equals(""))
                            {
                                parameter = element.get_Parameter(new System.Guid(pi_cGuid));
                            }
                            else
                            {
                                parameter = element.get_Parameter(bip);
                            }
                        }

                        // When no such parameter exists, the value goes to
                        // SharedParameter.SetSharedParameter under the group "pit" with pi_cName,
                        // and that call's result is returned.
                        if (parameter == null)
                        {
                            return SharedParameter.SetSharedParameter(sm_uiApp,
                                element,
                                "pit",
                                pi_cName,
                                pi_cValue);
                        }

                        if (!parameter.IsReadOnly)
                        {
                            if (parameter.StorageType.Equals(StorageType.Double))
                            {
                                // double.TryParse uses the current culture here. Text that does
                                // not parse leaves the method at the final false.
                                if (double.TryParse(pi_cValue, out double dVal))
                                {
                                    // The value is given in pi_eForDut and stored in internal units.
                                    return parameter.Set(pi_eForDut == null ? dVal : UnitUtils.ConvertToInternalUnits(dVal, pi_eForDut));
                                }
                            }
                            else if (parameter.StorageType.Equals(StorageType.ElementId))
                            {
                                if (long.TryParse(pi_cValue, out long lVal))
                                {
                                    // The text must be the integer value of the id to store.
                                    ElementId id = new ElementId(lVal);
                                    return parameter.Set(id);
                                }
                            }
                            else if (parameter.StorageType.Equals(StorageType.Integer))
                            {
                                if (int.TryParse(pi_cValue, out int iVal))
                                {
                                    return parameter.Set(iVal);
                                }
                            }
                            else if (parameter.StorageType.Equals(StorageType.String))
                            {
                                return parameter.Set(pi_cValue);
                            }
                            else if (parameter.StorageType.Equals(StorageType.None))
                            {
                                // None storage accepts only non-empty text, passed on as a string.
                                if (!pi_cValue.Equals("")) return parameter.Set(pi_cValue);
                            }
                        }
                    }
                }
                // Reached for class properties, missing elements, read-only parameters and
                // unparsable text.
                return false;
            }                    
            catch (Exception e)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Reverses the read-side scaling: the number is divided by the code's factor before it is
        /// stored in the code's unit. Example: code 100 with "120" becomes "2", written as cycles
        /// per second, and code 15 with "2500" becomes "2.5" kilograms. Non-numeric text passes
        /// unchanged. Default codes use factor 1 and the table unit, and a null unit stores the
        /// number as it is.
        /// </summary>
        public bool SetElementPropertyValue_FromUnMgd(int pi_iSel, string pi_cName, string pi_cApiName, string pi_cId, string pi_cGuid, string pi_cStorageType, string pi_cPropertyType, string pi_cBuiltInParameter, string pi_cEval, int pi_eForDut, string pi_cValue)
        {
            try
            {
                ForgeTypeId fid = null;
                double cFact = 0;

                switch (pi_eForDut)
                {
                    case 15: // UM_WeightDensityUnits
                        fid = UnitTypeId.Kilograms;
                        cFact = 1000;
                        break;
                    case 25: // UM_FrequencyUnits // UNSURE!
                        fid = UnitTypeId.Hertz;
                        cFact = 1.0 / 1000;
                        break;
                    case 45: // UM_FlowUnits
                        fid = UnitTypeId.LitersPerSecond;
                        cFact = 3600 * 1e-6;
                        break;
                    case 50: // UM_PowerUnits
                        fid = UnitTypeId.Kilowatts;
                        cFact = 1.0 / 1000;
                        break;
                    case 51: // UM_ElectricalPowerConsumptionUnits
                        fid = UnitTypeId.KilowattHours;
                        cFact = 1.0 / 1000;
                        break;
                    case 53: // UM_PipeVelocityUnits
                        fid = UnitTypeId.MetersPerSecond;
                        cFact = 1000;
                        break;
                    case 57: // UM_ReinforcementLinearDensityUnits
                        fid = UnitTypeId.Bars;
                        cFact = 1000;
                        break;
                    case 59: // UM_StructuralDensityUnits // UNSURE!
                        fid = UnitTypeId.KilogramsPerCubicMeter;
                        cFact = 1000;
                        break;
                    case 60: // UM_MassUnits
                        fid = UnitTypeId.Kilograms;
                        cFact = 1000;
                        break;
                    case 100: // UM_RotationUnits
                        fid = UnitTypeId.CyclesPerSecond;
                        cFact = 60;
                        break;
                    default:
                        fid = sm_unitsUm2Mgd[pi_eForDut];
                        cFact = 1;
                        break;
                }
                double val = 0;
                if(double.TryParse(pi_cValue, out val))
                {
                    // ToString uses the current culture, which matches the culture of the TryParse
                    // in SetElementPropertyValue.
                    pi_cValue = (val/cFact).ToString();
                }

                // pi_iSel is passed on as the element id.
                return SetElementPropertyValue(pi_iSel, pi_cName, pi_cApiName, pi_cId, pi_cGuid, pi_cStorageType, pi_cPropertyType, pi_cBuiltInParameter, pi_cEval, fid, pi_cValue);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Prefers the element's pit_CAD_Data parameter text and otherwise asks
        /// BIMCollectors.elementCAD_Data. An invalid or unknown id, or a null value, yields "".
        /// </summary>
        public string GetElementCAD_Data(long pi_iElemId)
        {
            string cVal = null;

            ElementId elemId = new ElementId(pi_iElemId);
            if (!elemId.Equals(ElementId.InvalidElementId))
            {
                Autodesk.Revit.DB.Element element = sm_uiApp.ActiveUIDocument.Document.GetElement(elemId);
                if (element != null)
                {
                    // ParametersMap is keyed by parameter name, so the lookup is by exact name.
                    if (element.ParametersMap.Contains("pit_CAD_Data"))
                    {
                        cVal = element.ParametersMap["pit_CAD_Data"].AsString();
                    }
                    else
                    {
                        cVal = BIMCollectors.elementCAD_Data(element, "");
                    }
                }
            }
            if (cVal == null) cVal = "";
            return cVal;
        }

        /// <summary>
        /// Reads one property of the selection's current element. An evaluation script takes over
        /// completely. CLASS_PROPERTY reads a .NET property by reflection, and PIT covers five
        /// computed values. Everything else is a parameter found by BuiltInParameter name or
        /// display name and formatted in pi_eForDut, or in the parameter's own unit when pi_eForDut
        /// is null.
        /// </summary>
        public string GetElementPropertyValue(int pi_iSel, string pi_cName, string pi_cApiName, string pi_cId, string pi_cGuid, string pi_cStorageType, string pi_cPropertyType, string pi_cBuiltInParameter, string pi_cEval, ForgeTypeId pi_eForDut)
        {
            if (string.Empty != pi_cEval)
            {
                return eval(pi_iSel, pi_cEval, pi_eForDut);
            }

            if (pi_cPropertyType.Equals("CLASS_PROPERTY"))
            {
                // Reflection on the runtime type: pi_cName must match a public property name
                // exactly.
                System.Reflection.PropertyInfo pi = sm_iters[pi_iSel].Current.GetType().GetProperty(pi_cName);
                if (null != pi)
                {
                    // ElementId-typed properties resolve to an element, from either an Element or
                    // an ElementId value, and report its UniqueId. A level reports its
                    // pit_LevelGUID text instead when that is non-empty.
                    if (pi_cStorageType.Equals(StorageType.ElementId.ToString()))
                    {
                        Autodesk.Revit.DB.Element element = pi.GetValue(sm_iters[pi_iSel].Current) as Autodesk.Revit.DB.Element;
                        if (element == null)
                        {
                            ElementId? elemId = pi.GetValue(sm_iters[pi_iSel].Current) as ElementId;
                            if (elemId != null)
                            {
                                element = sm_iters[pi_iSel].Current.Document.GetElement(elemId);
                            }
                        }

                        if (element != null)
                        {
                            if (element.GetType().Equals(typeof(Autodesk.Revit.DB.Level)))
                            {
                                Autodesk.Revit.DB.Level? level = element as Autodesk.Revit.DB.Level;
                                if (element != null)
                                {
                                    if (level.ParametersMap.Contains("pit_LevelGUID"))
                                    {
                                        string cVal = level.GetParameters("pit_LevelGUID")[0].AsString();
                                        if (!cVal.Equals("")) return cVal;
                                    }
                                }
                            }
                            return element.UniqueId;
                        }
                    }
                    else
                    {
                        // Other properties are reported through ToString.
                        return pi.GetValue(sm_iters[pi_iSel].Current).ToString();
                    }
                }

                // Unknown property names and ids that do not resolve give "".
                return "";
            }

            bool bFromFamilySymbol = false;
            // FAMILYSYMBOL_PARAMETER switches the parameter lookup below to the instance's family
            // type.
            if (pi_cPropertyType.Equals("FAMILYSYMBOL_PARAMETER"))
            {
                bFromFamilySymbol = true;
            }
            if (pi_cPropertyType.Equals("PIT"))
            {
                // NameNr
                if (pi_cName.Equals("pit_NameNr"))
                {
                    // Family instances give category, family and type name joined by spaces, for
                    // example "Doors D1 TypeA". Other elements give category and element name.
                    Autodesk.Revit.DB.Element element = sm_iters[pi_iSel].Current;
                    if (element.GetType().Equals(typeof(Autodesk.Revit.DB.FamilyInstance)))
                    {
                        Autodesk.Revit.DB.FamilyInstance? familyInstance = element as Autodesk.Revit.DB.FamilyInstance;
                        if (familyInstance != null)
                        {
                            return familyInstance.Category.Name + " " + familyInstance.Symbol.FamilyName + " " + familyInstance.Symbol.Name;
                        }
                        return "";
                    }
                    else
                    {
                        return element.Category.Name + " " + element.Name;
                    }
                }
                // BUILDING GUID
                if (pi_cName.Equals("pit_BuildingGUID"))
                {
                    // Read from the project information; a missing parameter makes First throw,
                    // and the invalid id's text is returned.
                    Autodesk.Revit.DB.ProjectInfo pInfo = sm_uiApp.ActiveUIDocument.Document.ProjectInformation;
                    try
                    {
                        Parameter prmBuildingGUID = pInfo.GetParameters("pit_BuildingGUID").First();
                        return prmBuildingGUID.AsString();
                    }
                    catch (Exception e)
                    { }
                    return ElementId.InvalidElementId.ToString();
                }
                // REAL ESTATE GUID
                if (pi_cName.Equals("pit_RealEstateGUID"))
                {
                    Autodesk.Revit.DB.ProjectInfo pInfo = sm_uiApp.ActiveUIDocument.Document.ProjectInformation;
                    try
                    {
                        Parameter prmRealEstateGuid = pInfo.GetParameters("pit_RealEstateGUID").First();
                        return prmRealEstateGuid.AsString();
                    }
                    catch (Exception e)
                    { }
                    return ElementId.InvalidElementId.ToString();
                }
                // MEP SYSTEM
                if (pi_cName.Equals("pit_MEPSystem"))
                {
                    Autodesk.Revit.DB.Element element = sm_iters[pi_iSel].Current;
                    try
                    {
                        // The system name from RBS_SYSTEM_NAME_PARAM is matched to the first MEP
                        // system with exactly that name, and its UniqueId is returned. A missing
                        // parameter or system ends in the catch and the invalid id's text.
                        Parameter prmMEPSystemName = element.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM);

                        if (prmMEPSystemName != null)
                        {
                            string system_name = prmMEPSystemName.AsString();
                            List<MEPSystem> systems = BIMCollectors.getSystems(element.Document);
                            MEPSystem system = systems.Where(s => s.Name.Equals(system_name)).First();
                            return system.UniqueId;
                        }
                        return prmMEPSystemName.AsString();
                    }
                    catch (Exception e)
                    { }
                    return ElementId.InvalidElementId.ToString();
                }
                // ROOM
                if (pi_cName.Equals("pit_LinkedRoomUID"))
                {
                    Autodesk.Revit.DB.Element element = sm_iters[pi_iSel].Current;

                    try
                    {
                        // With a configured phase, a room whose ROOM_PHASE names the same phase is
                        // preferred. The match is by phase name, not by id.
                        ElementId phaseIdSel = ElementId.InvalidElementId;
                        string cPhaseSel = String.Empty;
                        if (_conf != null)
                        {
                            if (_conf.phaseId != -1)
                            {
                                phaseIdSel = new ElementId(_conf.phaseId);
                                Autodesk.Revit.DB.Phase? phaseSel = element.Document.GetElement(phaseIdSel) as Phase;
                                if (phaseSel != null)
                                {
                                    cPhaseSel = phaseSel.Name;
                                }
                            }
                        }

                        List<Autodesk.Revit.DB.Architecture.Room> rooms = new List<Autodesk.Revit.DB.Architecture.Room>();
                        // Without any linked room containing the element, the invalid id's text is
                        // returned.
                        if (BIMCollectors.getLinkedRoomsContainsElement(element, out rooms))
                        {
                            // ASSUME THAT THERE IS AT LEAST ONE ENTRY AND FALLBACK IMMEDIATELY
                            Autodesk.Revit.DB.Architecture.Room matchRoom = rooms[0];

                            // LOOK FOR PROPER PHASE
                            if (!cPhaseSel.Equals(String.Empty))
                            {
                                foreach (var r in rooms)
                                {
                                    Parameter prmRoomPhase = r.get_Parameter(BuiltInParameter.ROOM_PHASE);

                                    if (prmRoomPhase.HasValue)
                                    {
                                        ElementId id_Phase = prmRoomPhase.AsElementId();
                                        if (id_Phase != null && !id_Phase.Equals(ElementId.InvalidElementId))
                                        {
                                            Autodesk.Revit.DB.Phase? phaseRoom = r.Document.GetElement(id_Phase) as Phase;
                                            if (phaseRoom != null)
                                            {
                                                if (cPhaseSel.Equals(phaseRoom.Name))
                                                {
                                                    return r.UniqueId;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // RETURN FIRST ROOM FOUND BY FALLBACK
                            return matchRoom.UniqueId;
                        }
                    }
                    catch (Exception e)
                    { }
                    return ElementId.InvalidElementId.ToString();
                }
            }

            BuiltInParameter eBIP = BuiltInParameter.INVALID;
            try
            {
                // Unknown names leave INVALID, whose value -1 routes the lookup to the display
                // name.
                eBIP = (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), pi_cBuiltInParameter);
            }
            catch (ArgumentException e)
            {
            }
            catch (OverflowException e)
            {
            }
            catch(Exception e)
            {
            }

            // A null unit formats in the parameter's own unit; otherwise pi_eForDut is used.
            if ((ForgeTypeId)null == pi_eForDut)
            {
                if (pi_cApiName.Equals("INVALID") || -1 == (long)eBIP)
                {
                    return GetElemParamValueAsString_ByName(sm_iters[pi_iSel].Current, pi_cName, bFromFamilySymbol);
                }
                else
                {
                    return GetElemParamValueAsString(sm_iters[pi_iSel].Current, eBIP, bFromFamilySymbol);
                }
            }
            else
            {
                if (pi_cApiName.Equals("INVALID") || -1 == (long)eBIP)
                {
                    return GetElemParamValueAsString_ByName(sm_iters[pi_iSel].Current, pi_cName, pi_eForDut, bFromFamilySymbol);
                }
                else
                {
                    return GetElemParamValueAsString(sm_iters[pi_iSel].Current, eBIP, pi_eForDut, bFromFamilySymbol);
                }
            }
        }

        /// <summary>
        /// Variant driven by markers in the name. A "[S] " prefix reads from the family type,
        /// "_ElementID_" and the room markers return ids instead of parameter values, and an "[I] "
        /// or "[S] " tag is cut off before the parameter lookup. pi_cApiName is tried as a
        /// BuiltInParameter name.
        /// </summary>
        public string GetElementPropertyValue(int pi_iSel, string pi_cName, string pi_cApiName, string pi_cEval, ForgeTypeId pi_eForDut)
        {
            if (string.Empty != pi_cEval)
            {
                return eval(pi_iSel, pi_cEval, pi_eForDut);
            }

            bool bFromFamilySymbol = false;
            // Only a prefix at position 0 counts here, while the later tag search finds the tag
            // anywhere.
            if (pi_cName.IndexOf("[S] ") == 0)
            {
                bFromFamilySymbol = true;
            }
            if (pi_cName.IndexOf("_ElementID_") > -1)
            {
                return GetElementIdAsString(pi_iSel, bFromFamilySymbol);
            }
            if (pi_cName.IndexOf("_RoomID_") > -1)
            {
                return GetRoomElementIdAsString(pi_iSel, bFromFamilySymbol);
            }
            if (pi_cName.IndexOf("_FromRoomID_") > -1)
            {
                return GetFromRoomElementIdAsString(pi_iSel, bFromFamilySymbol);
            }
            if (pi_cName.IndexOf("_ToRoomID_") > -1)
            {
                return GetToRoomElementIdAsString(pi_iSel, bFromFamilySymbol);
            }
            // The owner room falls back from Room to FromRoom to ToRoom, and the first non-empty
            // UniqueId wins.
            if (pi_cName.IndexOf("_OwnerRoomID_") > -1)
            {
                string cVal = GetRoomElementIdAsString(pi_iSel, bFromFamilySymbol);
                if (String.IsNullOrEmpty(cVal))
                {
                    cVal = GetFromRoomElementIdAsString(pi_iSel, bFromFamilySymbol);
                    if (String.IsNullOrEmpty(cVal))
                    {
                        cVal = GetToRoomElementIdAsString(pi_iSel, bFromFamilySymbol);
                    }
                }
                return cVal;
            }

            BuiltInParameter eBIP = BuiltInParameter.INVALID;
            try
            {
                eBIP = (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), pi_cApiName);
            }
            catch (ArgumentException e)
            {
            }
            catch (OverflowException e)
            {
            }
            catch (Exception e)
            {
            }

            // Recomputed here: "[I] " forces instance parameters even when "[S] " appears later.
            // The text after the tag is the parameter name, so "[S] Width" becomes "Width" read
            // from the type.
            bFromFamilySymbol = false;
            int iInd = pi_cName.IndexOf("[I] ");
            if (-1 == iInd)
            {
                iInd = pi_cName.IndexOf("[S] ");
                if (-1 != iInd)
                {
                    bFromFamilySymbol = true;
                }
            }
            if (-1 != iInd)
            {
                string ciCName = pi_cName.Substring(iInd + 4);
                pi_cName = ciCName;
            }

            if ((ForgeTypeId)null == pi_eForDut)
            {
                if (pi_cApiName.Equals("INVALID") || -1 == (long)eBIP)
                {
                    return GetElemParamValueAsString_ByName(sm_iters[pi_iSel].Current, pi_cName, bFromFamilySymbol);
                }
                else
                {
                    return GetElemParamValueAsString(sm_iters[pi_iSel].Current, eBIP, bFromFamilySymbol);
                }
            }
            else
            {
                if (pi_cApiName.Equals("INVALID") || -1 == (long)eBIP)
                {
                    return GetElemParamValueAsString_ByName(sm_iters[pi_iSel].Current, pi_cName, pi_eForDut, bFromFamilySymbol);
                }
                else
                {
                    return GetElemParamValueAsString(sm_iters[pi_iSel].Current, eBIP, pi_eForDut, bFromFamilySymbol);
                }
            }
        }

        /// <summary>
        /// With pi_bFromFamilySymbol, the element is cast to FamilyInstance, which throws
        /// InvalidCastException for other elements.
        /// </summary>
        public string GetElementIdAsString(int pi_iSel, bool pi_bFromFamilySymbol)
        {
            if (!pi_bFromFamilySymbol)
            {
                return sm_iters[pi_iSel].Current.Id.ToString();
            }
            else
            {
                return ((FamilyInstance)sm_iters[pi_iSel].Current).Symbol.Id.ToString();
            }
        }
        /// <summary>
        /// Returns the UniqueId of the instance's Room. Non-instances, instances outside any room
        /// and symbol requests give "".
        /// </summary>
        public string GetRoomElementIdAsString(int pi_iSel, bool pi_bFromFamilySymbol)
        {
            Autodesk.Revit.DB.Element roomSource = sm_iters[pi_iSel].Current;
            if (!roomSource.GetType().Equals(typeof(Autodesk.Revit.DB.FamilyInstance)))
            {
                return "";
            }

            Autodesk.Revit.DB.FamilyInstance? roomInst = roomSource as Autodesk.Revit.DB.FamilyInstance;
            if (roomInst == null || roomInst.Room == null || pi_bFromFamilySymbol)
            {
                return "";
            }

            return roomInst.Room.UniqueId;
        }
        /// <summary>
        /// Same rules as GetRoomElementIdAsString, using FromRoom.
        /// </summary>
        public string GetFromRoomElementIdAsString(int pi_iSel, bool pi_bFromFamilySymbol)
        {
            Autodesk.Revit.DB.Element roomSource = sm_iters[pi_iSel].Current;
            if (!roomSource.GetType().Equals(typeof(Autodesk.Revit.DB.FamilyInstance)))
            {
                return "";
            }

            Autodesk.Revit.DB.FamilyInstance? roomInst = roomSource as Autodesk.Revit.DB.FamilyInstance;
            if (roomInst == null || roomInst.FromRoom == null || pi_bFromFamilySymbol)
            {
                return "";
            }

            return roomInst.FromRoom.UniqueId;
        }
        /// <summary>
        /// Same rules as GetRoomElementIdAsString, using ToRoom.
        /// </summary>
        public string GetToRoomElementIdAsString(int pi_iSel, bool pi_bFromFamilySymbol)
        {
            Autodesk.Revit.DB.Element roomSource = sm_iters[pi_iSel].Current;
            if (!roomSource.GetType().Equals(typeof(Autodesk.Revit.DB.FamilyInstance)))
            {
                return "";
            }

            Autodesk.Revit.DB.FamilyInstance? roomInst = roomSource as Autodesk.Revit.DB.FamilyInstance;
            if (roomInst == null || roomInst.ToRoom == null || pi_bFromFamilySymbol)
            {
                return "";
            }

            return roomInst.ToRoom.UniqueId;
        }

        /// <summary>
        /// Numeric counterpart of GetElementIdAsString, with the same cast rule for the family
        /// type.
        /// </summary>
        public long GetElementIdAsInt(int pi_iSel, bool pi_bFromFamilySymbol)
        {
            if (!pi_bFromFamilySymbol)
            {
                return sm_iters[pi_iSel].Current.Id.Value;
            }
            else
            {
                return ((FamilyInstance)sm_iters[pi_iSel].Current).Symbol.Id.Value;
            }
        }

        /// <summary>
        /// Returns the full runtime type name, for example "Autodesk.Revit.DB.Wall". Unknown ids
        /// and failures give "".
        /// </summary>
        public string GetElementType(long pi_iElemId)
        {
            try
            {
                ElementId elemId = new ElementId(pi_iElemId);
                if (null == elemId)
                {
                    return "";
                }
                else
                {
                    Autodesk.Revit.DB.Element element = sm_uiApp.ActiveUIDocument.Document.GetElement(elemId);
                    if (null == element)
                    {
                        return "";
                    }
                    else
                    {
                        return element.GetType().ToString();
                    }
                }
            }
            catch (Exception e)
            {
                return "";
            }
        }

        /// <summary>
        /// The current UI selection as raw id values, in the collection's order.
        /// </summary>
        public List<long> GetCurrentlyUiSelectedElements()
        {
            ICollection<ElementId> retIds = sm_uiApp.ActiveUIDocument.Selection.GetElementIds();
            List<long> nativeIds = new List<long>();
            foreach (ElementId id in retIds)
            {
                nativeIds.Add(id.Value);
            }

            return nativeIds;
        }

        /// <summary>
        /// For floor and area plans, returns the first level whose name is contained in the view
        /// name. Because the match is by substring, a view "Level 10" also matches a level "Level
        /// 1" if that level is visited first. 3D views give the project information id, and other
        /// views or plans without a match give -1.
        /// </summary>
        public long GetElementIdOfCurrentlyViewedLevel()
        {
            Autodesk.Revit.DB.View currentActiveView = sm_uiApp.ActiveUIDocument.ActiveView;
            ViewType vType = currentActiveView.ViewType;
            if (vType.Equals(ViewType.FloorPlan) ||
                vType.Equals(ViewType.AreaPlan))
            {
                FilteredElementCollector fc = new FilteredElementCollector(sm_uiApp.ActiveUIDocument.Document).OfClass(typeof(Level));
                FilteredElementIterator it = fc.GetElementIterator();
                it.Reset();
                while (it.MoveNext())
                {
                    Autodesk.Revit.DB.Element element = it.Current;
                    long elementCategory = element.Category.Id.Value;
                    if (elementCategory == -2000240)
                    {
                        Level l = ((Level)element);
                        if (currentActiveView.Name.Contains(l.Name))
                        {
                            return l.Id.Value;
                        }
                    }
                }
            }
            else if (vType.Equals(ViewType.ThreeD))
            {
                // In 3D views the whole project stands in for a level.
                return sm_uiApp.ActiveUIDocument.Document.ProjectInformation.Id.Value;
            }

            return -1;
        }


        /************************************************************************
         * 
         *  HELPER FUNCTIONS
         * 
         ************************************************************************/

        static AsyncCommandHandler sm_cmdHnd = null;
        /// <summary>
        /// Set once by the first init; the parameterless constructor refuses to run before that.
        /// </summary>
        static UIApplication sm_uiApp = null;
        static LanguageType sm_lang = LanguageType.Unknown;
        /// <summary>
        /// Add-in id read on each init; initSchema uses it as the schema GUID.
        /// </summary>
        static Guid sm_addinGuid;
        /// <summary>
        /// Schema with one string field "PIT", used for every metadata read, write and delete.
        /// </summary>
        static Autodesk.Revit.DB.ExtensibleStorage.Schema sm_pitSchema = null;
        static string sm_dataPath = "";
        static string sm_configPath = "";
        /// <summary>
        /// Selection id to element list. Ids are handed out as the current count and live until
        /// FreeSelections.
        /// </summary>
        static Dictionary<int, List<Autodesk.Revit.DB.Element>> sm_selections = null;
        /// <summary>
        /// Selection id to a cursor over the list with the same id; property reads use its Current
        /// element.
        /// </summary>
        static Dictionary<int, IEnumerator<Autodesk.Revit.DB.Element>> sm_iters = null;
        /// <summary>
        /// Accuracy requested from FormatOptions, so formatted numbers keep up to twelve decimals
        /// before they are parsed.
        /// </summary>
        static double MAX_ROUNDING_PRECISION = 1e-12;

        /// <summary>
        /// Assembly-qualified names, with ",RevitApi", of classes that SelectElements filters by
        /// their base class.
        /// </summary>
        static Dictionary<string, Type>? sm_problemTypes = null;
        /// <summary>
        /// Base classes whose subclasses are filtered as that base class.
        /// </summary>
        static Dictionary<string, Type>? sm_problemSubTypes = null;


        /// <summary>
        /// Caller unit code to Revit unit; null means the parameter's own unit.
        /// </summary>
        static Dictionary<int, ForgeTypeId>? sm_unitsUm2Mgd = null;

        /// <summary>
        /// Instance field: the panel title brush of the tab that was active at this instance's
        /// init, restored on deactivation.
        /// </summary>
        Brush m_brOrigPtF;
        static string? sm_cTempPath = null;
        static string? sm_cPitISRevitInterfaceAddin = null;
        /// <summary>
        /// Code of the command last reported as activated; CommandResultFeedback reads it.
        /// </summary>
        static string? sm_cActivatedUiElem = null;
        /// <summary>
        /// Command code to command description with its CommandTarget. createPushButton and
        /// createSplitButton fill it, and RemoveUiCommand drops entries one by one.
        /// </summary>
        static Dictionary<string, PitAppMgdCommand>? sm_RibbonCommands = null;
        /// <summary>
        /// The add-in assembly found by name at init. Command classes are searched in it, and its
        /// file path becomes each button's assembly path.
        /// </summary>
        static Assembly? sm_PitISRevitInterfaceAddinAssembly;

        /// <summary>
        /// Key to assembly for command classes; Test reads "Pit.Test.TestUm" from it.
        /// </summary>
        static Dictionary<string, Assembly>? sm_DynamicCommandClasses = null;

        static string sm_cRevitApiDll = null;
        static string sm_cRevitApiUiDll = null;
        static string sm_cMagdNativeBridge = null;
        static string sm_cSybeTra = null;

        /// <summary>
        /// Configuration stored by ExecuteCmdId 17 or 18; null means no phase, view, level or room
        /// rules.
        /// </summary>
        static RevitConfig? _conf = null;
        /// <summary>
        /// The one transaction shared by every method; see StartTransaction.
        /// </summary>
        static Autodesk.Revit.DB.Transaction? _trans = null;



        /// <summary>
        /// Static state is filled once: sm_uiApp and the command handler only by the first
        /// instance, and the lazy init steps only when their target is still empty. Language,
        /// add-in id and the saved title brush are read again on each call. Order matters:
        /// initSchema uses the add-in id read just before, and the path steps call GetRevitVersion
        /// on sm_uiApp.
        /// </summary>
        private void init(UIApplication pi_App)
        {
            if (sm_uiApp == null)
            {
                sm_uiApp = pi_App;
                try
                {
                    // A failure here is swallowed, and sm_cmdHnd stays null.
                    sm_cmdHnd = new AsyncCommandHandler(sm_uiApp, this);
                }
                catch(Exception e)
                {
                }
            }
            sm_lang = sm_uiApp.Application.Language;
            sm_addinGuid = sm_uiApp.ActiveAddInId.GetGUID();
            // Saved before FormatCommandMenu can recolor anything, so the deactivation handler has
            // an original brush to restore.
            m_brOrigPtF = Autodesk.Windows.ComponentManager.Ribbon.ActiveTab.ThemeInternal.PanelTitleForeground;
            initSchema();
            initProblemTypes();
            initTempPath();
            initAddinDataPath();
            initNativeMgdUnitMapping();
            initModulePaths();

            if (sm_selections == null)
            {
                sm_selections = new Dictionary<int, List<Autodesk.Revit.DB.Element>>();
            }
            if (sm_iters == null)
            {
                sm_iters = new Dictionary<int, IEnumerator<Autodesk.Revit.DB.Element>>();
            }
            if (sm_DynamicCommandClasses == null)
            {
                sm_DynamicCommandClasses = new Dictionary<string, Assembly>();
            }
            if (sm_PitISRevitInterfaceAddinAssembly == null)
            {
                Assembly[] ass = System.AppDomain.CurrentDomain.GetAssemblies();
                // The add-in assembly is matched by simple name among the loaded assemblies. It is
                // null if not loaded yet, and then createPushButton and createSplitButton add no
                // buttons.
                sm_PitISRevitInterfaceAddinAssembly = ass.FirstOrDefault((o) => o.GetName().Name == "PitISRevitInterfaceAddin");
            }

        }

        /// <summary>
        /// Builds the data path plus "bin" and the Revit version, joined with the platform's
        /// separator, and creates the folder if it is missing.
        /// </summary>
        private void initTempPath()
        {
            if (!String.IsNullOrEmpty(sm_cTempPath)) return;

            sm_cTempPath = GetDataPathFromRegistry() + System.IO.Path.DirectorySeparatorChar + "bin" + System.IO.Path.DirectorySeparatorChar + GetRevitVersion();
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(sm_cTempPath);
            if(!di.Exists) di.Create();
        }

        /// <summary>
        /// Same folder as initTempPath plus "data", created if missing.
        /// </summary>
        private void initAddinDataPath()
        {
            if (!String.IsNullOrEmpty(sm_dataPath)) return;

            sm_dataPath = GetDataPathFromRegistry() + System.IO.Path.DirectorySeparatorChar + "bin" + System.IO.Path.DirectorySeparatorChar + GetRevitVersion() + System.IO.Path.DirectorySeparatorChar + "data";
            if (!Directory.Exists(sm_dataPath)) Directory.CreateDirectory(sm_dataPath);
        }
        
        /// <summary>
        /// Records the file locations of known assemblies by simple name. It returns early once the
        /// add-in assembly's path is known. Dynamic assemblies are skipped, since they have no file
        /// location.
        /// </summary>
        private void initModulePaths()
        {
            if (!String.IsNullOrEmpty(sm_cPitISRevitInterfaceAddin)) return;

            // WE LOOP OVER ALL ASSEMBLIES CURRENTLY LOADED TO DETERMINE RUNTIME PATHS
            Assembly[] ass = System.AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in ass.Where((o) => !o.IsDynamic))
            {
                if (a.GetName().Name == "RevitAPI")
                {
                    sm_cRevitApiDll = a.Location;
                }
                if (a.GetName().Name == "RevitAPIUI")
                {
                    sm_cRevitApiUiDll = a.Location;
                }
                if (a.GetName().Name == "PitMgdNativeBridge")
                {
                    sm_cMagdNativeBridge = a.Location;
                }
                if (a.GetName().Name == "PitISRevitInterfaceAddin")
                {
                    sm_cPitISRevitInterfaceAddin = a.Location;
                }
                if (a.GetName().Name == "SybeTra")
                {
                    sm_cSybeTra = a.Location;
                }
            }
        }

        /// <summary>
        /// Reuses an in-memory schema with the add-in's GUID, or else builds one named "PIT" with a
        /// single string field "PIT". The schema GUID equals the add-in id, so data written under
        /// another add-in id is not read back.
        /// </summary>
        private void initSchema()
        {
            if (sm_pitSchema != null)
            {
                return;
            }

            IList<ExtensibleStorage.Schema> schemas = ExtensibleStorage.Schema.ListSchemas();
            foreach (ExtensibleStorage.Schema schema in schemas)
            {
                if (schema.GUID.Equals(sm_addinGuid))
                {
                    sm_pitSchema = schema;
                    break;
                }
            }
            if (sm_pitSchema == null)
            {
                ExtensibleStorage.SchemaBuilder schemaBuilder = new ExtensibleStorage.SchemaBuilder(sm_addinGuid);
                schemaBuilder.SetApplicationGUID(sm_addinGuid).SetSchemaName("PIT").SetVendorId("PIT_");
                FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField("PIT", typeof(string));
                // Finish registers the schema, so a later ListSchemas call in the same session
                // finds it.
                sm_pitSchema = schemaBuilder.Finish();
            }
        }

        /// <summary>
        /// Keys must match SelectElements' type text after the ",RevitApi" suffix is appended,
        /// character for character.
        /// </summary>
        private void initProblemTypes()
        {
            if (sm_problemTypes == null)
            {
                sm_problemTypes = new Dictionary<string, Type>();
                sm_problemTypes.Add("Autodesk.Revit.DB.Architecture.Room,RevitApi", typeof(Autodesk.Revit.DB.Architecture.Room));
                sm_problemTypes.Add("Autodesk.Revit.DB.Mechanical.Space,RevitApi", typeof(Autodesk.Revit.DB.Mechanical.Space));
                sm_problemTypes.Add("Autodesk.Revit.DB.Area,RevitApi", typeof(Autodesk.Revit.DB.Area));
                sm_problemTypes.Add("Autodesk.Revit.DB.Architecture.RoomTag,RevitApi", typeof(Autodesk.Revit.DB.Architecture.RoomTag));
                sm_problemTypes.Add("Autodesk.Revit.DB.Mechanical.SpaceTag,RevitApi", typeof(Autodesk.Revit.DB.Mechanical.SpaceTag));
                sm_problemTypes.Add("Autodesk.Revit.DB.AreaTag,RevitApi", typeof(Autodesk.Revit.DB.AreaTag));
                sm_problemTypes.Add("Autodesk.Revit.DB.CombinableElement,RevitApi", typeof(Autodesk.Revit.DB.CombinableElement));
                sm_problemTypes.Add("Autodesk.Revit.DB.Mullion,RevitApi", typeof(Autodesk.Revit.DB.Mullion));
                sm_problemTypes.Add("Autodesk.Revit.DB.Panel,RevitApi", typeof(Autodesk.Revit.DB.Panel));
                sm_problemTypes.Add("Autodesk.Revit.DB.AnnotationSymbol,RevitApi", typeof(Autodesk.Revit.DB.AnnotationSymbol));
                sm_problemTypes.Add("Autodesk.Revit.DB.Structure.AreaReinforcementType,RevitApi", typeof(Autodesk.Revit.DB.Structure.AreaReinforcementType));
                sm_problemTypes.Add("Autodesk.Revit.DB.Structure.PathReinforcementType,RevitApi", typeof(Autodesk.Revit.DB.Structure.PathReinforcementType));
                sm_problemTypes.Add("Autodesk.Revit.DB.AnnotationSymbolType,RevitApi", typeof(Autodesk.Revit.DB.AnnotationSymbolType));
                sm_problemTypes.Add("Autodesk.Revit.DB.Architecture.RoomTagType,RevitApi", typeof(Autodesk.Revit.DB.Architecture.RoomTagType));
                sm_problemTypes.Add("Autodesk.Revit.DB.Mechanical.SpaceTagType,RevitApi", typeof(Autodesk.Revit.DB.Mechanical.SpaceTagType));
                sm_problemTypes.Add("Autodesk.Revit.DB.AreaTagType,RevitApi", typeof(Autodesk.Revit.DB.AreaTagType));
                sm_problemTypes.Add("Autodesk.Revit.DB.Structure.TrussType,RevitApi", typeof(Autodesk.Revit.DB.Structure.TrussType));
            }
            // Matched with IsAssignableFrom, so any subclass of these entries maps to the listed
            // base.
            if (sm_problemSubTypes == null)
            {
                sm_problemSubTypes = new Dictionary<string, Type>();
                sm_problemSubTypes.Add("Autodesk.Revit.DB.Material", typeof(Autodesk.Revit.DB.Material));
                sm_problemSubTypes.Add("Autodesk.Revit.DB.CurveElement", typeof(Autodesk.Revit.DB.CurveElement));
                sm_problemSubTypes.Add("Autodesk.Revit.DB.ConnectorElement", typeof(Autodesk.Revit.DB.ConnectorElement));
                sm_problemSubTypes.Add("Autodesk.Revit.DB.HostedSweep", typeof(Autodesk.Revit.DB.HostedSweep));
            }
        }

        /// <summary>
        /// Fills codes 0 to 108 once. The codes that the FromUnMgd methods handle in their switch
        /// are null here, because the switch supplies their unit and factor. Other nulls mean the
        /// parameter's own unit is used.
        /// </summary>
        private void initNativeMgdUnitMapping()
        {
            if (sm_unitsUm2Mgd != null)
            {
                return;
            }

            // UM                                                    // MGD
            sm_unitsUm2Mgd = new Dictionary<int, ForgeTypeId>();                                 
            sm_unitsUm2Mgd.Add(0, null); // *UM_NO_DEFAULT_CONVENTION
            sm_unitsUm2Mgd.Add(1, UnitTypeId.Amperes); // UM_ElectricCurrentUnits
            sm_unitsUm2Mgd.Add(2, null); // UM_AreaUnits
            sm_unitsUm2Mgd.Add(3, UnitTypeId.Bars); // UM_BarUnits
            sm_unitsUm2Mgd.Add(4, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(5, null); // UM_CableSizeUnits
            sm_unitsUm2Mgd.Add(6, null); // UM_ColorUnits
            sm_unitsUm2Mgd.Add(7, null); // UM_CurrencyUnits
            sm_unitsUm2Mgd.Add(8, null); // UM_CurrencyRateUnits
            sm_unitsUm2Mgd.Add(9, UnitTypeId.Celsius); // UM_TemperatureUnits_C
            sm_unitsUm2Mgd.Add(10, UnitTypeId.Degrees); // UM_AngleUnits
            sm_unitsUm2Mgd.Add(11, null); // UM_DecimalMillimeters
            sm_unitsUm2Mgd.Add(12, null); // UM_DecimalInches
            sm_unitsUm2Mgd.Add(13, null); // UM_DecimalFeet
            sm_unitsUm2Mgd.Add(14, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(15, null); // *UM_WeightDensityUnits
            sm_unitsUm2Mgd.Add(16, UnitTypeId.Hertz); // UM_FrequencyUnits
            sm_unitsUm2Mgd.Add(17, null); // UM_ImageSizeUnits
            sm_unitsUm2Mgd.Add(18, UnitTypeId.Kelvin); // UM_TemperatureUnits_K
            sm_unitsUm2Mgd.Add(19, UnitTypeId.Kiloamperes); // UM_CurrentUnits
            sm_unitsUm2Mgd.Add(20, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(21, UnitTypeId.KilogramsForcePerSquareMeter); // UM_DecimalNoneUnits
            sm_unitsUm2Mgd.Add(22, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(23, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(24, UnitTypeId.Kilograms); // UM_DetailAreaUnits
            sm_unitsUm2Mgd.Add(25, null); // *UM_FrequencyUnits - UNSURE
            sm_unitsUm2Mgd.Add(26, UnitTypeId.KilojoulesPerKelvin); // UM_EntropyUnits
            sm_unitsUm2Mgd.Add(27, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(28, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(29, UnitTypeId.KilonewtonsPerSquareMeter); // UM_StressUnits
            sm_unitsUm2Mgd.Add(30, UnitTypeId.Kilonewtons); // UM_WindowsLoad1
            sm_unitsUm2Mgd.Add(31, UnitTypeId.Kilopascals); // UM_Pressure
            sm_unitsUm2Mgd.Add(32, UnitTypeId.Volts); // UM_ElectricalPotentialUnits
            sm_unitsUm2Mgd.Add(33, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(34, UnitTypeId.Kilowatts); // UM_ElectricalWattageUnits
            sm_unitsUm2Mgd.Add(35, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(36, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(37, UnitTypeId.KilowattHours); // UM_ElectricalEnergy
            sm_unitsUm2Mgd.Add(38, UnitTypeId.CubicCentimeters); // UM_DetailVolumeUnits
            sm_unitsUm2Mgd.Add(39, UnitTypeId.CubicCentimeters); // UM_FabricAreaUnits
            sm_unitsUm2Mgd.Add(40, UnitTypeId.CubicMetersPerHour); // UM_FabricAreaPerUnitLengthUnits
            sm_unitsUm2Mgd.Add(41, UnitTypeId.CubicMeters); // UM_DecimalFeetSqrd
            sm_unitsUm2Mgd.Add(42, UnitTypeId.CubicMillimeters); // UM_FlowArraySizeUnits
            sm_unitsUm2Mgd.Add(43, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(44, UnitTypeId.LitersPerSecond); // UM_FlowRateUnits
            sm_unitsUm2Mgd.Add(45, null); // UM_FlowUnits
            sm_unitsUm2Mgd.Add(46, UnitTypeId.Liters); // UM_FlowDividedByTime
            sm_unitsUm2Mgd.Add(47, UnitTypeId.Lumens); // UM_LuminousFluxUnits
            sm_unitsUm2Mgd.Add(48, UnitTypeId.Lux); // UM_LuminousIntensityUnits
            sm_unitsUm2Mgd.Add(49, null); // UM_EnergyUnits
            sm_unitsUm2Mgd.Add(50, null); // UM_PowerUnits
            sm_unitsUm2Mgd.Add(51, null); // UM_ElectricalPowerConsumptionUnits
            sm_unitsUm2Mgd.Add(52, UnitTypeId.MetersPerSecond); // UM_HVACPowerDensityUnits
            sm_unitsUm2Mgd.Add(53, null); // UM_PipeVelocityUnits
            sm_unitsUm2Mgd.Add(54, UnitTypeId.Meters); // UM_DecimalMillimeters_0
            sm_unitsUm2Mgd.Add(55, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(56, UnitTypeId.Milliamperes); // UM_ElectricMagneticFieldUnits
            sm_unitsUm2Mgd.Add(57, null); // UM_ReinforcementLinearDensityUnits
            sm_unitsUm2Mgd.Add(58, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(59, null); // UM_StructuralDensityUnits
            sm_unitsUm2Mgd.Add(60, null); // UM_MassUnits
            sm_unitsUm2Mgd.Add(61, UnitTypeId.Millimeters); // UM_DecimalMillimeters_1
            sm_unitsUm2Mgd.Add(62, UnitTypeId.Milliseconds); // UM_ElapsedTimeUnits
            sm_unitsUm2Mgd.Add(63, UnitTypeId.Millivolts); // UM_SheetMiscUnits
            sm_unitsUm2Mgd.Add(64, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(65, UnitTypeId.Minutes); // UM_WindowsHeadJambUnits
            sm_unitsUm2Mgd.Add(66, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(67, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(68, UnitTypeId.NewtonsPerSquareMeter); // UM_ForcePerLength
            sm_unitsUm2Mgd.Add(69, UnitTypeId.NewtonsPerSquareMillimeter); // UM_ReinforcementVolumetricDensityUnits
            sm_unitsUm2Mgd.Add(70, UnitTypeId.Newtons); // UM_UnitForceUnits
            sm_unitsUm2Mgd.Add(71, UnitTypeId.NewtonMeters); // UM_UnitForceLengthUnits
            sm_unitsUm2Mgd.Add(72, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(73, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(74, UnitTypeId.Pascals); // UM_PressureUnits
            sm_unitsUm2Mgd.Add(75, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(76, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(77, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(78, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(79, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(80, UnitTypeId.PerMille); // UM_RatioUnits
            sm_unitsUm2Mgd.Add(81, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(82, UnitTypeId.Percentage); // UM_DecimalPercentageUnits
            sm_unitsUm2Mgd.Add(83, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(84, UnitTypeId.SquareMeters); // UM_RHUnits
            sm_unitsUm2Mgd.Add(85, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(86, UnitTypeId.SquareMeters); // UM_DecimalMM2
            sm_unitsUm2Mgd.Add(87, null); // UM_SectionPropertyUnits
            sm_unitsUm2Mgd.Add(88, UnitTypeId.SquareMillimeters); // UM_Stress
            sm_unitsUm2Mgd.Add(89, UnitTypeId.SquareCentimeters); // UM_Age
            sm_unitsUm2Mgd.Add(90, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(91, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(92, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(93, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(94, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(95, UnitTypeId.Hours); // UM_ThermalConductivityUnits
            sm_unitsUm2Mgd.Add(96, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(97, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(98, UnitTypeId.Tonnes); // UM_ThermalExpansionUnits
            sm_unitsUm2Mgd.Add(99, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(100, null); // *UM_RotationUnits
            sm_unitsUm2Mgd.Add(101, null); // UM_UNSET_FORGEID
            sm_unitsUm2Mgd.Add(102, UnitTypeId.Volts); // UM_VoltageUnits
            sm_unitsUm2Mgd.Add(103, UnitTypeId.WattsPerMeterKelvin); // UM_WindowsHeadJambUnits
            sm_unitsUm2Mgd.Add(104, UnitTypeId.WattsPerSquareMeterKelvin); // UM_HVACCoilSurfaceUnits
            sm_unitsUm2Mgd.Add(105, UnitTypeId.WattsPerSquareMeter); // UM_HVACCoilDensitySurfaceUnits
            sm_unitsUm2Mgd.Add(106, UnitTypeId.Watts); // UM_WindowsLoad
            sm_unitsUm2Mgd.Add(107, UnitTypeId.Centimeters); // UM_DecimalMillimeters_2
            sm_unitsUm2Mgd.Add(108, UnitTypeId.Inches); // UM_DecimalMillimeters_3
        }
        
        /// <summary>
        /// Reads a numeric parameter converted to pi_eForDUT. It sets a copy of the document's
        /// format options to the target unit and maximum precision, formats the value with them
        /// (AsValueString(FormatOptions)) and parses the text. It returns null when the format
        /// options cannot be fetched, the unit cannot be set, or the text does not parse.
        /// </summary>
        private Nullable<double> getElemParamValueAsReal(Parameter pi_rParam, ForgeTypeId pi_eForDUT)
        {
            if (StorageType.Double != pi_rParam.StorageType &&
                StorageType.Integer != pi_rParam.StorageType)
            {
                return null;
            }

            ForgeTypeId fidPUT = pi_rParam.GetUnitTypeId();
            
            FormatOptions fo = null;
            try
            {
                // The format options come from the parameter's spec, so length parameters use the
                // length options.
                fo = sm_uiApp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(pi_rParam.Definition.GetDataType());
            }
            catch(Exception e)
            {
                return null;
            }

            Nullable<double> origAccur = fo.Accuracy;
            
            ForgeTypeId fidPUTOrig = fo.GetUnitTypeId();
            try
            {
                // A unit that the spec cannot take throws here, and the method gives null.
                fo.SetUnitTypeId(pi_eForDUT);
            }
            catch (Exception e)
            {
                return null;
            }
            try
            {
                // Some units reject this accuracy; the failure is ignored and the copy keeps its
                // own rounding.
                fo.Accuracy = MAX_ROUNDING_PRECISION;
            }
            catch (Exception e)
            {
            }

            // AsValueString formats the internal value with these options and performs the unit
            // conversion along the way.
            string cVal = pi_rParam.AsValueString(fo);

            Nullable<double> dVal = null;
            switch (pi_rParam.StorageType)
            {
                case StorageType.Integer:
                    int iVal = 0;
                    // Integer parsing with AllowDecimalPoint accepts "3.000" as 3 but rejects
                    // "3.5", which then gives null.
                    if (!int.TryParse(cVal, NumberStyles.AllowLeadingWhite |
                                            NumberStyles.AllowTrailingWhite |
                                            NumberStyles.AllowLeadingSign |
                                            NumberStyles.AllowDecimalPoint,
                                            System.Globalization.CultureInfo.InvariantCulture,
                                            out iVal))
                    {
                        return null;
                    }
                    else
                    {
                        double dblVal = Convert.ToDouble(iVal);
                        dVal = dblVal;
                    }
                    break;
                case StorageType.Double:
                    double dbVal = 0;
                    // AllowDecimalPoint alone rejects a leading minus sign, so negative values
                    // give null.
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dbVal))
                    {
                        return null;
                    }
                    else
                    {
                        dVal = dbVal;
                    }
                    break;
            }
            // The options are a copy (GetUnits hands out one), so the document's formatting never
            // changes; this returns the copy to the unit and accuracy it came with.
            fo.SetUnitTypeId(fidPUTOrig);
            fo.Accuracy = origAccur.Value;

            return dVal;
        }

        /// <summary>
        /// Same formatting route as getElemParamValueAsReal, returning an int.
        /// </summary>
        private Nullable<int> getElemParamValueAsInt(Parameter pi_rParam, ForgeTypeId pi_eForDUT)
        {
            if(StorageType.Double != pi_rParam.StorageType &&
               StorageType.Integer != pi_rParam.StorageType)
            {
                return null;
            }

            ForgeTypeId fidPUT = pi_rParam.GetUnitTypeId();

            FormatOptions fo = null;
            try
            {
                fo = sm_uiApp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(pi_rParam.Definition.GetDataType());
            }
            catch (Exception e)
            {
                return null;
            }

            Nullable<double> origAccur = fo.Accuracy;

            ForgeTypeId fidPUTOrig = fo.GetUnitTypeId();
            try
            {
                fo.SetUnitTypeId(pi_eForDUT);
            }
            catch (Exception e)
            {
                return null;
            }
            try
            {
                fo.Accuracy = MAX_ROUNDING_PRECISION;
            }
            catch (Exception e)
            {
            }

            string cVal = pi_rParam.AsValueString(fo);

            Nullable<int> iVal = null;
            switch (pi_rParam.StorageType)
            {
                case StorageType.Integer:
                    int iiVal = 0;
                    if (!int.TryParse(cVal,  NumberStyles.AllowLeadingWhite |
                                             NumberStyles.AllowTrailingWhite |
                                             NumberStyles.AllowLeadingSign |
                                             NumberStyles.AllowDecimalPoint,
                                             System.Globalization.CultureInfo.InvariantCulture, out iiVal))
                    {
                        return null;
                    }
                    else
                    {
                        iVal = iiVal;
                    }
                    break;
                case StorageType.Double:
                    double dbVal = 0;
                    if (!double.TryParse(cVal, NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out dbVal))
                    {
                        return null;
                    }
                    else
                    {
                        iiVal = 0;
                        try
                        {
                            // Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives
                            // 4. Values beyond the int range are clamped to int.MinValue or
                            // int.MaxValue.
                            iiVal = Convert.ToInt32(dbVal);
                        }
                        catch (OverflowException oe)
                        {
                            if (dbVal < 0)
                            {
                                iiVal = int.MinValue;
                            }
                            else
                            {
                                iiVal = int.MaxValue;
                            }
                        }
                        iVal = iiVal;
                    }
                    break;
            }
            // Restores the copy's unit and accuracy, as the real-valued variant does.
            fo.SetUnitTypeId(fidPUTOrig);
            fo.Accuracy = origAccur.Value;

            return iVal;
        }

        /// <summary>
        /// Formats without a target unit. Strings are returned as they are. ElementId values become
        /// the referenced element's UniqueId, the element id parameter its display text, and an id
        /// without an element its number. Other storage goes through AsValueString in the
        /// document's own units.
        /// </summary>
        private string getElemParamValueAsString(Parameter pi_rParam)
        {
            if (pi_rParam.StorageType == StorageType.None)
            {
                return "";
            }
            if (StorageType.String == pi_rParam.StorageType)
            {
                return pi_rParam.AsString();
            }
            else if (StorageType.ElementId == pi_rParam.StorageType)
            {
                // The element's own id parameter is reported as display text instead of resolving
                // it to a UniqueId.
                if (pi_rParam.Id.Equals(new ElementId(BuiltInParameter.ID_PARAM)))
                {
                    try
                    {
                        return pi_rParam.AsValueString();
                    }
                    catch (Exception e)
                    {
                    }
                }
                Autodesk.Revit.DB.Element element = pi_rParam.Element.Document.GetElement(pi_rParam.AsElementId());
                if (element != null)
                {
                    return element.UniqueId;
                }
                // InvalidElementId or a deleted target has no element, so the raw id text is
                // returned.
                return pi_rParam.AsElementId().ToString();
            }
            else
            {
                return pi_rParam.AsValueString();
            }
        }

        /// <summary>
        /// Formats a numeric value in pi_eForDUT with a '.' decimal symbol, no digit grouping, a
        /// precision of 1e-12 and no unit symbol, so callers can parse it. Any failure returns the literal
        /// "Datatype Error." rather than null.
        /// </summary>
        private string getElemParamValueAsString(Parameter pi_rParam, ForgeTypeId pi_eForDUT)
        {
            if (StorageType.String == pi_rParam.StorageType)
            {
                return pi_rParam.AsString();
            }
            else if (StorageType.ElementId == pi_rParam.StorageType)
            {
                // Here ElementId values stay numeric text, unlike the unitless variant, which
                // returns a UniqueId.
                return pi_rParam.AsElementId().ToString();
            }
            else if (StorageType.Double == pi_rParam.StorageType ||
                     StorageType.Integer == pi_rParam.StorageType)
            {
                try
                {
                    Autodesk.Revit.DB.Units dpu = sm_uiApp.ActiveUIDocument.Document.GetUnits();
                    // A dot decimal symbol keeps the text readable by the invariant-culture
                    // parsers of the callers.
                    dpu.DecimalSymbol = DecimalSymbol.Dot;
                    dpu.DigitGroupingAmount = DigitGroupingAmount.Two;
                    dpu.DigitGroupingSymbol = DigitGroupingSymbol.Comma;

                    ForgeTypeId fidGiven = pi_rParam.Definition.GetDataType();
                    FormatOptions fo = dpu.GetFormatOptions(pi_rParam.Definition.GetDataType());
                    fo.SetUnitTypeId(pi_eForDUT);
                    fo.Accuracy = MAX_ROUNDING_PRECISION;
                    fo.UseDigitGrouping = false;
                    // An empty symbol id drops the unit symbol from the options.
                    fo.SetSymbolTypeId(new ForgeTypeId());
                    
                    Autodesk.Revit.DB.FormatValueOptions fvo = new Autodesk.Revit.DB.FormatValueOptions();
                    fvo.AppendUnitSymbol = false;
                    fvo.SetFormatOptions(fo);

                    // Integer storage gives its value through AsInteger, AsDouble only for Double.
                    double dbVal = StorageType.Integer == pi_rParam.StorageType ? pi_rParam.AsInteger() : pi_rParam.AsDouble();
                    // Formats the internal value in pi_eForDUT: an internal length of 10, which is
                    // in feet, asked for in millimeters gives 3048 at the set precision.
                    return Autodesk.Revit.DB.UnitFormatUtils.Format(dpu, fidGiven, dbVal, false, fvo);
                }
                catch (Exception e)
                {
                    return "Datatype Error.";
                }
            }
            return "";
        }

        /// <summary>
        /// Runs a property script against a fresh selection. The simple form "selection-&gt;Name
        /// (API)" builds the selection, reads its first element, and splits name and API name at
        /// the last "(": "Area (HOST_AREA_COMPUTED)" gives "Area" and "HOST_AREA_COMPUTED".
        /// Aggregates are recognized only when the script has a second arrow, in the form
        /// "sum((SEL))-&gt;Prop)" where SEL carries its own filter arrow. Anything else gives "".
        /// </summary>
        private string eval(int pi_iSel, string pi_cScript, ForgeTypeId pi_eForDut)
        {
            int iVal = -1;
            int iInd = pi_cScript.IndexOf("->");
            int iInd2 = pi_cScript.IndexOf("->", iInd + 2);
            string cProp = "";
            if (-1 == iInd2)
            {
                iVal = evalSel(pi_iSel, pi_cScript.Substring(0, iInd));
                if (iVal < 0)
                {
                    return "";
                }
                // Everything after the only arrow is the property part.
                cProp = pi_cScript.Substring(iInd + 2);

                // Moves to the first element; only that element is read.
                GoToNextElementInSelection(iVal);

                iInd = cProp.LastIndexOf('(');
                string cPropApi = cProp.Substring(iInd + 1, cProp.Length - iInd - 2);
                // Substring(0, iInd - 1) also drops the character before "(", the space in "Area
                // (API)".
                cProp = cProp.Substring(0, iInd - 1);

                return GetElementPropertyValue(iVal, cProp, cPropApi, "", pi_eForDut);
            }
            else
            {
                int iFuncOffset = 0;
                Funcs_e eFunc = Funcs_e.kNone;
                if (0 == pi_cScript.IndexOf("sum(("))
                {
                    eFunc = Funcs_e.kSum;
                    iFuncOffset = 5;
                }
                else if (0 == pi_cScript.IndexOf("avg(("))
                {
                    eFunc = Funcs_e.kAvg;
                    iFuncOffset = 5;
                }
                else if (0 == pi_cScript.IndexOf("min(("))
                {
                    eFunc = Funcs_e.kMin;
                    iFuncOffset = 5;
                }
                else if (0 == pi_cScript.IndexOf("max(("))
                {
                    eFunc = Funcs_e.kMax;
                    iFuncOffset = 5;
                }
                // The selection text runs from after the five-character prefix to two characters
                // before the second arrow, dropping the "))" that closes "sum((SEL))". Without a
                // known prefix the offset stays 0, and the switch below returns "".
                iVal = evalSel(pi_iSel, pi_cScript.Substring(iFuncOffset, iInd2 - 2 - iFuncOffset));
                if (iVal < 0)
                {
                    return "";
                }
                int iInd3 = pi_cScript.IndexOf(')', iInd2);
                // The text up to the next ")" after the second arrow is used as both name and API
                // name, so it cannot contain ")".
                cProp = pi_cScript.Substring(iInd2 + 2, iInd3 - iInd2 - 2);

                switch (eFunc)
                {
                    case Funcs_e.kAvg:
                        {
                            return evalAvg(iVal, cProp, pi_eForDut).ToString();
                        }
                    case Funcs_e.kMax:
                        {
                            return evalMax(iVal, cProp, pi_eForDut).ToString();
                        }
                    case Funcs_e.kMin:
                        {
                            return evalMin(iVal, cProp, pi_eForDut).ToString();
                        }
                    case Funcs_e.kSum:
                        {
                            return evalSum(iVal, cProp, pi_eForDut).ToString();
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            return "";
        }

        /// <summary>
        /// Parses a selection script and returns a selection id or -1. Layout: an optional
        /// "[category id]", the type name, an optional "{Family::symbols}", and optionally
        /// "-&gt;left op right", which keeps only elements whose left property compares with the
        /// right property of pi_iSel's current element. Example: "[]Autodesk.Revit.DB.Level"
        /// selects all levels with no category filter.
        /// </summary>
        private int evalSel(int pi_iSel, string pi_cScript)
        {
            List<string> sFilterSymbols = new List<string>();
            string cCategoryId = "";
            string cType = "";
            string cFilterFamily = "";
            int iFeatIndB = -1;
            int iFeatIndE = -1;
            int iClosInd = -1;
            bool bInclude = true;

            int iOpenInd = pi_cScript.IndexOf('[');
            int iClosInd4 = -1;
            if (-1 != iOpenInd)
            {
                // iFeatIndB marks the "]", and the type name starts just after it. Without "[" it
                // stays -1, and the increment below turns it into 0.
                iFeatIndB = iClosInd4 = pi_cScript.IndexOf(']', iOpenInd);
                cCategoryId = pi_cScript.Substring(iOpenInd + 1, iClosInd4 - iOpenInd - 1);
            }

            iClosInd = iOpenInd = pi_cScript.IndexOf('{');
            if (-1 != iOpenInd)
            {
                iClosInd4 = pi_cScript.IndexOf("::", iOpenInd);
                cFilterFamily = pi_cScript.Substring(iOpenInd + 1, iClosInd4 - iOpenInd - 1);
                iOpenInd = iClosInd4 + 2;
                iClosInd4 = pi_cScript.LastIndexOf('}');
                // Symbols run to the last "}". "all" means no symbol filter; "-{S1 ~|~ S2}"
                // excludes S1 and S2, while any other first character keeps inclusion; anything
                // else is a single symbol name.
                string cSymbols = pi_cScript.Substring(iOpenInd, iClosInd4 - iOpenInd);
                if (!cSymbols.Equals("all"))
                {
                    sFilterSymbols = new List<string>();
                    if ('{' == cSymbols.ElementAt(1))
                    {
                        if ('-' == cSymbols.ElementAt(0))
                        {
                            bInclude = false;
                        }

                        cSymbols = cSymbols.Substring(2);
                        cSymbols = cSymbols.TrimEnd('}');
                        iOpenInd = 0;
                        iClosInd4 = cSymbols.IndexOf(" ~|~ ");
                        while (-1 != iClosInd4)
                        {
                            sFilterSymbols.Add(cSymbols.Substring(iOpenInd, iClosInd4 - iOpenInd));
                            iOpenInd = iClosInd4 + 5;
                            iClosInd4 = cSymbols.IndexOf(" ~|~ ", iOpenInd);
                        }
                        sFilterSymbols.Add(cSymbols.Substring(iOpenInd));
                    }
                    else
                    {
                        sFilterSymbols.Add(cSymbols);
                    }
                }
            }

            iFeatIndB++;
            // Without an arrow, the type runs to "{" or to the end, and the selection is returned
            // unfiltered.
            iClosInd4 = pi_cScript.IndexOf("->");
            if (-1 == iClosInd4)
            {
                if (-1 == iClosInd)
                {
                    iClosInd = pi_cScript.Length;
                }
                cType = pi_cScript.Substring(iFeatIndB, iClosInd - iFeatIndB);
                return SelectElements(cCategoryId, cType, cFilterFamily, bInclude, sFilterSymbols);
            }
            if (-1 == iClosInd)
            {
                iClosInd = iClosInd4;
            }
            cType = pi_cScript.Substring(iFeatIndB, iClosInd - iFeatIndB);


            int iOffset = 0;
            Op_e eOp = Op_e.kNoOp;
            // Operators are searched in this order from the arrow, and the first kind found wins.
            // Without any operator, left runs to the end and right is empty, which makes
            // selectElements return -1.
            iOpenInd = pi_cScript.IndexOf("==", iClosInd4);
            if (-1 != iOpenInd)
            {
                eOp = Op_e.kEq;
                iOffset = 2;
            }
            else
            {
                iOpenInd = pi_cScript.IndexOf("!=", iClosInd4);
                if (-1 != iOpenInd)
                {
                    eOp = Op_e.kNotEq;
                    iOffset = 2;
                }
                else
                {
                    iOpenInd = pi_cScript.IndexOf("<", iClosInd4);
                    if (-1 != iOpenInd)
                    {
                        eOp = Op_e.kLess;
                        iOffset = 1;
                    }
                    else
                    {
                        iOpenInd = pi_cScript.IndexOf(">", iClosInd4);
                        if (-1 != iOpenInd)
                        {
                            eOp = Op_e.kMore;
                            iOffset = 1;
                        }
                    }
                }
            }
            if (-1 == iOpenInd)
            {
                iOpenInd = pi_cScript.Length;
            }

            string cFilterLeft = pi_cScript.Substring(iClosInd4 + 2, iOpenInd - iClosInd4 - 2);
            cFilterLeft = cFilterLeft.Trim();
            string cFilterRight = pi_cScript.Substring(iOpenInd + iOffset);
            cFilterRight = cFilterRight.Trim();

            // BUILD FILTERED LIST AND POINT TO IT
            int iNewSel = SelectElements(cCategoryId, cType, cFilterFamily, bInclude, sFilterSymbols);
            // The filtered list becomes a new selection. The unfiltered one from SelectElements
            // stays registered, walked to its end.
            return selectElements(iNewSel, pi_iSel, cFilterLeft, cFilterRight, eOp);
        }

        /// <summary>
        /// Keeps the elements of selection pi_iSel whose left property, as text, compares with the
        /// right property, which is read once from the current element of pi_iCurSel. Both sides
        /// are written "Name (API)", and the left may carry an "[I] " or "[S] " tag. Elements with
        /// an empty left value are never kept. &lt; and &gt; compare text, not numbers, so "10"
        /// sorts before "9".
        /// </summary>
        private int selectElements(int pi_iSel, int pi_iCurSel, string pi_cFilterLeft, string pi_cFilterRight, Op_e pi_eOp)
        {
            if (pi_iSel < 0 || sm_selections == null || string.IsNullOrEmpty(pi_cFilterLeft) || string.IsNullOrEmpty(pi_cFilterRight))
            {
                return -1;
            }
            int f_iInd = pi_cFilterRight.LastIndexOf('(');
            string f_cFilterAPI = pi_cFilterRight.Substring(f_iInd + 1, pi_cFilterRight.Length - f_iInd - 2);
            pi_cFilterRight = pi_cFilterRight.Substring(0, f_iInd - 1);
            // The right side is read once from pi_iCurSel's current element, in its own unit
            // because the unit argument is null.
            string cPropertyToMatch = GetElementPropertyValue(pi_iCurSel, pi_cFilterRight, f_cFilterAPI, "", null);

            List<Autodesk.Revit.DB.Element> retList = new List<Autodesk.Revit.DB.Element>();

            f_iInd = pi_cFilterLeft.LastIndexOf('(');
            string f_cFilterLeftAPI = pi_cFilterLeft.Substring(f_iInd + 1, pi_cFilterLeft.Length - f_iInd - 2);
            pi_cFilterLeft = pi_cFilterLeft.Substring(0, f_iInd - 1);

            bool bFromFamilySymbol = false;
            int iInd = pi_cFilterLeft.IndexOf("[I] ");
            if (-1 == iInd)
            {
                iInd = pi_cFilterLeft.IndexOf("[S] ");
                if (-1 != iInd)
                {
                    bFromFamilySymbol = true;
                }
            }
            if (-1 != iInd)
            {
                string ciCName = pi_cFilterLeft.Substring(iInd + 4);
                pi_cFilterLeft = ciCName;
            }

            BuiltInParameter eBip = BuiltInParameter.INVALID;
            try
            {
                eBip = (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), f_cFilterLeftAPI);
            }
            catch (ArgumentException e)
            {
            }
            catch (OverflowException e)
            {
            }
            catch (Exception e)
            {
            }

            // Walks pi_iSel's cursor to the end, so that selection cannot be walked again.
            while (GoToNextElementInSelection(pi_iSel))
            {
                Autodesk.Revit.DB.Element cSelected = sm_iters[pi_iSel].Current;
                string cCompare = "";
               
                // Uses the display-name lookup when the name is "INVALID" or the API text is not a
                // BuiltInParameter name.
                if (pi_cFilterLeft.Equals("INVALID") || -1 == (long)eBip)
                {
                    cCompare = GetElemParamValueAsString_ByName(sm_iters[pi_iSel].Current, pi_cFilterLeft, bFromFamilySymbol);
                }
                else
                {
                    cCompare = GetElemParamValueAsString(sm_iters[pi_iSel].Current, eBip, bFromFamilySymbol);
                }

                if (!string.IsNullOrEmpty(cCompare))
                {
                    switch (pi_eOp)
                    {
                        case Op_e.kEq:
                            {
                                if (cCompare.Equals(cPropertyToMatch))
                                {
                                    retList.Add(cSelected);
                                }
                                break;
                            }
                        case Op_e.kNotEq:
                            {
                                if (!cCompare.Equals(cPropertyToMatch))
                                {
                                    retList.Add(cSelected);
                                }
                                break;
                            }
                        case Op_e.kLess:
                            {
                                if (cCompare.CompareTo(cPropertyToMatch) < 0)
                                {
                                    retList.Add(cSelected);
                                }
                                break;
                            }
                        case Op_e.kMore:
                            {
                                if (cCompare.CompareTo(cPropertyToMatch) > 0)
                                {
                                    retList.Add(cSelected);
                                }
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }

            // STORE THE FOUND ELEMENTS
            int retSel = sm_selections.Count();
            // The result is stored under the next free id, the same scheme as SelectElements.
            sm_selections.Add(retSel, retList);
            sm_iters.Add(retSel, sm_selections[retSel].GetEnumerator());

            return retSel;
        }

        /// <summary>
        /// Sums the property over the remaining elements of the selection by walking its cursor.
        /// Empty values, and text that is not a number with a "." decimal separator, are skipped,
        /// so an empty selection sums to 0.
        /// </summary>
        private double evalSum(int pi_iSel, string pi_cProp, ForgeTypeId pi_eForDut)
        {
            string cVal = "";
            double dSum = 0;
            // A new NumberFormatInfo with "." as separator makes parsing independent of the
            // current culture.
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            while (GoToNextElementInSelection(pi_iSel))
            {
                cVal = GetElementPropertyValue(pi_iSel, pi_cProp, pi_cProp, "", pi_eForDut);
                if (!string.IsNullOrEmpty(cVal))
                {
                    try
                    {
                        dSum += Convert.ToDouble(cVal, provider);
                    }
                    catch (FormatException e)
                    {
                    }
                    catch (OverflowException e)
                    {
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            return dSum;
        }

        /// <summary>
        /// Sums like evalSum but divides by the full list count, so skipped values count as zeros:
        /// values 2, 4 and one empty give 6 / 3 = 2. An empty list gives 0 / 0, which is NaN.
        /// </summary>
        private double evalAvg(int pi_iSel, string pi_cProp, ForgeTypeId pi_eForDut)
        {
            string cVal = "";
            double dSum = 0;
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            // The foreach only counts iterations; the values come from the cursor, which advances
            // once per element.
            foreach (Autodesk.Revit.DB.Element item in sm_selections[pi_iSel])
            {
                GoToNextElementInSelection(pi_iSel);
                cVal = GetElementPropertyValue(pi_iSel, pi_cProp, pi_cProp, "", pi_eForDut);
                if (!string.IsNullOrEmpty(cVal))
                {
                    try
                    {
                        dSum += Convert.ToDouble(cVal, provider);
                    }
                    catch (FormatException e)
                    {
                    }
                    catch (OverflowException e)
                    {
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            dSum /= sm_selections[pi_iSel].Count;
            return dSum;
        }

        /// <summary>
        /// Returns the minimum over the values that parse; with none, the result stays
        /// Double.MaxValue.
        /// </summary>
        private double evalMin(int pi_iSel, string pi_cProp, ForgeTypeId pi_eForDut)
        {
            string cVal = "";
            double dMin = Double.MaxValue;
            double val = 0;
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            foreach (Autodesk.Revit.DB.Element item in sm_selections[pi_iSel])
            {
                GoToNextElementInSelection(pi_iSel);
                cVal = GetElementPropertyValue(pi_iSel, pi_cProp, pi_cProp, "", pi_eForDut);
                if (!string.IsNullOrEmpty(cVal))
                {
                    try
                    {
                        val = Convert.ToDouble(cVal, provider);
                    }
                    catch (FormatException e)
                    {
                        continue;
                    }
                    catch (OverflowException e)
                    {
                        continue;
                    }
                    catch (Exception e)
                    {
                        continue;
                    }
                    if (dMin > val) dMin = val;
                }
            }
            return dMin;
        }

        /// <summary>
        /// Returns the maximum over the values that parse; with none, the result stays
        /// Double.MinValue.
        /// </summary>
        private double evalMax(int pi_iSel, string pi_cProp, ForgeTypeId pi_eForDut)
        {
            string cVal = "";
            double dMax = Double.MinValue;
            double val = 0;
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            foreach (Autodesk.Revit.DB.Element item in sm_selections[pi_iSel])
            {
                GoToNextElementInSelection(pi_iSel);
                cVal = GetElementPropertyValue(pi_iSel, pi_cProp, pi_cProp, "", pi_eForDut);
                if (!string.IsNullOrEmpty(cVal))
                {
                    try
                    {
                        val = Convert.ToDouble(cVal, provider);
                    }
                    catch (FormatException e)
                    {
                        continue;
                    }
                    catch (OverflowException e)
                    {
                        continue;
                    }
                    catch (Exception e)
                    {
                        continue;
                    }
                    if (dMax < val) dMax = val;
                }
            }
            return dMax;
        }
    }
}
