// Stand-in for the CAD host's API (RevitAPI.dll): element collectors, filters and parameter filter rules over the in-memory table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter : IDisposable
    {
        internal bool Inverted { get; set; }
        internal abstract bool PassesFilter(Element element);
        internal bool PassesFilter(Document document, ElementId id) { var e = document.GetElement(id); return e != null && PassesFilter(e); }
        public void Dispose() { }
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId m_cat;
        public ElementCategoryFilter(BuiltInCategory bic) : this(new ElementId(bic), false) { }
        public ElementCategoryFilter(BuiltInCategory bic, bool inverted) : this(new ElementId(bic), inverted) { }
        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted) { m_cat = categoryId; Inverted = inverted; }
        internal override bool PassesFilter(Element e) => (e.Category != null && e.Category.Id == m_cat) != Inverted;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<ElementId> m_cats;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> cats) : this(cats, false) { }
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> cats, bool inverted) { m_cats = new HashSet<ElementId>(cats.Select(c => new ElementId(c))); Inverted = inverted; }
        public ElementMulticategoryFilter(ICollection<ElementId> cats) : this(cats, false) { }
        public ElementMulticategoryFilter(ICollection<ElementId> cats, bool inverted) { m_cats = new HashSet<ElementId>(cats); Inverted = inverted; }
        internal override bool PassesFilter(Element e) => (e.Category != null && m_cats.Contains(e.Category.Id)) != Inverted;
    }

    // ---- parameter rules ----
    public abstract class FilterRule
    {
        internal abstract bool ElementPasses(Element e);
    }

    /// <summary>Passes elements that have a parameter of the given name.</summary>
    public class SharedParameterApplicableRule : FilterRule
    {
        public SharedParameterApplicableRule(string parameterName) { ParameterName = parameterName; }
        public string ParameterName { get; }
        internal override bool ElementPasses(Element e) => e.LookupParameter(ParameterName) != null;
    }

    /// <summary>Passes elements whose parameter (by id) equals the value.</summary>
    internal abstract class FilterValueRule : FilterRule
    {
        protected FilterValueRule(ElementId parameterId) { m_paramId = parameterId; }
        protected readonly ElementId m_paramId;
        protected Parameter Find(Element e) => e.m_params.FirstOrDefault(p => p.Id == m_paramId);
    }

    internal class FilterStringRule : FilterValueRule
    {
        private readonly string m_value;
        internal FilterStringRule(ElementId id, string value) : base(id) { m_value = value ?? ""; }
        internal override bool ElementPasses(Element e)
        {
            var p = Find(e); if (p == null) return false;
            string v = p.StorageType == StorageType.String ? p.AsString() ?? "" : p.AsValueString() ?? "";
            return string.Compare(v, m_value, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }

    internal class FilterIntegerRule : FilterValueRule
    {
        private readonly int m_value;
        internal FilterIntegerRule(ElementId id, int value) : base(id) { m_value = value; }
        internal override bool ElementPasses(Element e) { var p = Find(e); return p != null && p.StorageType == StorageType.Integer && p.AsInteger() == m_value; }
    }

    internal class FilterDoubleRule : FilterValueRule
    {
        private readonly double m_value, m_eps;
        internal FilterDoubleRule(ElementId id, double value, double eps) : base(id) { m_value = value; m_eps = eps; }
        internal override bool ElementPasses(Element e)
        {
            var p = Find(e); if (p == null || p.StorageType != StorageType.Double) return false;
            return Math.Abs(p.AsDouble() - m_value) <= m_eps;
        }
    }

    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameter, string value) => new FilterStringRule(parameter, value);
        public static FilterRule CreateEqualsRule(ElementId parameter, int value) => new FilterIntegerRule(parameter, value);
        public static FilterRule CreateEqualsRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(parameter, value, epsilon);
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly List<FilterRule> m_rules;
        public ElementParameterFilter(FilterRule rule) : this(rule, false) { }
        public ElementParameterFilter(FilterRule rule, bool inverted) { m_rules = new List<FilterRule> { rule }; Inverted = inverted; }
        public ElementParameterFilter(IList<FilterRule> rules) : this(rules, false) { }
        public ElementParameterFilter(IList<FilterRule> rules, bool inverted) { m_rules = rules.ToList(); Inverted = inverted; }
        internal override bool PassesFilter(Element e) => m_rules.All(r => r.ElementPasses(e)) != Inverted;
    }

    /// <summary>A named view filter (the stand-in keeps its name only).</summary>
    public class ParameterFilterElement : Element
    {
        public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories) => Create(doc, name, categories, null);
        public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories, ElementFilter filter)
        {
            if (!IsNameUnique(doc, name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            var p = new ParameterFilterElement { Name = name };
            doc.AddElement(p);
            return p;
        }
        private static bool IsNameUnique(Document doc, string name) => !new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).Any(e => e.Name == name);
    }

    /// <summary>Filters the document's table; chained calls narrow it. Enumerates in id order.</summary>
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document m_doc;
        private readonly List<Func<Element, bool>> m_tests = new List<Func<Element, bool>>();
        private readonly Func<IEnumerable<Element>> m_source;
        private FilteredElementCollector RefreshRuns() { m_doc.RefreshRuns(); return this; }

        public FilteredElementCollector(Document document) { m_doc = document; m_source = document.AllElements; }
        /// <summary>Elements visible in the view: the model elements (no types, no views).</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            m_doc = document;
            m_source = () => document.AllElements().Where(e => !(e is ElementType) && !(e is View));
        }
        public FilteredElementCollector(Document document, ICollection<ElementId> ids) { m_doc = document; var l = ids.ToList(); m_source = () => l.Select(document.GetElement).Where(e => e != null); }

        private FilteredElementCollector Add(Func<Element, bool> t) { m_tests.Add(t); return this; }
        public FilteredElementCollector OfClass(Type type) => Add(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory bic) { var id = new ElementId(bic); return Add(e => e.Category != null && e.Category.Id == id); }
        public FilteredElementCollector WhereElementIsNotElementType() => Add(e => !(e is ElementType));
        public FilteredElementCollector WhereElementIsElementType() => Add(e => e is ElementType);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Add(filter.PassesFilter);
        private IEnumerable<Element> Run() => RefreshRuns().m_source().Where(e => m_tests.All(t => t(e))).ToList();
        public IList<Element> ToElements() => Run().ToList();
        public ICollection<ElementId> ToElementIds() => Run().Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => Run().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

}
