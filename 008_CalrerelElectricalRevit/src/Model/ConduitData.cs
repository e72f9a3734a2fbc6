/*
 * Records a snapshot of an element: its runtime type name, its model bounding-box corners and the
 * values of the parameters listed in Setup.Instance.AllCleanUpParameters. FindNearestConduitData
 * later matches a live element back to a snapshot by requiring the same type name and picking the
 * snapshot whose bounding-box midpoint is closest, provided it lies within a tolerance.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.Settings;
using Autodesk.Revit.UI.Selection;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using Autodesk.Revit.DB.Plumbing;
using Calrerel.Revit.Common;

namespace Calrerel.Electrical.Revit.Model
{
	class ConduitData
	{
		public List<ConduitParameter> Parameters { get; set; }

		public XYZ BoundsMin { get; private set; }
		public XYZ BoundsMax { get; private set; }

		public string TypeName { get; set; }
		

		public ConduitData(Element element)
		{
			TypeName = element.GetType().Name;

			// Passing null asks for the model bounding box rather than a view-specific one; when
			// it is null both bounds stay null and FindNearestConduitData skips this snapshot.
			var bounds = element.get_BoundingBox(null);

			if (bounds != null)
			{
				BoundsMin = bounds.Min;
				BoundsMax = bounds.Max;
			}

			Parameters = new List<ConduitParameter>();

			ReadParameters(element);
		}

		private void ReadParameters(Element element)
		{
			var elementParameters = Setup.Instance.AllCleanUpParameters;
			foreach (var parameter in elementParameters)
			{
				// An ID of 36 characters, the hyphenated GUID form, is matched against shared
				// parameters by GUID; any other ID is matched as the integer id of a non-shared
				// parameter.
				var isGuid = parameter.ID.Length == 36;

				var guid = Guid.Empty;

				if (isGuid)
					guid = new Guid(parameter.ID);

				foreach (Parameter param in element.Parameters)
				{
					if ((isGuid && param.IsShared && param.GUID == guid) || (!isGuid && !param.IsShared && param.Id.IntegerValue.ToString() == parameter.ID))
					{
						string parameterGuid = "";

						if (param.IsShared)
							parameterGuid = param.GUID.ToString();

						Parameters.Add(new ConduitParameter(param.Id.IntegerValue.ToString(), parameterGuid, param.Definition.Name, ParameterHelper.GetParameterValue(param)));
						// Only the first matching parameter is taken, so each configured entry
						// adds at most one ConduitParameter, in configured order.
						break;
					}
				}
			}
		}


		/// <summary>
		/// The tolerance is compared with a straight-line distance in Revit internal units (feet).
		/// Example: midpoints 0.1 and 0.3 away give 0.1, which is within 0.25, so that snapshot is
		/// returned; if the nearest is 0.3 away, the result is null.
		/// </summary>
		public static ConduitData FindNearestConduitData(List<ConduitData> conduitDataList, Element element, double tolerance = 0.25)
		{
			ConduitData conduitData = null;

			var bounds = element.get_BoundingBox(null);

			if (bounds == null)
				return conduitData;

			var midPoint = GetMidPoint(bounds.Min, bounds.Max);

			var typeName = element.GetType().Name;

			//Calculate the distance to each conduit data piece in the list;
			var distances = new List<KeyValuePair<int, double>>();

			for (var index = 0; index < conduitDataList.Count; index++)
			{
				var cd = conduitDataList[index];
				if (cd.TypeName == typeName && cd.BoundsMin != null && cd.BoundsMax != null)
				{
					var midPoint2 = GetMidPoint(cd.BoundsMin, cd.BoundsMax);

					var difference = midPoint - midPoint2;

					distances.Add(new KeyValuePair<int, double>(index, difference.GetLength()));
				}
			}

			if (distances.Count > 0)
			{
				// OrderBy is a stable sort, so on equal distances the earlier list entry wins.
				var key = distances.OrderBy(x => x.Value).First();


				if (key.Value <= tolerance)
				{
					conduitData = conduitDataList[key.Key];
				}
			}

			return conduitData;
		}

		private static XYZ GetMidPoint(XYZ a, XYZ b)
		{
			return new XYZ((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
		}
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
