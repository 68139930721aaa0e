/*
 * Treats two family instances as equal when they share the same family type and family, compared
 * by UniqueId, so placements of one type group together.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace PlatformUtilsMgd
{
    public class RevitFamilyInstanceComparer : IEqualityComparer<FamilyInstance>
    {
        public bool Equals(FamilyInstance x, FamilyInstance y)
        {
            if (x == y) return true;

            var aSym = x?.Symbol?.UniqueId;
            var bSym = y?.Symbol?.UniqueId;

            // An instance with no type or family only equals itself, through the reference check
            // above.
            if (aSym == null || bSym == null) return false;

            var aFam = x?.Symbol?.Family?.UniqueId;
            var bFam = y?.Symbol?.Family?.UniqueId;

            if (aFam == null || bFam == null) return false;

            return aSym == bSym && aFam == bFam;
        }

        public int GetHashCode(FamilyInstance e)
        {
            return ((e?.Symbol?.Id?.GetHashCode() ?? 0) * 397) ^
                   (e?.Symbol?.Family?.UniqueId?.GetHashCode() ?? 0);
        }
    }
}
