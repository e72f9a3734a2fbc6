/*
 * Builds the starting field list for a feeder-schedule column map: 45 Mapping objects, each
 * pairing a display label with the key of the field it fills. None has a Target, so every field
 * starts unmapped (HasTarget false), with an empty ParameterName and SetParameterValue false,
 * which also makes each one IsValid. The list is exposed read-only through ColumnHeaderMap, and
 * callers set columns and parameters on the Mapping objects it holds.
 */
using System.Collections.Generic;

namespace Calrerel.MepSystems.FeederSchedule
{
    /// <summary>
    /// The default, unmapped list of feeder-schedule fields: one Mapping per WorksheetMap
    /// property, in WorksheetMap order.
    /// </summary>
    public class ColumnHeaderMapper
    {
        /// <summary>
        /// Each instance builds its own list of new Mapping objects, so mapping the fields of one
        /// mapper never changes those of another.
        /// </summary>
        public ColumnHeaderMapper()
        {
            // The order here is the order the fields are listed in. Most keys end in "Column";
            // Status and Custom1 to Custom9 are used as they stand.
            ColumnHeaderMap = new List<Mapping>()
            {
                new Mapping("Run ID", "RunIDColumn"),
                new Mapping("Equipment Origin", "EquipmentOriginColumn"),
                new Mapping("Origin Location", "OriginLocationColumn"),
                new Mapping("Equipment Destination", "EquipmentDestinationColumn"),
                new Mapping("Destination Location", "DestinationLocationColumn"),
                new Mapping("Equipment Size", "EquipmentSizeColumn"),
                new Mapping("Panel Type", "PanelTypeColumn"),
                new Mapping("Voltage", "VoltageColumn"),
                new Mapping("Panel AIC Rating", "PanelAicRatingColumn"),
                new Mapping("Panel Feed Location", "PanelFeedLocationColumn"),
                new Mapping("Feeder Tag", "FeederTagColumn"),
                new Mapping("Feeder Sets", "FeederSetsColumn"),
                new Mapping("Carrier Size", "CarrierSizeColumn"),
                new Mapping("Carrier Type", "CarrierTypeColumn"),
                new Mapping("Wire Database", "WireDatabaseColumn"),
                new Mapping("Wire Quantity", "WireQuantityColumn"),
                new Mapping("Wire Size", "WireSizeColumn"),
                new Mapping("Wire Type", "WireTypeColumn"),
                new Mapping("Wire Insulation", "WireInsulationColumn"),
                new Mapping("Neutral Wire Quantity", "NeutralWireQuantityColumn"),
                new Mapping("Neutral Wire Size", "NeutralWireSizeColumn"),
                new Mapping("Neutral Wire Type", "NeutralWireTypeColumn"),
                new Mapping("Neutral Wire Insulation", "NeutralWireInsulationColumn"),
                new Mapping("Phase Wire Quantity", "PhaseWireQuantityColumn"),
                new Mapping("Phase Wire Size", "PhaseWireSizeColumn"),
                new Mapping("Phase Wire Type", "PhaseWireTypeColumn"),
                new Mapping("Phase Wire Insulation", "PhaseWireInsulationColumn"),
                new Mapping("Ground Quantity", "GroundQuantityColumn"),
                new Mapping("Ground Size", "GroundSizeColumn"),
                new Mapping("Ground Type", "GroundTypeColumn"),
                new Mapping("Ground Insulation", "GroundInsulationColumn"),
                new Mapping("Installation Type", "InstallationTypeColumn"),
                new Mapping("Total Conduit Length", "TotalConduitLengthColumn"),
                new Mapping("Total Wire Length", "TotalWireLengthColumn"),
                new Mapping("Total Conduit Bend Angles", "TotalConduitBendAnglesColumn"),
                new Mapping("Status", "Status"),
                new Mapping("Custom 1", "Custom1"),
                new Mapping("Custom 2", "Custom2"),
                new Mapping("Custom 3", "Custom3"),
                new Mapping("Custom 4", "Custom4"),
                new Mapping("Custom 5", "Custom5"),
                new Mapping("Custom 6", "Custom6"),
                new Mapping("Custom 7", "Custom7"),
                new Mapping("Custom 8", "Custom8"),
                new Mapping("Custom 9", "Custom9")
            };
        }

        /// <summary>
        /// Only the constructor assigns it, so the same 45 Mapping objects stay in place for the
        /// mapper's lifetime; mapping a field means setting its Target or ParameterName.
        /// </summary>
        public IEnumerable<Mapping> ColumnHeaderMap { get; private set; }
    }
}
