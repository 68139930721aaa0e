/*
 * Compares Revit elements by their ElementId, for use in hash sets, dictionaries or Distinct.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace PlatformUtilsMgd
{
    public class ElementIdComparer : IEqualityComparer<Element>
    {
        public bool Equals(Element x, Element y)
        {
            // Two null elements match here because both lifted values are null.
            if (x?.Id?.Value == y?.Id?.Value) return true;
            if (x == null || y == null) return false;

            return x.Id.Equals(y.Id);
        }

        public int GetHashCode(Element e)
        {
            return e?.Id?.GetHashCode() ?? default;
        }
    }
}
