using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.ParameterDefinitions;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Electrical.Revit.Model
{
    /// <summary>
    /// Builds connectables from elements, skipping junctions or pull points and anything without
    /// exactly two connection points.
    /// </summary>
    public class WireWorksConduitConnectableFactory : IWireWorksConnectableFactory
    {
        Dictionary<Document, List<ElementId>> validJunctionElementIds;
        public WireWorksConduitConnectableFactory(IConduitHelper conduitHelper, Dictionary<Document, List<ElementId>> validJunctionElementIds, bool bIncludeFlexPipe)
        {
            IncludeFlexPipe = bIncludeFlexPipe;
            ConduitHelper = conduitHelper;
            this.validJunctionElementIds = validJunctionElementIds;
        }
        public bool IncludeFlexPipe { get; set; }
        public IConduitHelper ConduitHelper { get; private set; }

        public List<ConnectableBase> CreateConnectables(List<Element> elements)
        {
            var result = new List<ConnectableBase>();
            foreach (var element in elements)
            {
                // When a junction id list is supplied, it alone decides which elements are
                // skipped, and the pull-point parameters are not consulted.
                if(validJunctionElementIds != null)
                {
                    var foundId = false;
                    foreach(var pair in validJunctionElementIds)
                    {
                        if (pair.Value.Contains(element.Id))
                        {
                            foundId = true;
                            break;
                        }
                    }
                    if (foundId)
                        continue;
                }
                else
                {
                    // The type is checked before the instance, and a Yes on either one marks a
                    // pull point. Parameters that are not Yes/No are ignored even if they have the
                    // same name.
                    Boolean isPullPoint = false;
                    ElementId typeId = element.GetTypeId();
                    if (typeId != ElementId.InvalidElementId)
                    {
                        Element type = element.Document.GetElement(typeId);
                        if(type != null)
                        {
                            Parameter param = ParameterHelper.LookupParameter(type, WirePullDefinition.IsPullPointParameterName);
                            if (param != null)
                            {
                                if(param.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                {
                                    if(param.HasValue && param.AsInteger() == 1)
                                    {
                                        isPullPoint = true;
                                    }
                                }
                            }
                        }
                    }
                    if(isPullPoint == false)
                    {
                        Parameter param = ParameterHelper.LookupParameter(element, WirePullDefinition.IsPullPointParameterName);
                        if (param != null)
                        {
                            if (param.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                            {
                                if (param.HasValue && param.AsInteger() == 1)
                                {
                                    isPullPoint = true;
                                }
                            }
                        }
                    }
                    if (isPullPoint)
                        continue;
                }

                var bt = new WireWorksConduitConnectable(element);
                // Only pieces with exactly two connection points are kept, so elements with more
                // connectors, such as tees, are left out.
                if (bt.GetConnectionPoints().Count == 2)
                    result.Add(bt);
            }
            return result;
        }
    }
}
