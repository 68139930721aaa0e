// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ScheduleFieldType
    {
        Instance = 0, ElementType = 1, Count = 2, ViewBased = 3, Formula = 4, Percentage = 5, Room = 6, FromRoom = 7,
        ToRoom = 8, ProjectInfo = 9, Material = 10, MaterialQuantity = 11, RevitLinkInstance = 12, RevitLinkType = 13,
        StructuralMaterial = 14, Space = 15, Analytical = 16
    }

    public enum ScheduleHorizontalAlignment { Left = 0, Center = 1, Right = 2 }
    public enum SectionType { None = -1, Header = 0, Body = 1, Summary = 2, Footer = 3 }

    public class ScheduleFieldId : IEquatable<ScheduleFieldId>
    {
        public ScheduleFieldId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public bool Equals(ScheduleFieldId o) => !(o is null) && o.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ScheduleFieldId);
        public override int GetHashCode() => IntegerValue;
    }

    public class SchedulableField
    {
        public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId) { FieldType = fieldType; ParameterId = parameterId; }
        internal string m_name;
        public ScheduleFieldType FieldType { get; set; }
        public ElementId ParameterId { get; set; }
        /// <summary>
        /// Without a stored name, an id that is not a BuiltInParameter (a project or shared
        /// parameter) gives an empty string here. Revit returns that parameter's name.
        /// </summary>
        public string GetName(Document doc) => m_name ?? (Enum.IsDefined(typeof(BuiltInParameter), ParameterId.Value) ? LabelUtils.GetLabelFor((BuiltInParameter)ParameterId.Value) : "");
        public override bool Equals(object obj) => obj is SchedulableField f && f.FieldType == FieldType && f.ParameterId == ParameterId;
        public override int GetHashCode() => ParameterId.GetHashCode() ^ (int)FieldType;
    }

    public class ScheduleField
    {
        private readonly ViewSchedule m_owner;
        private string m_heading;
        private double m_width = 1.0 / 12.0;
        private ScheduleHorizontalAlignment m_align = ScheduleHorizontalAlignment.Left;
        internal ScheduleField(ViewSchedule owner, ScheduleFieldId id, ScheduleFieldType type, ElementId parameterId, string name)
        {
            m_owner = owner; FieldId = id; FieldType = type; ParameterId = parameterId; m_name = name; m_heading = name;
        }
        private readonly string m_name;
        public ScheduleFieldId FieldId { get; }
        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }
        public string GetName() => m_name;
        public string ColumnHeading { get => m_heading; set { var o = m_heading; m_owner.Change(() => m_heading = o); m_heading = value; } }
        public double GridColumnWidth
        {
            get => m_width;
            set
            {
                if (value <= 0) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("GridColumnWidth");
                var o = m_width; m_owner.Change(() => m_width = o); m_width = value;
            }
        }
        public ScheduleHorizontalAlignment HorizontalAlignment { get => m_align; set { var o = m_align; m_owner.Change(() => m_align = o); m_align = value; } }
    }

    public class ScheduleDefinition
    {
        private readonly ViewSchedule m_owner;
        internal readonly List<ScheduleField> m_fields = new List<ScheduleField>();
        private int m_nextFieldId;
        internal ScheduleDefinition(ViewSchedule owner, ElementId categoryId, ElementId areaSchemeId, bool isKey, bool isTakeoff)
        {
            m_owner = owner; CategoryId = categoryId; AreaSchemeId = areaSchemeId ?? ElementId.InvalidElementId; IsKeySchedule = isKey; IsMaterialTakeoff = isTakeoff;
        }
        public ElementId CategoryId { get; }
        public ElementId AreaSchemeId { get; }
        public bool IsKeySchedule { get; }
        public bool IsMaterialTakeoff { get; }
        public int GetFieldCount() => m_fields.Count;
        public ScheduleField GetField(int index)
        {
            if (index < 0 || index >= m_fields.Count) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("index");
            return m_fields[index];
        }

        public IList<SchedulableField> GetSchedulableFields() => m_owner.SchedulableFields();

        public ScheduleField AddField(ScheduleFieldType fieldType, ElementId parameterId) => AddField(new SchedulableField(fieldType, parameterId));

        public ScheduleField AddField(SchedulableField schedulableField)
        {
            var known = GetSchedulableFields().FirstOrDefault(f => f.Equals(schedulableField));
            if (known == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The field cannot be added to this schedule.");
            return AddFieldInternal(known.FieldType, known.ParameterId, known.GetName(m_owner.Document), true);
        }

        internal ScheduleField AddFieldInternal(ScheduleFieldType type, ElementId parameterId, string name, bool api)
        {
            var f = new ScheduleField(m_owner, new ScheduleFieldId(m_nextFieldId), type, parameterId, name);
            if (api) m_owner.Change(() => { m_fields.Remove(f); m_nextFieldId--; });
            m_nextFieldId++;
            m_fields.Add(f);
            return f;
        }
    }

    public class TableView : View
    {
        internal TableView(ViewType type) : base(type) { }

        /// <summary>Ids of the instance parameters that elements of the category carry (built-in, project and shared).</summary>
        public static ICollection<ElementId> GetAvailableParameters(Document cda, ElementId categoryId)
        {
            return ViewSchedule.FieldsOfCategory(cda, categoryId, true).Where(f => f.FieldType == ScheduleFieldType.Instance).Select(f => f.ParameterId).ToList();
        }

        public TableData GetTableData() => new TableData((ViewSchedule)this);
    }

    /// <summary>A row of a key schedule: an element of the scheduled category owned by the schedule.</summary>
    internal sealed class KeyScheduleRow : Element
    {
        /// <summary>The key name (its Key Name parameter).</summary>
        public override string Name
        {
            get => get_Parameter(BuiltInParameter.REF_TABLE_ELEM_NAME)?.AsString() ?? base.Name;
            set { var p = get_Parameter(BuiltInParameter.REF_TABLE_ELEM_NAME); if (p != null) p.Set(value ?? ""); else base.Name = value; }
        }
    }

    public class ViewSchedule : TableView
    {
        private InternalDefinition m_keyDefinition;

        private ViewSchedule() : base(ViewType.Schedule) { }
        public ScheduleDefinition Definition { get; private set; }

        internal void Change(Action undo) => Modify(undo);

        private static ViewSchedule New(Document doc, ElementId categoryId, ElementId areaSchemeId, bool key, bool takeoff, string name)
        {
            if (categoryId != ElementId.InvalidElementId && Category.GetCategory(doc, categoryId) == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("categoryId is not a category.");
            if (areaSchemeId != null && areaSchemeId != ElementId.InvalidElementId)
            {
                if (!(doc.GetElement(areaSchemeId) is AreaScheme)) throw new Autodesk.Revit.Exceptions.ArgumentException("areaSchemeId is not an area scheme.");
                if (categoryId.Value != (long)BuiltInCategory.OST_Areas) throw new Autodesk.Revit.Exceptions.ArgumentException("Only area schedules have an area scheme.");
            }
            var s = new ViewSchedule();
            s.Definition = new ScheduleDefinition(s, categoryId, areaSchemeId, key, takeoff);
            s.AddTo(doc, name, true);
            s.SetTypeId(ViewFamilyType.DefaultFor(doc, ViewFamily.Schedule, "Schedule"));
            return s;
        }

        private static string CategoryName(Document doc, ElementId categoryId) => Category.GetCategory(doc, categoryId)?.Name ?? "Multi-Category";

        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId, ElementId areaSchemeId)
        {
            var s = New(document, categoryId, areaSchemeId, false, false, CategoryName(document, categoryId) + " Schedule");
            return s;
        }

        /// <summary>A key schedule: its rows are key elements, and elements of the category get an element-id parameter that picks a key.</summary>
        public static ViewSchedule CreateKeySchedule(Document document, ElementId categoryId)
        {
            if (categoryId == ElementId.InvalidElementId) throw new Autodesk.Revit.Exceptions.ArgumentException("A key schedule needs a category.");
            var catName = CategoryName(document, categoryId);
            var s = New(document, categoryId, ElementId.InvalidElementId, true, false, catName + " Key Schedule");
            s.m_keyDefinition = new InternalDefinition(catName + " Style", BuiltInParameter.INVALID, Parameter.DefaultSpec(StorageType.ElementId))
            {
                m_id = new ElementId(document.NextId())
            };
            s.Definition.AddFieldInternal(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.REF_TABLE_ELEM_NAME), LabelUtils.GetLabelFor(BuiltInParameter.REF_TABLE_ELEM_NAME), false);
            foreach (var e in document.AllElements.Where(x => s.IsKeyed(x)).ToList()) s.AddKeyParameter(e);
            return s;
        }

        public static ViewSchedule CreateMaterialTakeoff(Document document, ElementId categoryId)
            => New(document, categoryId, ElementId.InvalidElementId, false, true, CategoryName(document, categoryId) + " Material Takeoff");

        public static ViewSchedule CreateViewList(Document document)
            => New(document, ElementId.InvalidElementId, ElementId.InvalidElementId, false, false, "View List");

        public string KeyScheduleParameterName
        {
            get
            {
                if (m_keyDefinition == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The schedule is not a key schedule.");
                return m_keyDefinition.Name;
            }
            set
            {
                if (m_keyDefinition == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The schedule is not a key schedule.");
                if (string.IsNullOrEmpty(value)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is empty.");
                var old = m_keyDefinition.Name;
                Modify(() => m_keyDefinition.Name = old);
                m_keyDefinition.Name = value;
            }
        }

        /// <summary>Elements whose key parameter this key schedule drives: non-type elements of its category (not key rows).</summary>
        private bool IsKeyed(Element e) => !(e is ElementType) && !(e is KeyScheduleRow) && e.Category != null && e.Category.Id == Definition.CategoryId;

        private void AddKeyParameter(Element e)
        {
            if (e.m_params.Any(p => p.Definition == m_keyDefinition)) return;
            var p = new Parameter(m_keyDefinition, StorageType.ElementId);
            p.SetRaw(ElementId.InvalidElementId);
            if (e.Document != null && e.Document.IsModifiable) e.Document.Modify(() => e.m_params.Remove(p));
            e.AddParameter(p);
        }

        /// <summary>Gives a new element of a category the key parameters of the key schedules of that category.</summary>
        internal static void AddKeyParameters(Element e)
        {
            if (e.Document == null) return;
            foreach (var s in e.Document.AllElements.OfType<ViewSchedule>().Where(x => x.m_keyDefinition != null && x.IsKeyed(e)).ToList())
                s.AddKeyParameter(e);
        }

        internal IList<SchedulableField> SchedulableFields()
        {
            var doc = Document;
            if (Definition.CategoryId == ElementId.InvalidElementId)
                return new List<SchedulableField> { Named(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.VIEW_NAME), "View Name") };
            var list = FieldsOfCategory(doc, Definition.CategoryId, !Definition.IsKeySchedule);
            if (Definition.IsKeySchedule)
                list = list.Where(f => f.ParameterId.Value != (long)BuiltInParameter.REF_TABLE_ELEM_NAME).ToList();
            return list;
        }

        private static SchedulableField Named(ScheduleFieldType t, ElementId id, string name) => new SchedulableField(t, id) { m_name = name };

        /// <summary>
        /// The fields of a category: parameters that its elements carry (when withElementParameters) and the project
        /// and shared parameters bound to it; type parameters as ElementType fields. Key parameters are fields of the
        /// elements that carry them.
        /// </summary>
        internal static List<SchedulableField> FieldsOfCategory(Document doc, ElementId categoryId, bool withElementParameters)
        {
            var result = new List<SchedulableField>();
            var cat = Category.GetCategory(doc, categoryId);
            if (cat == null) return result;
            void Add(ScheduleFieldType t, Parameter p)
            {
                if (p.Id == ElementId.InvalidElementId) return;
                if (result.Any(f => f.FieldType == t && f.ParameterId == p.Id)) return;
                result.Add(Named(t, p.Id, p.Definition.Name));
            }
            foreach (var entry in doc.ParameterBindings.Entries)
            {
                if (!(entry.Binding is ElementBinding eb) || !eb.Categories.Contains(cat)) continue;
                var bound = Parameter.ForDefinition(entry.Definition);
                ((InternalDefinition)bound.Definition).m_id = entry.Key.m_id;   // the id that the elements' bound parameter has
                Add(entry.Binding is TypeBinding ? ScheduleFieldType.ElementType : ScheduleFieldType.Instance, bound);
            }
            if (withElementParameters)
            {
                // Only parameters that some element of the category already carries are listed. So
                // a category with no elements and no bindings has no fields here, while Revit
                // offers the category's built-in fields whether or not elements exist.
                foreach (var e in doc.AllElements.Where(x => x.Category != null && x.Category.Id == categoryId && !(x is KeyScheduleRow)).ToList())
                    foreach (var p in e.AllParameters().ToList())
                        Add(e is ElementType ? ScheduleFieldType.ElementType : ScheduleFieldType.Instance, p);
            }
            return result.OrderBy(f => f.FieldType).ToList();
        }

        /// <summary>Key rows (key schedules) or the scheduled elements.</summary>
        internal override bool ShowsElement(Element e)
        {
            if (Definition.IsKeySchedule) return e is KeyScheduleRow && e.OwnerViewId == Id;
            if (Definition.CategoryId == ElementId.InvalidElementId) return e is View && !(e is ViewSchedule);
            if (e is ElementType || e is KeyScheduleRow || e.ViewSpecific || e.Category == null || e.Category.Id != Definition.CategoryId) return false;
            if (e is Area a && Definition.AreaSchemeId != ElementId.InvalidElementId) return a.AreaSchemeId == Definition.AreaSchemeId;
            return true;
        }

        /// <summary>
        /// Rows come in the order Document.AllElements yields them, with no sorting, grouping or
        /// phase filtering. In Revit the schedule's phase and its sort and group settings decide
        /// which rows appear and in what order.
        /// </summary>
        internal List<Element> Rows() => Document.AllElements.Where(ShowsElement).ToList();

        internal Element InsertKeyRow()
        {
            var used = new HashSet<string>(Rows().Select(r => r.get_Parameter(BuiltInParameter.REF_TABLE_ELEM_NAME)?.AsString() ?? ""));
            int n = 1;
            while (used.Contains(n.ToString(CultureInfo.InvariantCulture))) n++;
            var row = new KeyScheduleRow { OwnerViewId = Id };
            Document.AddInTransaction(row);
            row.SetCategory(Category.GetCategory(Document, Definition.CategoryId));
            row.AddParameter(BuiltInParameter.REF_TABLE_ELEM_NAME, StorageType.String, n.ToString(CultureInfo.InvariantCulture));
            return row;
        }
    }

    public class TableData
    {
        private readonly ViewSchedule m_view;
        internal TableData(ViewSchedule view) { m_view = view; }
        public int NumberOfSections => 2;
        public TableSectionData GetSectionData(int section)
        {
            if (section < 0 || section >= NumberOfSections) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("section");
            return new TableSectionData(m_view, (SectionType)section);
        }
        public TableSectionData GetSectionData(SectionType sectionType)
        {
            if (sectionType != SectionType.Header && sectionType != SectionType.Body) return null;
            return new TableSectionData(m_view, sectionType);
        }
    }

    /// <summary>Header: the title row. Body: the column headings row, then one row per scheduled element (key rows for key schedules).</summary>
    public class TableSectionData
    {
        private readonly ViewSchedule m_view;
        private readonly SectionType m_type;
        internal TableSectionData(ViewSchedule view, SectionType type) { m_view = view; m_type = type; }

        public int NumberOfRows => m_type == SectionType.Header ? 1 : 1 + m_view.Rows().Count;
        public int NumberOfColumns => Math.Max(1, m_view.Definition.GetFieldCount());
        /// <summary>
        /// This is always false and RefreshData does nothing, because every cell is read live from
        /// the document. In Revit, section data can go stale after model changes until RefreshData
        /// is called.
        /// </summary>
        public bool NeedsRefresh => false;
        public void RefreshData() { }

        public bool CanInsertRow(int nRow) => m_type == SectionType.Body && m_view.Definition.IsKeySchedule && nRow >= 1 && nRow <= NumberOfRows;

        public void InsertRow(int nRow)
        {
            if (!CanInsertRow(nRow)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A row cannot be inserted here.");
            m_view.InsertKeyRow();
        }

        /// <summary>The text shown in a cell (title, heading or the element's parameter value).</summary>
        public string GetCellText(int nRow, int nCol)
        {
            if (m_type == SectionType.Header) return nCol == 0 ? m_view.Name : "";
            if (nCol < 0 || nCol >= m_view.Definition.GetFieldCount()) return "";
            var field = m_view.Definition.GetField(nCol);
            if (nRow == 0) return field.ColumnHeading;
            var rows = m_view.Rows();
            if (nRow < 1 || nRow > rows.Count) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("nRow");
            var e = rows[nRow - 1];
            var p = e.AllParameters().FirstOrDefault(x => x.Id == field.ParameterId) ?? e.LookupParameter(field.GetName());
            if (p == null) return "";
            switch (p.StorageType)
            {
                case StorageType.String: return p.AsString() ?? "";
                case StorageType.ElementId:
                    var target = e.Document.GetElement(p.AsElementId());
                    return target?.Name ?? "";
                default: return p.AsValueString() ?? "";
            }
        }
    }
}
