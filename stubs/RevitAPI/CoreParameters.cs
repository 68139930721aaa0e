// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    /// <summary>A parameter of an element. Values are held in internal units (feet etc.).</summary>
    public partial class Parameter
    {
        private object m_storedValue;
        internal Func<object> m_getter;   // computed (read-only) parameters
        private object m_value { get => m_getter != null ? m_getter() : m_storedValue; set => m_storedValue = value; }
        internal BindingMap.Entry m_bindingEntry;

        /// <summary>Host/test: a parameter for a definition; add it with Element.AddParameter.</summary>
        public Parameter(Definition definition, StorageType storageType)
        {
            // Revit's Parameter has no public constructor and its parameters come only from
            // elements; here the caller supplies the definition and storage type, and the value
            // stays null until SetRaw or Set gives it one.
            Definition = definition; StorageType = storageType;
        }

        internal static ForgeTypeId DefaultSpec(StorageType st)
        {
            switch (st)
            {
                case StorageType.String: return SpecTypeId.String.Text;
                case StorageType.Integer: return SpecTypeId.Int.Integer;
                case StorageType.Double: return SpecTypeId.Number;
                case StorageType.ElementId: return SpecTypeId.Reference.Material;
                default: return new ForgeTypeId("");
            }
        }
        internal static StorageType StorageOf(ForgeTypeId spec)
        {
            if (spec == null || spec.TypeId == "") return StorageType.None;
            if (spec == SpecTypeId.String.Text || spec == SpecTypeId.String.Url || spec == SpecTypeId.String.MultilineText) return StorageType.String;
            if (spec == SpecTypeId.Int.Integer || spec == SpecTypeId.Boolean.YesNo) return StorageType.Integer;
            if (spec.TypeId.StartsWith(SpecTypeId.ReferencePrefix)) return StorageType.ElementId;
            return StorageType.Double;
        }
        /// <summary>The element parameter for a bound (shared or project) definition: its definition on the element is an InternalDefinition carrying the shared GUID.</summary>
        internal static Parameter ForDefinition(Definition def)
        {
            var spec = def.GetDataType();
            var idef = new InternalDefinition(def.Name, BuiltInParameter.INVALID, spec) { m_groupTypeId = def.GetGroupTypeId() };
            var p = new Parameter(idef, StorageOf(spec));
            if (def is ExternalDefinition ed) { p.IsShared = true; p.GUID = ed.GUID; p.UserModifiable = ed.UserModifiable; idef.m_visible = ed.Visible; idef.m_id = ed.m_id; }
            else if (def is InternalDefinition id) idef.m_id = id.m_id;
            return p;
        }

        public Element Element { get; internal set; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        /// <summary>
        /// IsReadOnly, UserModifiable and IsShared have public setters in this stub, while in Revit
        /// they are read-only properties whose values come from the host.
        /// </summary>
        public bool IsReadOnly { get; set; }
        public bool UserModifiable { get; set; } = true;
        public bool IsShared { get; set; }
        public Guid GUID
        {
            get { if (!IsShared) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is not a shared parameter."); return m_guid; }
            // The public setter has no Revit counterpart, where GUID is read-only; the getter
            // throws for a parameter that is not shared, as Revit does.
            set { m_guid = value; }
        }
        private Guid m_guid;
        public bool HasValue => m_value != null;
        public ElementId Id
        {
            get
            {
                if (Definition is InternalDefinition d)
                {
                    if (d.BuiltInParameter != BuiltInParameter.INVALID) return new ElementId(d.BuiltInParameter);
                    if (d.m_id != null) return d.m_id;
                }
                return ElementId.InvalidElementId;
            }
        }

        /// <summary>Host/test: sets the value without a transaction (string, double, int, bool, ElementId or null).</summary>
        public void SetRaw(object value)
        {
            if (value is bool b) value = b ? 1 : 0;
            switch (StorageType)
            {
                case StorageType.String: m_value = value?.ToString(); break;
                case StorageType.Integer: m_value = value == null ? (object)null : Convert.ToInt32(value, CultureInfo.InvariantCulture); break;
                case StorageType.Double: m_value = value == null ? (object)null : Convert.ToDouble(value, CultureInfo.InvariantCulture); break;
                case StorageType.ElementId: m_value = value == null ? null : value as ElementId ?? new ElementId(Convert.ToInt64(value, CultureInfo.InvariantCulture)); break;
                default: m_value = value; break;
            }
        }

        public string AsString() => StorageType == StorageType.String ? (string)m_value : null;
        public double AsDouble()
        {
            if (StorageType == StorageType.Double) return m_value is double d ? d : 0.0;
            if (StorageType == StorageType.Integer) return m_value is int i ? i : 0;
            return 0.0;
        }
        public int AsInteger() => StorageType == StorageType.Integer && m_value is int i ? i : 0;
        public ElementId AsElementId() => StorageType == StorageType.ElementId ? (m_value as ElementId ?? ElementId.InvalidElementId) : ElementId.InvalidElementId;

        /// <summary>The value formatted with the document's units (unit symbol included when the format options say so).</summary>
        public string AsValueString() => AsValueString(null);
        public string AsValueString(FormatOptions options)
        {
            var spec = Definition.GetDataType();
            switch (StorageType)
            {
                case StorageType.String: return AsString();
                case StorageType.ElementId:
                    {
                        var id = AsElementId();
                        if (id == ElementId.InvalidElementId) return m_value == null ? null : "<None>";
                        if (Definition is InternalDefinition idef && idef.BuiltInParameter == BuiltInParameter.ID_PARAM) return id.ToString();
                        var e = Element?.Document?.GetElement(id);
                        return e != null ? e.Name : id.ToString();
                    }
                case StorageType.Integer:
                    if (m_value == null) return null;
                    if (spec == SpecTypeId.Boolean.YesNo) return AsInteger() != 0 ? "Yes" : "No";
                    return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.Double:
                    if (m_value == null) return null;
                    var units = Element?.Document?.GetUnits() ?? new Units(UnitSystem.Metric);
                    var fvo = new FormatValueOptions();
                    if (options != null) fvo.SetFormatOptions(options);
                    return UnitFormatUtils.Format(units, spec, AsDouble(), false, fvo);
            }
            return null;
        }

        /// <summary>The display unit of a measurable parameter (from the document units); throws for others, as the host does.</summary>
        public ForgeTypeId GetUnitTypeId()
        {
            var spec = Definition.GetDataType();
            if (!UnitUtils.IsMeasurableSpec(spec))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter does not have a unit type.");
            var units = Element?.Document?.GetUnits() ?? new Units(UnitSystem.Metric);
            return units.GetFormatOptions(spec).GetUnitTypeId();
        }

        private bool Write(object value)
        {
            // As in Revit, setting a read-only parameter throws rather than returning false.
            if (IsReadOnly) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
            var old = m_value;
            if (Element != null) Element.Modify(() => m_value = old);
            m_value = value;
            return true;
        }
        public bool Set(string value) => StorageType == StorageType.String && Write(value ?? "");
        public bool Set(double value) => StorageType == StorageType.Double && Write(value);
        public bool Set(int value) => StorageType == StorageType.Integer && Write(value);
        public bool Set(ElementId value)
        {
            if (value == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
            return StorageType == StorageType.ElementId && Write(value);
        }
        public override string ToString() => Definition.Name;
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> m_list = new List<Parameter>();
        public bool Insert(Parameter p) { if (m_list.Contains(p)) return false; m_list.Add(p); return true; }
        public IEnumerator<Parameter> GetEnumerator() => m_list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Parameters by name (first of each name); enumerates the parameters.</summary>
    public class ParameterMap : IEnumerable<Parameter>
    {
        private readonly List<KeyValuePair<string, Parameter>> m_list = new List<KeyValuePair<string, Parameter>>();
        public bool Contains(string name) => m_list.Any(x => x.Key == name);
        public Parameter get_Item(string name) => m_list.FirstOrDefault(x => x.Key == name).Value;
        [System.Runtime.CompilerServices.IndexerName("Indexer")]
        public Parameter this[string name] => get_Item(name);
        public bool Insert(string name, Parameter p) { if (Contains(name)) return false; m_list.Add(new KeyValuePair<string, Parameter>(name, p)); return true; }
        public IEnumerator<Parameter> GetEnumerator() => m_list.Select(x => x.Value).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- definitions ----
    public abstract class Definition
    {
        internal ForgeTypeId m_spec;
        internal ForgeTypeId m_groupTypeId = new ForgeTypeId("");
        internal ElementId m_id;
        protected Definition(string name, ForgeTypeId spec) { Name = name; m_spec = spec ?? new ForgeTypeId(""); }
        public string Name { get; internal set; }
        public ForgeTypeId GetDataType() => m_spec;
        public ForgeTypeId GetGroupTypeId() => m_groupTypeId;
        public override string ToString() => Name;
    }

    /// <summary>Definition of a parameter on an element (built-in: BuiltInParameter != INVALID).</summary>
    public class InternalDefinition : Definition
    {
        internal ForgeTypeId m_forgeId;
        internal bool m_visible = true;
        /// <summary>Host/test: a definition; bip = INVALID for project or shared parameters.</summary>
        public InternalDefinition(string name, BuiltInParameter bip, ForgeTypeId spec) : base(name, spec)
        {
            // Revit's InternalDefinition has no public constructor; here a built-in definition
            // also gets a parameter type id made from the enum name.
            BuiltInParameter = bip;
            if (bip != BuiltInParameter.INVALID) m_forgeId = new ForgeTypeId("autodesk.parameter.aec.revit.parameter:" + bip);
        }
        public BuiltInParameter BuiltInParameter { get; }
    }

    /// <summary>A definition from a shared parameter file.</summary>
    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(DefinitionGroup group, string name, ForgeTypeId spec, Guid guid) : base(name, spec) { OwnerGroup = group; GUID = guid; }
        public Guid GUID { get; }
        public DefinitionGroup OwnerGroup { get; }
        public bool Visible { get; internal set; } = true;
        public bool UserModifiable { get; internal set; } = true;
        public string Description { get; internal set; } = "";
        public bool HideWhenNoValue { get; internal set; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        public string Name { get; set; }
        public ForgeTypeId Type { get; set; }
        public Guid GUID { get; set; } = Guid.Empty;
        public bool Visible { get; set; } = true;
        public bool UserModifiable { get; set; } = true;
        public string Description { get; set; } = "";
        public bool HideWhenNoValue { get; set; }
    }
}
