/*
 * Treats Revit elements as equal when their runtime .NET classes match, not their Revit family
 * types.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace PlatformUtilsMgd
{
    public class RevitTypeComparer : IEqualityComparer<Element>
    {
        public bool Equals(Element x, Element y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;

            // Subclasses count as different types, because the exact runtime classes must match.
            return x.GetType().Equals(y.GetType());
        }

        public int GetHashCode(Element e)
        {
            return e?.GetType().GetHashCode() ?? 0;
        }
    }
}
