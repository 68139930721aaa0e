// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// In-memory model. Elements are held by id; new ids count up from FirstElementId.
    /// Partial: other stand-in files add members (e.g. Create, Phases).
    /// </summary>
    public partial class Document : IDisposable
    {
        public const long FirstElementId = 100000;
        private readonly SortedDictionary<long, Element> m_elements = new SortedDictionary<long, Element>();
        private readonly Dictionary<string, Element> m_byUniqueId = new Dictionary<string, Element>();
        private long m_nextId = FirstElementId;
        private readonly string m_episode = Guid.NewGuid().ToString();
        private Units m_units = new Units(UnitSystem.Metric);
        internal Transaction m_openTransaction;
        internal readonly List<FailureMessage> m_postedFailures = new List<FailureMessage>();

        /// <summary>Creates an empty project document (host/test). pathName may be empty (never saved).</summary>
        public Document(Application application = null, string pathName = "", string title = null)
        {
            Application = application ?? new Application();
            PathName = pathName ?? "";
            m_title = title;
            Settings = new Settings(this);
            ParameterBindings = new BindingMap(this);
            ProjectInformation = Add(new ProjectInfo());
            ProjectInformation.SetName("Project Information");
            ProjectInformation.SetCategory(BuiltInCategory.OST_ProjectInformation);
            Application.m_documents.Add(this);
        }

        public Application Application { get; }
        public string PathName { get; private set; }
        private string m_title;
        public string Title => m_title ?? (PathName.Length > 0 ? Path.GetFileNameWithoutExtension(PathName) : "Project1");
        public bool IsReadOnly { get; set; }
        public bool IsModified { get; private set; }
        /// <summary>True while a transaction is open.</summary>
        public bool IsModifiable => m_openTransaction != null;
        public Settings Settings { get; }
        public BindingMap ParameterBindings { get; }
        public ProjectInfo ProjectInformation { get; }
        public View ActiveView { get; set; }
        /// <summary>Warnings that were left when the last transaction committed (host/test inspection).</summary>
        public IList<FailureMessage> LastCommitWarnings { get; internal set; } = new List<FailureMessage>();
        /// <summary>How often Save/SaveAs succeeded (host/test inspection).</summary>
        public int SaveCount { get; private set; }

        // ---- element store ----
        internal long NextId() => m_nextId++;

        /// <summary>Host/test creation: adds an element (no transaction needed, not undoable). Returns it.</summary>
        public T Add<T>(T element) where T : Element
        {
            if (element.Document != null) throw new InvalidOperationException("The element already belongs to a document.");
            long id = NextId();
            element.Document = this;
            element.Id = new ElementId(id);
            element.UniqueId = m_episode + "-" + id.ToString("x8");
            m_elements[id] = element;
            m_byUniqueId[element.UniqueId] = element;
            return element;
        }

        /// <summary>API creation (Create methods etc.): needs an open transaction; rollback removes the element.</summary>
        public T AddInTransaction<T>(T element) where T : Element
        {
            Modify(null);
            Add(element);
            var id = element.Id.Value;
            Modify(() => Detach(id));
            return element;
        }

        /// <summary>
        /// Every change through the API goes through here: throws ModificationOutsideTransactionException when
        /// no transaction is open, and records <paramref name="undo"/> (may be null) so RollBack undoes the change.
        /// </summary>
        public void Modify(Action undo)
        {
            if (m_openTransaction == null)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            if (IsReadOnly) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is read-only.");
            if (undo != null) m_openTransaction.m_undo.Add(undo);
            IsModified = true;
        }

        /// <summary>Posts a failure (warning or error) to the open transaction; its preprocessor sees it at Commit.</summary>
        public FailureMessageKey PostFailure(FailureMessage failure)
        {
            if (m_openTransaction == null)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Failures can only be posted inside a transaction.");
            m_postedFailures.Add(failure);
            var key = new FailureMessageKey(m_postedFailures.Count);
            failure.m_key = key;
            return key;
        }

        private void Detach(long id)
        {
            if (m_elements.TryGetValue(id, out var e)) { m_elements.Remove(id); m_byUniqueId.Remove(e.UniqueId); }
        }
        private void Reattach(Element e)
        {
            m_elements[e.Id.Value] = e; m_byUniqueId[e.UniqueId] = e;
        }

        /// <summary>All elements in id order (host/test; collectors use it).</summary>
        public IEnumerable<Element> AllElements => m_elements.Values;

        public Element GetElement(ElementId id) => id != null && m_elements.TryGetValue(id.Value, out var e) ? e : null;

        /// <summary>Elements that go with an element when it is deleted (hosted and owned elements).</summary>
        protected virtual IEnumerable<ElementId> DependentsOf(Element e)
        {
            foreach (var x in m_elements.Values)
                if (x.DependsOn(e)) yield return x.Id;
        }

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            var e = GetElement(elementId);
            if (e == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
            Modify(null);
            var deleted = new List<ElementId>();
            var queue = new Queue<Element>(); queue.Enqueue(e);
            while (queue.Count > 0)
            {
                var x = queue.Dequeue();
                if (deleted.Contains(x.Id)) continue;
                foreach (var d in DependentsOf(x).ToList()) { var de = GetElement(d); if (de != null && !deleted.Contains(d)) queue.Enqueue(de); }
                deleted.Add(x.Id);
            }
            foreach (var id in deleted)
            {
                var x = m_elements[id.Value];
                Detach(id.Value);
                Modify(() => Reattach(x));
            }
            return deleted;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            var all = new List<ElementId>();
            foreach (var id in elementIds.ToList())
                if (GetElement(id) != null) all.AddRange(Delete(id));
            return all;
        }

        public void Regenerate()
        {
            if (m_openTransaction == null)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Regenerate needs an open transaction.");
        }

        /// <summary>Storage type of a built-in parameter.</summary>
        public StorageType get_TypeOfStorage(BuiltInParameter parameterId)
        {
            if (!LabelUtils.sm_params.TryGetValue(parameterId, out var info)) throw new Autodesk.Revit.Exceptions.ArgumentException("Not a valid built-in parameter.", "parameterId");
            return info.Item2;
        }

        public Units GetUnits() => m_units.Copy();
        public void SetUnits(Units units) { var old = m_units; Modify(() => m_units = old); m_units = units.Copy(); }

        /// <summary>Saves to PathName: writes a small text file there so its write time is the save time.</summary>
        public void Save()
        {
            if (PathName.Length == 0)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document has never been saved; use SaveAs.");
            WriteFile(PathName);
        }
        private void WriteFile(string path)
        {
            if (m_openTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document cannot be saved while a transaction is open.");
            File.WriteAllText(path, "Stand-in model file\r\nTitle: " + Title + "\r\nElements: " + m_elements.Count + "\r\nSaved: " + DateTime.Now.ToString("o") + "\r\n");
            SaveCount++;
            IsModified = false;
        }

        public void Dispose() { }

        // ---- bindings: bound parameters per element ----
        internal IEnumerable<Parameter> BoundParametersFor(Element e)
        {
            var cat = e.Category;
            if (cat == null) yield break;
            bool isType = e is ElementType;
            foreach (var entry in ParameterBindings.Entries)
            {
                if (entry.Binding is TypeBinding) { if (!isType) continue; }
                else if (entry.Binding is InstanceBinding) { if (isType) continue; }
                if (!((ElementBinding)entry.Binding).Categories.Contains(cat)) continue;
                string key = entry.Definition.Name + "|" + (entry.Definition is ExternalDefinition ed ? ed.GUID.ToString() : "");
                if (!e.m_bound.TryGetValue(key, out var p))
                {
                    p = Parameter.ForDefinition(entry.Definition);
                    ((InternalDefinition)p.Definition).m_id = entry.Key.m_id;
                    p.Element = e;
                    p.m_bindingEntry = entry;
                    e.m_bound[key] = p;
                }
                yield return p;
            }
        }
    }
}
