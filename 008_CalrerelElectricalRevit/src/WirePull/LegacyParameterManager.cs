/*
 * Moves wire pull data from an older set of shared parameters, found by the names in a fixed map,
 * onto the current parameters. HasLegacyParameters reports whether any element in the document can
 * hold one of those old parameters. UpdateParameterValues does the move: it first makes sure the
 * new parameters exist, then copies each old value onto its matching new parameter on conduits,
 * fittings, runs and electrical equipment, and finally unbinds the old definitions from the
 * document. UpdateParameterValues changes the document and does not start a transaction itself, so
 * the caller must have one open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.ParameterDefinitions;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.Common.UI;
using Calrerel.MepSystems.Logging;

using Calrerel.Revit.Common;


namespace Calrerel.Electrical.Revit.WirePull
{
	internal class LegacyParameterManager
	{
		private Document _document;
		private ILogger _logger;
		/// <summary>
		/// Each key is the name of the WirePullDefinition property used as the copy target, and
		/// each value is the legacy parameter name searched for in the document.
		/// </summary>
		private Dictionary<string, string> _legacyParameterNameMap;

		/// <summary>
		/// The logger is used on every element for every pair, so it must not be null.
		/// </summary>
		public LegacyParameterManager(Document document, ILogger logger)
		{
			_document = document;
			_logger = logger;

			_legacyParameterNameMap = new Dictionary<string, string>();
			_legacyParameterNameMap.Add("TensionStartParameterName", "Tension Start (VALRELIO)");
			_legacyParameterNameMap.Add("TensionEndParameterName", "Tension End (VALRELIO)");
			_legacyParameterNameMap.Add("TensionResultParameterName", "Tension Result (VALRELIO)");
			_legacyParameterNameMap.Add("SidewallPressureParameterName", "Sidewall Pressure (VALRELIO)");
			_legacyParameterNameMap.Add("SidewallPressureResultParameterName", "Sidewall Pressure Result (VALRELIO)");
			_legacyParameterNameMap.Add("WireParameterName", "Wire (VALRELIO)");
			_legacyParameterNameMap.Add("WirePullStartParameterName", "Wire Pull Start (VALRELIO)");
			_legacyParameterNameMap.Add("TotalBendParameterName", "Total Bend (VALRELIO)");
			_legacyParameterNameMap.Add("TotalBendResultParameterName", "Total Bend Result (VALRELIO)");
			_legacyParameterNameMap.Add("ConduitCoefficientOfFrictionParameterName", "Coefficient of Friction (VALRELIO)");
			_legacyParameterNameMap.Add("MasterConduitParameterName", "Master Conduit (VALRELIO)");
			_legacyParameterNameMap.Add("IsPullPointParameterName", "Is Pull Point (VALRELIO)");
		}

		/// <summary>
		/// Returns true at the first legacy name that any element passes, and false when none of
		/// the twelve names matches.
		/// </summary>
		internal bool HasLegacyParameters()
		{
			FilteredElementCollector collector;
			SharedParameterApplicableRule applicableRule;
			ElementParameterFilter filter;

			// Each rule gets its own collector: WherePasses adds its filter to the collector, so a
			// reused one would keep the filters of earlier passes.
			foreach(string applicableParameter in _legacyParameterNameMap.Values)
			{
				collector = new FilteredElementCollector(_document);
				applicableRule = new SharedParameterApplicableRule(applicableParameter);
				filter = new ElementParameterFilter(applicableRule);
				if(collector.WherePasses(filter).Any())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Collects candidates by category, not by parameter, so elements without the legacy
		/// parameters are included too; those pairs are only logged as not copied.
		/// </summary>
		private List<Element> GetElementsWithLegacyParameters()
		{
			List<Element> elements = new List<Element>();

			elements.AddRange(ConduitHelper.GetAllConduitForDocument(_document));
			elements.AddRange(ConduitHelper.GetAllConduitFittingsForDocument(_document));
			elements.AddRange(ConduitHelper.GetAllConduitRunsForDocument(_document));
			elements.AddRange(ConduitHelper.GetAllElectricalEquipmentForDocument(_document));

			return elements;
		}

		internal void UpdateParameterValues()
		{
			// Start by making sure the new parameters are defined.
			WirePullDefinition.CreateConduitPullProjectParametersAndFilters(_document);

			// Find all of the elements with the legacy parameters:
			List<Element> elements;
			// Closed in the finally block so the dialog does not stay open if a copy or the
			// unbinding throws.
			ProgressDialog dialog;

			elements = GetElementsWithLegacyParameters();
			// The progress total is the element count, and each element adds one Increment to keep
			// the bar in step.
			dialog = new ProgressDialog("VALRELIO WireWorks - Copy Wire Pull Parameter Values", elements.Count);
			try
			{
				dialog.Show();

				// Copy the values
				foreach(Element element in elements)
				{
					// Each of the twelve pairs is copied in turn. A pair is skipped, with a debug
					// message, when either parameter is missing on the element.
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["TensionStartParameterName"],
						WirePullDefinition.TensionStartParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["TensionEndParameterName"],
						WirePullDefinition.TensionEndParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["TensionResultParameterName"],
						WirePullDefinition.TensionResultParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["SidewallPressureParameterName"],
						WirePullDefinition.SidewallPressureParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["SidewallPressureResultParameterName"],
						WirePullDefinition.SidewallPressureResultParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["WireParameterName"],
						WirePullDefinition.WireParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["WirePullStartParameterName"],
						WirePullDefinition.WirePullStartParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["TotalBendParameterName"],
						WirePullDefinition.TotalBendParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["TotalBendResultParameterName"],
						WirePullDefinition.TotalBendResultParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["ConduitCoefficientOfFrictionParameterName"],
						WirePullDefinition.ConduitCoefficientOfFrictionParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["MasterConduitParameterName"],
						WirePullDefinition.MasterConduitParameterName);
					ReplaceParameterValue(
						element,
						_legacyParameterNameMap["IsPullPointParameterName"],
						WirePullDefinition.IsPullPointParameterName);

					dialog.Increment();
				}

				// Remove the legacy parameters
				RemoveOldParameterBindings();
			}
			finally
			{
				dialog.Close();
			}
		}

		/// <summary>
		/// Runs after every copy because once a definition is unbound, its parameter is gone from
		/// the elements and its values can no longer be read.
		/// </summary>
		private void RemoveOldParameterBindings()
		{
			// Matching definitions are gathered first and removed after the loop, so the map is
			// not changed while its iterator is moving.
			List<Definition> definitionsToRemove = new List<Definition>();
			BindingMap bindingMap = _document.ParameterBindings;
			DefinitionBindingMapIterator iterator = bindingMap.ForwardIterator();

			while(iterator.MoveNext())
			{
				Definition definition = iterator.Key;

				// Matched by name only, so any bound definition that shares one of the legacy
				// names is removed as well.
				if(_legacyParameterNameMap.Values.Contains(definition.Name))
				{
					definitionsToRemove.Add(definition);
				}
			}

			foreach(Definition definition in definitionsToRemove)
			{
				bindingMap.Remove(definition);
			}
		}

		/// <summary>
		/// Copies the value through ParameterHelper, so how storage types carry across depends on
		/// that helper. The old value is read a second time for the log message.
		/// </summary>
		private void ReplaceParameterValue(
			Element element,
			string oldParameterName,
			string newParameterName)
		{
			Parameter oldParameter;
			Parameter newParameter;

			oldParameter = ParameterHelper.LookupParameter(element, oldParameterName);
			newParameter = ParameterHelper.LookupParameter(element, newParameterName);
			// Both parameters must exist on this element. A missing one is expected for elements
			// collected by category, and it only gives a debug message.
			if(oldParameter != null && newParameter != null)
			{
				ParameterHelper.SetParameterValue( newParameter, ParameterHelper.GetParameterValue(oldParameter));
				_logger.DebugFormat(
					"Copied legacy parameter '{0}' value {1} to parameter '{2}' for element {3}.",
					oldParameterName,
					ParameterHelper.GetParameterValue(oldParameter),
					newParameterName,
					element.UniqueId);
			}
			else
			{
				_logger.DebugFormat(
					"Could not copy legacy parameter '{0}' value to parameter '{1}' for element {2}.",
					oldParameterName,
					newParameterName,
					element.UniqueId);
			}
		}
	}
}
