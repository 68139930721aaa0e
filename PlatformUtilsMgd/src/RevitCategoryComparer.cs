/*
 * Treats two Revit categories as equal when both their name and ElementId match.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace PlatformUtilsMgd
{
    public class RevitCategoryComparer : IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y)
        {
            if (x == y) return true;
            // A nameless category only equals itself, through the reference check above.
            if (x?.Name == null || y?.Name == null) return false;

            return x.Name.Equals(y.Name) && x.Id.Equals(y.Id);
        }

        public int GetHashCode(Category e)
        {
            return ((e?.Name?.GetHashCode() ?? 0) * 397) ^
                   (e?.Id?.GetHashCode() ?? 0);
        }
    }
}
