/*
 * Holds the name and shared-parameter GUID of every wire-pull parameter and creates them in a
 * document, together with view filters keyed on their values.
 * CreateConduitPullProjectParametersAndFilters builds the category sets, binds each parameter
 * through ParameterHelper, reapplies categories to the parameters whose sets depend on Setup, and
 * then creates the filters. Its result is true if any parameter or filter call returned true, and
 * false whenever an exception is caught.
 */
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.Revit.Common;
using System;
using System.Collections.Generic;
using Calrerel.MepSystems.Logging;

namespace Calrerel.Electrical.Revit.ParameterDefinitions
{
	public class WirePullDefinition
	{
		/// <summary>
		/// Each parameter has a name constant and a GUID constant; the GUID is used when the
		/// parameter is created, while filters and ApplyCategoriesToParameter look it up by name.
		/// </summary>
		public static readonly string TensionStartParameterName = "Tension Start VALRELIO";

		public static readonly Guid TensionStartParameterGuid = new Guid( "ecaf76e9-3467-4a1d-a269-c1330115e255" );

		public static readonly string TensionEndParameterName = "Tension End VALRELIO";

		public static readonly Guid TensionEndParameterGuid = new Guid( "1e462e6c-4529-40e1-829f-e24a0770d2b4" );

		public static readonly string TensionResultParameterName = "Tension Result VALRELIO";

		public static readonly Guid TensionResultParameterGuid = new Guid( "9d8d92fc-d1a6-4ec6-880b-77d93d62cb31" );

		public static readonly string SidewallPressureParameterName = "Sidewall Pressure VALRELIO";

		public static readonly Guid SidewallPressureParameterGuid = new Guid( "ab13b996-0dea-4c61-80bb-59b2ea5c04b6" );

		public static readonly string SidewallPressureResultParameterName = "Sidewall Pressure Result VALRELIO";

		public static readonly Guid SidewallPressureResultParameterGuid = new Guid( "7c235450-8bf7-4079-86b3-65e57ea2e72b" );

		public static readonly string WireParameterName = "Wire VALRELIO";

		public static readonly Guid WireParameterGuid = new Guid( "748c4a9a-82b0-47fd-87ec-122c22ca3d24" );

		public static readonly string WirePullStartParameterName = "Wire Pull Start VALRELIO";

		public static readonly Guid WirePullStartParameterGuid = new Guid( "91288674-9997-479d-bb75-6de6370665c5" );

		public static readonly string TotalBendParameterName = "Total Bend VALRELIO";

		public static readonly Guid TotalBendParameterGuid = new Guid( "8f954a11-74b0-4eeb-be92-7100d9404842" );

		public static readonly string TotalBendResultParameterName = "Total Bend Result VALRELIO";

		public static readonly Guid TotalBendResultParameterGuid = new Guid( "7a7eaa83-fed4-4aaf-93d7-e07ae28f5cfc" );

		public static readonly string ConduitCoefficientOfFrictionParameterName = "Coefficient of Friction VALRELIO";

		public static readonly Guid ConduitCoefficientOfFrictionParameterGuid = new Guid( "7f71b0be-5c93-4f22-8f52-71d4b374dcf6" );

		public static readonly string MasterConduitParameterName = "Master Conduit VALRELIO";

		public static readonly Guid MasterConduitParameterGuid = new Guid( "b902f075-3c3c-4707-a658-e3199cc85f84" );

		public static readonly string IsPullPointParameterName = "Is Pull Point VALRELIO";

		public static readonly Guid IsPullPointParameterGuid = new Guid( "e659df17-f971-4727-b6e1-f003ce27072d" );

		public static readonly string IsSplicedParameterName = "Is Spliced VALRELIO";

		public static readonly Guid IsSplicedParameterGuid = new Guid( "50047740-cf81-4c5c-aae8-14f25c73fb55" );

		public static readonly string WireMakeupParameterName = "Wire Makeup VALRELIO";

		/// <summary>
		/// Guid parsing ignores case, so this upper-case literal yields the same value as its
		/// lower-case form.
		/// </summary>
		public static readonly Guid WireMakeupParameterGuid = new Guid( "C93344A3-94E7-4C59-877F-7058B6C0DAFF" );

