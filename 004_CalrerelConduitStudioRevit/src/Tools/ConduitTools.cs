/*
 * Helpers for a Revit conduit add-in. They read parameter values from elements and their types
 * with fallbacks, walk conduit runs through their connectors, and compute bend lengths, angles and
 * offsets from the shared settings. They also convert between decimal values and feet-inch text,
 * filter WPF text box input, and read or write spreadsheet and CSV files. Most methods catch their
 * own exceptions, log them through LFTRibbon.Logger and return a default such as 0, -1, null or an
 * empty list. GetParameter feeds every typed getter, and GetConnectors supplies the connector data
 * used for run traversal, directions, planes and angles. Shared state lives in
 * LFTSettings.lftSettings (bend lengths, bend offsets, rounding step) and in LFTRibbon.cd, which
 * SetDisplayUnits fills once.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.ConduitStudio.Revit;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using ExcelDataReader;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using TextBox = System.Windows.Controls.TextBox;

namespace Calrerel.ConduitStudio.Revit.Tools
{
	internal partial class ConduitTools
	{
		/// <summary>
		/// Default for GetParameter's built-in argument. GetParameter reads the built-in parameter
		/// only when name is null, so every by-name lookup below ignores this value.
		/// </summary>
		private const BuiltInParameter DefaultBuiltInParameter = (BuiltInParameter)(-1010103);

		/// <summary>
		/// Looks up by name when name is non-null, otherwise reads the given built-in parameter. A
		/// null element gives null, and a name with no match gives null rather than throwing.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static Parameter GetParameter(Element element, string name = null, BuiltInParameter builtInParameter = DefaultBuiltInParameter)
		{
			if (element == null)
			{
				return null;
			}
			IList<Parameter> list = null;
			if (name != null)
			{
				list = element.GetParameters(name);
				if (list.Count == 0)
				{
					return null;
				}
				// When several parameters share the name, only the first one in the order
				// GetParameters returns is used.
				return list[0];
			}
			return element.get_Parameter(builtInParameter);
		}

		/// <summary>
		/// Returns the first non-empty text found in four sources, in this order: the instance's
		/// AsString, the instance's AsValueString, the type's AsString and the type's
		/// AsValueString. Each later source is tried only while the text is still null or empty.
		/// </summary>
		internal string GetParameterString(Element element, ElementType elementType, string name)
		{
			string text = string.Empty;
			try
			{
				// A missing parameter makes GetParameter return null, so the call below throws;
				// the empty catch turns that into a fall-through to the next source.
				try
				{
					text = GetParameter(element, name, DefaultBuiltInParameter).AsString();
				}
				catch
				{
				}
				if (text == null || text.Length == 0)
				{
					try
					{
						text = GetParameter(element, name, DefaultBuiltInParameter).AsValueString();
					}
					catch
					{
					}
				}
				if (text == null || text.Length == 0)
				{
					try
					{
						text = GetParameter(elementType, name, DefaultBuiltInParameter).AsString();
					}
					catch
					{
					}
				}
				if (text == null || text.Length == 0)
				{
					try
					{
						text = GetParameter(elementType, name, DefaultBuiltInParameter).AsValueString();
					}
					catch
					{
					}
				}
				// Only null is replaced; an empty string from every source is returned as is.
				if (text == null)
				{
					text = UnicodeSymbols.NULLVALUE;
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_GETTING + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return text;
		}

		/// <summary>
		/// Tries the instance's AsDouble, then the type's AsDouble, then the type's AsInteger. A
		/// result of 0 counts as "not found", so a parameter that truly holds zero still falls
		/// through to the next source.
		/// </summary>
		internal double GetParameterDouble(Element element, ElementType elementType, string name, string units)
		{
			double num = 0.0;
			try
			{
				try
				{
					num = GetParameter(element, name, DefaultBuiltInParameter).AsDouble();
				}
				catch
				{
				}
				if (num == 0.0)
				{
					try
					{
						num = GetParameter(elementType, name, DefaultBuiltInParameter).AsDouble();
					}
					catch
					{
					}
				}
				if (num == 0.0)
				{
					try
					{
						num = GetParameter(elementType, name, DefaultBuiltInParameter).AsInteger();
					}
					catch
					{
					}
				}
				if (units == UnicodeSymbols.GT_FEET && num > 0.0)
				{
					num *= 1.0;
				}
				// For inches the stored value is multiplied by 12, so 2.5 becomes 30. Zero and
				// negative values are never scaled.
				if (units == UnicodeSymbols.GT_INCHES && num > 0.0)
				{
					num *= 12.0;
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_GETTING_NUMBER + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return num;
		}

		/// <summary>
		/// Builds display text from the first non-empty form of the parameter, in this order:
		/// AsString, AsValueString, then a non-zero AsDouble, then a non-zero AsInteger. If all are
		/// empty it falls back to a CLR property of the element with the same name. isEditable
		/// starts true and is cleared for read-only parameters and for every reflected value.
		/// </summary>
		internal static string GetParameterValue(Element element, string name, out bool isEditable)
		{
			string text = string.Empty;
			isEditable = true;
			try
			{
				Parameter parameter = GetParameter(element, name, DefaultBuiltInParameter);
				if (parameter != null && parameter.HasValue)
				{
					if (!string.IsNullOrEmpty(parameter.AsString()) && string.IsNullOrEmpty(text))
					{
						text = parameter.AsString();
					}
					if (!string.IsNullOrEmpty(parameter.AsValueString()) && string.IsNullOrEmpty(text))
					{
						text = parameter.AsValueString();
					}
					// Zero numbers are skipped, so an unset numeric parameter yields no text
					// instead of "0". Doubles use the current culture's ToString.
					if (!string.IsNullOrEmpty(parameter.AsDouble().ToString()) && parameter.AsDouble() != 0.0 && string.IsNullOrEmpty(text))
					{
						text = parameter.AsDouble().ToString();
					}
					if (!string.IsNullOrEmpty(parameter.AsInteger().ToString()) && parameter.AsInteger() != 0 && string.IsNullOrEmpty(text))
					{
						text = parameter.AsInteger().ToString();
					}
					if (parameter.IsReadOnly)
					{
						isEditable = false;
					}
				}
				if (string.IsNullOrEmpty(text))
				{
					// Reflection covers names that match .NET properties of the element's runtime
					// type. An ambiguous property name throws AmbiguousMatchException, which the
					// catch below logs.
					PropertyInfo property = element.GetType().GetProperty(name);
					object obj = null;
					if (property != null)
					{
						obj = property.GetValue(element, null);
					}
					if (obj != null)
					{
						text = obj.ToString();
						isEditable = false;
					}
				}
				if (text == null)
				{
					text = UnicodeSymbols.NULLVALUE;
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_GETTING_VALUE + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return text;
		}

		/// <summary>
		/// Walks the document's parameter bindings and compares each definition name by exact,
		/// case-sensitive equality. Returns true on the first match; returns false when nothing
		/// matches or the iteration fails.
		/// </summary>
		internal static bool IsParameterBound(Document document, string name)
		{
			try
			{
				DefinitionBindingMapIterator definitionBindingMapIterator = document.ParameterBindings.ForwardIterator();
				definitionBindingMapIterator.Reset();
				while (definitionBindingMapIterator.MoveNext())
				{
					if (definitionBindingMapIterator.Key.Name == name)
					{
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return false;
		}

		internal static bool ParameterExists(Document document, string name)
		{
			try
			{
				DefinitionBindingMapIterator definitionBindingMapIterator = document.ParameterBindings.ForwardIterator();
				definitionBindingMapIterator.Reset();
				while (definitionBindingMapIterator.MoveNext())
				{
					if (definitionBindingMapIterator.Key.Name == name)
					{
						return true;
					}
				}
				// When no binding matches, the first conduit instance in the document is checked
				// for a parameter or a CLR property of that name. A document with no conduits
				// therefore returns false here.
				Element element = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Conduit).WhereElementIsNotElementType().FirstOrDefault<Element>();
				if (element != null)
				{
					if (GetParameter(element, name, DefaultBuiltInParameter) != null)
					{
						return true;
					}
					if (element.GetType().GetProperty(name) != null)
					{
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return false;
		}

		/// <summary>
		/// Runs only while LFTRibbon.cd is null or empty, so the first document seen fixes the unit
		/// choice until cd is cleared.
		/// </summary>
		public static void SetDisplayUnits(Document document)
		{
			if (string.IsNullOrEmpty(LFTRibbon.cd))
			{
				try
				{
					DisplayUnit displayUnitSystem = document.DisplayUnitSystem;
					// The enum name of the display unit system is matched against two substrings;
					// any other system falls back to the inches setting.
					if (displayUnitSystem.ToString().Contains(UnicodeSymbols.DUFFIX2) || displayUnitSystem.ToString().Contains(UnicodeSymbols.DUFIXE))
					{
						LFTRibbon.cd = UnicodeSymbols.UNIT_FEET;
					}
					else
					{
						LFTRibbon.cd = UnicodeSymbols.UNIT_INCHES;
					}
				}
				catch (Exception ex)
				{
					LFTRibbon.Logger.Error(ex, UnicodeSymbols.UNCORRUPT + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
				}
			}
		}

		/// <summary>
		/// Scans every BuiltInCategory value on each call and returns the first whose document
		/// category name equals categoryName exactly. Values the Categories indexer rejects are
		/// skipped, and INVALID is returned when nothing matches.
		/// </summary>
		public BuiltInCategory GetBuiltInCategory(Document document, string categoryName)
		{
			BuiltInCategory builtInCategory = BuiltInCategory.INVALID;
			try
			{
				Array values = Enum.GetValues(typeof(BuiltInCategory));
				Categories categories = document.Settings.Categories;
				foreach (object obj in values)
				{
					BuiltInCategory builtInCategory2 = (BuiltInCategory)obj;
					Category category = null;
					try
					{
						category = categories[builtInCategory2];
					}
					catch
					{
					}
					if (category != null && category.Name == categoryName)
					{
						builtInCategory = builtInCategory2;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_GETTING_CATEGORY + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return builtInCategory;
		}

		/// <summary>
		/// Reads the part-type parameter of the instance's family as an integer.
		/// Non-family-instance elements, and any failure, give 0.
		/// </summary>
		internal static int GetPartType(Element element)
		{
			FamilyInstance familyInstance = element as FamilyInstance;
			int result = 0;
			try
			{
				if (familyInstance != null)
				{
					result = familyInstance.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE).AsInteger();
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_GETTING_FAMILY_TYPE + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return result;
		}

		/// <summary>
		/// Adds the arc length of the bend to twice the value of each configured bend-length
		/// parameter the element has. The arc term is used only when both radius and angle are
		/// positive.
		/// </summary>
		internal static double GetBendLength(Element element)
		{
			double num = 0.0;
			double num2 = 0.0;
			double num3 = 0.0;
			try
			{
				Parameter parameter = GetParameter(element, null, BuiltInParameter.RBS_CONDUIT_BEND_RADIUS_PARAM);
				if (parameter != null)
				{
					num2 = parameter.AsDouble();
				}
				parameter = GetParameter(element, UnicodeSymbols.BND_TOTAL, DefaultBuiltInParameter);
				if (parameter != null)
				{
					num3 = parameter.AsDouble();
				}
				if (num2 > 0.0 && num3 > 0.0)
				{
					// The angle is converted from radians to degrees, then turned into the arc
					// fraction of a full circle. Example: radius 1.5 and angle π/2 give 90°, so
					// 0.25 × 2π × 1.5 ≈ 2.356.
					num3 *= 57.29577951308232;
					double num4 = 6.283185307179586 * num2;
					double num5 = num3 / 360.0;
					num += num5 * num4;
				}
				foreach (BendLength bendLength in LFTSettings.lftSettings.bendLengths)
				{
					parameter = GetParameter(element, bendLength.bendLength, DefaultBuiltInParameter);
					if (parameter != null)
					{
						// Each matching parameter adds twice its value; a value of 0.5 adds 1.0.
						num += parameter.AsDouble() * 2.0;
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_GETTING_LENGTH + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return num;
		}

		/// <summary>
		/// Every configured name is checked, and a later match overwrites an earlier one. The
		/// result is the value of the last configured name present on the element, or 0 if there is
		/// none.
		/// </summary>
		internal static double GetBendLengthParameter(Element element)
		{
			double result = 0.0;
			try
			{
				foreach (BendLength bendLength in LFTSettings.lftSettings.bendLengths)
				{
					Parameter parameter = GetParameter(element, bendLength.bendLength, DefaultBuiltInParameter);
					if (parameter != null)
					{
						result = parameter.AsDouble();
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_GETTING_BEND_LENGTH + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return result;
		}

		internal static List<ElementId> GetRunElements(Document document, FilteredElementCollector collector, ConduitRun run, bool includeFittings)
		{
			List<ElementId> list = new List<ElementId>();
			if (run == null)
			{
				return list;
			}
			try
			{
				List<BuiltInCategory> list2 = new List<BuiltInCategory>
				{
					BuiltInCategory.OST_Conduit
				};
				// Without a caller-supplied collector, all conduit-category elements of the
				// document are collected.
				if (collector == null)
				{
					collector = new FilteredElementCollector(document).WherePasses(new ElementMulticategoryFilter(list2));
				}
				IEnumerable<Element> enumerable = from element in collector
				where element is Conduit
				select element;
				List<Conduit> list3;
				if (enumerable == null)
				{
					list3 = null;
				}
				else
				{
					IEnumerable<Conduit> enumerable2 = from element in enumerable
					select element as Conduit;
					if (enumerable2 == null)
					{
						list3 = null;
					}
					else
					{
						list3 = enumerable2.ToList<Conduit>();
					}
				}
				List<Conduit> conduits = list3;
				// The element collection is reduced to Conduit objects and handed to the list
				// overload, which does the run matching.
				list = GetRunElements(document, conduits, run, includeFittings);
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_RUN + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return list;
		}

		/// <summary>
		/// Returns the run's own id first, then each conduit whose RunId equals the run's id,
		/// without duplicates. When includeFittings is set, it also adds the connected owners whose
		/// part type is 5. A null run, or a non-null empty conduit list, returns an empty list.
		/// </summary>
		internal static List<ElementId> GetRunElements(Document document, List<Conduit> conduits, ConduitRun run, bool includeFittings)
		{
			List<ElementId> list = new List<ElementId>();
			if (run == null || (conduits != null && !conduits.Any<Conduit>()))
			{
				return list;
			}
			try
			{
				// The run id is added before the loop. If conduits is null, the query below throws
				// and the caught result is a list holding only this id.
				list.Add(run.Id);
				foreach (Conduit conduit in (from item in conduits
				where item.RunId == run.Id
				select item).ToList<Conduit>())
				{
					if (conduit != null && conduit.RunId == run.Id)
					{
						// Contains is a linear search, so the cost grows with the square of the
						// run size.
						if (!list.Contains(conduit.Id))
						{
							list.Add(conduit.Id);
						}
						if (includeFittings)
						{
							foreach (ConnectorInfo connectorInfo in GetConnectors(document, conduit, false))
							{
								if (connectorInfo.conOwner != null && GetPartType(connectorInfo.conOwner) == 5 && !list.Contains(connectorInfo.conOwner.Id))
								{
									list.Add(connectorInfo.conOwner.Id);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_RUN + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return list;
		}

		/// <summary>
		/// Looks two connector hops away from the element: first to the owners it connects to, then
		/// to their own connected owners, skipping the element itself. Returns the RunId of the
		/// first conduit found that belongs to a different run, or -1 when none is found or the
		/// element is null.
		/// </summary>
		internal static int GetAdjacentRunId(Document document, Element element, int runId)
		{
			if (element == null)
			{
				return -1;
			}
			try
			{
				foreach (ConnectorInfo connectorInfo in GetConnectors(document, element, false))
				{
					if (connectorInfo.conOwner != null)
					{
						foreach (ConnectorInfo connectorInfo2 in from item in GetConnectors(document, connectorInfo.conOwner, false)
						where item.conOwner != null && item.conOwner.Id != element.Id
						select item)
						{
							if (connectorInfo2.conOwner != null && connectorInfo2.conOwner is Conduit && (connectorInfo2.conOwner as Conduit).RunId.IntegerValue != runId)
							{
								return (connectorInfo2.conOwner as Conduit).RunId.IntegerValue;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_ADJACENT_RUN + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return -1;
		}

		/// <summary>
		/// Finds the conduits at the open ends of a run and orders them. A conduit counts as an end
		/// when one of its connectors is unconnected or leads to an owner outside elementIds. Each
		/// end conduit is recorded once, together with the position of its first qualifying
		/// connector.
		/// </summary>
		internal static List<Element> GetRunEnds(Document document, List<ElementId> elementIds)
		{
			List<Element> list = new List<Element>();
			List<XYZ> list2 = new List<XYZ>();
			List<Element> list3 = new List<Element>();
			try
			{
				foreach (ElementId elementId in elementIds)
				{
					Element element = document.GetElement(elementId);
					if (element is Conduit)
					{
						foreach (ConnectorInfo connectorInfo in GetConnectors(document, element, false))
						{
							if (!connectorInfo.con.IsConnected)
							{
								list.Add(element);
								list2.Add(connectorInfo.conXyz);
								break;
							}
							if (!elementIds.Contains(connectorInfo.conOwner.Id))
							{
								list.Add(element);
								list2.Add(connectorInfo.conXyz);
								break;
							}
						}
					}
				}
				// End conduits are sorted by integer id so the result does not depend on the order
				// of elementIds.
				foreach (Element element2 in list.OrderBy((Element item) => item.Id.IntegerValue).ToList<Element>())
				{
					list3.Add(element2);
				}
				// The first conduit's curve start point is compared with the recorded end points.
				// If it matches none of them, the list is reversed. An empty input makes this
				// index throw; the error is logged and an empty list is returned.
				XYZ endPoint = JtElementExtensionMethods.GetCurve(list3[0] as Conduit).GetEndPoint(0);
				bool flag = true;
				foreach (XYZ xyz in list2)
				{
					if (xyz.IsAlmostEqualTo(endPoint))
					{
						flag = false;
					}
				}
				if (flag)
				{
					list3.Reverse();
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_ORDERING + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return list3;
		}

		/// <summary>
		/// Floors the length to a multiple of the rounding step. With step 0.5, 7.8 becomes 7.5 and
		/// -1.2 becomes -1.5. A step of 0 or less, or exact set, returns the length unchanged.
		/// </summary>
		internal static double RoundLength(double length, bool exact)
		{
			if (LFTSettings.lftSettings.roundLengths > 0.0 && !exact)
			{
				return Math.Floor(length / LFTSettings.lftSettings.roundLengths) * LFTSettings.lftSettings.roundLengths;
			}
			return length;
		}

		/// <summary>
		/// Parses feet as an integer and inches as a double, using the current culture. Input that
		/// fails to parse counts as 0, so "3.5" feet becomes 0. Whole 12-inch groups then move into
		/// feet.
		/// </summary>
		internal static void NormalizeFeetInches(string feet, string inches, out string normalizedFeet, out string normalizedInches)
		{
			int num = 0;
			try
			{
				num = Convert.ToInt32(feet);
			}
			catch
			{
			}
			double num2 = 0.0;
			try
			{
				num2 = Convert.ToDouble(inches);
			}
			catch
			{
			}
			// Example: feet "3" and inches "27.5" give floor(2.29) = 2, so the result is feet 5
			// and inches 3.5. Inches of -6 give floor(-0.5) = -1, so feet drop by one and inches
			// become 6.
			int num3 = (int)Math.Floor(Convert.ToDecimal(num2 / 12.0));
			num += num3;
			num2 -= num3 * 12;
			normalizedFeet = num.ToString();
			normalizedInches = Math.Round(num2, 4).ToString();
		}

		/// <summary>
		/// Rewrites free-form length text into feet, GT_SINGLE_QUOTE, inches, GT_DOUBLE_QUOTE, with
		/// inches kept below 12 by NormalizeFeetInches. Three checks run in sequence on the current
		/// value and look at the ' and " characters it contains. Trim runs before the try, so a
		/// null value throws to the caller.
		/// </summary>
		internal static string FormatFeetInches(string value)
		{
			string text = UnicodeSymbols.ZERO;
			string text2 = UnicodeSymbols.ZERO;
			value = value.Trim();
			try
			{
				if ((value.IndexOf('\'') >= 0 && value.IndexOf('"') >= 0) || (value.IndexOf('\'') >= 0 && value.IndexOf('"') == -1))
				{
					// An apostrophe before a double quote means feet come before the apostrophe
					// and inches after it. Example: feet 5 and inches 14 normalize to 6 and 2.
					if (value.IndexOf('\'') < value.IndexOf('"'))
					{
						text = value.Substring(0, value.IndexOf('\''));
						text2 = value.Substring(value.IndexOf('\'') + 1, value.Length - value.IndexOf('\'') - 1);
						text2 = text2.Replace(UnicodeSymbols.GT_DOUBLE_QUOTE, UnicodeSymbols.NULLVALUE);
						if (text.Length == 0)
						{
							text = UnicodeSymbols.ZERO;
						}
						if (text2.Length == 0)
						{
							text2 = UnicodeSymbols.ZERO;
						}
						NormalizeFeetInches(text, text2, out text, out text2);
						value = text + UnicodeSymbols.GT_SINGLE_QUOTE + text2 + UnicodeSymbols.GT_DOUBLE_QUOTE;
					}
					else
					{
						// The apostrophe comes after any double quote, or there is no double quote
						// at all. The text is split at the first space if one exists past the
						// start; otherwise it is split at the apostrophe.
						if (value.IndexOf(UnicodeSymbols.GT_SPACE) > 0)
						{
							text = value.Substring(0, value.IndexOf(' '));
							text = text.Replace(UnicodeSymbols.GT_APOSTROPHE, UnicodeSymbols.NULLVALUE);
							text2 = value.Substring(value.IndexOf(' ') + 1, value.Length - value.IndexOf(' ') - 1);
							text2 = text2.Replace(UnicodeSymbols.GT_DOUBLE_QUOTE, UnicodeSymbols.NULLVALUE);
						}
						else if (value.IndexOf(UnicodeSymbols.GT_DOUBLE_QUOTE) > 0)
						{
							text = UnicodeSymbols.ZERO;
							text2 = value.Replace(UnicodeSymbols.GT_APOSTROPHE, UnicodeSymbols.NULLVALUE).Replace(UnicodeSymbols.GT_DOUBLE_QUOTE, UnicodeSymbols.NULLVALUE).Trim();
						}
						else
						{
							text = value.Substring(0, value.IndexOf('\''));
							text = text.Replace(UnicodeSymbols.GT_APOSTROPHE, UnicodeSymbols.NULLVALUE);
							text2 = value.Substring(value.IndexOf('\'') + 1, value.Length - value.IndexOf('\'') - 1);
							text2 = text2.Replace(UnicodeSymbols.GT_DOUBLE_QUOTE, UnicodeSymbols.NULLVALUE);
						}
						NormalizeFeetInches(text, text2, out text, out text2);
						value = text + UnicodeSymbols.GT_SINGLE_QUOTE + text2 + UnicodeSymbols.GT_DOUBLE_QUOTE;
					}
				}
				// No apostrophe, but a double quote: the first space-separated token is feet and
				// the rest is inches; without a space the whole value is inches. For example, 30
				// inches normalize to 2 feet 6 inches.
				if (value.IndexOf('\'') == -1 && value.IndexOf('"') >= 0)
				{
					if (value.IndexOf(UnicodeSymbols.GT_SPACE) > 0)
					{
						text = value.Substring(0, value.IndexOf(' '));
						text2 = value.Substring(value.IndexOf(' ') + 1, value.Length - value.IndexOf(' ') - 1);
						text2 = text2.Replace(UnicodeSymbols.GT_DOUBLE_QUOTE, UnicodeSymbols.NULLVALUE);
					}
					else
					{
						text = UnicodeSymbols.ZERO;
						text2 = value.Replace(UnicodeSymbols.GT_APOSTROPHE, UnicodeSymbols.NULLVALUE).Replace(UnicodeSymbols.GT_DOUBLE_QUOTE, UnicodeSymbols.NULLVALUE).Trim();
					}
					NormalizeFeetInches(text, text2, out text, out text2);
					value = text + UnicodeSymbols.GT_SINGLE_QUOTE + text2 + UnicodeSymbols.GT_DOUBLE_QUOTE;
				}
				if (value.IndexOf('\'') == -1 && value.IndexOf('"') == -1)
				{
					// No unit marks but a space: the two halves are read as feet and inches.
					if (value.IndexOf(' ') >= 0)
					{
						text = value.Substring(0, value.IndexOf(' '));
						text2 = value.Substring(value.IndexOf(' ') + 1, value.Length - value.IndexOf(' ') - 1);
						if (text.Length == 0)
						{
							text = UnicodeSymbols.ZERO;
						}
						if (text2.Length == 0)
						{
							text2 = UnicodeSymbols.ZERO;
						}
						NormalizeFeetInches(text, text2, out text, out text2);
						value = text + UnicodeSymbols.GT_SINGLE_QUOTE + text2 + UnicodeSymbols.GT_DOUBLE_QUOTE;
					}
					else if (value.IndexOf('.') >= 0)
					{
						// A decimal-feet value: the fraction including the dot is multiplied by
						// 12, so 5.25 becomes 5 feet 3 inches.
						text = value.Substring(0, value.IndexOf('.'));
						text2 = value.Substring(value.IndexOf('.'), value.Length - value.IndexOf('.'));
						if (text.Length == 0)
						{
							text = UnicodeSymbols.ZERO;
						}
						if (text2.Length == 0)
						{
							text2 = UnicodeSymbols.ZERO;
						}
						NormalizeFeetInches(text, (Convert.ToDouble(text2) * 12.0).ToString(), out text, out text2);
						// Inches that round to 12 at three decimals are carried into feet.
						// Example: 2.99999 gives 11.9999 inches, which rounds to 12.000, so the
						// result is 3 feet 0 inches.
						if (Math.Round(Convert.ToDouble(text2), 3) == 12.0)
						{
							text = (Convert.ToInt32(text) + 1).ToString();
							text2 = UnicodeSymbols.ZERO;
						}
						value = text + UnicodeSymbols.GT_SINGLE_QUOTE + text2 + UnicodeSymbols.GT_DOUBLE_QUOTE;
					}
					else
					{
						if (value.Length == 0)
						{
							value = UnicodeSymbols.ZERO;
						}
						// A bare number is treated as feet. Spaces are removed and the feet suffix
						// is appended; an empty value becomes ZERO with the suffix.
						value = value.Replace(UnicodeSymbols.GT_SPACE, UnicodeSymbols.NULLVALUE) + UnicodeSymbols.FEET_SUFFIX;
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_CONVERSION + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return value;
		}

		/// <summary>
		/// Turns a decimal inch value into feet-inch text. Substring runs before the try, so an
		/// empty value throws to the caller. A leading NEGATIVE sign is removed here and put back
		/// in front of the result.
		/// </summary>
		internal static string ConvertToFeetInches(string value, decimal precision)
		{
			bool flag = false;
			if (value.Substring(0, 1) == UnicodeSymbols.NEGATIVE)
			{
				flag = true;
			}
			string text = UnicodeSymbols.NULLVALUE;
			if (flag)
			{
				text = UnicodeSymbols.NEGATIVE;
				value = value.Substring(1, value.Length - 1);
			}
			// A fixed NumberFormatInfo is used so most parsing below does not depend on the user's
			// culture.
			NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
			numberFormatInfo.NumberDecimalSeparator = UnicodeSymbols.END_OF_MESSAGE;
			numberFormatInfo.NumberGroupSeparator = UnicodeSymbols.GT_COMMA;
			numberFormatInfo.NumberGroupSizes = new int[]
			{
				3
			};
			string text2 = string.Empty;
			string text3 = string.Empty;
			string text4 = string.Empty;
			string text5 = string.Empty;
			try
			{
				text2 = FractionConverter.Convert(Convert.ToDecimal(value, numberFormatInfo), false, precision);
				// Values below 1 have no feet part, so the converter output is returned directly
				// with a double-quote mark.
				if (Convert.ToDouble(value, numberFormatInfo) < 1.0)
				{
					return text + text2 + UnicodeSymbols.GT_DOUBLE_QUOTE;
				}
				// The converter output is split at the first GT_SPACE into a whole part and a
				// remainder; the remainder is appended after the inches.
				if (text2.IndexOf(UnicodeSymbols.GT_SPACE) >= 0)
				{
					text3 = text2.Substring(0, text2.IndexOf(UnicodeSymbols.GT_SPACE));
				}
				else
				{
					text3 = text2;
				}
				if (text2.IndexOf(UnicodeSymbols.GT_SPACE) >= 0)
				{
					text4 = text2.Substring(text2.IndexOf(UnicodeSymbols.GT_SPACE) + 1, text2.Length - (text2.IndexOf(UnicodeSymbols.GT_SPACE) + 1));
				}
				// Feet are the whole part divided by 12, cut at the decimal separator. Example:
				// whole part 30 gives 2.5, so feet are 2.
				if ((Convert.ToDouble(text3) / 12.0).ToString(numberFormatInfo).IndexOf(UnicodeSymbols.END_OF_MESSAGE) >= 0)
				{
					text5 = (Convert.ToDouble(text3, numberFormatInfo) / 12.0).ToString(numberFormatInfo).Substring(0, (Convert.ToDouble(text3, numberFormatInfo) / 12.0).ToString(numberFormatInfo).IndexOf(UnicodeSymbols.END_OF_MESSAGE));
				}
				else
				{
					text5 = (Convert.ToDouble(text3, numberFormatInfo) / 12.0).ToString(numberFormatInfo);
				}
				if (text4.Length > 0)
				{
					text4 = UnicodeSymbols.GT_SPACE + text4;
				}
				// Inches left over after feet are removed. With the example above, 30 − 2 × 12 =
				// 6.
				text3 = (Convert.ToInt32(text3) - Convert.ToInt32(text5) * 12).ToString(numberFormatInfo);
				// Zero feet drop the feet part, and zero feet with zero inches leave only the
				// remainder. Otherwise the result has feet, inches and remainder.
				if (text5 == UnicodeSymbols.ZERO && text3 == UnicodeSymbols.ZERO)
				{
					text2 = text4 + UnicodeSymbols.GT_DOUBLE_QUOTE;
				}
				else if (text5 == UnicodeSymbols.ZERO && text3 != UnicodeSymbols.ZERO)
				{
					text2 = text3 + text4 + UnicodeSymbols.GT_DOUBLE_QUOTE;
				}
				else
				{
					text2 = text5 + UnicodeSymbols.GT_SINGLE_QUOTE + text3 + text4 + UnicodeSymbols.GT_DOUBLE_QUOTE;
				}
			}
			catch (Exception ex)
			{
				// After a failure the method returns the sign prefix followed by NULLVALUE.
				text2 = UnicodeSymbols.NULLVALUE;
				text3 = UnicodeSymbols.NULLVALUE;
				text4 = UnicodeSymbols.NULLVALUE;
				text5 = UnicodeSymbols.NULLVALUE;
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_FRACTION + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return text + text2;
		}

		/// <summary>
		/// Returns the Z axis of the connector found at point, using Revit's IsAlmostEqualTo
		/// tolerance. If several connectors match, the last one wins. Returns null when none match.
		/// </summary>
		internal static XYZ GetConnectorDirection(Document document, Element element, XYZ point)
		{
			XYZ xyz = null;
			try
			{
				foreach (ConnectorInfo connectorInfo in GetConnectors(document, element, false))
				{
					if (connectorInfo.conXyz.IsAlmostEqualTo(point))
					{
						xyz = connectorInfo.con.CoordinateSystem.BasisZ;
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_DIRECTION + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return xyz;
		}

		/// <summary>
		/// Builds a plane through the connector at point, another connector, and the center of the
		/// element's bounding box. Setting reversed swaps the first two points, which flips the
		/// normal. If a point is missing, or the three points do not define a plane, the error is
		/// logged and null is returned.
		/// </summary>
		internal static Plane GetPlane(Document document, Element element, XYZ point, bool reversed)
		{
			XYZ xyz = null;
			XYZ xyz2 = null;
			XYZ xyz3 = null;
			Plane plane = null;
			try
			{
				foreach (ConnectorInfo connectorInfo in GetConnectors(document, element, false))
				{
					if (connectorInfo.conXyz.IsAlmostEqualTo(point))
					{
						xyz = connectorInfo.conXyz;
					}
					else
					{
						// With more than two connectors, the last one that is not at point is
						// used.
						xyz2 = connectorInfo.conXyz;
					}
				}
				xyz3 = GetCenter(element);
				if (!reversed)
				{
					plane = Plane.CreateByThreePoints(xyz, xyz2, xyz3);
				}
				else
				{
					plane = Plane.CreateByThreePoints(xyz2, xyz, xyz3);
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_PLANE + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return plane;
		}

		/// <summary>
		/// Only text containing an apostrophe is parsed; any other text converts the two ZERO
		/// defaults. Example: when the split gives feet 5 and inches 18, normalization makes them 6
		/// and 0, so the result is 6.0 feet.
		/// </summary>
		internal static double ParseFeetInches(string value)
		{
			string text = UnicodeSymbols.ZERO;
			string text2 = UnicodeSymbols.ZERO;
			if ((value.IndexOf('\'') >= 0 && value.IndexOf('"') >= 0) || (value.IndexOf('\'') >= 0 && value.IndexOf('"') == -1))
			{
				text = value.Substring(0, value.IndexOf('\''));
				text2 = value.Substring(value.IndexOf('\'') + 1, value.Length - value.IndexOf('\'') - 1);
				text2 = text2.Replace(UnicodeSymbols.GT_DOUBLE_QUOTE, UnicodeSymbols.NULLVALUE);
				if (text.Length == 0)
				{
					text = UnicodeSymbols.ZERO;
				}
				if (text2.Length == 0)
				{
					text2 = UnicodeSymbols.ZERO;
				}
				NormalizeFeetInches(text, text2, out text, out text2);
			}
			return Convert.ToDouble(text) + Convert.ToDouble(text2) / 12.0;
		}

		/// <summary>
		/// Returns the bend offset of the last connected owner that is a conduit, or 0 when there
		/// is none.
		/// </summary>
		internal static double GetAdjacentBendOffset(Document document, Element element)
		{
			double num = 0.0;
			foreach (ConnectorInfo connectorInfo in GetConnectors(document, element, false))
			{
				if (connectorInfo.conOwner is Conduit)
				{
					num = GetBendOffset(document, connectorInfo.conOwner);
				}
			}
			return num;
		}

		/// <summary>
		/// Returns the offset of the first settings entry whose family type equals the conduit's
		/// name and whose size matches the diameter to three decimals. For example, 0.0833 and
		/// 0.08333 both round to 0.083. Returns 0 when nothing matches or the element is not a
		/// conduit.
		/// </summary>
		internal static double GetBendOffset(Document document, Element element)
		{
			double result = 0.0;
			try
			{
				if (element is Conduit)
				{
					string typeName = GetConduitTypeName(document, element);
					double size = GetConduitSize(document, element);
					foreach (BendOffset bendOffset in from item in LFTSettings.lftSettings.bendOffsets
					where item.familyType == typeName && Math.Round(item.conduitSize, 3) == Math.Round(size, 3)
					select item)
					{
						result = bendOffset.offset;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_BEND_OFFSET + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return result;
		}

		/// <summary>
		/// Uses the same matching rule as GetBendOffset but returns the entry's minimum length.
		/// </summary>
		internal static double GetBendMinLength(Document document, Element element)
		{
			double result = 0.0;
			try
			{
				if (element is Conduit)
				{
					string typeName = GetConduitTypeName(document, element);
					double size = GetConduitSize(document, element);
					foreach (BendOffset bendOffset in from item in LFTSettings.lftSettings.bendOffsets
					where item.familyType == typeName && Math.Round(item.conduitSize, 3) == Math.Round(size, 3)
					select item)
					{
						result = bendOffset.minLength;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_MIN_LENGTH + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return result;
		}

		/// <summary>
		/// Diameter in Revit's internal units, or 0 when the parameter is missing or has no value.
		/// Settings entries must use the same units for the matching in GetBendOffset to work.
		/// </summary>
		internal static double GetConduitSize(Document document, Element element)
		{
			double result = 0.0;
			Parameter parameter = GetParameter(element, null, BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM);
			if (parameter != null && parameter.HasValue)
			{
				result = parameter.AsDouble();
			}
			return result;
		}

		/// <summary>
		/// Callers check that the element is a Conduit first; any other element gives a null
		/// reference here.
		/// </summary>
		internal static string GetConduitTypeName(Document document, Element element)
		{
			return (element as Conduit).Name;
		}

		/// <summary>
		/// Midpoint of the model bounding box. An element with no bounding box throws, and GetPlane
		/// catches that.
		/// </summary>
		internal static XYZ GetCenter(Element element)
		{
			BoundingBoxXYZ boundingBoxXYZ = element.get_BoundingBox(null);
			return (boundingBoxXYZ.Max + boundingBoxXYZ.Min) * 0.5;
		}

		/// <summary>
		/// Measures the signed bend angle, in whole degrees, between the plane normal and
		/// direction, taken around the connector direction at point. The normal is read before the
		/// try, so a null plane from GetPlane throws to the caller.
		/// </summary>
		internal static double GetBendAngle(Document document, Element element, XYZ direction, XYZ point, bool reversed)
		{
			XYZ normal = GetPlane(document, element, point, reversed).Normal;
			double result = 0.0;
			try
			{
				XYZ xyz = GetConnectorDirection(document, element, point);
				if (reversed)
				{
					xyz = -xyz;
				}
				Logger logger = LFTRibbon.Logger;
				string[] array = new string[6];
				array[0] = UnicodeSymbols.START_OF_MESSAGE;
				array[1] = direction.ToString();
				array[2] = UnicodeSymbols.START_OF_MESSAGE_CHECKER;
				array[3] = normal?.ToString();
				array[4] = UnicodeSymbols.START_OF_MESSAGE_CHECKING;
				array[5] = xyz?.ToString();
				logger.Info(string.Concat(array));
				if (!reversed)
				{
					result = normal.AngleOnPlaneTo(direction, xyz);
				}
				else
				{
					result = direction.AngleOnPlaneTo(normal, xyz);
				}
				// AngleOnPlaneTo gives 0 to 2π radians; after rounding to degrees, values above
				// 180 are mapped to negatives, so 270 becomes -90.
				result = Math.Round(result * 57.29577951308232);
				if (result > 180.0)
				{
					result = 0.0 - (360.0 - result);
				}
				if (result < -180.0)
				{
					result = Math.Abs(-360.0 - result);
				}
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, UnicodeSymbols.GT_ERROR_ANGLE + ex.Message + UnicodeSymbols.END_OF_MESSAGE);
			}
			return result;
		}

		internal static double GetRotation(MEPCurve curve)
		{
			foreach (object obj in curve.ConnectorManager.Connectors)
			{
				Math.Asin(((Connector)obj).CoordinateSystem.BasisY.X);
			}
			return 0.0;
		}

		/// <summary>
		/// Sums the total-bend parameter, converted to whole degrees, of every element in the
		/// checked category whose part type is 5. Two fittings at about 1.5708 radians each give
		/// 180. There is no catch, so an id that does not resolve, or an element without a
		/// category, throws to the caller.
		/// </summary>
		internal static int GetTotalBendAngle(Document document, List<ElementId> elementIds)
		{
			double num = 0.0;
			foreach (ElementId elementId in elementIds)
			{
				Element element = document.GetElement(elementId);
				if (element.Category.Id.IntegerValue == -2008128 && GetPartType(element) == 5)
				{
					Parameter parameter = GetParameter(element, UnicodeSymbols.BND_TOTAL, DefaultBuiltInParameter);
					if (parameter != null)
					{
						num += Math.Round(parameter.AsDouble() * 57.29577951308232);
					}
				}
			}
			return Convert.ToInt32(num);
		}

		/// <summary>
		/// Moves distance along the line from start toward end, with length as the divisor, so
		/// length should be the start-to-end distance. Offsets smaller than 0.1 in magnitude are
		/// snapped to 0. Example: start (0,0,0), end (10,0.2,0), length 10 and distance 4 give
		/// (4,0,0). A length of 0 divides by zero.
		/// </summary>
		internal static XYZ GetPointAlong(double length, XYZ start, XYZ end, double distance)
		{
			double num = 0.0;
			double num2 = 0.0;
			double num3 = 0.0;
			num = (end.X - start.X) / length * distance;
			if (num > -0.1 && num < 0.1)
			{
				num = 0.0;
			}
			num2 = (end.Y - start.Y) / length * distance;
			if (num2 > -0.1 && num2 < 0.1)
			{
				num2 = 0.0;
			}
			num3 = (end.Z - start.Z) / length * distance;
			if (num3 > -0.1 && num3 < 0.1)
			{
				num3 = 0.0;
			}
			num = start.X + num;
			num2 = start.Y + num2;
			num3 = start.Z + num3;
			return new XYZ(num, num2, num3);
		}

		/// <summary>
		/// Parses with the current culture and throws on non-numeric text.
		/// </summary>
		internal static double ParseInches(string value)
		{
			return Convert.ToDouble(value.Replace(UnicodeSymbols.GT_QUOTE, UnicodeSymbols.NULLVALUE));
		}

		/// <summary>
		/// Millimeters divided by 25.4 give inches, and dividing by 12 gives feet, so 304.8 becomes
		/// 1.
		/// </summary>
		internal static double MillimetersToFeet(string value)
		{
			return Convert.ToDouble(value.Replace(UnicodeSymbols.GT_QUOTE, UnicodeSymbols.NULLVALUE)) / 25.4 / 12.0;
		}

		/// <summary>
		/// Rebuilds the text keeping digits, control characters, and only the first '.',
		/// apostrophe, double quote and space; later copies are dropped. For example, 5''6..5
		/// becomes 5'6.5. The caret returns to its old index, clamped to the new length.
		/// </summary>
		internal static void FilterFeetInchesInput(TextBox textBox)
		{
			int selectionStart = textBox.SelectionStart;
			string text = string.Empty;
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			int num4 = 0;
			foreach (char c in textBox.Text.ToCharArray())
			{
				if (char.IsDigit(c) || char.IsControl(c) || (c == '.' && num == 0) || (c == '\'' && num2 == 0) || (c == '"' && num3 == 0) || (c == ' ' && num4 == 0))
				{
					text += c.ToString();
					if (c == '.')
					{
						num++;
					}
					if (c == '\'')
					{
						num2++;
					}
					if (c == '"')
					{
						num3++;
					}
					if (c == ' ')
					{
						num4++;
					}
				}
			}
			textBox.Text = text;
			textBox.SelectionStart = ((selectionStart <= textBox.Text.Length) ? selectionStart : textBox.Text.Length);
		}

		/// <summary>
		/// Keeps digits, control characters and at most two 'm' characters, in any position, so
		/// 12mmm becomes 12mm.
		/// </summary>
		internal static void FilterMillimeterInput(TextBox textBox)
		{
			int selectionStart = textBox.SelectionStart;
			string text = string.Empty;
			int num = 0;
			foreach (char c in textBox.Text.ToCharArray())
			{
				if (char.IsDigit(c) || char.IsControl(c) || (c == 'm' && num <= 1))
				{
					text += c.ToString();
					if (c == 'm')
					{
						num++;
					}
				}
			}
			textBox.Text = text;
			textBox.SelectionStart = ((selectionStart <= textBox.Text.Length) ? selectionStart : textBox.Text.Length);
		}

		/// <summary>
		/// Chooses a reader by lower-cased file extension; any other extension gives an empty
		/// table.
		/// </summary>
		internal static DataTable ReadTable(string path)
		{
			string text = Path.GetExtension(path).ToLower();
			if (text == UnicodeSymbols.GT_XLS)
			{
				return ReadExcel(path, false);
			}
			if (text == UnicodeSymbols.GT_XLSX)
			{
				return ReadExcel(path, true);
			}
			if (!(text == UnicodeSymbols.GT_CSV))
			{
				return new DataTable();
			}
			return ReadCsv(path);
		}

		/// <summary>
		/// openXml picks the OpenXml reader, otherwise the binary reader; only the first sheet is
		/// returned. Errors show a message box and return null, as does a workbook with no sheets.
		/// The reader is disposed only when a table was found.
		/// </summary>
		internal static DataTable ReadExcel(string path, bool openXml = false)
		{
			FileStream fileStream = null;
			IExcelDataReader excelDataReader = null;
			DataTable dataTable = null;
			try
			{
				fileStream = File.Open(path, FileMode.Open, FileAccess.Read);
				excelDataReader = (openXml ? ExcelReaderFactory.CreateOpenXmlReader(fileStream, null) : ExcelReaderFactory.CreateBinaryReader(fileStream, null));
				DataSet dataSet = excelDataReader.AsDataSet(null);
				if (dataSet != null && dataSet.Tables.Count > 0)
				{
					dataTable = dataSet.Tables[0];
					excelDataReader.Dispose();
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message, UnicodeSymbols.ERROR_OCCURRED);
			}
			return dataTable;
		}

		/// <summary>
		/// Reads comma-separated lines with no quote handling. The first line becomes both the
		/// column names and row 0, so table row indexes match 0-based file lines, which is what the
		/// writers' rowIndex + 1 relies on.
		/// </summary>
		internal static DataTable ReadCsv(string path)
		{
			DataTable dataTable = new DataTable();
			using (StreamReader streamReader = new StreamReader(path))
			{
				string[] array = streamReader.ReadLine().Split(new char[]
				{
					','
				});
				foreach (string columnName in array)
				{
					// Duplicate header names make Columns.Add throw, and nothing here catches it.
					dataTable.Columns.Add(columnName);
				}
				DataRow dataRow = dataTable.NewRow();
				for (int j = 0; j < array.Length; j++)
				{
					dataRow[j] = array[j];
				}
				dataTable.Rows.Add(dataRow);
				while (!streamReader.EndOfStream)
				{
					string[] array2 = streamReader.ReadLine().Split(new char[]
					{
						','
					});
					dataRow = dataTable.NewRow();
					// Only as many fields as the header has are copied: extra fields are ignored
					// and shorter lines throw. An empty file makes the first ReadLine return null
					// and throw.
					for (int k = 0; k < array.Length; k++)
					{
						dataRow[k] = array2[k];
					}
					dataTable.Rows.Add(dataRow);
				}
			}
			return dataTable;
		}

		/// <summary>
		/// Chooses a writer by lower-cased extension; any other extension writes nothing. Every
		/// format is written through Excel automation, so Excel must be installed.
		/// </summary>
		internal static void WriteUpdates(string path, List<FeederUpdate> updates)
		{
			string text = Path.GetExtension(path).ToLower();
			if (text == UnicodeSymbols.GT_XLS)
			{
				WriteExcel(path, updates, true);
				return;
			}
			if (text == UnicodeSymbols.GT_XLSX)
			{
				WriteExcel(path, updates, false);
				return;
			}
			if (text == UnicodeSymbols.GT_CSV)
			{
				WriteCsv(path, updates);
			}
		}

		/// <summary>
		/// Opens the file in Excel and writes each update into the first sheet. The 0-based row and
		/// column indexes become Excel's 1-based cells. The sheet is saved back to the same path in
		/// Windows CSV format, then Excel quits and its COM objects are released from worksheet to
		/// application.
		/// </summary>
		private static void WriteCsv(string path, List<FeederUpdate> updates)
		{
			Excel.Application application = new Excel.Application();
			Excel.Workbook workbook = application.Workbooks.Open(path, 0, false, 5, UnicodeSymbols.NULLVALUE, UnicodeSymbols.NULLVALUE, false, Excel.XlPlatform.xlWindows, UnicodeSymbols.NULLVALUE, true, false, 0, false, false, Type.Missing);
			Excel.Worksheet worksheet = (Excel.Worksheet)workbook.Worksheets[1];
			foreach (FeederUpdate feederUpdate in updates)
			{
				worksheet.Cells[feederUpdate.rowIndex + 1, feederUpdate.columnIndex + 1] = feederUpdate.newValue;
			}
			try
			{
				workbook.SaveAs(path, Excel.XlFileFormat.xlCSVWindows, null, null, true, false, Excel.XlSaveAsAccessMode.xlShared, false, false, null, null, null);
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error<Exception>(UnicodeSymbols.GT_ERROR_SAVING + ex.Message, ex);
			}
			application.Quit();
			ReleaseObject(worksheet);
			ReleaseObject(workbook);
			ReleaseObject(application);
		}

		/// <summary>
		/// Writes each update into the first sheet. Close(true) saves to the path the workbook was
		/// opened from. Excel then quits and the COM objects are released from inner to outer.
		/// </summary>
		private static void WriteExcel(string path, List<FeederUpdate> updates, bool binary = false)
		{
			Excel.Application application = new Excel.Application();
			Excel.Workbook workbook = application.Workbooks.Open(path, 0, false, 5, UnicodeSymbols.NULLVALUE, UnicodeSymbols.NULLVALUE, false, Excel.XlPlatform.xlWindows, UnicodeSymbols.NULLVALUE, true, false, 0, true, false, false);
			Excel.Worksheet worksheet = (Excel.Worksheet)workbook.Worksheets[1];
			object value = Missing.Value;
			foreach (FeederUpdate feederUpdate in updates)
			{
				worksheet.Cells[feederUpdate.rowIndex + 1, feederUpdate.columnIndex + 1] = feederUpdate.newValue;
			}
			try
			{
				workbook.Close(true, value, value);
			}
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error<Exception>(UnicodeSymbols.GT_ERROR_SAVING_WORKBOOK + ex.Message, ex);
			}
			application.Quit();
			ReleaseObject(worksheet);
			ReleaseObject(workbook);
			ReleaseObject(application);
		}

		/// <summary>
		/// Releases the COM wrapper and then forces a collection, which also runs when the release
		/// fails; a failure is shown in a message box rather than logged.
		/// </summary>
		private static void ReleaseObject(object comObject)
		{
			try
			{
				Marshal.ReleaseComObject(comObject);
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(UnicodeSymbols.ERROR_RELEASING_OJECT + ex.ToString());
			}
			finally
			{
				GC.Collect();
			}
		}
	}
}
