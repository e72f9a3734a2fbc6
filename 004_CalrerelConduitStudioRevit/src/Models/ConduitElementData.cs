/*
 * Pairs a Revit element id with parameter name and value strings, each flagged whether it may be
 * updated.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace Calrerel.ConduitStudio.Revit.Models
{
    public class ConduitElementData
    {
        public ElementId elementId {  get; set; }

        public List<ParameterValue> parameterValues { get; set; }
    }

    public class ParameterValue
    {
        public string Parameter { get; set; }

        public string Value { get; set; }

        public bool updateable { get; set; }
    }
}
