using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Revit.Common
{
    /// <summary>
    /// Finds and creates view filters (parameter filter elements) by name.
    /// </summary>
    public static class FilterHelper
    {
        /// <summary>
        /// The kind of value a filter rule compares.
        /// </summary>
        public enum RuleFilterType
        {
            String,
            Integer,
            Double
        }

        /// <summary>
        /// How a filter rule compares.
        /// </summary>
        public enum RuleFilterComparison
        {
            Equals
        }

        /// <summary>
        /// True when the document holds a filter with this name.
        /// </summary>
        public static bool FilterExists(Document document, string filterName)
        {
            return new FilteredElementCollector(document).OfClass(typeof(ParameterFilterElement)).Any(f => f.Name == filterName);
        }

        /// <summary>
        /// Creates a filter over the categories with one rule on the named parameter (the value of the
        /// rule type: text, whole number or number). The parameter is found among the project's
        /// parameter bindings, else on an element of the given category; false when it is not found.
        /// </summary>
        public static bool CreateFilter(Document document, string filterName, List<ElementId> categoryIds, string parameterName, string sValue, int iValue, double dValue, RuleFilterType ruleFilterType, RuleFilterComparison ruleFilterComparison, BuiltInCategory parameterCategory)
        {
            ElementId parameterId = FindParameterId(document, parameterName, parameterCategory);
            if (parameterId == null || parameterId == ElementId.InvalidElementId)
                return false;

            FilterRule rule;
            switch (ruleFilterType)
            {
                case RuleFilterType.Integer:
                    rule = ParameterFilterRuleFactory.CreateEqualsRule(parameterId, iValue);
                    break;
                case RuleFilterType.Double:
                    rule = ParameterFilterRuleFactory.CreateEqualsRule(parameterId, dValue, 1e-6);
                    break;
                default:
                    rule = ParameterFilterRuleFactory.CreateEqualsRule(parameterId, sValue);
                    break;
            }
            ParameterFilterElement.Create(document, filterName, categoryIds, new ElementParameterFilter(rule));
            return true;
        }

        private static ElementId FindParameterId(Document document, string parameterName, BuiltInCategory parameterCategory)
        {
            DefinitionBindingMapIterator iterator = document.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                var definition = iterator.Key as InternalDefinition;
                if (definition != null && definition.Name == parameterName && definition.Id != ElementId.InvalidElementId)
                    return definition.Id;
            }
            foreach (Element element in new FilteredElementCollector(document).OfCategory(parameterCategory).WhereElementIsNotElementType())
            {
                Parameter parameter = element.LookupParameter(parameterName);
                if (parameter != null)
                    return parameter.Id;
            }
            return null;
        }
    }
}
