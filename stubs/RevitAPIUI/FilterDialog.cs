// Stand-in for the Revit host (RevitAPIUI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// The host's Filters dialog, opened on one filter. This host has no user: Show checks the filter
    /// and the dialog closes without changes.
    /// </summary>
    public class FilterDialog
    {
        private readonly Document m_doc;
        private readonly ElementId m_filterId;

        public FilterDialog(Document document, ElementId filterIdToSelect)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            m_doc = document;
            m_filterId = filterIdToSelect;
        }

        public void Show()
        {
            if (m_filterId != null && m_filterId != ElementId.InvalidElementId && !(m_doc.GetElement(m_filterId) is ParameterFilterElement))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not the id of a filter of this document.");
            }
        }
    }
}
