// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Collects the elements of a document (or of a view / an id set) that pass all added filters.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document m_doc;
        private readonly Func<IEnumerable<Element>> m_source;
        private readonly List<ElementFilter> m_filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document)
        {
            m_doc = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            m_source = () => m_doc.AllElements;
        }
        /// <summary>Elements visible in the view: no element types, no view-specific elements of other views.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            m_doc = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            var view = document.GetElement(viewId) as View;
            if (view == null) throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view.", "viewId");
            m_source = () => m_doc.AllElements.Where(e => !(e is ElementType) && !(e is View) && e.Category != null
                && (e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == viewId) && view.ShowsElement(e));
        }
        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            m_doc = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            if (elementIds == null || elementIds.Count == 0) throw new Autodesk.Revit.Exceptions.ArgumentException("The id set is empty.", "elementIds");
            var ids = new HashSet<long>(elementIds.Select(i => i.Value));
            m_source = () => m_doc.AllElements.Where(e => ids.Contains(e.Id.Value));
        }

        public FilteredElementCollector WherePasses(ElementFilter filter) { m_filters.Add(filter ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("filter")); return this; }
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => WherePasses(new ElementCategoryFilter(categoryId));
        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));
        public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter(false));
        public FilteredElementCollector OwnedByView(ElementId viewId) => WherePasses(new PredicateFilter(e => e.OwnerViewId == viewId));

        /// <summary>
        /// Any collector without a filter yields every element of its source in this stub, whereas
        /// Revit throws an InvalidOperationException when elements are taken from a collector
        /// before any filter has been applied to it.
        /// </summary>
        private IEnumerable<Element> Run() => m_source().Where(e => m_filters.All(f => f.PassesFilter(e))).ToList();
        public IList<Element> ToElements() => Run().ToList();
        public Element FirstElement() => Run().FirstOrDefault();
        public ElementId FirstElementId() => Run().FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        public IEnumerator<Element> GetEnumerator() => Run().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(Run().ToList());
    }

    public class FilteredElementIterator : IEnumerator<Element>
    {
        private readonly List<Element> m_items; private int m_pos = -1;
        internal FilteredElementIterator(List<Element> items) { m_items = items; }
        public bool MoveNext() => ++m_pos < m_items.Count;
        public void Reset() { m_pos = -1; }
        public Element Current => m_items[m_pos];
        object System.Collections.IEnumerator.Current => Current;
        public void Dispose() { }
    }

    // ---- filters ----
    public abstract class ElementFilter
    {
        protected ElementFilter(bool inverted) { Inverted = inverted; }
        public bool Inverted { get; }
        protected abstract bool Match(Element element);
        public bool PassesFilter(Element element) => Match(element) != Inverted;
    }
    public abstract class ElementQuickFilter : ElementFilter { protected ElementQuickFilter(bool inverted) : base(inverted) { } }
    public abstract class ElementSlowFilter : ElementFilter { protected ElementSlowFilter(bool inverted) : base(inverted) { } }
    public abstract class ElementLogicalFilter : ElementFilter
    {
        protected readonly List<ElementFilter> m_filters;
        protected ElementLogicalFilter(IEnumerable<ElementFilter> filters) : base(false) { m_filters = filters.ToList(); }
    }

    internal sealed class PredicateFilter : ElementQuickFilter
    {
        private readonly Func<Element, bool> m_pred;
        public PredicateFilter(Func<Element, bool> pred) : base(false) { m_pred = pred; }
        protected override bool Match(Element e) => m_pred(e);
    }

    /// <summary>Passes elements of the class or of a class derived from it.</summary>
    public class ElementClassFilter : ElementQuickFilter
    {
        public ElementClassFilter(Type type) : this(type, false) { }
        public ElementClassFilter(Type type, bool inverted) : base(inverted)
        {
            if (type == null || !typeof(Element).IsAssignableFrom(type)) throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not an element class.", "type");
            if (sm_notFilterable.Contains(type.FullName) || (type.BaseType != null && sm_noSubclasses.Contains(type.BaseType.FullName)))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The class " + type.Name + " cannot be filtered by class: use its base class and a category filter.", "type");
            ElementClass = type;
        }
        // Classes the host has no own element class for (they share a native class with their base).
        private static readonly HashSet<string> sm_notFilterable = new HashSet<string>
        {
            "Autodesk.Revit.DB.Architecture.Room", "Autodesk.Revit.DB.Mechanical.Space", "Autodesk.Revit.DB.Area",
            "Autodesk.Revit.DB.Architecture.RoomTag", "Autodesk.Revit.DB.Mechanical.SpaceTag", "Autodesk.Revit.DB.AreaTag",
            "Autodesk.Revit.DB.CombinableElement", "Autodesk.Revit.DB.Mullion", "Autodesk.Revit.DB.Panel", "Autodesk.Revit.DB.AnnotationSymbol",
            "Autodesk.Revit.DB.Structure.AreaReinforcementType", "Autodesk.Revit.DB.Structure.PathReinforcementType", "Autodesk.Revit.DB.AnnotationSymbolType",
            "Autodesk.Revit.DB.Architecture.RoomTagType", "Autodesk.Revit.DB.Mechanical.SpaceTagType", "Autodesk.Revit.DB.AreaTagType", "Autodesk.Revit.DB.Structure.TrussType",
        };
        // Classes whose subclasses cannot be filtered by class.
        private static readonly HashSet<string> sm_noSubclasses = new HashSet<string>
        {
            "Autodesk.Revit.DB.Material", "Autodesk.Revit.DB.CurveElement", "Autodesk.Revit.DB.ConnectorElement", "Autodesk.Revit.DB.HostedSweep",
        };
        public Type ElementClass { get; }
        protected override bool Match(Element e) => ElementClass.IsInstanceOfType(e);
    }
    public class ElementCategoryFilter : ElementQuickFilter
    {
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false) { }
        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted) : base(inverted) { CategoryId = categoryId; }
        public ElementId CategoryId { get; }
        protected override bool Match(Element e) => e.Category != null && e.Category.Id == CategoryId;
    }
    public class ElementIsElementTypeFilter : ElementQuickFilter
    {
        /// <summary>inverted = true passes elements that are not element types.</summary>
        public ElementIsElementTypeFilter(bool inverted) : base(inverted) { }
        protected override bool Match(Element e) => e is ElementType;
    }
    public class LogicalAndFilter : ElementLogicalFilter
    {
        public LogicalAndFilter(IList<ElementFilter> filters) : base(filters) { if (filters.Count == 0) throw new Autodesk.Revit.Exceptions.ArgumentException("No filters.", "filters"); }
        protected override bool Match(Element e) => m_filters.All(f => f.PassesFilter(e));
    }
    /// <summary>Passes elements whose geometry (their bounding box) meets the solid.</summary>
    public class ElementIntersectsSolidFilter : ElementSlowFilter
    {
        private readonly Solid m_solid;
        public ElementIntersectsSolidFilter(Solid solid) : this(solid, false) { }
        public ElementIntersectsSolidFilter(Solid solid, bool inverted) : base(inverted) { m_solid = solid ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("solid"); }
        /// <summary>
        /// Only the element's bounding box, widened where it is flat, is tested against the solid
        /// in this stub, whereas Revit tests the element's own geometry, so an element whose box
        /// meets the solid but whose geometry does not passes this stub's filter and not Revit's.
        /// </summary>
        protected override bool Match(Element e)
        {
            if (e is ElementType) return false;
            var bb = e.get_BoundingBox(null);
            if (bb == null) return false;
            var min = bb.Transform.OfPoint(bb.Min); var max = bb.Transform.OfPoint(bb.Max);
            var lo = new XYZ(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Min(min.Z, max.Z));
            var hi = new XYZ(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z));
            // flat boxes (lines, points) get a small thickness so they still meet the solid
            const double eps = 1e-4;
            lo = new XYZ(hi.X - lo.X < eps ? lo.X - eps : lo.X, hi.Y - lo.Y < eps ? lo.Y - eps : lo.Y, hi.Z - lo.Z < eps ? lo.Z - eps : lo.Z);
            hi = new XYZ(hi.X - lo.X < 3 * eps ? hi.X + eps : hi.X, hi.Y - lo.Y < 3 * eps ? hi.Y + eps : hi.Y, hi.Z - lo.Z < 3 * eps ? hi.Z + eps : hi.Z);
            var box = Solid.CreateBox(lo, hi);
            foreach (Edge edge in box.Edges) if (m_solid.IntersectWithCurve(edge.AsCurve(), null).SegmentCount > 0) return true;
            foreach (Edge edge in m_solid.Edges) if (box.IntersectWithCurve(edge.AsCurve(), null).SegmentCount > 0) return true;
            return false;
        }
    }

    /// <summary>Passes elements whose parameters satisfy every rule.</summary>
    public class ElementParameterFilter : ElementSlowFilter
    {
        private readonly List<FilterRule> m_rules;
        public ElementParameterFilter(FilterRule rule) : this(rule, false) { }
        public ElementParameterFilter(FilterRule rule, bool inverted) : base(inverted) { m_rules = new List<FilterRule> { rule ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("rule") }; }
        public ElementParameterFilter(IList<FilterRule> rules) : this(rules, false) { }
        public ElementParameterFilter(IList<FilterRule> rules, bool inverted) : base(inverted)
        {
            if (rules == null || rules.Count == 0) throw new Autodesk.Revit.Exceptions.ArgumentException("No rules.", "rules");
            m_rules = rules.ToList();
        }
        protected override bool Match(Element e) => m_rules.All(r => r.ElementPasses(e));
    }

    // ---- rules ----
    public abstract class FilterRule
    {
        /// <summary>Whether the element passes this rule.</summary>
        public abstract bool ElementPasses(Element element);
    }

    public class FilterInverseRule : FilterRule
    {
        private readonly FilterRule m_inner;
        public FilterInverseRule(FilterRule innerRule) { m_inner = innerRule; }
        /// <summary>Elements without the rule's parameter do not pass either.</summary>
        public override bool ElementPasses(Element e) => (!(m_inner is FilterValueRule vr) || vr.Provider.Find(e) != null) && !m_inner.ElementPasses(e);
    }

    public abstract class FilterValueRule : FilterRule
    {
        internal ParameterValueProvider Provider;
        protected FilterValueRule(FieldValueProvider provider) { Provider = provider as ParameterValueProvider ?? throw new Autodesk.Revit.Exceptions.ArgumentException("Unsupported value provider."); }
        public override bool ElementPasses(Element e)
        {
            var p = Provider.Find(e);
            return p != null && Test(p);
        }
        internal abstract bool Test(Parameter p);
    }

    public class FilterStringRule : FilterValueRule
    {
        private readonly FilterStringRuleEvaluator m_eval;
        public FilterStringRule(FieldValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString) : base(valueProvider) { m_eval = evaluator; RuleString = ruleString ?? ""; }
        public string RuleString { get; }
        internal override bool Test(Parameter p)
        {
            string v = p.StorageType == StorageType.String ? p.AsString() : p.AsValueString();
            return v != null && m_eval.Evaluate(v, RuleString);
        }
    }
    public class FilterIntegerRule : FilterValueRule
    {
        private readonly FilterNumericRuleEvaluator m_eval;
        public FilterIntegerRule(FieldValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, int ruleValue) : base(valueProvider) { m_eval = evaluator; RuleValue = ruleValue; }
        public int RuleValue { get; }
        internal override bool Test(Parameter p) => p.StorageType == StorageType.Integer && p.HasValue && m_eval.Evaluate(p.AsInteger(), RuleValue, 0);
    }
    public class FilterDoubleRule : FilterValueRule
    {
        private readonly FilterNumericRuleEvaluator m_eval;
        public FilterDoubleRule(FieldValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, double ruleValue, double epsilon) : base(valueProvider) { m_eval = evaluator; RuleValue = ruleValue; Epsilon = epsilon; }
        public double RuleValue { get; }
        public double Epsilon { get; }
        internal override bool Test(Parameter p) => p.StorageType == StorageType.Double && p.HasValue && m_eval.Evaluate(p.AsDouble(), RuleValue, Epsilon);
    }
    public class FilterElementIdRule : FilterValueRule
    {
        private readonly FilterNumericRuleEvaluator m_eval;
        public FilterElementIdRule(FieldValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue) : base(valueProvider) { m_eval = evaluator; RuleValue = ruleValue; }
        public ElementId RuleValue { get; }
        internal override bool Test(Parameter p) => p.StorageType == StorageType.ElementId && p.HasValue && m_eval.Evaluate(p.AsElementId().Value, RuleValue.Value, 0);
    }

    public abstract class FieldValueProvider { }
    /// <summary>Reads the parameter with that id (a BuiltInParameter value or a bound parameter's id) from an element.</summary>
    public class ParameterValueProvider : FieldValueProvider
    {
        public ParameterValueProvider(ElementId parameter) { Parameter = parameter ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("parameter"); }
        public ElementId Parameter { get; set; }
        internal Parameter Find(Element e)
        {
            if (Parameter.Value < 0 && Parameter.Value >= int.MinValue && Enum.IsDefined(typeof(BuiltInParameter), (int)Parameter.Value)) return e.get_Parameter((BuiltInParameter)Parameter.Value);
            return e.AllParameters().FirstOrDefault(p => p.Id == Parameter);
        }
    }

    public abstract class FilterStringRuleEvaluator
    {
        internal abstract bool Evaluate(string value, string rule);
    }
    public class FilterStringEquals : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => string.Equals(v, r, StringComparison.OrdinalIgnoreCase); }
    public class FilterStringBeginsWith : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => v.StartsWith(r, StringComparison.OrdinalIgnoreCase); }
    public class FilterStringEndsWith : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => v.EndsWith(r, StringComparison.OrdinalIgnoreCase); }
    public class FilterStringContains : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => v.IndexOf(r, StringComparison.OrdinalIgnoreCase) >= 0; }
    public class FilterStringGreater : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => string.Compare(v, r, StringComparison.OrdinalIgnoreCase) > 0; }
    public class FilterStringGreaterOrEqual : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => string.Compare(v, r, StringComparison.OrdinalIgnoreCase) >= 0; }
    public class FilterStringLess : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => string.Compare(v, r, StringComparison.OrdinalIgnoreCase) < 0; }
    public class FilterStringLessOrEqual : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r) => string.Compare(v, r, StringComparison.OrdinalIgnoreCase) <= 0; }

    public abstract class FilterNumericRuleEvaluator
    {
        internal abstract bool Evaluate(double value, double rule, double eps);
    }
    public class FilterNumericEquals : FilterNumericRuleEvaluator { internal override bool Evaluate(double v, double r, double e) => Math.Abs(v - r) <= e; }
    public class FilterNumericGreater : FilterNumericRuleEvaluator { internal override bool Evaluate(double v, double r, double e) => v > r + e; }
    public class FilterNumericGreaterOrEqual : FilterNumericRuleEvaluator { internal override bool Evaluate(double v, double r, double e) => v >= r - e; }
    public class FilterNumericLess : FilterNumericRuleEvaluator { internal override bool Evaluate(double v, double r, double e) => v < r - e; }
    public class FilterNumericLessOrEqual : FilterNumericRuleEvaluator { internal override bool Evaluate(double v, double r, double e) => v <= r + e; }

    public static class ParameterFilterRuleFactory
    {
        private static ParameterValueProvider P(ElementId id) => new ParameterValueProvider(id);
        public static FilterRule CreateEqualsRule(ElementId parameter, string value) => new FilterStringRule(P(parameter), new FilterStringEquals(), value);
        public static FilterRule CreateEqualsRule(ElementId parameter, int value) => new FilterIntegerRule(P(parameter), new FilterNumericEquals(), value);
        public static FilterRule CreateEqualsRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(P(parameter), new FilterNumericEquals(), value, epsilon);
        public static FilterRule CreateEqualsRule(ElementId parameter, ElementId value) => new FilterElementIdRule(P(parameter), new FilterNumericEquals(), value);
        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value) => new FilterInverseRule(CreateEqualsRule(parameter, value));
        public static FilterRule CreateNotEqualsRule(ElementId parameter, int value) => new FilterInverseRule(CreateEqualsRule(parameter, value));
        public static FilterRule CreateNotEqualsRule(ElementId parameter, double value, double epsilon) => new FilterInverseRule(CreateEqualsRule(parameter, value, epsilon));
        public static FilterRule CreateNotEqualsRule(ElementId parameter, ElementId value) => new FilterInverseRule(CreateEqualsRule(parameter, value));
        public static FilterRule CreateGreaterRule(ElementId parameter, string value) => new FilterStringRule(P(parameter), new FilterStringGreater(), value);
        public static FilterRule CreateGreaterRule(ElementId parameter, int value) => new FilterIntegerRule(P(parameter), new FilterNumericGreater(), value);
        public static FilterRule CreateGreaterRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(P(parameter), new FilterNumericGreater(), value, epsilon);
        public static FilterRule CreateGreaterRule(ElementId parameter, ElementId value) => new FilterElementIdRule(P(parameter), new FilterNumericGreater(), value);
        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, string value) => new FilterStringRule(P(parameter), new FilterStringGreaterOrEqual(), value);
        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, int value) => new FilterIntegerRule(P(parameter), new FilterNumericGreaterOrEqual(), value);
        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(P(parameter), new FilterNumericGreaterOrEqual(), value, epsilon);
        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, ElementId value) => new FilterElementIdRule(P(parameter), new FilterNumericGreaterOrEqual(), value);
        public static FilterRule CreateLessRule(ElementId parameter, string value) => new FilterStringRule(P(parameter), new FilterStringLess(), value);
        public static FilterRule CreateLessRule(ElementId parameter, int value) => new FilterIntegerRule(P(parameter), new FilterNumericLess(), value);
        public static FilterRule CreateLessRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(P(parameter), new FilterNumericLess(), value, epsilon);
        public static FilterRule CreateLessRule(ElementId parameter, ElementId value) => new FilterElementIdRule(P(parameter), new FilterNumericLess(), value);
        public static FilterRule CreateLessOrEqualRule(ElementId parameter, string value) => new FilterStringRule(P(parameter), new FilterStringLessOrEqual(), value);
        public static FilterRule CreateLessOrEqualRule(ElementId parameter, int value) => new FilterIntegerRule(P(parameter), new FilterNumericLessOrEqual(), value);
        public static FilterRule CreateLessOrEqualRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(P(parameter), new FilterNumericLessOrEqual(), value, epsilon);
        public static FilterRule CreateLessOrEqualRule(ElementId parameter, ElementId value) => new FilterElementIdRule(P(parameter), new FilterNumericLessOrEqual(), value);
        public static FilterRule CreateBeginsWithRule(ElementId parameter, string value) => new FilterStringRule(P(parameter), new FilterStringBeginsWith(), value);
        public static FilterRule CreateEndsWithRule(ElementId parameter, string value) => new FilterStringRule(P(parameter), new FilterStringEndsWith(), value);
        public static FilterRule CreateContainsRule(ElementId parameter, string value) => new FilterStringRule(P(parameter), new FilterStringContains(), value);
        public static FilterRule CreateNotBeginsWithRule(ElementId parameter, string value) => new FilterInverseRule(CreateBeginsWithRule(parameter, value));
        public static FilterRule CreateNotEndsWithRule(ElementId parameter, string value) => new FilterInverseRule(CreateEndsWithRule(parameter, value));
        public static FilterRule CreateNotContainsRule(ElementId parameter, string value) => new FilterInverseRule(CreateContainsRule(parameter, value));
    }

    /// <summary>A named view filter: categories plus an element filter.</summary>
    public class ParameterFilterElement : Element
    {
        private List<ElementId> m_categories = new List<ElementId>();
        private ElementFilter m_filter;
        private ParameterFilterElement() { }
        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories)
        {
            if (!IsNameUnique(document, name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.", "name");
            var f = new ParameterFilterElement { m_categories = categories.ToList() };
            f.SetName(name);
            document.AddInTransaction(f);
            return f;
        }
        public static bool IsNameUnique(Document document, string name) => !document.AllElements.OfType<ParameterFilterElement>().Any(x => x.Name == name);
        /// <summary>
        /// This stub takes any element filter, null included, and always returns true, whereas
        /// Revit does not accept every kind of element filter for a parameter filter element.
        /// </summary>
        public bool SetElementFilter(ElementFilter elementFilter) { var old = m_filter; Modify(() => m_filter = old); m_filter = elementFilter; return true; }
        /// <summary>Whether an element is selected by this filter (category in the list and the element filter passes).</summary>
        public bool Selects(Element e) => e.Category != null && m_categories.Contains(e.Category.Id) && (m_filter == null || m_filter.PassesFilter(e));
    }
}
