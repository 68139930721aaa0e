using Autodesk.Revit.DB;
using Autodesk.Revit;
using PlatformUtilsMgd;
using Autodesk.Revit.UI;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// This says whether a constraint is read from an element parameter or from a property of the
    /// element.
    /// </summary>
    public enum ElementConstraintType
    {
        PARAMETER,
        PROPERTY
    }

    /// <summary>
    /// This names where a value is fetched from: the element itself, an enclosing host, instance,
    /// symbol or family, or a class attribute. UNDEFINED covers any value with no known source.
    /// </summary>
    public enum ElementPropertyType
    {
        /// <summary>
        /// Native Element parameter.
        /// </summary>
        ELEMENT_PARAMETER,
        /// <summary>
        /// Enclosing HostObject element attribute.
        /// </summary>
        HOSTOBJECT_PARAMETER,
        /// <summary>
        ///  Enclosing FamilyInstance element attribute.
        /// </summary>
        FAMILYINSTANCE_PARAMETER,
        /// <summary>
        /// Enclosing FamilySymbol element attribute.
        /// </summary>
        FAMILYSYMBOL_PARAMETER,
        /// <summary>
        /// The companion parameter of the family of this element. Will only work if that parameter value match this element.
        /// </summary>
        FAMILY_PARAMETER,
        /// <summary>
        /// Class element attribute.
        /// </summary>
        CLASS_PROPERTY,
        /// <summary>
        /// PIT attribute
        /// </summary>
        PIT,
        /// <summary>
        /// Undefined property.
        /// </summary>
        UNDEFINED
    };
}
