/*
 * Treats two Revit parameters as equal when their definitions have the same runtime type, matching
 * by ElementId for InternalDefinition and by GUID for ExternalDefinition.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace PlatformUtilsMgd
{
    public class RevitParameterComparer : IEqualityComparer<Parameter>
    {
        public bool Equals(Parameter x, Parameter y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;
            // Any other definition type, subclasses included, only matches the same parameter
            // object.
            if (x.Definition.GetType() != y.Definition.GetType()) return false;
            if (x.Definition.GetType() == typeof(InternalDefinition) && y.Definition.GetType() == typeof(InternalDefinition)) return x.Id.Equals(y.Id);
            if (x.Definition.GetType() == typeof(ExternalDefinition) && y.Definition.GetType() == typeof(ExternalDefinition)) return x.GUID.Equals(y.GUID);
            else return false;
        }

        public int GetHashCode(Parameter e)
        {
            // Parameters with no definition, or with a definition of another type, all hash to 0.
            if (e?.Definition?.GetType() == null) return 0;
            if (e.Definition.GetType() == typeof(InternalDefinition)) return e.Id.GetHashCode();
            if (e.Definition.GetType() == typeof(ExternalDefinition)) return e.GUID.GetHashCode();
            else return 0;
        }
    }
}
