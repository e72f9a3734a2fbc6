// Stand-in for the CAD host's API (RevitAPI.dll): element collectors, filters and parameter filter rules over the in-memory table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter : IDisposable
    {
        public bool Inverted { get; protected set; }
        public abstract bool PassesFilter(Element element);
        public bool PassesFilter(Document document, ElementId id) { var e = document.GetElement(id); return e != null && PassesFilter(e); }
        public void Dispose() { }
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type m_type;
        public ElementClassFilter(Type type) : this(type, false) { }
        public ElementClassFilter(Type type, bool inverted) { m_type = type; Inverted = inverted; }
        public override bool PassesFilter(Element e) => m_type.IsInstanceOfType(e) != Inverted;
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId m_cat;
        public ElementCategoryFilter(BuiltInCategory bic) : this(new ElementId(bic), false) { }
        public ElementCategoryFilter(BuiltInCategory bic, bool inverted) : this(new ElementId(bic), inverted) { }
        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted) { m_cat = categoryId; Inverted = inverted; }
        public override bool PassesFilter(Element e) => (e.Category != null && e.Category.Id == m_cat) != Inverted;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<ElementId> m_cats;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> cats) : this(cats, false) { }
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> cats, bool inverted) { m_cats = new HashSet<ElementId>(cats.Select(c => new ElementId(c))); Inverted = inverted; }
        public ElementMulticategoryFilter(ICollection<ElementId> cats) : this(cats, false) { }
        public ElementMulticategoryFilter(ICollection<ElementId> cats, bool inverted) { m_cats = new HashSet<ElementId>(cats); Inverted = inverted; }
        public override bool PassesFilter(Element e) => (e.Category != null && m_cats.Contains(e.Category.Id)) != Inverted;
    }

    public class ElementIsElementTypeFilter : ElementFilter
    {
        public ElementIsElementTypeFilter() : this(false) { }
        public ElementIsElementTypeFilter(bool inverted) { Inverted = inverted; }
        public override bool PassesFilter(Element e) => (e is ElementType) != Inverted;
    }

    public class ElementOwnerViewFilter : ElementFilter
    {
        private readonly ElementId m_view;
        public ElementOwnerViewFilter(ElementId viewId) { m_view = viewId; }
        public override bool PassesFilter(Element e) => e.OwnerViewId == m_view;
    }

    public class ExclusionFilter : ElementFilter
    {
        private readonly ICollection<ElementId> m_ids;
        public ExclusionFilter(ICollection<ElementId> ids) { m_ids = ids; }
        public override bool PassesFilter(Element e) => !m_ids.Contains(e.Id);
    }

    public class ElementIdSetFilter : ElementFilter
    {
        private readonly ICollection<ElementId> m_ids;
        public ElementIdSetFilter(ICollection<ElementId> ids) { m_ids = ids; }
        public override bool PassesFilter(Element e) => m_ids.Contains(e.Id);
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> m_f;
        public LogicalOrFilter(ElementFilter a, ElementFilter b) { m_f = new List<ElementFilter> { a, b }; }
        public LogicalOrFilter(IList<ElementFilter> filters) { m_f = filters.ToList(); }
        public override bool PassesFilter(Element e) => m_f.Any(f => f.PassesFilter(e));
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly List<ElementFilter> m_f;
        public LogicalAndFilter(ElementFilter a, ElementFilter b) { m_f = new List<ElementFilter> { a, b }; }
        public LogicalAndFilter(IList<ElementFilter> filters) { m_f = filters.ToList(); }
        public override bool PassesFilter(Element e) => m_f.All(f => f.PassesFilter(e));
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline m_o; private readonly double m_tol;
        public BoundingBoxIntersectsFilter(Outline o) : this(o, 0) { }
        public BoundingBoxIntersectsFilter(Outline o, double tolerance) { m_o = o; m_tol = tolerance; }
        public override bool PassesFilter(Element e) { var b = e.get_BoundingBox(null); return b != null && m_o.Intersects(new Outline(b.Min, b.Max), m_tol); }
    }

    // ---- parameter rules ----
    public abstract class FilterRule
    {
        public abstract bool ElementPasses(Element e);
    }

    /// <summary>Passes elements that have a parameter of the given name.</summary>
    public class SharedParameterApplicableRule : FilterRule
    {
        public SharedParameterApplicableRule(string parameterName) { ParameterName = parameterName; }
        public string ParameterName { get; }
        public override bool ElementPasses(Element e) => e.LookupParameter(ParameterName) != null;
    }

    public abstract class FilterValueRule : FilterRule
    {
        protected FilterValueRule(ElementId parameterId) { m_paramId = parameterId; }
        protected readonly ElementId m_paramId;
        public ElementId GetRuleParameter() => m_paramId;
        protected Parameter Find(Element e) => e.m_params.FirstOrDefault(p => p.Id == m_paramId);
    }

    public enum RuleComparison { Equals, NotEquals, Greater, GreaterOrEqual, Less, LessOrEqual, Contains, BeginsWith, EndsWith }

    public class FilterStringRule : FilterValueRule
    {
        private readonly RuleComparison m_cmp; private readonly string m_value;
        internal FilterStringRule(ElementId id, RuleComparison cmp, string value) : base(id) { m_cmp = cmp; m_value = value ?? ""; }
        public string RuleString => m_value;
        public override bool ElementPasses(Element e)
        {
            var p = Find(e); if (p == null) return false;
            string v = p.StorageType == StorageType.String ? p.AsString() ?? "" : p.AsValueString() ?? "";
            int c = string.Compare(v, m_value, StringComparison.OrdinalIgnoreCase);
            switch (m_cmp)
            {
                case RuleComparison.Contains: return v.IndexOf(m_value, StringComparison.OrdinalIgnoreCase) >= 0;
                case RuleComparison.BeginsWith: return v.StartsWith(m_value, StringComparison.OrdinalIgnoreCase);
                case RuleComparison.EndsWith: return v.EndsWith(m_value, StringComparison.OrdinalIgnoreCase);
                default: return Compare(m_cmp, c);
            }
        }
        internal static bool Compare(RuleComparison cmp, int c)
        {
            switch (cmp)
            {
                case RuleComparison.Equals: return c == 0;
                case RuleComparison.NotEquals: return c != 0;
                case RuleComparison.Greater: return c > 0;
                case RuleComparison.GreaterOrEqual: return c >= 0;
                case RuleComparison.Less: return c < 0;
                case RuleComparison.LessOrEqual: return c <= 0;
            }
            return false;
        }
    }

    public class FilterIntegerRule : FilterValueRule
    {
        private readonly RuleComparison m_cmp; private readonly int m_value;
        internal FilterIntegerRule(ElementId id, RuleComparison cmp, int value) : base(id) { m_cmp = cmp; m_value = value; }
        public override bool ElementPasses(Element e) { var p = Find(e); return p != null && p.StorageType == StorageType.Integer && FilterStringRule.Compare(m_cmp, p.AsInteger().CompareTo(m_value)); }
    }

    public class FilterDoubleRule : FilterValueRule
    {
        private readonly RuleComparison m_cmp; private readonly double m_value, m_eps;
        internal FilterDoubleRule(ElementId id, RuleComparison cmp, double value, double eps) : base(id) { m_cmp = cmp; m_value = value; m_eps = eps; }
        public override bool ElementPasses(Element e)
        {
            var p = Find(e); if (p == null || p.StorageType != StorageType.Double) return false;
            double d = p.AsDouble() - m_value;
            return FilterStringRule.Compare(m_cmp, Math.Abs(d) <= m_eps ? 0 : Math.Sign(d));
        }
    }

    public class FilterElementIdRule : FilterValueRule
    {
        private readonly RuleComparison m_cmp; private readonly ElementId m_value;
        internal FilterElementIdRule(ElementId id, RuleComparison cmp, ElementId value) : base(id) { m_cmp = cmp; m_value = value; }
        public override bool ElementPasses(Element e) { var p = Find(e); return p != null && p.StorageType == StorageType.ElementId && FilterStringRule.Compare(m_cmp, p.AsElementId().CompareTo(m_value)); }
    }

    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameter, string value) => new FilterStringRule(parameter, RuleComparison.Equals, value);
        public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive) => new FilterStringRule(parameter, RuleComparison.Equals, value);
        public static FilterRule CreateEqualsRule(ElementId parameter, int value) => new FilterIntegerRule(parameter, RuleComparison.Equals, value);
        public static FilterRule CreateEqualsRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(parameter, RuleComparison.Equals, value, epsilon);
        public static FilterRule CreateEqualsRule(ElementId parameter, ElementId value) => new FilterElementIdRule(parameter, RuleComparison.Equals, value);
        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value) => new FilterStringRule(parameter, RuleComparison.NotEquals, value);
        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value, bool caseSensitive) => new FilterStringRule(parameter, RuleComparison.NotEquals, value);
        public static FilterRule CreateNotEqualsRule(ElementId parameter, int value) => new FilterIntegerRule(parameter, RuleComparison.NotEquals, value);
        public static FilterRule CreateNotEqualsRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(parameter, RuleComparison.NotEquals, value, epsilon);
        public static FilterRule CreateContainsRule(ElementId parameter, string value) => new FilterStringRule(parameter, RuleComparison.Contains, value);
        public static FilterRule CreateContainsRule(ElementId parameter, string value, bool caseSensitive) => new FilterStringRule(parameter, RuleComparison.Contains, value);
        public static FilterRule CreateBeginsWithRule(ElementId parameter, string value) => new FilterStringRule(parameter, RuleComparison.BeginsWith, value);
        public static FilterRule CreateBeginsWithRule(ElementId parameter, string value, bool caseSensitive) => new FilterStringRule(parameter, RuleComparison.BeginsWith, value);
        public static FilterRule CreateGreaterRule(ElementId parameter, int value) => new FilterIntegerRule(parameter, RuleComparison.Greater, value);
        public static FilterRule CreateGreaterRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(parameter, RuleComparison.Greater, value, epsilon);
        public static FilterRule CreateLessRule(ElementId parameter, int value) => new FilterIntegerRule(parameter, RuleComparison.Less, value);
        public static FilterRule CreateLessRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(parameter, RuleComparison.Less, value, epsilon);
        public static FilterRule CreateSharedParameterApplicableRule(string name) => new SharedParameterApplicableRule(name);
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly List<FilterRule> m_rules;
        public ElementParameterFilter(FilterRule rule) : this(rule, false) { }
        public ElementParameterFilter(FilterRule rule, bool inverted) { m_rules = new List<FilterRule> { rule }; Inverted = inverted; }
        public ElementParameterFilter(IList<FilterRule> rules) : this(rules, false) { }
        public ElementParameterFilter(IList<FilterRule> rules, bool inverted) { m_rules = rules.ToList(); Inverted = inverted; }
        public IList<FilterRule> GetRules() => m_rules;
        public override bool PassesFilter(Element e) => m_rules.All(r => r.ElementPasses(e)) != Inverted;
    }

    public abstract class FilterElement : Element { }

    /// <summary>A named view filter: categories plus an element filter.</summary>
    public class ParameterFilterElement : FilterElement
    {
        private ICollection<ElementId> m_cats; private ElementFilter m_filter;
        public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories) => Create(doc, name, categories, null);
        public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories, ElementFilter filter)
        {
            if (!IsNameUnique(doc, name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            var p = new ParameterFilterElement { Name = name, m_cats = categories.ToList(), m_filter = filter };
            doc.AddElement(p);
            return p;
        }
        public static bool IsNameUnique(Document doc, string name) => !new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).Any(e => e.Name == name);
        public ICollection<ElementId> GetCategories() => m_cats.ToList();
        public bool SetCategories(ICollection<ElementId> c) { var old = m_cats; Track(() => m_cats = old); m_cats = c.ToList(); return true; }
        public ElementFilter GetElementFilter() => m_filter;
        public bool SetElementFilter(ElementFilter f) { var old = m_filter; Track(() => m_filter = old); m_filter = f; return true; }
        /// <summary>True when the element's category is one of the filter's and it passes the element filter.</summary>
        internal bool Matches(Element e) => e.Category != null && m_cats.Contains(e.Category.Id) && (m_filter == null || m_filter.PassesFilter(e));
    }

    /// <summary>Filters the document's table; chained calls narrow it. Enumerates in id order.</summary>
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document m_doc;
        private readonly List<Func<Element, bool>> m_tests = new List<Func<Element, bool>>();
        private readonly Func<IEnumerable<Element>> m_source;
        private FilteredElementCollector RefreshRuns() { m_doc.RefreshRuns(); return this; }

        public FilteredElementCollector(Document document) { m_doc = document; m_source = document.AllElements; }
        /// <summary>Elements visible in the view: view independent model elements not hidden in it, plus those owned by the view.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            m_doc = document;
            var view = document.GetElement(viewId) as View;
            m_source = () => document.AllElements().Where(e => !(e is ElementType) && !(e is View) && (e.OwnerViewId == viewId || (e.OwnerViewId == ElementId.InvalidElementId && (view == null || view.Shows(e)))));
        }
        public FilteredElementCollector(Document document, ICollection<ElementId> ids) { m_doc = document; var l = ids.ToList(); m_source = () => l.Select(document.GetElement).Where(e => e != null); }

        private FilteredElementCollector Add(Func<Element, bool> t) { m_tests.Add(t); return this; }
        public FilteredElementCollector OfClass(Type type) => Add(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory bic) => OfCategoryId(new ElementId(bic));
        public FilteredElementCollector OfCategoryId(ElementId id) => Add(e => e.Category != null && e.Category.Id == id);
        public FilteredElementCollector WhereElementIsNotElementType() => Add(e => !(e is ElementType));
        public FilteredElementCollector WhereElementIsElementType() => Add(e => e is ElementType);
        public FilteredElementCollector WhereElementIsViewIndependent() => Add(e => e.OwnerViewId == ElementId.InvalidElementId);
        public FilteredElementCollector OwnedByView(ElementId viewId) => Add(e => e.OwnerViewId == viewId);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Add(filter.PassesFilter);
        public FilteredElementCollector Excluding(ICollection<ElementId> ids) { var s = new HashSet<ElementId>(ids); return Add(e => !s.Contains(e.Id)); }
        public FilteredElementCollector IntersectWith(FilteredElementCollector other) { var s = new HashSet<ElementId>(other.ToElementIds()); return Add(e => s.Contains(e.Id)); }
        public FilteredElementCollector UnionWith(FilteredElementCollector other)
        {
            var mine = this.ToList(); var ids = new HashSet<ElementId>(mine.Select(e => e.Id));
            var all = mine.Concat(other.Where(e => !ids.Contains(e.Id))).OrderBy(e => e.Id.Value).ToList();
            m_tests.Clear(); var set = new HashSet<ElementId>(all.Select(e => e.Id));
            return Add(e => set.Contains(e.Id));
        }

        private IEnumerable<Element> Run() => RefreshRuns().m_source().Where(e => m_tests.All(t => t(e))).ToList();
        public IList<Element> ToElements() => Run().ToList();
        public ICollection<ElementId> ToElementIds() => Run().Select(e => e.Id).ToList();
        public Element FirstElement() => Run().FirstOrDefault();
        public ElementId FirstElementId() => Run().FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => Run().Count();
        public IEnumerator<Element> GetEnumerator() => Run().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(Run().ToList());
        public void Dispose() { }
    }

    public class FilteredElementIterator
    {
        private readonly List<Element> m_list; private int m_i = -1;
        internal FilteredElementIterator(List<Element> l) { m_list = l; }
        public bool MoveNext() => ++m_i < m_list.Count;
        public Element Current => m_list[m_i];
        public void Reset() => m_i = -1;
    }
}
