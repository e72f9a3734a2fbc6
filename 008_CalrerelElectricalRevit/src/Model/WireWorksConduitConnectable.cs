/*
 * Wraps a Revit element (conduit, family instance or flex pipe) as a conduit connectable for
 * wire-pull work. Most properties read element parameters on first access, store the result behind
 * a matching "Cached" flag and return that stored value afterwards, so later edits to the element
 * are not seen by the same instance. UpdateConnections links this object to neighbours found in a
 * dictionary keyed by UniqueId. DiameterInside relies on those links, so it gives its fallback
 * only after connections are built. SetPullCalculationResult queues pull results for writing
 * through ElementParameterUpdateManager rather than setting parameters itself.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.Electrical.Revit.WirePull;
using Calrerel.MepSystems.Electrical;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Electrical.Revit.Model
{
    public class WireWorksConduitConnectable : ConduitConnectable, Calrerel.MepSystems.Model.IConduit
    {
        /// <summary>
        /// Static, so every instance shares one preprocessor through the WorkSharingProcessor
        /// property.
        /// </summary>
        private static WorkSharingFailuresPreprocessor _WorkSharingProcessor;

        /// <summary>
        /// Each value below pairs with a flag that the matching property sets once it has computed
        /// the value. This lets a legitimately empty, zero or false result still count as cached.
        /// </summary>
        private string _RunDescription;
        private bool _RunDescriptionCached = false;
        private string _From;
        private bool _FromCached = false;
        private string _To;
        private bool _ToCached = false;
        private bool _IsStart;
        private bool _IsStartCached = false;
        /// <summary>
        /// Null means not yet read. Wires uses this in place of a separate flag.
        /// </summary>
        private List<Calrerel.MepSystems.Model.IWire> _Wires = null;
        private double _NominalDiameter;
        private bool _NominalDiameterCached = false;
        private double _DiameterOutside;
        private bool _DiameterOutsideCached = false;
        private double _DiameterInside;
        private bool _DiameterInsideCached = false;
        private double _SlopeAngle;
        private bool _SlopeAngleCached = false;
        private double _CoefficientOfFriction;
        private bool _CoefficientOfFrictionCached = false;
        private bool _ExcludeFromNodeDetection;
        private bool _ExcludeFromNodeDetectionCached = false;


        /// <summary>
        /// ID, Comments, Load and Line are captured into ParameterDict here. RunDescription later
        /// reflects their values as they were at construction.
        /// </summary>
        public WireWorksConduitConnectable(Element element) :base(element, null, null, null, null, false)
        {
            CacheParameterValues(element);
        }

        /// <summary>
        /// Reads the element on every call, unlike the cached properties.
        /// </summary>
        public string GetParameterValue(string sParameterName)
        {
            string result = string.Empty;
            ParameterHelper.LookupParameterValue(Element, sParameterName, out result);
            return result;
        }

        private void CacheParameterValues(Element element)
        {
            CacheStringValue(element, "ID");
            CacheStringValue(element, "Comments");
            CacheStringValue(element, "Load");
            CacheStringValue(element, "Line");
        }

        private void CacheStringValue(Element element, string parameterName)
        {
            var value = string.Empty;
            // A key is stored only when the lookup succeeds, so a missing parameter leaves no
            // entry. RunDescription checks ContainsKey for this reason.
            if (ParameterHelper.LookupParameterValue(element, parameterName, out value))
            {
                ParameterDict[parameterName] = value;
            }
        }

        /// <summary>
        /// Only a get/set pair over the shared static field. Setting it affects all instances.
        /// </summary>
        public static WorkSharingFailuresPreprocessor WorkSharingProcessor
        {
            get { return _WorkSharingProcessor; }
            set { _WorkSharingProcessor = value; }
        }

        /// <summary>
        /// Parameters are matched by shared-parameter GUID, not by name. A value is queued only
        /// when it differs from the current one, both by direct comparison and by
        /// ParameterHelper.CompareParameterValues, so unchanged results cause no update. Infinite
        /// numeric results are never queued.
        /// </summary>
        public void SetPullCalculationResult(double tensionStart, ConduitPullResults conduitPullResults, bool initialize)
        {
            var parameterManager = ElementParameterUpdateManager.Instance;

            bool foundTenstionStart = false;
            bool foundTenstionEnd = false;
            bool foundTenstionResult = false;
            bool foundSidewallPressure = false;
            bool foundSidewallPressureResult = false;
            bool foundTotalBend = false;
            bool foundTotalBendResult = false;
            foreach (Parameter p in Element.Parameters)
            {
                // Non-shared parameters have no GUID to match and are skipped.
                if (p.IsShared)
                {
                    Guid guid = p.GUID;
                    if (guid == ParameterDefinitions.WirePullDefinition.TensionStartParameterGuid)
                    {
                        // For example, if the parameter already holds 120.0 and tensionStart is
                        // 120.0, nothing is queued, but the start-tension parameter is still
                        // marked as found.
                        if (p.AsDouble() != tensionStart && !double.IsInfinity(tensionStart) && !ParameterHelper.CompareParameterValues(p, tensionStart))
                        {
                            parameterManager.AddUpdateData(Element, p, tensionStart);
                        }
                        foundTenstionStart = true;
                    }
                    else if (guid == ParameterDefinitions.WirePullDefinition.TensionEndParameterGuid)
                    {
                        if (p.AsDouble() != conduitPullResults.MaxTension && !double.IsInfinity(conduitPullResults.MaxTension) && !ParameterHelper.CompareParameterValues(p, conduitPullResults.MaxTension))
                        {
                            parameterManager.AddUpdateData(Element, p, conduitPullResults.MaxTension);
                        }
                        foundTenstionEnd = true;
                    }
                    else if (guid == ParameterDefinitions.WirePullDefinition.TensionResultParameterGuid)
                    {
                        // The three result parameters are compared as strings and have no infinity
                        // check.
                        if (p.AsString() != conduitPullResults.TensionResult && !ParameterHelper.CompareParameterValues(p, conduitPullResults.TensionResult))
                        {
                            parameterManager.AddUpdateData(Element, p, conduitPullResults.TensionResult);
                        }
                        foundTenstionResult = true;
                    }
                    else if (guid == ParameterDefinitions.WirePullDefinition.SidewallPressureParameterGuid)
                    {
                        if (p.AsDouble() != conduitPullResults.MaxSidewallPressure && !double.IsInfinity(conduitPullResults.MaxSidewallPressure) && !ParameterHelper.CompareParameterValues(p, conduitPullResults.MaxSidewallPressure))
                        {
                            parameterManager.AddUpdateData(Element, p, conduitPullResults.MaxSidewallPressure);
                        }
                        foundSidewallPressure = true;
                    }

                    else if (guid == ParameterDefinitions.WirePullDefinition.SidewallPressureResultParameterGuid)
                    {
                        if (p.AsString() != conduitPullResults.SidewallPressureResult && !ParameterHelper.CompareParameterValues(p, conduitPullResults.SidewallPressureResult))
                        {
                            parameterManager.AddUpdateData(Element, p, conduitPullResults.SidewallPressureResult);
                        }
                        foundSidewallPressureResult = true;
                    }
                    else if (guid == ParameterDefinitions.WirePullDefinition.TotalBendParameterGuid)
                    {
                        if (p.AsDouble() != conduitPullResults.TotalBendAngle && !double.IsInfinity(conduitPullResults.TotalBendAngle) && !ParameterHelper.CompareParameterValues(p, conduitPullResults.TotalBendAngle))
                        {
                            parameterManager.AddUpdateData(Element, p, conduitPullResults.TotalBendAngle);
                        }
                        foundTotalBend = true;
                    }
                    else if (guid == ParameterDefinitions.WirePullDefinition.TotalBendResultParameterGuid)
                    {
                        if (p.AsString() != conduitPullResults.TotalBendAngleResult && !ParameterHelper.CompareParameterValues(p, conduitPullResults.TotalBendAngleResult))
                        {
                            parameterManager.AddUpdateData(Element, p, conduitPullResults.TotalBendAngleResult);
                        }
                        foundTotalBendResult = true;
                    }

                    // Only process the shared parameters that we are interested in, so here we will check to
                    // see if we are through, no need to check the rest of the parameters.
                    if (foundTenstionStart && foundTenstionEnd && foundTenstionResult && foundSidewallPressure && foundSidewallPressureResult && foundTotalBend && foundTotalBendResult)
                        break;
                }
            }
        }

        /// <summary>
        /// Built once from the cached dictionary plus From and To, in the fixed order ID, Comments,
        /// From, To, Load, Line. Empty values are left out. For example, ID "C1" and Load "L2"
        /// alone give "ID=C1  Load=L2" after the trailing separator is trimmed.
        /// </summary>
        public string RunDescription
        {
            get
            {
                if (_RunDescriptionCached == true)
                    return _RunDescription;
                // Entries are separated by two spaces, and the final Trim removes the trailing
                // pair.
                _RunDescription = "";
                if (ParameterDict.ContainsKey("ID") && !string.IsNullOrEmpty((string)ParameterDict["ID"]))
                {
                    _RunDescription += "ID=" + (string)ParameterDict["ID"] + "  ";
                }
                if (ParameterDict.ContainsKey("Comments") && !string.IsNullOrEmpty((string)ParameterDict["Comments"]))
                {
                    _RunDescription += "Comments=" + (string)ParameterDict["Comments"] + "  ";
                }
                if (!string.IsNullOrEmpty(From))
                {
                    _RunDescription += "From=" + From + "  ";
                }
                if (!string.IsNullOrEmpty(To))
                {
                    _RunDescription += "To=" + To + "  ";
                }
                if (ParameterDict.ContainsKey("Load") && !string.IsNullOrEmpty((string)ParameterDict["Load"]))
                {
                    _RunDescription += "Load=" + (string)ParameterDict["Load"] + "  ";
                }
                if (ParameterDict.ContainsKey("Line") && !string.IsNullOrEmpty((string)ParameterDict["Line"]))
                {
                    _RunDescription += "Line=" + (string)ParameterDict["Line"] + "  ";
                }
                _RunDescription = _RunDescription.Trim();
                _RunDescriptionCached = true;
                return _RunDescription;
            }
        }

        /// <summary>
        /// Returns the first non-empty string found among the parameters listed in
        /// Setup.Instance.SelectedParametersFrom, in list order. It returns an empty string when
        /// none match or when Element is null.
        /// </summary>
        public string From
        {
            get
            {
                if (_FromCached == true)
                    return _From;
                _From = "";
                if (Element != null)
                {
                    // The list order sets priority: an earlier parameter with a value wins over
                    // later ones.
                    foreach (SetupParameter sp in Setup.Instance.SelectedParametersFrom)
                    {
                        Parameter param = ParameterHelper.LookupParameter(Element, sp.Name);
                        if (param != null && param.HasValue && !string.IsNullOrEmpty(param.AsString()) && !string.IsNullOrEmpty(param.AsString()))
                        {
                            _From = param.AsString();
                            break;
                        }
                    }
                }
                _FromCached = true;
                return _From;
            }
        }

        /// <summary>
        /// Works like From, but uses Setup.Instance.SelectedParametersTo.
        /// </summary>
        public string To
        {
            get
            {
                if (_ToCached == true)
                    return _To;
                _To = "";
                if (Element != null)
                {
                    foreach (SetupParameter sp in Setup.Instance.SelectedParametersTo)
                    {
                        Parameter param = ParameterHelper.LookupParameter(Element, sp.Name);
                        if (param != null && param.HasValue && !string.IsNullOrEmpty(param.AsString()) && !string.IsNullOrEmpty(param.AsString()))
                        {
                            _To = param.AsString();
                            break;
                        }
                    }
                }
                _ToCached = true;
                return _To;
            }
        }

        /// <summary>
        /// Any non-zero integer value marks the element as the pull start. A missing or valueless
        /// parameter gives false.
        /// </summary>
        public bool IsStart
        {
            get
            {
                if (_IsStartCached == true)
                    return _IsStart;
                _IsStart = false;
                Parameter param = ParameterHelper.LookupParameter(Element, ParameterDefinitions.WirePullDefinition.WirePullStartParameterName);
                if (param != null && param.HasValue)
                {
                    _IsStart = param.AsInteger() != 0;
                }
                _IsStartCached = true;
                return _IsStart;
            }
        }

        /// <summary>
        /// Parsed from the wire parameter's string on first access. With no parameter or value, an
        /// empty list is cached instead of null, so callers can always enumerate the result.
        /// </summary>
        public List<Calrerel.MepSystems.Model.IWire> Wires
        {
            get
            {
                if (_Wires != null)
                    return _Wires;
                Parameter param = ParameterHelper.LookupParameter(Element, ParameterDefinitions.WirePullDefinition.WireParameterName);
                if (param != null && param.HasValue)
                {
                    _Wires = Wire.GetWiresFromWireParameterValue(param.AsString());
                }
                else
                { 
                    _Wires = new List<Calrerel.MepSystems.Model.IWire>();
                }
                return _Wires;
            }
        }

        /// <summary>
        /// For each connected connector on this element, creates a Connection to every other
        /// element it touches that is present in connectables. Connections are appended to the
        /// list, not replaced. Elements that are neither Conduit nor a FamilyInstance with an
        /// MEPModel get no connector manager and no connections.
        /// </summary>
        public void UpdateConnections(Dictionary<string, ConnectableBase> connectables)
        {
            ConnectorManager connectorManager = null;
            if (Element is Conduit)
            {
                connectorManager = (Element as Conduit).ConnectorManager;
            }
            else if (Element is FamilyInstance)
            {
                if ((Element as FamilyInstance).MEPModel != null)
                {
                    connectorManager = (Element as FamilyInstance).MEPModel.ConnectorManager;
                }
            }
            if (connectorManager != null)
            {                
                foreach (Connector conn in connectorManager.Connectors)
                {
                    if (conn.IsConnected)
                    {
                        foreach (Connector refConn in conn.AllRefs)
                        {
                            string otherElementId = refConn.Owner.UniqueId;
                            // AllRefs can include connectors owned by this same element. Those are
                            // skipped so the element does not connect to itself.
                            if (otherElementId != Element.UniqueId)
                            {
                                if (connectables.ContainsKey(otherElementId))
                                {
                                    ConnectableBase otherConnector = connectables[otherElementId];
                                    if (otherConnector != null)
                                    {
                                        var newConn = new Calrerel.MepSystems.Model.Connection();
                                        newConn.Connectable1 = this;
                                        newConn.Connectable2 = otherConnector;
                                        // A Curve-type connector (the end of a conduit run) gives
                                        // a Point connection. Any other connector type gives
                                        // Branch.
                                        newConn.ConnectionType = conn.ConnectorType == ConnectorType.Curve ? Calrerel.MepSystems.Model.ConnectionType.Point : Calrerel.MepSystems.Model.ConnectionType.Branch;
                                        // The connection point is the midpoint of the two
                                        // connector origins. For example, origins (0,0,0) and
                                        // (0,0,0.02) give (0,0,0.01).
                                        newConn.Point = new Calrerel.MepSystems.Geometry.Point((conn.Origin.X + refConn.Origin.X) / 2, (conn.Origin.Y + refConn.Origin.Y) / 2.0, (conn.Origin.Z + refConn.Origin.Z) / 2.0);
                                        Connections.Add(newConn);

                                        // Reconciles with the neighbour's existing connection back
                                        // to this element. If either side is Point, both end up
                                        // Point. Only the first matching back-connection is
                                        // examined.
                                        foreach (Calrerel.MepSystems.Model.Connection c in otherConnector.Connections)
                                        {
                                            if (c.Connectable2 != null && c.Connectable2.UniqueId == this.UniqueId)
                                            {
                                                if (c.ConnectionType == Calrerel.MepSystems.Model.ConnectionType.Point)
                                                {
                                                    newConn.ConnectionType = Calrerel.MepSystems.Model.ConnectionType.Point;
                                                }
                                                else if (newConn.ConnectionType == Calrerel.MepSystems.Model.ConnectionType.Point)
                                                {
                                                    c.ConnectionType = Calrerel.MepSystems.Model.ConnectionType.Point;
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries four parameter names in order and uses the first one present. Without any of them,
        /// a FlexPipe's Diameter is used, and otherwise 0.
        /// </summary>
        public double NominalDiameter
        {
            get
            {
                if (_NominalDiameterCached == true)
                    return _NominalDiameter;
                Parameter param = ParameterHelper.LookupParameter(Element, "Nominal Diameter");
                if (param == null)
                    param = ParameterHelper.LookupParameter(Element, "Diameter(Trade Size)");
                if (param == null)
                    param = ParameterHelper.LookupParameter(Element, "Conduit Diameter_Trade Size");
                if (param == null)
                    param = ParameterHelper.LookupParameter(Element, "Nominal Diameter 1");

                if (param != null)
                {
                    // Revit stores lengths in feet, so multiplying by 12 gives inches. For
                    // example, 0.0625 ft becomes 0.75 in.
                    _NominalDiameter = param.AsDouble() * 12.0;
                }
                else
                {
                    FlexPipe flexPipe = Element as FlexPipe;
                    if (flexPipe != null)
                    {
                        _NominalDiameter = flexPipe.Diameter * 12.0;
                    }
                    else
                    {
                        _NominalDiameter = 0;
                    }
                }
                _NominalDiameterCached = true;
                return _NominalDiameter;
            }
        }

        /// <summary>
        /// Tries three parameter names in order and converts feet to inches. It gives 0 when none
        /// exist.
        /// </summary>
        public double DiameterOutside
        {
            get
            {
                if (_DiameterOutsideCached == true)
                    return _DiameterOutside;
                Parameter param = ParameterHelper.LookupParameter(Element, "Outside Diameter");
                if (param == null)
                    param = ParameterHelper.LookupParameter(Element, "Fitting Outside Diameter");
                if (param == null)
                    param = ParameterHelper.LookupParameter(Element, "Conduit_OD");
                if (param != null)
                {
                    _DiameterOutside = param.AsDouble() * 12.0;
                }
                else
                {
                    _DiameterOutside = 0;
                }
                _DiameterOutsideCached = true;
                return _DiameterOutside;
            }
        }

        /// <summary>
        /// Uses the element's own Inside Diameter when present. Otherwise it borrows the first
        /// positive inside diameter from a connected conduit, which asks that neighbour's property
        /// in turn. It stays 0 if there are no connections or no such neighbour.
        /// </summary>
        public double DiameterInside
        {
            get
            {
                if (_DiameterInsideCached == true)
                    return _DiameterInside;
                _DiameterInside = 0;
                Parameter param = ParameterHelper.LookupParameter(Element, "Inside Diameter");
                if (param != null)
                {
                    _DiameterInside = param.AsDouble() * 12.0;
                }
                else
                {
                    // Either end of a connection may be this element, so both Connectable2 and
                    // Connectable1 are checked for the other party.
                    foreach (Calrerel.MepSystems.Model.Connection c in Connections)
                    {
                        if (c.Connectable2.UniqueId != this.UniqueId && (c.Connectable2 as WireWorksConduitConnectable).Element is Conduit && (c.Connectable2 as WireWorksConduitConnectable).DiameterInside > 0)
                        {
                            _DiameterInside = (c.Connectable2 as WireWorksConduitConnectable).DiameterInside;
                            break;
                        }
                        else if (c.Connectable1.UniqueId != this.UniqueId && (c.Connectable1 as WireWorksConduitConnectable).Element is Conduit && (c.Connectable1 as WireWorksConduitConnectable).DiameterInside > 0)
                        {
                            _DiameterInside = (c.Connectable1 as WireWorksConduitConnectable).DiameterInside;
                            break;
                        }
                    }
                }
                _DiameterInsideCached = true;
                return _DiameterInside;
            }
        }

        /// <summary>
        /// In radians, and non-zero only for Conduit elements. For example, a rise of 3 over a
        /// Length of 6 gives asin(0.5), about 0.5236 rad.
        /// </summary>
        public double SlopeAngle
        {
            get
            {
                if (_SlopeAngleCached == true)
                    return _SlopeAngle;
                _SlopeAngle = 0;
                if (Element is Autodesk.Revit.DB.Electrical.Conduit)
                {
                    double diff = this.ConnectionEndPoint.Z - this.ConnectionStartPoint.Z;
                    // Rises within 0.00001 ft are treated as level and leave the angle at 0.
                    if (Math.Abs(diff) > 0.00001)
                    {
                        _SlopeAngle = Math.Asin(diff / Length);
                    }
                }
                _SlopeAngleCached = true;
                return _SlopeAngle;
            }
        }

        /// <summary>
        /// Looked up on the instance first. When the instance lacks the parameter, the conduit's
        /// ConduitType or the family instance's Symbol is checked. A value that is missing, empty
        /// or not above 0 falls back to Setup.Instance.CoefficientOfFrictionValue.
        /// </summary>
        public double CoefficientOfFriction
        {
            get
            {
                if (_CoefficientOfFrictionCached == true)
                    return _CoefficientOfFriction;
                Parameter param = ParameterHelper.LookupParameter(Element, ParameterDefinitions.WirePullDefinition.ConduitCoefficientOfFrictionParameterName);
                // The type is consulted only when the instance parameter is entirely absent. An
                // instance parameter that exists but holds 0 goes straight to the Setup default.
                if (param == null)
                {
                    if (Element is Autodesk.Revit.DB.Electrical.Conduit)
                    {
                        Autodesk.Revit.DB.Electrical.ConduitType ct = Element.Document.GetElement((Element as Autodesk.Revit.DB.Electrical.Conduit).GetTypeId()) as Autodesk.Revit.DB.Electrical.ConduitType;
                        if (ct != null)
                        {
                            param = ParameterHelper.LookupParameter(ct, ParameterDefinitions.WirePullDefinition.ConduitCoefficientOfFrictionParameterName);
                        }
                    }
                    else if (Element is FamilyInstance && (Element as FamilyInstance).Symbol != null)
                    {
                        param = ParameterHelper.LookupParameter((Element as FamilyInstance).Symbol, ParameterDefinitions.WirePullDefinition.ConduitCoefficientOfFrictionParameterName);
                    }
                }
                if (param != null && param.HasValue && param.AsDouble() > 0)
                {
                    _CoefficientOfFriction = param.AsDouble();
                }
                else
                {
                    _CoefficientOfFriction = Setup.Instance.CoefficientOfFrictionValue;
                }
                _CoefficientOfFrictionCached = true;
                return _CoefficientOfFriction;
            }
        }

        /// <summary>
        /// Checks the instance first and then, for conduits only, the ConduitType. Family instances
        /// get no type fallback here.
        /// </summary>
        public bool ExcludeFromNodeDetection
        {
            get
            {
                if (_ExcludeFromNodeDetectionCached == true)
                    return _ExcludeFromNodeDetection;
                Parameter param = ParameterHelper.LookupParameter(Element, "Exclude from Node Detection");

                if( param == null && Element is Autodesk.Revit.DB.Electrical.Conduit)
                {
                    Autodesk.Revit.DB.Electrical.ConduitType ct = Element.Document.GetElement((Element as Autodesk.Revit.DB.Electrical.Conduit).GetTypeId()) as Autodesk.Revit.DB.Electrical.ConduitType;
                    if (ct != null)
                    {
                        param = ParameterHelper.LookupParameter(ct, "Exclude from Node Detection");
                    }

                }

                if (param != null && param.HasValue)
                {
                    // Only an integer value of exactly 1 means true. Any other value, or no
                    // parameter, gives false.
                    _ExcludeFromNodeDetection = param.AsInteger() == 1? true : false;
                }
                else
                {
                    _ExcludeFromNodeDetection = false;
                }
                _ExcludeFromNodeDetectionCached = true;
                return _ExcludeFromNodeDetection;
            }
        }
    }
}