		public static bool CreateConduitPullProjectParametersAndFilters( Document document )
		{
			// Combined with |= below, so a single true result from any call makes the whole method
			// return true.
			bool flag = false;
			try
			{
				// Conduits, fittings and runs, plus flex pipes when Setup enables that category;
				// used only by the Wire parameter.
				CategorySet categorySet = document.Application.Create.NewCategorySet();
				categorySet.Insert( document.Settings.Categories[ BuiltInCategory.OST_Conduit ] );
				categorySet.Insert( document.Settings.Categories[ BuiltInCategory.OST_ConduitFitting ] );
				categorySet.Insert( document.Settings.Categories[ BuiltInCategory.OST_ConduitRun ] );
				if( Settings.Setup.Instance.CategoryFlexPipe )
				{
					categorySet.Insert( document.Settings.Categories[ BuiltInCategory.OST_FlexPipeCurves ] );
				}

				// Conduits, fittings and runs; used by the tension, total-bend and friction
				// parameters.
				CategorySet categorySet2 = document.Application.Create.NewCategorySet();
				categorySet2.Insert( document.Settings.Categories[ BuiltInCategory.OST_Conduit ] );
				categorySet2.Insert( document.Settings.Categories[ BuiltInCategory.OST_ConduitFitting ] );
				categorySet2.Insert( document.Settings.Categories[ BuiltInCategory.OST_ConduitRun ] );
				// Fittings and runs only; used by the two sidewall-pressure parameters.
				CategorySet categorySet3 = document.Application.Create.NewCategorySet();
				categorySet3.Insert( document.Settings.Categories[ BuiltInCategory.OST_ConduitFitting ] );
				categorySet3.Insert( document.Settings.Categories[ BuiltInCategory.OST_ConduitRun ] );
				// Conduits and fittings; used by the pull-start and master-conduit flags.
				CategorySet categorySet4 = document.Application.Create.NewCategorySet();
				categorySet4.Insert( document.Settings.Categories[ BuiltInCategory.OST_Conduit ] );
				categorySet4.Insert( document.Settings.Categories[ BuiltInCategory.OST_ConduitFitting ] );
				// Starts as conduits, fittings and runs and receives every active equipment
				// category in the loop below; categorySet7 receives only the equipment categories,
				// so it stays empty when none are active.
				CategorySet categorySet6 = document.Application.Create.NewCategorySet();
				categorySet6.Insert( document.Settings.Categories[ BuiltInCategory.OST_Conduit ] );
				categorySet6.Insert( document.Settings.Categories[ BuiltInCategory.OST_ConduitFitting ] );
				categorySet6.Insert( document.Settings.Categories[ BuiltInCategory.OST_ConduitRun ] );
				CategorySet categorySet7 = document.Application.Create.NewCategorySet();
				foreach( BuiltInCategory item in Setup.Instance.GetActiveEquipmentCategories( out _ ) )
				{
					categorySet6.Insert( document.Settings.Categories[ item ] );
					categorySet7.Insert( document.Settings.Categories[ item ] );
				}

				// Input and wire-list parameters go in the Data group; computed values and their
				// result strings go in Analysis Results.
				BuiltInParameterGroup eBuiltInParameterGroup = BuiltInParameterGroup.PG_DATA;
				// Computed outputs are created with userModifiable false, while the flags,
				// friction and makeup inputs further down are created as user-modifiable.
				flag |= CreateParameter( document, TensionStartParameterName, SpecTypeId.Number, TensionStartParameterGuid, "Calculated Tension at Start [lbs]", userModifiable: false, visible: true, categorySet2, BuiltInParameterGroup.PG_ANALYSIS_RESULTS );
				flag |= CreateParameter( document, TensionEndParameterName, SpecTypeId.Number, TensionEndParameterGuid, "Calculated Tension at End [lbs]", userModifiable: false, visible: true, categorySet2, BuiltInParameterGroup.PG_ANALYSIS_RESULTS );
				flag |= CreateParameter( document, TensionResultParameterName, SpecTypeId.String.Text, TensionResultParameterGuid, "Tension Compared to Wire Tensile Strength with Safety Factor", userModifiable: false, visible: true, categorySet2, BuiltInParameterGroup.PG_ANALYSIS_RESULTS );
				flag |= CreateParameter( document, SidewallPressureParameterName, SpecTypeId.Number, SidewallPressureParameterGuid, "Calculated Sidewall Pressure [lbs/ft]", userModifiable: false, visible: true, categorySet3, BuiltInParameterGroup.PG_ANALYSIS_RESULTS );
				flag |= CreateParameter( document, SidewallPressureResultParameterName, SpecTypeId.String.Text, SidewallPressureResultParameterGuid, "Sidewall Pressure Compared to Wire Sidewall Pressure Limit with Safety Factor", userModifiable: false, visible: true, categorySet3, BuiltInParameterGroup.PG_ANALYSIS_RESULTS );
				flag |= CreateParameter( document, WireParameterName, SpecTypeId.String.Text, WireParameterGuid, "List of Wire Data", userModifiable: false, visible: true, categorySet, eBuiltInParameterGroup );
				flag |= CreateParameter( document, WirePullStartParameterName, SpecTypeId.Boolean.YesNo, WirePullStartParameterGuid, "Indicates this Part is the Wire Pull Starting Point", userModifiable: true, visible: true, categorySet4, eBuiltInParameterGroup );
				flag |= CreateParameter( document, TotalBendParameterName, SpecTypeId.Number, TotalBendParameterGuid, "Calculated Total Bend Angle [degrees]", userModifiable: false, visible: true, categorySet2, BuiltInParameterGroup.PG_ANALYSIS_RESULTS );
				flag |= CreateParameter( document, TotalBendResultParameterName, SpecTypeId.String.Text, TotalBendResultParameterGuid, "Total Bend Angle Compared to Maximum Allowed", userModifiable: false, visible: true, categorySet2, BuiltInParameterGroup.PG_ANALYSIS_RESULTS );
				flag |= CreateParameter( document, ConduitCoefficientOfFrictionParameterName, SpecTypeId.Number, ConduitCoefficientOfFrictionParameterGuid, "Conduit Coefficient of Friction", userModifiable: true, visible: true, categorySet2, eBuiltInParameterGroup );
				flag |= CreateParameter( document, MasterConduitParameterName, SpecTypeId.Boolean.YesNo, MasterConduitParameterGuid, "Master Conduit Part", userModifiable: true, visible: true, categorySet4, eBuiltInParameterGroup );
				flag |= CreateParameter( document, IsPullPointParameterName, SpecTypeId.Boolean.YesNo, IsPullPointParameterGuid, "Treat as Pull Point for System Analysis", userModifiable: true, visible: true, categorySet6, eBuiltInParameterGroup );
				flag |= CreateParameter( document, IsSplicedParameterName, SpecTypeId.Boolean.YesNo, IsSplicedParameterGuid, "Wire Is Spliced or Cut at Junction Box", userModifiable: true, visible: true, categorySet6, eBuiltInParameterGroup );
				flag |= CreateParameter( document, WireMakeupParameterName, SpecTypeId.Number, WireMakeupParameterGuid, "Represents the Additional Length of Wire Needed Inside Equipment or Junction Boxes", userModifiable: true, visible: true, categorySet7, eBuiltInParameterGroup );
				// These four are exactly the parameters whose category sets vary with Setup (the
				// flex-pipe option or the active equipment categories); these calls do not change
				// flag.
				ParameterHelper.ApplyCategoriesToParameter( document, WireParameterName, categorySet );
				ParameterHelper.ApplyCategoriesToParameter( document, IsPullPointParameterName, categorySet6 );
				ParameterHelper.ApplyCategoriesToParameter( document, IsSplicedParameterName, categorySet6 );
				ParameterHelper.ApplyCategoriesToParameter( document, WireMakeupParameterName, categorySet7 );
				// Filters apply only to conduits and fittings, not runs.
				List<ElementId> categoryIds = new List<ElementId>
				{
					document.Settings.Categories[ BuiltInCategory.OST_Conduit ].Id,
					document.Settings.Categories[ BuiltInCategory.OST_ConduitFitting ].Id
				};
				// Each string filter matches when the named result parameter equals the given
				// text, so one filter is made per result word.
				flag |= CreateFilter( document, "VALRELIO WireWorks Wire Pull Invalid", categoryIds, TensionResultParameterName, "Invalid" );
				flag |= CreateFilter( document, "VALRELIO WireWorks Wire Exceeds Allowable Fill", categoryIds, TensionResultParameterName, "Exceeds Fill" );
				flag |= CreateFilter( document, "VALRELIO WireWorks Wire Jam Possible", categoryIds, TensionResultParameterName, "Jam Possible" );
				flag |= CreateFilter( document, "VALRELIO WireWorks Wire Pull Tension Failure", categoryIds, TensionResultParameterName, "Failure" );
				List<ElementId> categoryIds2 = new List<ElementId>
				{
					document.Settings.Categories[ BuiltInCategory.OST_ConduitFitting ].Id
				};
				// Sidewall pressure is only evaluated on fittings, so this filter uses the
				// fittings-only list.
				flag |= CreateFilter( document, "VALRELIO WireWorks Wire Pull Sidewall Failure", categoryIds2, SidewallPressureResultParameterName, "Failure" );
				flag |= CreateFilter( document, "VALRELIO WireWorks Wire Pull Total Bend Failure", categoryIds, TotalBendResultParameterName, "Failure" );
				// Yes/No parameters hold integers in Revit, so these filters use an integer rule
				// with value 1, meaning checked.
				flag |= CreateFilter( document, "VALRELIO WireWorks Wire Pull Is Start", categoryIds, WirePullStartParameterName, "", 1, 0.0, FilterHelper.RuleFilterType.Integer );
				flag |= CreateFilter( document, "VALRELIO WireWorks Is Master Conduit", categoryIds, MasterConduitParameterName, "", 1, 0.0, FilterHelper.RuleFilterType.Integer );
			}
			catch( Exception ex )
			{
				// Any exception abandons the remaining steps and forces the result to false, even
				// if earlier calls returned true.
				Settings.LogManager.Logger.Error( ex, "Error in CreateConduitPullParameters" );
				flag = false;
			}

			return flag;
		}

