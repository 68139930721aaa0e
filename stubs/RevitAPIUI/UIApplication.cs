// Stand-in for the Revit host (RevitAPIUI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>What a command gets when it runs: the UI application and the journal data.</summary>
    public class ExternalCommandData
    {
        /// <summary>Host/test: the data of a command run in this UI application.</summary>
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
            JournalData = new Dictionary<string, string>();
        }

        public UIApplication Application { get; }
        public IDictionary<string, string> JournalData { get; set; }
    }

    /// <summary>The id of an add-in, as its manifest gives it.</summary>
    public class AddInId
    {
        private readonly Guid m_guid;
        private readonly string m_name;

        /// <summary>Host: an add-in id with the name of the add-in's manifest.</summary>
        public AddInId(Guid val, string name)
        {
            m_guid = val;
            m_name = name ?? "";
        }

        public Guid GetGUID()
        {
            return m_guid;
        }

        public string GetAddInName()
        {
            return m_name;
        }
    }

    /// <summary>
    /// The UI state of one running host (one per Application): the active document, the Idling
    /// subscribers, the active add-in and the started add-ins.
    /// </summary>
    internal class UISession
    {
        private static readonly ConditionalWeakTable<RevitApplication, UISession> sm_sessions = new ConditionalWeakTable<RevitApplication, UISession>();

        internal UIDocument m_activeUIDocument;
        internal EventHandler<IdlingEventArgs> m_idling;
        internal AddInId m_activeAddIn;
        internal readonly List<KeyValuePair<IExternalApplication, UIControlledApplication>> m_addIns = new List<KeyValuePair<IExternalApplication, UIControlledApplication>>();

        internal static UISession Of(RevitApplication application)
        {
            return sm_sessions.GetValue(application, (a) => new UISession());
        }
    }

    /// <summary>
    /// The UI of a running host over its Application. Every UIApplication over the same Application
    /// shares one state. Host members for a test or example: ActivateDocument, StartAddIn,
    /// ShutdownAddIns, DoIdle, PressButton.
    /// </summary>
    public class UIApplication
    {
        private readonly RevitApplication m_app;
        private readonly UISession m_session;

        public UIApplication(RevitApplication revitApp)
        {
            if (revitApp == null) throw new ArgumentNullException(nameof(revitApp));
            m_app = revitApp;
            m_session = UISession.Of(revitApp);
        }

        public RevitApplication Application
        {
            get { return m_app; }
        }

        /// <summary>The active document's UI, null while no document is open.</summary>
        public UIDocument ActiveUIDocument
        {
            get { return m_session.m_activeUIDocument; }
        }

        /// <summary>The add-in whose code runs now: this host keeps the last one that it started.</summary>
        public AddInId ActiveAddInId
        {
            get { return m_session.m_activeAddIn; }
        }

        /// <summary>Raised by the host's idle loop (DoIdle), with this UIApplication as sender.</summary>
        public event EventHandler<IdlingEventArgs> Idling
        {
            add { m_session.m_idling += value; }
            remove { m_session.m_idling -= value; }
        }

        public void CreateRibbonTab(string tabName)
        {
            RibbonHost.CreateTab(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            return RibbonHost.CreatePanel(tabName, panelName);
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            return RibbonHost.GetPanels(tabName);
        }

        public bool CanPostCommand(RevitCommandId commandId)
        {
            return commandId != null;
        }

        /// <summary>Posts a host command to run after the add-in returns; this host has no commands of its own to run.</summary>
        public void PostCommand(RevitCommandId commandId)
        {
            if (commandId == null) throw new ArgumentNullException(nameof(commandId));
        }

        // ---- host members (test/example: the host's part) ----

        /// <summary>Host: opens the document in the UI and makes it the active one; returns its UIDocument.</summary>
        public UIDocument ActivateDocument(Document document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (!ReferenceEquals(document.Application, m_app)) throw new Autodesk.Revit.Exceptions.ArgumentException("The document is not open in this application.");
            if (m_session.m_activeUIDocument == null || !ReferenceEquals(m_session.m_activeUIDocument.Document, document))
            {
                m_session.m_activeUIDocument = new UIDocument(document);
            }
            return m_session.m_activeUIDocument;
        }

        /// <summary>
        /// Host: loads an add-in as Revit does at its start: makes it the active add-in and calls its
        /// OnStartup with a UIControlledApplication of this session. Returns what OnStartup returns.
        /// </summary>
        public Result StartAddIn(IExternalApplication application, AddInId addInId)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            UIControlledApplication controlled = new UIControlledApplication(this);
            m_session.m_activeAddIn = addInId;
            m_session.m_addIns.Add(new KeyValuePair<IExternalApplication, UIControlledApplication>(application, controlled));
            return application.OnStartup(controlled);
        }

        /// <summary>Host: calls OnShutdown of every started add-in, the last started first, and forgets them.</summary>
        public void ShutdownAddIns()
        {
            List<KeyValuePair<IExternalApplication, UIControlledApplication>> addIns = m_session.m_addIns.ToList();
            m_session.m_addIns.Clear();
            addIns.Reverse();
            foreach (KeyValuePair<IExternalApplication, UIControlledApplication> addIn in addIns)
            {
                addIn.Key.OnShutdown(addIn.Value);
            }
        }

        /// <summary>
        /// Host: the user presses the button: the ribbon raises ComponentManager.UIElementActivated for its
        /// item, then the host runs the command class that its PushButtonData names (assembly path, full class
        /// name) with this UIApplication. Returns what the command returns.
        /// </summary>
        public Result PressButton(PushButton button)
        {
            if (button == null) throw new ArgumentNullException(nameof(button));
            Autodesk.Windows.ComponentManager.ActivateUIElement(button.m_adItem);
            IExternalCommand command = Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName) as IExternalCommand;
            if (command == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException(button.ClassName + " is no external command of " + button.AssemblyName + ".");
            string message = "";
            return command.Execute(new ExternalCommandData(this), ref message, new ElementSet());
        }

        /// <summary>
        /// Host: one pass of the idle loop: raises Idling (sender: this UIApplication), then runs the
        /// handler of every external event raised until now once (events raised meanwhile wait for the
        /// next pass). Returns how many external events ran.
        /// </summary>
        public int DoIdle()
        {
            m_session.m_idling?.Invoke(this, new IdlingEventArgs());
            int nRun = 0;
            foreach (ExternalEvent ev in ExternalEvent.TakePending())
            {
                ev.m_handler.Execute(this);
                ++nRun;
            }
            return nRun;
        }
    }

    /// <summary>What an add-in gets at start and shutdown; the host makes it (UIApplication.StartAddIn).</summary>
    public class UIControlledApplication
    {
        private readonly UIApplication m_uiApp;

        internal UIControlledApplication(UIApplication uiApp)
        {
            m_uiApp = uiApp;
        }

        /// <summary>The same event as UIApplication.Idling: the sender is the UIApplication.</summary>
        public event EventHandler<IdlingEventArgs> Idling
        {
            add { m_uiApp.Idling += value; }
            remove { m_uiApp.Idling -= value; }
        }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest
    {
        Accepted = 0,
        Pending = 1,
        Denied = 2
    }

    /// <summary>
    /// A request to run a handler in the host's API context: Raise queues it, the host's idle loop
    /// (UIApplication.DoIdle) runs the handler once per accepted Raise.
    /// </summary>
    public class ExternalEvent : IDisposable
    {
        private static readonly List<ExternalEvent> sm_pending = new List<ExternalEvent>();
        private static readonly object sm_lock = new object();

        internal readonly IExternalEventHandler m_handler;
        private bool m_disposed;

        private ExternalEvent(IExternalEventHandler handler)
        {
            m_handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            return new ExternalEvent(handler);
        }

        public ExternalEventRequest Raise()
        {
            lock (sm_lock)
            {
                if (m_disposed) return ExternalEventRequest.Denied;
                if (sm_pending.Contains(this)) return ExternalEventRequest.Pending;
                sm_pending.Add(this);
                return ExternalEventRequest.Accepted;
            }
        }

        public void Dispose()
        {
            lock (sm_lock)
            {
                m_disposed = true;
                sm_pending.Remove(this);
            }
        }

        internal static List<ExternalEvent> TakePending()
        {
            lock (sm_lock)
            {
                List<ExternalEvent> pending = sm_pending.ToList();
                sm_pending.Clear();
                return pending;
            }
        }
    }

    public enum PostableCommand
    {
        Cancel = 1
    }

    /// <summary>The id of a host command.</summary>
    public class RevitCommandId
    {
        private RevitCommandId(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand)
        {
            return new RevitCommandId((int)postableCommand, "ID_" + postableCommand.ToString().ToUpperInvariant());
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
    }
}
