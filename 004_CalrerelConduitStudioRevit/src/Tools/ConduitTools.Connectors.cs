using Autodesk.Revit.DB;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using System;
using System.Collections.Generic;

namespace Calrerel.ConduitStudio.Revit.Tools
{
	internal partial class ConduitTools
	{
		/// <summary>
		/// One entry per connector of a conduit or family instance: the connector, its origin and
		/// the other element joined there, or null when the connector is free. With connectedOnly,
		/// free connectors are left out. Elements without connectors give an empty list.
		/// </summary>
		internal static List<ConnectorInfo> GetConnectors(Document document, Element element, bool connectedOnly)
		{
			List<ConnectorInfo> list = new List<ConnectorInfo>();
			ConnectorManager connectorManager = null;
			if (element is MEPCurve)
			{
				connectorManager = (element as MEPCurve).ConnectorManager;
			}
			else if (element is FamilyInstance && (element as FamilyInstance).MEPModel != null)
			{
				connectorManager = (element as FamilyInstance).MEPModel.ConnectorManager;
			}
			if (connectorManager == null)
			{
				return list;
			}
			foreach (Connector connector in connectorManager.Connectors)
			{
				Element owner = null;
				foreach (Connector reference in connector.AllRefs)
				{
					if (reference.Owner != null && reference.Owner.Id != element.Id && reference.ConnectorType != ConnectorType.Logical)
					{
						owner = reference.Owner;
						break;
					}
				}
				if (connectedOnly && owner == null)
				{
					continue;
				}
				list.Add(new ConnectorInfo
				{
					con = connector,
					conXyz = connector.Origin,
					conOwner = owner
				});
			}
			return list;
		}

		/// <summary>
		/// A point on the element: a fitting's insertion point, the middle of a curve, otherwise
		/// the bounding-box centre.
		/// </summary>
		internal static void GetLocationPoint(out XYZ point, Element element)
		{
			if (element.Location is LocationPoint)
			{
				point = (element.Location as LocationPoint).Point;
			}
			else if (element.Location is LocationCurve)
			{
				point = (element.Location as LocationCurve).Curve.Evaluate(0.5, true);
			}
			else
			{
				point = GetCenter(element);
			}
		}

		/// <summary>
		/// The element's connector nearest to the point, or null when it has none.
		/// </summary>
		internal static Connector GetConnectorAt(Element element, XYZ point)
		{
			Connector connector = null;
			double distance = double.MaxValue;
			foreach (ConnectorInfo connectorInfo in GetConnectors(element.Document, element, false))
			{
				if (connectorInfo.conXyz.DistanceTo(point) < distance)
				{
					distance = connectorInfo.conXyz.DistanceTo(point);
					connector = connectorInfo.con;
				}
			}
			return connector;
		}

		/// <summary>
		/// Joins the two elements at their connectors nearest to the point, unless they are
		/// joined there already.
		/// </summary>
		internal static void ConnectAt(XYZ point, Element first, Element second)
		{
			Connector connector = GetConnectorAt(first, point);
			Connector connector2 = GetConnectorAt(second, point);
			if (connector != null && connector2 != null && !connector.IsConnectedTo(connector2))
			{
				connector.ConnectTo(connector2);
			}
		}

		/// <summary>
		/// Arc length of a bend fitting: bend radius times bend angle. 0 when either is missing.
		/// </summary>
		internal static double GetFittingArcLength(Element element)
		{
			double radius = 0.0;
			double angle = 0.0;
			Parameter parameter = GetParameter(element, null, BuiltInParameter.RBS_CONDUIT_BEND_RADIUS_PARAM);
			if (parameter != null)
			{
				radius = parameter.AsDouble();
			}
			parameter = GetParameter(element, UnicodeSymbols.BND_TOTAL, DefaultBuiltInParameter);
			if (parameter != null)
			{
				angle = parameter.AsDouble();
			}
			if (radius > 0.0 && angle > 0.0)
			{
				return radius * angle;
			}
			return 0.0;
		}
	}
}
