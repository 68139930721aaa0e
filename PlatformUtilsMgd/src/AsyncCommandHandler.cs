using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Takes requests that arrive outside Revit's API context (from the FM application through the
    /// bridge) and runs them later in that context: each New*Command queues one request and raises
    /// an ExternalEvent, and Revit then calls Execute, which works off the whole queue in order.
    /// </summary>
    public class AsyncCommandHandler : IExternalEventHandler
    {
        private enum CommandKind
        {
            Color,
            Show,
            Detached
        }

        private class Command
        {
            public CommandKind Kind;
            public string DocPath;
            public string Title;
            public Dictionary<ElementId, long> ColorData;
            public Dictionary<string, int> LegendData;
            public List<int> ElemIds;
            public string Cmd;
        }

        private const string DETACHED_ASSEMBLY = "PitISRevitInterfaceAddinDynamic";
        private const string DETACHED_HANDLER = "PitISRevitInterfaceAddinDynamic.PIT_AppDetachedCommandHandler";

        private readonly UIApplication m_uiApp;
        private readonly ExternalEvent m_extEvent;
        // Requests come from other threads, so the queue is only touched under this lock.
        private readonly object m_lock = new object();
        private readonly Queue<Command> m_commands = new Queue<Command>();

        /// <summary>
        /// Must be called in Revit's API context, because ExternalEvent.Create needs it. The
        /// utilities are not kept: every request carries what it needs.
        /// </summary>
        public AsyncCommandHandler(UIApplication pi_uiApp, RevitUtilsMgd pi_rvtUtils)
        {
            m_uiApp = pi_uiApp;
            m_extEvent = ExternalEvent.Create(this);
        }

        /// <summary>
        /// Colours the elements of the open document with this path by FM colour codes; the title
        /// is the name of the colour parameter (see BIMVisualization.InkCurrentModelFromFm).
        /// </summary>
        public void NewColorCommand(string pi_cDocPath, string pi_cTitle, Dictionary<ElementId, long> pi_dictColorData, Dictionary<string, int> pi_dictLegendData)
        {
            Enqueue(new Command
            {
                Kind = CommandKind.Color,
                DocPath = pi_cDocPath,
                Title = pi_cTitle,
                ColorData = pi_dictColorData,
                LegendData = pi_dictLegendData
            });
        }

        public void NewShowObjectCommand(string pi_cFileName, int pi_iElemId)
        {
            NewShowObjectsCommand(pi_cFileName, new List<int> { pi_iElemId });
        }

        public void NewShowObjectsCommand(string pi_cFileName, List<int> pi_alElemIds)
        {
            Enqueue(new Command
            {
                Kind = CommandKind.Show,
                DocPath = pi_cFileName,
                ElemIds = pi_alElemIds == null ? new List<int>() : new List<int>(pi_alElemIds)
            });
        }

        public void NewDetachedCommand(string pi_cCmd)
        {
            Enqueue(new Command
            {
                Kind = CommandKind.Detached,
                Cmd = pi_cCmd
            });
        }

        public string GetName()
        {
            return "PIT AsyncCommandHandler";
        }

        /// <summary>
        /// Called by Revit in its API context after Raise. A failing request is dropped and the
        /// following ones still run.
        /// </summary>
        public void Execute(UIApplication app)
        {
            UIApplication uiApp = app ?? m_uiApp;
            while (true)
            {
                Command cmd;
                lock (m_lock)
                {
                    if (m_commands.Count == 0)
                    {
                        return;
                    }
                    cmd = m_commands.Dequeue();
                }

                try
                {
                    switch (cmd.Kind)
                    {
                        case CommandKind.Color:
                            ExecuteColorCommand(uiApp, cmd);
                            break;
                        case CommandKind.Show:
                            ExecuteShowCommand(uiApp, cmd);
                            break;
                        case CommandKind.Detached:
                            ExecuteDetachedCommand(cmd);
                            break;
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("AsyncCommandHandler.Execute(" + cmd.Kind + "): " + e.Message);
                }
            }
        }

        private void Enqueue(Command pi_cmd)
        {
            lock (m_lock)
            {
                m_commands.Enqueue(pi_cmd);
            }
            m_extEvent.Raise();
        }

        /// <summary>
        /// A path matches by its full name or, as the FM side may send only the file name, by
        /// the file name alone.
        /// </summary>
        private static bool PathMatches(string pi_cDocPath, string pi_cPath)
        {
            if (string.IsNullOrEmpty(pi_cDocPath) || string.IsNullOrEmpty(pi_cPath))
            {
                return false;
            }
            if (string.Equals(pi_cDocPath, pi_cPath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return string.Equals(FileNameOf(pi_cDocPath), FileNameOf(pi_cPath), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Splits at a backslash as well as at '/', whatever the platform's separator is, as the FM
        /// side sends Windows paths.
        /// </summary>
        private static string FileNameOf(string pi_cPath)
        {
            return pi_cPath.Substring(pi_cPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// The active document comes first, so that of two open files with the same name the one
        /// the user sees is taken.
        /// </summary>
        private static Document FindDocument(UIApplication pi_uiApp, string pi_cPath)
        {
            UIDocument activeUiDoc = pi_uiApp.ActiveUIDocument;
            if (activeUiDoc != null && PathMatches(activeUiDoc.Document.PathName, pi_cPath))
            {
                return activeUiDoc.Document;
            }
            foreach (Document doc in pi_uiApp.Application.Documents)
            {
                if (PathMatches(doc.PathName, pi_cPath))
                {
                    return doc;
                }
            }
            return null;
        }

        private static bool IsActiveDocument(UIApplication pi_uiApp, Document pi_doc)
        {
            UIDocument activeUiDoc = pi_uiApp.ActiveUIDocument;
            return activeUiDoc != null && activeUiDoc.Document.Equals(pi_doc);
        }

        /// <summary>
        /// InkCurrentModelFromFm works on the active document, so the document with the path must
        /// be the active one. Codes outside the int range cannot be colour indices and are left
        /// out; a failed colouring is rolled back.
        /// </summary>
        private static bool ExecuteColorCommand(UIApplication pi_uiApp, Command pi_cmd)
        {
            Document doc = FindDocument(pi_uiApp, pi_cmd.DocPath);
            if (doc == null || !IsActiveDocument(pi_uiApp, doc) || pi_cmd.ColorData == null)
            {
                return false;
            }

            Dictionary<ElementId, int> colorData = new Dictionary<ElementId, int>();
            foreach (KeyValuePair<ElementId, long> kvp in pi_cmd.ColorData)
            {
                if (kvp.Value >= int.MinValue && kvp.Value <= int.MaxValue)
                {
                    colorData[kvp.Key] = (int)kvp.Value;
                }
            }

            using (Transaction t = new Transaction(doc))
            {
                t.Start("ColorEntities");
                if (BIMVisualization.InkCurrentModelFromFm(pi_uiApp, pi_cmd.Title, colorData, pi_cmd.LegendData))
                {
                    t.Commit();
                    return true;
                }
                t.RollBack();
                return false;
            }
        }

        /// <summary>
        /// Ids that the document does not hold are left out; with none left nothing changes.
        /// </summary>
        private static bool ExecuteShowCommand(UIApplication pi_uiApp, Command pi_cmd)
        {
            Document doc = FindDocument(pi_uiApp, pi_cmd.DocPath);
            if (doc == null)
            {
                return false;
            }

            List<ElementId> ids = pi_cmd.ElemIds
                .Select(i => new ElementId((long)i))
                .Where(id => doc.GetElement(id) != null)
                .ToList();
            if (ids.Count == 0)
            {
                return false;
            }

            UIDocument uiDoc = IsActiveDocument(pi_uiApp, doc) ? pi_uiApp.ActiveUIDocument : new UIDocument(doc);
            uiDoc.Selection.SetElementIds(ids);
            uiDoc.ShowElements(ids);
            return true;
        }

        /// <summary>
        /// PlatformUtilsMgd cannot reference the dynamic add-in assembly, so its handler is looked up among the
        /// loaded assemblies by name, as RevitUtilsMgd finds the add-in assembly. When it is not
        /// loaded yet, it is loaded by name from the folder of the add-in's own assemblies, where the
        /// build puts it.
        /// </summary>
        private static bool ExecuteDetachedCommand(Command pi_cmd)
        {
            Assembly[] ass = System.AppDomain.CurrentDomain.GetAssemblies();
            Assembly dynAss = ass.FirstOrDefault((o) => o.GetName().Name == DETACHED_ASSEMBLY);
            if (dynAss == null)
            {
                string cDir = System.IO.Path.GetDirectoryName(typeof(AsyncCommandHandler).Assembly.Location);
                dynAss = Assembly.LoadFrom(System.IO.Path.Combine(cDir, DETACHED_ASSEMBLY + ".dll"));
            }
            Type handlerType = dynAss.GetType(DETACHED_HANDLER, false);
            if (handlerType == null)
            {
                System.Console.WriteLine("AsyncCommandHandler: " + DETACHED_HANDLER + " is not in " + dynAss.Location + ".");
                return false;
            }

            MethodInfo execute = handlerType.GetMethod("Execute", new Type[] { typeof(string) });
            object handler = Activator.CreateInstance(handlerType);
            object result = execute.Invoke(handler, new object[] { pi_cmd.Cmd });
            return result is bool && (bool)result;
        }
    }
}