		/// <summary>
		/// Adds the same fixed string, shared by every wire-pull parameter, as the third argument
		/// to ParameterHelper.CreateParameter.
		/// </summary>
		private static bool CreateParameter( Document document, string sParameterName, ForgeTypeId forgeTypeId, Guid parameterGuid, string sParameterDescription, bool userModifiable, bool visible, CategorySet categories, BuiltInParameterGroup eBuiltInParameterGroup )
		{
			return ParameterHelper.CreateParameter( document, sParameterName, "VALRELIO WirePull", forgeTypeId, parameterGuid, sParameterDescription, userModifiable, visible, categories, eBuiltInParameterGroup );
		}

		private static bool ParameterExists( Document document, string sParameterName )
		{
			return ParameterHelper.ProjectParameterExists( document, sParameterName );
		}

		/// <summary>
		/// A filter whose name already exists is left untouched and reported as false, so running
		/// the command again does not duplicate filters.
		/// </summary>
		private static bool CreateFilter( Document document, string sFilterName, List<ElementId> categoryIds, string sParameterName, string sEqualsValue, int iEqualsValue = 0, double dEqualsValue = 0.0, FilterHelper.RuleFilterType ruleFilterType = FilterHelper.RuleFilterType.String, FilterHelper.RuleFilterComparison ruleFilterComparison = FilterHelper.RuleFilterComparison.Equals )
		{
			if( FilterHelper.FilterExists( document, sFilterName ) )
			{
				return false;
			}

			return FilterHelper.CreateFilter( document, sFilterName, categoryIds, sParameterName, sEqualsValue, iEqualsValue, dEqualsValue, ruleFilterType, ruleFilterComparison, BuiltInCategory.OST_ConduitFitting );
		}
	}
}
