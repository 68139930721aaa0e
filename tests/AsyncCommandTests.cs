/*
 * Tests AsyncCommandHandler's queued commands. Each New…Command call only queues work, and the
 * host's DoIdle runs it, so checks made before DoIdle see no change. The fixture shows a plan of
 * level "EG" with two furniture boxes at x 0 and 5. PIT_AppContainer's utilities and bridge are
 * static, so the fixture saves them and Dispose restores them and shuts down started add-ins.
 * UseDoubles swaps in a recording proxy and a fresh BridgeMgdEnd.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PitISRevitInterfaceAddin;
using PitMgdNativeBridge;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class AsyncCommandTests : IDisposable
    {
        readonly TestHost m_host = new TestHost();
        readonly AsyncCommandHandler m_handler;
        readonly Element m_first;
        readonly Element m_second;
        /// <summary>
        /// Both are captured before any test swaps them, so Dispose can put back what was there.
        /// </summary>
        readonly IPitPlatformUtilsMgd m_oldUtils = PIT_AppContainer.sm_RvtUtils;
        readonly BridgeMgdEnd m_oldBridge = PIT_AppContainer.sm_BridgeMgdEnd;

        public AsyncCommandTests()
        {
            Level level = m_host.AddLevel("EG", 0);
            m_host.ShowPlan(level);
            m_first = m_host.AddBoxElement(BuiltInCategory.OST_Furniture, level, 0);
            m_second = m_host.AddBoxElement(BuiltInCategory.OST_Furniture, level, 5);
            m_handler = new AsyncCommandHandler(m_host.UiApp, null);
        }

        public void Dispose()
        {
            // ShutdownAddIns calls OnShutdown for each started add-in, the last first; only the
            // ribbon test starts one, so for the other tests the list is empty.
            m_host.UiApp.ShutdownAddIns();
            PIT_AppContainer.sm_RvtUtils = m_oldUtils;
            PIT_AppContainer.sm_BridgeMgdEnd = m_oldBridge;
        }

        [Fact]
        public void ShowObjectSelectsAndShowsTheElementOnTheNextIdle()
        {
            m_handler.NewShowObjectCommand(m_host.Doc.PathName, (int)m_second.Id.Value);
            // The command only waits in the queue here, so the selection is still empty.
            Assert.Empty(m_host.UiDoc.Selection.GetElementIds());

            m_host.UiApp.DoIdle();

            Assert.Equal(new[] { m_second.Id }, m_host.UiDoc.Selection.GetElementIds());
            Assert.Equal(new[] { m_second.Id }, m_host.UiDoc.ShownElementIds);
        }

        [Fact]
        public void ShowObjectsFindsTheDocumentByItsWindowsFileNameAndLeavesOutUnknownIds()
        {
            // The file lies in the host's directory, yet it is looked up below under another
            // folder, so only the file name can match.
            Document other = new Document(m_host.App, Path.Combine(m_host.Dir, "Other.rvt"));
            Element otherElement = other.Add(new Element());

            // 999999 is no element of the other document, and it is expected to be left out.
            m_handler.NewShowObjectsCommand(@"C:\Projekte\Other.rvt", new List<int> { (int)otherElement.Id.Value, 999999 });
            m_host.UiApp.DoIdle();

            // A new UIDocument over the same Document shares its selection state, so this reads
            // what the command set.
            Assert.Equal(new[] { otherElement.Id }, new UIDocument(other).Selection.GetElementIds());
            Assert.Empty(m_host.UiDoc.Selection.GetElementIds());
        }

        [Fact]
        public void ShowObjectsOfAnUnopenedFileChangesNothing()
        {
            // The id exists in the host's document, but the file name matches no open document.
            m_handler.NewShowObjectsCommand(@"C:\Projekte\Unknown.rvt", new List<int> { (int)m_first.Id.Value });
            m_host.UiApp.DoIdle();

            Assert.Empty(m_host.UiDoc.Selection.GetElementIds());
            Assert.Empty(m_host.UiDoc.ShownElementIds);
        }

        [Fact]
        public void DetachedCommandReachesTheBridgeWithItsUiElementActivated()
        {
            UtilsDouble utils = UseDoubles(out BridgeMgdEnd bridge);

            m_handler.NewDetachedCommand("Pit.Raumbuch");
            Assert.Empty(bridge.Commands);
            m_host.UiApp.DoIdle();

            Assert.Equal(new[] { "Pit.Raumbuch" }, bridge.Commands);
            // The detached command also records its name through SetActivatedUiElement.
            Assert.Equal(new[] { "Pit.Raumbuch" }, utils.Activated);
        }

        [Fact]
        public void PressedRibbonButtonHandsItsCommandCodeToTheBridge()
        {
            // StartAddIn calls OnStartup and makes this add-in the active one; Dispose later calls
            // its OnShutdown.
            m_host.UiApp.StartAddIn(new PIT_AppContainer(), new AddInId(Guid.NewGuid(), "PitISRevitInterfaceAddin"));
            // The doubles are installed after startup, so they replace whatever OnStartup put into
            // the statics.
            UseDoubles(out BridgeMgdEnd bridge);
            // The host's part of RevitUtilsMgd.createPushButton: a button that runs PIT_AppCommand, its command code on its AdWindows button.
            string tab = "pitFM " + Guid.NewGuid().ToString("N");
            m_host.UiApp.CreateRibbonTab(tab);
            RibbonPanel panel = m_host.UiApp.CreateRibbonPanel(tab, "Raumbuch");
            PushButton button = (PushButton)panel.AddItem(new PushButtonData("Raumbuch", "Raumbuch", typeof(PIT_AppCommand).Assembly.Location, typeof(PIT_AppCommand).FullName));
            Autodesk.Windows.RibbonButton adButton = (Autodesk.Windows.RibbonButton)Autodesk.Windows.ComponentManager.Ribbon.FindTab(tab).Panels.Single().Source.Items.Single(i => i.AutomationName == "Raumbuch");
            // PressButton activates this item through ComponentManager before running the command,
            // and the test expects this code to reach the bridge.
            adButton.CommandParameter = "Raumbuch.Pit.ISRevitInterface";

            // PressButton loads the assembly from its path and creates PIT_AppCommand by its full
            // name.
            Assert.Equal(Result.Succeeded, m_host.UiApp.PressButton(button));

            Assert.Equal(new[] { "Raumbuch.Pit.ISRevitInterface" }, bridge.Commands);
        }

        static UtilsDouble UseDoubles(out BridgeMgdEnd bridge)
        {
            UtilsDouble utils = new UtilsDouble();
            // The transparent proxy implements the interface and sends every call to Invoke.
            PIT_AppContainer.sm_RvtUtils = (IPitPlatformUtilsMgd)utils.GetTransparentProxy();
            PIT_AppContainer.sm_BridgeMgdEnd = bridge = new BridgeMgdEnd();
            return utils;
        }

        /// <summary>Stands in for the platform utilities (RevitUtilsMgd cannot load under Mono): records SetActivatedUiElement, GetActivatedUiElement answers the last one.</summary>
        class UtilsDouble : RealProxy
        {
            public readonly List<string> Activated = new List<string>();

            public UtilsDouble() : base(typeof(IPitPlatformUtilsMgd)) { }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                if (call.MethodName == nameof(IPitPlatformUtilsMgd.SetActivatedUiElement)) Activated.Add((string)call.Args[0]);
                // Any call other than GetActivatedUiElement answers null; that call answers the
                // last recorded element, or null if none was recorded.
                object result = call.MethodName == nameof(IPitPlatformUtilsMgd.GetActivatedUiElement) ? Activated.LastOrDefault() : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
