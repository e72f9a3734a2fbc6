// Stand-in for the CAD host's API (RevitAPI.dll): element collectors, filters and parameter filter rules over the in-memory table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        internal abstract bool PassesFilter(Element element);
        internal bool PassesFilter(Document document, ElementId id) { var e = document.GetElement(id); return e != null && PassesFilter(e); }
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId m_cat;
        public ElementCategoryFilter(BuiltInCategory bic) { m_cat = new ElementId(bic); }
        internal override bool PassesFilter(Element e) => e.Category != null && e.Category.Id == m_cat;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<ElementId> m_cats;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> cats) { m_cats = new HashSet<ElementId>(cats.Select(c => new ElementId(c))); }
        internal override bool PassesFilter(Element e) => e.Category != null && m_cats.Contains(e.Category.Id);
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
        private string ParameterName { get; }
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
        private readonly FilterRule m_rule;
        public ElementParameterFilter(FilterRule rule) { m_rule = rule; }
        internal override bool PassesFilter(Element e) => m_rule.ElementPasses(e);
    }

    /// <summary>A named view filter (the stand-in keeps its name only).</summary>
    public class ParameterFilterElement : Element
    {
        private ParameterFilterElement() { }
        public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories, ElementFilter filter)
        {
            if (!IsNameUnique(doc, name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            // The categories and filter arguments are dropped and only the name is kept, unlike
            // Revit, where the filter element stores both and they can be read back from it.
            var p = new ParameterFilterElement { Name = name };
            doc.AddElement(p);
            return p;
        }
        private static bool IsNameUnique(Document doc, string name) => !new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).Any(e => e.Name == name);
    }

    /// <summary>Filters the document's table; chained calls narrow it. Enumerates in id order.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document m_doc;
        private readonly List<Func<Element, bool>> m_tests = new List<Func<Element, bool>>();
        private readonly Func<IEnumerable<Element>> m_source;
        private FilteredElementCollector RefreshRuns() { m_doc.RefreshRuns(); return this; }

        public FilteredElementCollector(Document document) { m_doc = document; m_source = document.AllElements; }
        /// <summary>Elements visible in the view: the model elements (no types, no views).</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            // The view id argument is ignored: every element that is neither an element type nor a
            // view counts as visible, unlike Revit, where this collector is limited to what the
            // given view shows.
            m_doc = document;
            m_source = () => document.AllElements().Where(e => !(e is ElementType) && !(e is View));
        }

        private FilteredElementCollector Add(Func<Element, bool> t) { m_tests.Add(t); return this; }
        public FilteredElementCollector OfClass(Type type) => Add(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory bic) { var id = new ElementId(bic); return Add(e => e.Category != null && e.Category.Id == id); }
        public FilteredElementCollector WhereElementIsNotElementType() => Add(e => !(e is ElementType));
        public FilteredElementCollector WhereElementIsElementType() => Add(e => e is ElementType);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Add(filter.PassesFilter);
        /// <summary>
        /// No filter is required before running, so a collector with no test gives every element in
        /// the source, unlike Revit, which throws an InvalidOperationException when a collector
        /// with no filter applied is enumerated; each run here also first refreshes the document's
        /// conduit and cable tray runs.
        /// </summary>
        private IEnumerable<Element> Run() => RefreshRuns().m_source().Where(e => m_tests.All(t => t(e))).ToList();
        public IList<Element> ToElements() => Run().ToList();
        public ICollection<ElementId> ToElementIds() => Run().Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => Run().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

}
