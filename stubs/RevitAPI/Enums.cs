// Stand-in for the CAD host's API (RevitAPI.dll): built-in categories, parameters and groups (names the code uses; values are the stand-in's own, except where code compares raw numbers).
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        // Conduits and conduit fittings keep the host's own values: code compares category ids with them as numbers.
        OST_Conduit = -2008132, OST_ConduitFitting = -2008128, OST_ConduitRun = -2000999, OST_ConduitStandards,
        OST_CableTray, OST_CableTrayFitting, OST_CableTrayRun,
        OST_DuctCurves, OST_DuctFitting, OST_FlexDuctCurves,
        OST_PipeCurves, OST_PipeFitting, OST_FlexPipeCurves,
        OST_ElectricalEquipment, OST_ElectricalFixtures,
        OST_ElectricalCircuit,
        OST_Rooms, OST_Levels, OST_Views,
        OST_RvtLinks, OST_Assemblies, OST_ProjectInformation,
        OST_PanelScheduleGraphics, OST_SwitchboardScheduleGraphics,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_TYPE_COMMENTS = -1001001, ALL_MODEL_INSTANCE_COMMENTS, ALL_MODEL_MARK,
        ELEM_PARTITION_PARAM,
        SYMBOL_NAME_PARAM, FAMILY_CONTENT_PART_TYPE,
        RBS_CONDUIT_DIAMETER_PARAM, RBS_CONDUIT_INNER_DIAM_PARAM, RBS_CONDUIT_OUTER_DIAM_PARAM, RBS_CONDUIT_STANDARD_TYPE_PARAM, RBS_CONDUIT_BEND_RADIUS_PARAM,
        RBS_CTC_BOTTOM_ELEVATION, RBS_CTC_TOP_ELEVATION, RBS_OFFSET_PARAM, RBS_START_LEVEL_PARAM,
        RBS_CALCULATED_SIZE, RBS_ELEC_CIRCUIT_NUMBER, RBS_ELEC_CIRCUIT_PANEL_PARAM,
        RBS_CABLETRAY_WIDTH_PARAM, RBS_CABLETRAY_HEIGHT_PARAM, RBS_CURVE_WIDTH_PARAM, RBS_CURVE_HEIGHT_PARAM, RBS_CURVE_DIAMETER_PARAM,
        CURVE_ELEM_LENGTH, CONNECTOR_ANGLE, LEVEL_ELEV,
        RBS_ELEC_MAX_POLE_BREAKERS, RBS_ELEC_PANEL_NUMPHASES_PARAM,
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1, PG_DATA = -5000001, PG_ANALYSIS_RESULTS,
    }

    /// <summary>Names and specs of built-in parameters as the user sees them.</summary>
    internal static class BuiltInNames
    {
        internal static string Of(BuiltInParameter b)
        {
            switch (b)
            {
                case BuiltInParameter.ALL_MODEL_TYPE_COMMENTS: return "Type Comments";
                case BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS: return "Comments";
                case BuiltInParameter.ALL_MODEL_MARK: return "Mark";
                case BuiltInParameter.ELEM_PARTITION_PARAM: return "Workset";
                case BuiltInParameter.SYMBOL_NAME_PARAM: return "Type Name";
                case BuiltInParameter.FAMILY_CONTENT_PART_TYPE: return "Part Type";
                case BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM: return "Diameter(Trade Size)";
                case BuiltInParameter.RBS_CONDUIT_INNER_DIAM_PARAM: return "Inside Diameter";
                case BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM: return "Outside Diameter";
                case BuiltInParameter.RBS_CONDUIT_STANDARD_TYPE_PARAM: return "Standard";
                case BuiltInParameter.RBS_CONDUIT_BEND_RADIUS_PARAM: return "Bend Radius";
                case BuiltInParameter.RBS_ELEC_CIRCUIT_NUMBER: return "Circuit Number";
                case BuiltInParameter.RBS_ELEC_CIRCUIT_PANEL_PARAM: return "Panel";
                case BuiltInParameter.RBS_ELEC_MAX_POLE_BREAKERS: return "Max #1 Pole Breakers";
                case BuiltInParameter.RBS_ELEC_PANEL_NUMPHASES_PARAM: return "Number of Phases";
                case BuiltInParameter.RBS_CALCULATED_SIZE: return "Size";
                case BuiltInParameter.RBS_START_LEVEL_PARAM: return "Reference Level";
                case BuiltInParameter.RBS_OFFSET_PARAM: return "Middle Elevation";
                case BuiltInParameter.CURVE_ELEM_LENGTH: return "Length";
                case BuiltInParameter.CONNECTOR_ANGLE: return "Angle";
                case BuiltInParameter.LEVEL_ELEV: return "Elevation";
                case BuiltInParameter.RBS_CTC_BOTTOM_ELEVATION: return "Bottom Elevation";
                case BuiltInParameter.RBS_CTC_TOP_ELEVATION: return "Top Elevation";
            }
            // Parameters missing from the switch show their enum name, such as
            // RBS_CURVE_WIDTH_PARAM, where the host shows a readable label.
            return b.ToString();
        }
        internal static ForgeTypeId SpecOf(BuiltInParameter b, StorageType st)
        {
            // Only CONNECTOR_ANGLE gets a spec by name; any other double parameter counts as a
            // length here.
            if (b == BuiltInParameter.CONNECTOR_ANGLE) return SpecTypeId.Angle;
            if (st == StorageType.Double) return SpecTypeId.Length;
            if (st == StorageType.String) return SpecTypeId.String.Text;
            if (st == StorageType.Integer) return SpecTypeId.Int.Integer;
            return new ForgeTypeId("");
        }
    }

    internal static class CategoryNames
    {
        /// <summary>Display names: the enum name without OST_, words split ("ElectricalEquipment" → "Electrical Equipment"), some as the host shows them.</summary>
        internal static string Of(BuiltInCategory bic)
        {
            string n = bic.ToString();
            if (n.StartsWith("OST_")) n = n.Substring(4);
            n = Regex.Replace(n, "(?<=[a-z])(?=[A-Z])", " ");
            switch (bic)
            {
                case BuiltInCategory.OST_Conduit: return "Conduits";
                case BuiltInCategory.OST_CableTray: return "Cable Trays";
                case BuiltInCategory.OST_ConduitFitting: return "Conduit Fittings";
                case BuiltInCategory.OST_ConduitRun: return "Conduit Runs";
                case BuiltInCategory.OST_CableTrayFitting: return "Cable Tray Fittings";
                case BuiltInCategory.OST_DuctCurves: return "Ducts";
                case BuiltInCategory.OST_PipeCurves: return "Pipes";
                case BuiltInCategory.OST_PipeFitting: return "Pipe Fittings";
                case BuiltInCategory.OST_DuctFitting: return "Duct Fittings";
                case BuiltInCategory.OST_FlexPipeCurves: return "Flex Pipes";
                case BuiltInCategory.OST_RvtLinks: return "RVT Links";
            }
            return n;
        }
    }
}
