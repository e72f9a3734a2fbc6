/*
 * Captures a snapshot of one Revit element: a single location point plus the string values of a
 * chosen set of its parameters. Each selected SetupParameter is matched against the element's
 * parameters, either by shared GUID or by integer id, and the first match is copied into a
 * ConduitParameter. ConduitParameter only holds those four strings.
 */
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Settings;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Calrerel.Revit.MepSystems.Model
{
    class ConduitData
    {
        public ConduitData(Element element, ObservableCollection<SetupParameter> selectedParameters)
        {
            if (element.GetLocation() is LocationPoint)
            {
                Location = (element.GetLocation() as LocationPoint).Point;
            }
            else if(element.GetLocation() is LocationCurve)
            {
                // A curve-based element is reduced to its start point, so its length and direction
                // are lost.
                Location = (element.GetLocation() as LocationCurve).Curve.GetEndPoint(0);
            }
            else
            {
                Location = XYZ.Zero;
            }
            Parameters = new List<ConduitParameter>();
            foreach (var parameter in selectedParameters)
            {
                // A 36-character ID is read as a hyphenated shared-parameter GUID; any other ID is
                // compared as text with the parameter's integer id, e.g. "-1001" against
                // Id.IntegerValue.
                var isShared = parameter.ID.Length == 36;
                var g = System.Guid.Empty;
                if(isShared)
                {
                    g = new System.Guid(parameter.ID);
                }
                foreach (Parameter par in element.Parameters)
                {
                    // A selected parameter that the element lacks adds nothing, so Parameters can
                    // be shorter than selectedParameters.
                    if ((isShared && par.IsShared && par.GUID == g) || (!isShared && !par.IsShared && par.Id.IntegerValue.ToString() == parameter.ID))
                    {
                        // Non-shared parameters keep an empty GUID string.
                        var guid = "";
                        if (par.IsShared)
                        {
                            guid = par.GUID.ToString();
                        }
                        Parameters.Add(new ConduitParameter(par.Id.IntegerValue.ToString(), guid, par.Definition.Name, par.GetParameterValue()));
                        break;
                    }
                }
            }
        }

        public XYZ Location { get; set; }
        public List<ConduitParameter> Parameters { get; set; }
    }

    class ConduitParameter
    {
        public ConduitParameter(string id, string guid, string name, string value)
        {
            ID = id;
            GUID = guid;
            Name = name;
            Value = value;
        }
        public string ID { get; set; }
        public string GUID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
