// Stand-in for the CAD host's API (RevitAPI.dll): copying elements (ElementTransformUtils), as far as the project copies them.
using System.Collections.Generic;
using Autodesk.Revit.DB.Electrical;

namespace Autodesk.Revit.DB
{
    public static class ElementTransformUtils
    {
        /// <summary>
        /// Copies a conduit moved by the translation: same type, level and parameter values, a new
        /// id and its own end connectors, connected to nothing. Needs an open transaction, as
        /// Conduit.Create does.
        /// </summary>
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation)
        {
            if (!(document.GetElement(elementToCopy) is Conduit source))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in copies conduits only.");
            }

            Curve curve = ((LocationCurve)source.Location).Curve;
            Conduit copy = Conduit.Create(document, source.GetTypeId(), curve.GetEndPoint(0) + translation, curve.GetEndPoint(1) + translation, source.LevelId);
            foreach (Parameter parameter in source.Parameters)
            {
                if (parameter.Computed != null || !parameter.HasValue)
                {
                    continue;
                }

                Parameter target = parameter.BuiltIn != BuiltInParameter.INVALID
                    ? copy.AddParameter(parameter.BuiltIn, parameter.StorageType, parameter.IsReadOnly)
                    : copy.AddParameter(parameter.Definition.Name, parameter.StorageType, parameter.IsShared ? parameter.GUID : (System.Guid?)null, parameter.IsReadOnly);
                switch (parameter.StorageType)
                {
                    case StorageType.String: target.Force(parameter.AsString()); break;
                    case StorageType.Double: target.Force(parameter.AsDouble()); break;
                    case StorageType.Integer: target.Force(parameter.AsInteger()); break;
                    case StorageType.ElementId: target.Force(parameter.AsElementId()); break;
                }
            }
            copy.WorksetId = source.WorksetId;
            return new List<ElementId> { copy.Id };
        }
    }
}
