// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Analysis;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined = 0, FloorPlan = 1, EngineeringPlan = 115, AreaPlan = 116, CeilingPlan = 2, Elevation = 3, Section = 117,
        Detail = 118, ThreeD = 4, Schedule = 5, DrawingSheet = 6, ProjectBrowser = 7, Report = 8, DraftingView = 10,
        Legend = 11, SystemBrowser = 12, Internal = 214, Rendering = 125, Walkthrough = 124
    }

    public enum ViewFamily
    {
        Invalid = 0, ThreeDimensional, Walkthrough, ImageView, Schedule, CostReport, LoadsReport, PressureLossReport,
        PanelSchedule, GraphicalColumnSchedule, StructuralPlan, Elevation, Section, Detail, FloorPlan, CeilingPlan,
        AreaPlan, Drafting, Sheet, Legend
    }

    public enum ViewDiscipline { Structural = 1, Architectural = 2, Mechanical = 4, Electrical = 8, Plumbing = 16, Coordination = 4095 }

    public class ViewFamilyType : ElementType
    {
        /// <summary>Host/test creation (no transaction).</summary>
        public ViewFamilyType(Document document, string name, ViewFamily viewFamily)
        {
            ViewFamily = viewFamily;
            document.Add(this);
            SetName(name);
        }
        public ViewFamily ViewFamily { get; }

        internal static ElementId DefaultFor(Document doc, ViewFamily family, string name)
        {
            var t = doc.AllElements.OfType<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == family);
            if (t == null)
            {
                t = new ViewFamilyType(family);
                t.SetName(name);
                doc.AddInTransaction(t);
            }
            return t.Id;
        }
        private ViewFamilyType(ViewFamily family) { ViewFamily = family; }
    }

    /// <summary>A view: its hidden elements/categories, temporary hide/isolate state and the elements it shows.</summary>
    public class View : Element
    {
        private HashSet<ElementId> m_hiddenIds = new HashSet<ElementId>();
        private HashSet<ElementId> m_hiddenCats = new HashSet<ElementId>();
        private readonly HashSet<ElementId> m_tempHiddenIds = new HashSet<ElementId>();
        private readonly HashSet<ElementId> m_tempHiddenCats = new HashSet<ElementId>();
        private HashSet<ElementId> m_tempIsolated;
        private ViewDiscipline m_discipline = ViewDiscipline.Coordination;
        private ElementId m_styleId = ElementId.InvalidElementId;
        internal ElementId m_genLevelId = ElementId.InvalidElementId;
        internal CurveLoop m_crop;

        internal View(ViewType viewType) { ViewType = viewType; }

        /// <summary>Host/test: adds the view to the document and gives it a category and a name.</summary>
        protected void AddTo(Document document, string name, bool inTransaction)
        {
            if (inTransaction) document.AddInTransaction(this); else document.Add(this);
            SetCategory(BuiltInCategory.OST_Views);
            SetName(UniqueName(document, name));
        }

        public ViewType ViewType { get; }
        public Level GenLevel => Document?.GetElement(m_genLevelId) as Level;
        public override ElementId LevelId => m_genLevelId;
        public XYZ ViewDirection { get; internal set; } = new XYZ(0, 0, 1);
        public XYZ Origin { get; internal set; } = new XYZ(0, 0, 0);
        public bool CropBoxActive { get; set; }

        public ViewDiscipline Discipline
        {
            get => m_discipline;
            set { var old = m_discipline; Modify(() => m_discipline = old); m_discipline = value; }
        }

        public ElementId AnalysisDisplayStyleId
        {
            get => m_styleId;
            set
            {
                if (value != ElementId.InvalidElementId && !(Document?.GetElement(value) is AnalysisDisplayStyle))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not an analysis display style.");
                var old = m_styleId; Modify(() => m_styleId = old); m_styleId = value;
            }
        }

        /// <summary>View names are unique among views of the same kind.</summary>
        public override string Name
        {
            get => base.Name;
            set
            {
                if (string.IsNullOrEmpty(value) || value.IndexOfAny("{}[]:\\|;<>?`~".ToCharArray()) >= 0)
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The view name is not valid.");
                if (Document != null && Document.AllElements.OfType<View>().Any(v => v != this && v.ViewType == ViewType && v.Name == value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use by another view.");
                base.Name = value;
            }
        }

        internal static string UniqueName(Document doc, string name)
        {
            var names = new HashSet<string>(doc.AllElements.OfType<View>().Select(v => v.Name));
            if (!names.Contains(name)) return name;
            for (int i = 1; ; i++) if (!names.Contains(name + " " + i)) return name + " " + i;
        }

        // ---- permanent hiding ----
        private void ChangeHidden()
        {
            var ids = new HashSet<ElementId>(m_hiddenIds); var cats = new HashSet<ElementId>(m_hiddenCats);
            Modify(() => { m_hiddenIds = ids; m_hiddenCats = cats; });
        }
        internal bool IsElementHidden(Element e) => m_hiddenIds.Contains(e.Id) || (e.Category != null && m_hiddenCats.Contains(e.Category.Id));

        // ---- temporary hide/isolate (view state, no transaction needed) ----
        public void HideCategoriesTemporary(ICollection<ElementId> elementIds) { foreach (var id in elementIds) m_tempHiddenCats.Add(id); }
        public void IsolateElementsTemporary(ICollection<ElementId> elementIds) { m_tempIsolated = new HashSet<ElementId>(elementIds); }
        public bool IsInTemporaryViewMode(TemporaryViewMode mode) => mode == TemporaryViewMode.TemporaryHideIsolate && (m_tempIsolated != null || m_tempHiddenIds.Count > 0 || m_tempHiddenCats.Count > 0);
        /// <summary>
        /// The mode argument is ignored: a call with any mode clears all temporary hiding and
        /// isolation. Revit turns off only the mode it is given, so there, turning off
        /// reveal-hidden mode leaves a hide/isolate in place.
        /// </summary>
        public void DisableTemporaryViewMode(TemporaryViewMode mode) { m_tempHiddenCats.Clear(); m_tempHiddenIds.Clear(); m_tempIsolated = null; }
        public bool IsElementVisibleInTemporaryViewMode(TemporaryViewMode mode, ElementId elementId)
        {
            var e = Document.GetElement(elementId);
            if (e == null) return false;
            if (m_tempIsolated != null && !m_tempIsolated.Contains(elementId)) return false;
            return !m_tempHiddenIds.Contains(elementId) && !(e.Category != null && m_tempHiddenCats.Contains(e.Category.Id));
        }
        /// <summary>Makes the temporary hiding/isolation permanent (a model change).</summary>
        public void ConvertTemporaryHideIsolateToPermanent()
        {
            ChangeHidden();
            foreach (var c in m_tempHiddenCats) m_hiddenCats.Add(c);
            foreach (var id in m_tempHiddenIds) m_hiddenIds.Add(id);
            if (m_tempIsolated != null)
                foreach (var e in Document.AllElements.Where(x => ShowsElement(x) && !m_tempIsolated.Contains(x.Id) && x.OwnerViewId != Id).ToList())
                    m_hiddenIds.Add(e.Id);
            DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
        }

        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);

        /// <summary>Does a collector on this view see the element? (Overridden per kind of view.)</summary>
        internal virtual bool ShowsElement(Element e)
        {
            if (e.OwnerViewId == Id) return true;
            if (e.ViewSpecific || e is ElementType || e is View || e.Category == null) return false;
            if (e.Category.CategoryType != CategoryType.Model) return false;
            return !IsElementHidden(e);
        }
    }

    public enum TemporaryViewMode { TemporaryHideIsolate = 1, RevealHiddenElements = 2, WorksharingDisplay = 3 }

    public class ViewCropRegionShapeManager
    {
        private readonly View m_view;
        internal ViewCropRegionShapeManager(View view) { m_view = view; }
        public void SetCropShape(CurveLoop boundary)
        {
            // Only the number of curves is checked. Revit also rejects a crop shape that is open,
            // not planar, self-intersecting or not parallel to the view plane.
            if (boundary == null || boundary.Count() < 3)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The crop shape must be a closed loop.");
            var old = m_view.m_crop;
            m_view.Document.Modify(() => m_view.m_crop = old);
            m_view.m_crop = boundary;
            m_view.CropBoxActive = true;
        }
    }

    public class ViewSet : IEnumerable<View>
    {
        private readonly List<View> m_views = new List<View>();
        public bool Insert(View view) { if (m_views.Contains(view)) return false; m_views.Add(view); return true; }
        public IEnumerator<View> GetEnumerator() => m_views.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class View3D : View
    {
        /// <summary>Host/test creation (no transaction).</summary>
        public View3D(Document document, string name) : base(ViewType.ThreeD)
        {
            AddTo(document, name, false);
            SetTypeId(ViewFamilyTypeFor(document, ViewFamily.ThreeDimensional, "3D View"));
        }
        internal static ElementId ViewFamilyTypeFor(Document doc, ViewFamily family, string name)
        {
            var t = doc.AllElements.OfType<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == family)
                    ?? new ViewFamilyType(doc, name, family);
            return t.Id;
        }
    }

    public class ViewPlan : View
    {
        private ViewPlan(ViewType type) : base(type) { }

        /// <summary>Host/test creation of a floor plan (or area plan with a scheme) on a level (no transaction).</summary>
        public ViewPlan(Document document, Level level, string name = null, ViewType viewType = ViewType.FloorPlan, AreaScheme areaScheme = null)
            : base(viewType)
        {
            m_genLevelId = level.Id;
            Origin = new XYZ(0, 0, level.Elevation);
            AreaSchemeId = areaScheme?.Id ?? ElementId.InvalidElementId;
            AddTo(document, name ?? level.Name, false);
            SetTypeId(View3D.ViewFamilyTypeFor(document, FamilyOf(viewType), viewType == ViewType.AreaPlan ? "Area Plan" : "Floor Plan"));
        }

        private static ViewFamily FamilyOf(ViewType t) => t == ViewType.AreaPlan ? ViewFamily.AreaPlan : t == ViewType.CeilingPlan ? ViewFamily.CeilingPlan : ViewFamily.FloorPlan;

        internal ElementId AreaSchemeId { get; private set; } = ElementId.InvalidElementId;
        public AreaScheme AreaScheme => Document?.GetElement(AreaSchemeId) as AreaScheme;

        public static ViewPlan CreateAreaPlan(Document document, ElementId areaSchemeId, ElementId levelId)
        {
            var scheme = document.GetElement(areaSchemeId) as AreaScheme;
            var level = document.GetElement(levelId) as Level;
            if (scheme == null) throw new Autodesk.Revit.Exceptions.ArgumentException("areaSchemeId is not an area scheme.");
            if (level == null) throw new Autodesk.Revit.Exceptions.ArgumentException("levelId is not a level.");
            var v = new ViewPlan(ViewType.AreaPlan) { AreaSchemeId = areaSchemeId, m_genLevelId = levelId, Origin = new XYZ(0, 0, level.Elevation) };
            v.AddTo(document, level.Name, true);
            v.SetTypeId(ViewFamilyType.DefaultFor(document, ViewFamily.AreaPlan, "Area Plan"));
            return v;
        }

        internal override bool ShowsElement(Element e)
        {
            if (e.OwnerViewId == Id) return true;
            if (!base.ShowsElement(e)) return false;
            if (e is Area a) return ViewType == ViewType.AreaPlan && a.AreaSchemeId == AreaSchemeId && a.LevelId == m_genLevelId;
            return e.LevelId == m_genLevelId || e.LevelId == ElementId.InvalidElementId;
        }
    }

    public class ViewSheet : View
    {
        private ViewSheet() : base(ViewType.DrawingSheet) { }
        /// <summary>
        /// Any string is accepted here, including a number another sheet already has. Revit throws
        /// when a sheet number is already in use.
        /// </summary>
        public string SheetNumber { get; set; } = "";

        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            var symbol = titleBlockTypeId == ElementId.InvalidElementId ? null : document.GetElement(titleBlockTypeId) as FamilySymbol;
            if (titleBlockTypeId != ElementId.InvalidElementId && symbol == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("titleBlockTypeId is not a title block type.");
            var s = new ViewSheet();
            s.AddTo(document, "Unnamed", true);
            s.SetTypeId(ViewFamilyType.DefaultFor(document, ViewFamily.Sheet, "Drawing Sheet"));
            s.SheetNumber = "A" + (100 + document.AllElements.OfType<ViewSheet>().Count());
            if (symbol != null)
            {
                var tb = new FamilyInstance(symbol) { OwnerViewId = s.Id };
                document.AddInTransaction(tb);
                tb.SetCategory(symbol.Category);
                tb.SetLocation(new LocationPoint(new XYZ(0, 0, 0)));
                // Every title block gets this same fixed box in this stub. In Revit, a title
                // block's extents come from its family's geometry.
                tb.HostBoundingBox = new BoundingBoxXYZ { Min = new XYZ(0, 0, 0), Max = new XYZ(1.378, 0.974, 0) };
            }
            return s;
        }

        internal override bool ShowsElement(Element e) => e.OwnerViewId == Id;
    }

    public class ScheduleSheetInstance : Element
    {
        private ScheduleSheetInstance() { }
        public ElementId ScheduleId { get; private set; }
        public XYZ Point { get; set; }

        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin)
        {
            if (!(document.GetElement(viewSheetId) is ViewSheet)) throw new Autodesk.Revit.Exceptions.ArgumentException("viewSheetId is not a sheet.");
            if (!(document.GetElement(scheduleId) is ViewSchedule)) throw new Autodesk.Revit.Exceptions.ArgumentException("scheduleId is not a schedule.");
            var i = new ScheduleSheetInstance { ScheduleId = scheduleId, Point = origin, OwnerViewId = viewSheetId };
            document.AddInTransaction(i);
            i.SetName(document.GetElement(scheduleId).Name);
            return i;
        }
        protected internal override bool DependsOn(Element other) => base.DependsOn(other) || other.Id == ScheduleId;
    }
}
