// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1L);
        public long Value { get; }
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInCategory id) { Value = (long)id; }
        public ElementId(BuiltInParameter id) { Value = (long)id; }
        [Obsolete] public int IntegerValue => (int)Value;
        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => other is null ? 1 : Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>Base of every element of the in-memory model. Partial: other stand-in files add members.</summary>
    public partial class Element : IDisposable
    {
        internal readonly List<Parameter> m_params = new List<Parameter>();
        internal readonly Dictionary<string, Parameter> m_bound = new Dictionary<string, Parameter>();
        private string m_name = "";
        private Category m_category;
        private ElementId m_typeId = ElementId.InvalidElementId;
        private ElementId m_levelId = ElementId.InvalidElementId;
        private Location m_location;

        public Element() { }
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        /// <summary>Stable per element: assigned once when the element is added to a document.</summary>
        public string UniqueId { get; internal set; } = "";

        public virtual string Name
        {
            get => m_name;
            set { var old = m_name; Modify(() => m_name = old); m_name = value ?? ""; }
        }
        public virtual Category Category { get => m_category; }
        public virtual ElementId LevelId => m_levelId;
        public Location Location => m_location;
        public BoundingBoxXYZ HostBoundingBox { get; set; }
        /// <summary>
        /// Settable here, so host code can make an element view-specific; in Revit OwnerViewId is
        /// read-only.
        /// </summary>
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;

        /// <summary>Host/test setters (no transaction needed).</summary>
        public void SetName(string name) { m_name = name ?? ""; }
        public void SetCategory(Category category) { m_category = category; }
        public void SetCategory(BuiltInCategory bic)
        {
            if (Document == null) throw new InvalidOperationException("Add the element to a document first.");
            m_category = Document.Settings.Categories.get_Item(bic);
        }
        public void SetLevelId(ElementId levelId) { m_levelId = levelId ?? ElementId.InvalidElementId; }
        public void SetTypeId(ElementId typeId) { m_typeId = typeId ?? ElementId.InvalidElementId; }
        public void SetLocation(Location location) { m_location = location; if (location != null) location.m_owner = this; }

        public virtual ElementId GetTypeId() => m_typeId;

        /// <summary>
        /// The view argument is ignored and no geometry is measured, unlike Revit, which computes
        /// the box from the element's geometry. A preset HostBoundingBox wins. Otherwise a point
        /// location at (2,3,0) gives Min (1.5,2.5,0) and Max (2.5,3.5,1). A curve gives the box of
        /// its two end points with its top raised by one. Any other location, or none, gives null.
        /// </summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (HostBoundingBox != null) return HostBoundingBox.Copy();
            if (m_location is LocationPoint lp)
                return new BoundingBoxXYZ { Min = lp.Point - new XYZ(0.5, 0.5, 0), Max = lp.Point + new XYZ(0.5, 0.5, 1) };
            if (m_location is LocationCurve lc)
            {
                XYZ a = lc.Curve.GetEndPoint(0), b = lc.Curve.GetEndPoint(1);
                return new BoundingBoxXYZ { Min = new XYZ(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)), Max = new XYZ(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z) + 1) };
            }
            return null;
        }

        // ---- parameters ----
        /// <summary>All parameters: the element's own ones plus those bound to its category through Document.ParameterBindings.</summary>
        public ParameterSet Parameters { get { var s = new ParameterSet(); foreach (var p in AllParameters()) s.Insert(p); return s; } }
        public ParameterMap ParametersMap { get { var m = new ParameterMap(); foreach (var p in AllParameters()) if (!m.Contains(p.Definition.Name)) m.Insert(p.Definition.Name, p); return m; } }
        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Definition.Name == name);
        public IList<Parameter> GetParameters(string name) => AllParameters().Where(p => p.Definition.Name == name).ToList();
        public Parameter get_Parameter(BuiltInParameter bip) => AllParameters().FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == bip && bip != BuiltInParameter.INVALID);
        public Parameter get_Parameter(Guid guid) => AllParameters().FirstOrDefault(p => p.IsShared && p.GUID == guid);
        public Parameter get_Parameter(Definition def) => AllParameters().FirstOrDefault(p => p.Definition == def
            || (p.m_bindingEntry != null && (ReferenceEquals(p.m_bindingEntry.Key, def) || ReferenceEquals(p.m_bindingEntry.Definition, def)))
            || (def is ExternalDefinition ed && p.IsShared && p.GUID == ed.GUID));

        /// <summary>Host/test: add a parameter to this element (no transaction needed). Returns it.</summary>
        public Parameter AddParameter(Parameter p) { p.Element = this; m_params.Add(p); return p; }
        /// <summary>Host/test: add a built-in parameter with a value (string, double, int, bool, ElementId or null).</summary>
        public Parameter AddParameter(BuiltInParameter bip, StorageType st, object value = null, ForgeTypeId spec = null, bool readOnly = false)
        {
            var p = new Parameter(new InternalDefinition(LabelUtils.GetLabelFor(bip), bip, spec ?? Parameter.DefaultSpec(st)), st) { IsReadOnly = readOnly };
            p.SetRaw(value);
            return AddParameter(p);
        }
        /// <summary>Host/test: add a built-in parameter with its own storage and data type.</summary>
        public Parameter AddParameter(BuiltInParameter bip, object value)
        {
            if (!LabelUtils.sm_params.TryGetValue(bip, out var info)) throw new Autodesk.Revit.Exceptions.ArgumentException("Unknown built-in parameter.");
            return AddParameter(bip, info.Item2, value, info.Item3);
        }
        /// <summary>Host/test: add a project (non-shared) parameter by name.</summary>
        public Parameter AddParameter(string name, StorageType st, object value = null, ForgeTypeId spec = null, bool readOnly = false)
        {
            var p = new Parameter(new InternalDefinition(name, BuiltInParameter.INVALID, spec ?? Parameter.DefaultSpec(st)), st) { IsReadOnly = readOnly };
            p.SetRaw(value);
            return AddParameter(p);
        }

        private Parameter m_categoryParam;
        internal IEnumerable<Parameter> AllParameters()
        {
            foreach (var p in m_params) yield return p;
            if (m_category != null || Category != null)
            {
                // every categorized element reports its category through a read-only built-in parameter
                if (m_categoryParam == null)
                {
                    m_categoryParam = new Parameter(new InternalDefinition(LabelUtils.GetLabelFor(BuiltInParameter.ELEM_CATEGORY_PARAM_MT), BuiltInParameter.ELEM_CATEGORY_PARAM_MT, SpecTypeId.Reference.Material), StorageType.ElementId) { IsReadOnly = true, Element = this };
                    m_categoryParam.m_getter = () => Category?.Id;
                }
                if (!m_params.Any(p => p.Definition is InternalDefinition d && d.BuiltInParameter == BuiltInParameter.ELEM_CATEGORY_PARAM_MT)) yield return m_categoryParam;
            }
            if (Document == null) yield break;
            foreach (var p in Document.BoundParametersFor(this)) yield return p;
        }

        /// <summary>Registers an API modification of this element (throws outside a transaction; records undo).</summary>
        protected internal void Modify(Action undo) { if (Document != null) Document.Modify(undo); }

        /// <summary>True when this element goes when <paramref name="other"/> is deleted (override for hosted elements).</summary>
        protected internal virtual bool DependsOn(Element other) => OwnerViewId == other.Id;

        public virtual void Dispose() { }
        public override string ToString() => GetType().Name + " " + Id + " " + Name;
    }

    public partial class ElementType : Element
    {
        public ElementType() { }
        public virtual string FamilyName { get; set; } = "";
    }

    public partial class Level : Element
    {
        public Level() { }
        /// <summary>
        /// Setting Elevation here neither needs a transaction nor records an undo, whereas Revit
        /// refuses such a change outside a transaction.
        /// </summary>
        public double Elevation { get; set; }
        /// <summary>
        /// Returns Elevation unchanged, while in Revit ProjectElevation is measured from the
        /// project origin and can differ from Elevation.
        /// </summary>
        public double ProjectElevation => Elevation;
        public override ElementId LevelId => Id;
        public override Category Category => base.Category ?? (Document == null ? null : Category.GetCategory(Document, BuiltInCategory.OST_Levels));
    }

    public partial class ProjectInfo : Element
    {
        public ProjectInfo() { }
        public string Number { get => P("Project Number"); set => S("Project Number", value); }
        public string Address { get => P("Project Address"); set => S("Project Address", value); }
        public string ClientName { get => P("Client Name"); set => S("Client Name", value); }
        public string Status { get => P("Project Status"); set => S("Project Status", value); }
        public string BuildingName { get => P("Building Name"); set => S("Building Name", value); }
        public string OrganizationName { get => P("Organization Name"); set => S("Organization Name", value); }
        public string OrganizationDescription { get => P("Organization Description"); set => S("Organization Description", value); }
        public string Author { get => P("Author"); set => S("Author", value); }
        public string IssueDate { get => P("Project Issue Date"); set => S("Project Issue Date", value); }
        private string P(string n) => LookupParameter(n)?.AsString() ?? "";
        private void S(string n, string v) { var p = LookupParameter(n); if (p == null) { Modify(() => m_params.RemoveAll(x => x.Definition.Name == n)); AddParameter(n, StorageType.String); p = LookupParameter(n); } p.Set(v); }
    }

    /// <summary>
    /// In this stub the set has no Insert or Erase, so it always stays empty, while Revit's
    /// ElementSet lets elements be added and removed.
    /// </summary>
    public class ElementSet : IEnumerable<Element>
    {
        private readonly List<Element> m_list = new List<Element>();
        public IEnumerator<Element> GetEnumerator() => m_list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Material : Element
    {
        private Color m_color = new Color(127, 127, 127);
        private int m_transparency;
        public Material() { }
        public static bool IsNameUnique(Document document, string name) => !document.AllElements.OfType<Material>().Any(x => x.Name == name);
        public Material Duplicate(string name)
        {
            if (!IsNameUnique(Document, name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.", "name");
            var m = new Material { m_color = m_color, m_transparency = m_transparency, MaterialClass = MaterialClass, MaterialCategory = MaterialCategory };
            m.SetName(name);
            Document.AddInTransaction(m);
            m.SetCategory(Category);
            return m;
        }
        public Color Color { get => m_color; set { var old = m_color; Modify(() => m_color = old); m_color = value; } }
        /// <summary>0 (opaque) to 100.</summary>
        public int Transparency
        {
            get => m_transparency;
            set { if (value < 0 || value > 100) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("Transparency"); var old = m_transparency; Modify(() => m_transparency = old); m_transparency = value; }
        }
        /// <summary>
        /// These two setters call no Modify, so they work outside a transaction and RollBack does
        /// not restore them, unlike Revit, where changing a material needs an open transaction.
        /// </summary>
        public string MaterialClass { get; set; } = "";
        public string MaterialCategory { get; set; } = "";
    }

    public class SketchPlane : Element
    {
        private Plane m_plane;
        private SketchPlane() { }
        public static SketchPlane Create(Document document, Plane plane)
        {
            var sp = new SketchPlane { m_plane = plane };
            document.AddInTransaction(sp);
            return sp;
        }
    }

    public enum CategoryType { Invalid = 0, Model = 1, Annotation = 2, Internal = 3, AnalyticalModel = 4 }

    public partial class Category
    {
        internal Category(Document doc, ElementId id, string name, CategoryType type) { Document = doc; Id = id; Name = name; CategoryType = type; }
        internal Document Document;
        public ElementId Id { get; }
        public string Name { get; set; }
        public CategoryType CategoryType { get; }
        public BuiltInCategory BuiltInCategory => Id.Value >= int.MinValue && Id.Value <= int.MaxValue && Enum.IsDefined(typeof(BuiltInCategory), (int)Id.Value) ? (BuiltInCategory)Id.Value : BuiltInCategory.INVALID;
        public bool AllowsBoundParameters { get; set; } = true;
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
        /// <summary>Whether the category's visibility can be switched in a view (model and annotation categories).</summary>
        public bool get_AllowsVisibilityControl(View view) => CategoryType == CategoryType.Model || CategoryType == CategoryType.Annotation;
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.Settings.Categories.get_Item(categoryId);
        public static Category GetCategory(Document document, ElementId categoryId) => document.Settings.Categories.Find(categoryId);
        public override bool Equals(object obj) => obj is Category c && c.Id == Id && c.Document == Document;
        public override int GetHashCode() => Id.GetHashCode();
        public override string ToString() => Name;
    }

    public class CategoryNameMap : IEnumerable<Category>
    {
        internal readonly SortedDictionary<string, Category> m_map = new SortedDictionary<string, Category>(StringComparer.Ordinal);
        public Category get_Item(string name) => m_map.TryGetValue(name, out var c) ? c : null;
        public bool Insert(string name, Category c) { if (m_map.ContainsKey(name)) return false; m_map[name] = c; return true; }
        public IEnumerator<Category> GetEnumerator() => m_map.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Categories of a document: every BuiltInCategory of the stand-in, created on first use.</summary>
    public class Categories : CategoryNameMap
    {
        private readonly Document m_doc;
        private readonly Dictionary<long, Category> m_byId = new Dictionary<long, Category>();
        internal Categories(Document doc)
        {
            m_doc = doc;
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (bic == BuiltInCategory.INVALID) continue;
                var c = new Category(doc, new ElementId(bic), LabelUtils.GetLabelFor(bic), CategoryTypeOf(bic));
                c.AllowsBoundParameters = bic != BuiltInCategory.OST_AreaSchemes && bic != BuiltInCategory.OST_Phases && bic != BuiltInCategory.OST_AnalysisDisplayStyle;
                m_byId[(long)bic] = c; Insert(c.Name, c);
            }
        }
        private static CategoryType CategoryTypeOf(BuiltInCategory bic)
        {
            string n = bic.ToString();
            if (n.EndsWith("Tags") || n == "OST_TitleBlocks") return CategoryType.Annotation;
            if (n == "OST_AreaSchemes" || n == "OST_Phases" || n == "OST_Views" || n == "OST_ProjectInformation"
                || n == "OST_RvtLinks" || n == "OST_AnalysisDisplayStyle" || n == "OST_DuctSystem" || n == "OST_PipingSystem") return CategoryType.Internal;
            return CategoryType.Model;
        }
        public Category get_Item(BuiltInCategory bic) => m_byId.TryGetValue((long)bic, out var c) ? c : null;
        public new Category get_Item(string name) => base.get_Item(name);
        [System.Runtime.CompilerServices.IndexerName("Indexer")]
        public Category this[BuiltInCategory bic] => get_Item(bic);
        [System.Runtime.CompilerServices.IndexerName("Indexer")]
        public Category this[string name] => get_Item(name);
        internal Category Find(ElementId id) => id != null && m_byId.TryGetValue(id.Value, out var c) ? c : this.FirstOrDefault(x => x.Id == id);
    }

    public class Settings
    {
        internal Settings(Document doc) { Categories = new Categories(doc); }
        public Categories Categories { get; }
    }

    public partial class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; IsValid = true; }
        private Color() { }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public bool IsValid { get; }
        public override bool Equals(object o) => o is Color c && c.Red == Red && c.Green == Green && c.Blue == Blue && c.IsValid == IsValid;
        public override int GetHashCode() => (Red << 16) | (Green << 8) | Blue;
    }
}
