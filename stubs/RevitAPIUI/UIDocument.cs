// Stand-in for the Revit host (RevitAPIUI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// The UI of one document: its active view, selection and what was shown. Every UIDocument over the
    /// same Document shares that state.
    /// </summary>
    public class UIDocument
    {
        internal class DocumentUIState
        {
            internal readonly List<ElementId> m_selection = new List<ElementId>();
            internal readonly List<ElementId> m_shown = new List<ElementId>();
            internal int m_refreshCount;
        }

        private static readonly ConditionalWeakTable<Document, DocumentUIState> sm_states = new ConditionalWeakTable<Document, DocumentUIState>();

        private readonly Document m_doc;
        private readonly DocumentUIState m_state;
        private readonly Autodesk.Revit.UI.Selection.Selection m_selection;

        public UIDocument(Document document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            m_doc = document;
            m_state = sm_states.GetValue(document, (d) => new DocumentUIState());
            m_selection = new Autodesk.Revit.UI.Selection.Selection(this, m_state.m_selection);
        }

        public Document Document
        {
            get { return m_doc; }
        }

        public UIApplication Application
        {
            get { return new UIApplication(m_doc.Application); }
        }

        public Autodesk.Revit.UI.Selection.Selection Selection
        {
            get { return m_selection; }
        }

        /// <summary>The document's active view. It can't be changed while a transaction is open.</summary>
        public View ActiveView
        {
            get { return m_doc.ActiveView; }
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (!ReferenceEquals(value.Document, m_doc)) throw new Autodesk.Revit.Exceptions.ArgumentException("The view does not belong to this document.");
                if (m_doc.IsModifiable) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The active view cannot be changed while a transaction is open.");
                m_doc.ActiveView = value;
            }
        }

        /// <summary>Zooms to the elements; the host records their ids (ShownElementIds).</summary>
        public void ShowElements(ICollection<ElementId> elementIds)
        {
            if (elementIds == null) throw new ArgumentNullException(nameof(elementIds));
            if (elementIds.Count == 0 || elementIds.Any((id) => id == null || m_doc.GetElement(id) == null))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The elements to show must be elements of this document.");
            }
            m_state.m_shown.Clear();
            m_state.m_shown.AddRange(elementIds);
        }

        public void RefreshActiveView()
        {
            m_state.m_refreshCount++;
        }

        /// <summary>Host record: the ids of the elements shown last.</summary>
        public IList<ElementId> ShownElementIds
        {
            get { return m_state.m_shown.ToList(); }
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The elements selected in a document's UI.</summary>
    public class Selection
    {
        private readonly UIDocument m_uiDoc;
        private readonly List<ElementId> m_ids;

        internal Selection(UIDocument uiDoc, List<ElementId> ids)
        {
            m_uiDoc = uiDoc;
            m_ids = ids;
        }

        /// <summary>A copy: changing it does not change the selection.</summary>
        public ICollection<ElementId> GetElementIds()
        {
            return m_ids.ToList();
        }

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            if (elementIds == null) throw new ArgumentNullException(nameof(elementIds));
            List<ElementId> ids = elementIds.Where((id) => id != null && m_uiDoc.Document.GetElement(id) != null).Distinct().ToList();
            m_ids.Clear();
            m_ids.AddRange(ids);
        }
    }
}
