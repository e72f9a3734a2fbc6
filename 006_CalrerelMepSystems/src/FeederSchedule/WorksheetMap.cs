/*
 * Describes how a worksheet, or every worksheet, maps schedule fields to parameters: where the
 * column headers sit and which Mapping each field uses. Each field is an optional Mapping that
 * stays null until assigned. GetAllMappedParameterNames walks all of them in a fixed order and
 * returns the parameter names actually set. The constructor only fills in the header layout
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.MepSystems.FeederSchedule
{
    /// <summary>
    /// A plain settable holder with no validation. Header row values are not range-checked and any
    /// Mapping may be null, so code reading a field must check for null first.
    /// </summary>
    public class WorksheetMap
    {

        /// <summary>
        /// As a public const, this text is compiled into each assembly that uses it. Changing it
        /// means rebuilding those assemblies too, or they keep the old text.
        /// </summary>
        public const string ALL_WORKSHEETS = "<Select All>";

        /// <summary>
        /// Name of the Worksheet, or ALL_WORKSHEETS if all worksheets in the workbook is applicable.
        /// </summary>
        public string WorksheetName { get; set; }

        /// <summary>
        /// How many rows of header mapping mapping will be used.
        /// </summary>
        public int ColumnHeaderRowCount { get; set; }

        /// <summary>
        /// What is the row of the header mapping mapping to start with.
        /// </summary>
        public int ColumnHeaderStartRow { get; set; }

        /// <summary>
        /// RunID
        /// </summary>
        public Mapping RunIDMapping { get; set; }

        /// <summary>
        /// Equipment Origin
        /// </summary>
        public Mapping EquipmentOriginMapping { get; set; }

        /// <summary>
        /// This property and the other undocumented Mapping properties behave like the documented
        /// ones. They stay null unless assigned and reach GetAllMappedParameterNames only with a
        /// non-empty ParameterName.
        /// </summary>
        public Mapping OriginLocationMapping { get; set; }

        /// <summary>
        /// Equipment Destination
        /// </summary>
        public Mapping EquipmentDestinationMapping { get; set; }

        public Mapping DestinationLocationMapping { get; set; }

        /// <summary>
        /// Equipment Size
        /// </summary>
        public Mapping EquipmentSizeMapping { get; set; }

        /// <summary>
        /// The panel, voltage and feeder mappings that follow are reported in this same order. They
        /// come between the equipment size and carrier entries.
        /// </summary>
        public Mapping PanelTypeMapping { get; set; }

        public Mapping VoltageMapping { get; set; }

        public Mapping PanelAicRatingMapping { get; set; }

        public Mapping PanelFeedLocationMapping { get; set; }

        public Mapping FeederTagMapping { get; set; }

        /// <summary>
        /// FeederSetsMapping is the last field before the carrier group, and the name list keeps
        /// that position.
        /// </summary>
        public Mapping FeederSetsMapping { get; set; }

        /// <summary>
        /// Carrier Size
        /// </summary>
        public Mapping CarrierSizeMapping { get; set; }

        /// <summary>
        /// Carrier Type
        /// </summary>
        public Mapping CarrierTypeMapping { get; set; }

        /// <summary>
        /// Wiring Database
        /// </summary>
        public Mapping WireDatabaseMapping { get; set; }

        /// <summary>
        /// Quantity
        /// </summary>
        public Mapping WireQuantityMapping { get; set; }

        /// <summary>
        /// Conductor Size
        /// </summary>
        public Mapping WireSizeMapping { get; set; }

        /// <summary>
        /// Conductor Material
        /// </summary>
        public Mapping WireTypeMapping { get; set; }

        /// <summary>
        /// Insulation Type
        /// </summary>
        public Mapping WireInsulationMapping { get; set; }

        /// <summary>
        /// Neutral, phase and ground conductors each have their own quantity, size, type and
        /// insulation mapping, separate from the general wire mappings. All twelve are collected
        /// individually, so a parameter name used in two groups appears twice in the result.
        /// </summary>
        public Mapping NeutralWireQuantityMapping { get; set; }
        public Mapping NeutralWireSizeMapping { get; set; }
        public Mapping NeutralWireTypeMapping { get; set; }
        public Mapping NeutralWireInsulationMapping { get; set; }

        public Mapping PhaseWireQuantityMapping { get; set; }
        public Mapping PhaseWireSizeMapping { get; set; }
        public Mapping PhaseWireTypeMapping { get; set; }
        public Mapping PhaseWireInsulationMapping { get; set; }

        public Mapping GroundQuantityMapping { get; set; }
        public Mapping GroundSizeMapping { get; set; }
        public Mapping GroundTypeMapping { get; set; }
        public Mapping GroundInsulationMapping { get; set; }

        /// <summary>
        /// InstallationTypeMapping and the three length and angle totals are collected after the
        /// ground group and before Status.
        /// </summary>
        public Mapping InstallationTypeMapping { get; set; }

        public Mapping TotalConduitLengthMapping { get; set; }
        public Mapping TotalWireLengthMapping { get; set; }
        public Mapping TotalConduitBendAnglesMapping { get; set; }

        /// <summary>
        /// Status
        /// </summary>
        public Mapping StatusMapping { get; set; }

        /// <summary>
        /// The nine custom slots are separate properties, not a collection. A tenth slot needs a
        /// new property and a matching check in GetAllMappedParameterNames, or it is never
        /// reported.
        /// </summary>
        public Mapping Custom1Mapping { get; set; }
        public Mapping Custom2Mapping { get; set; }
        public Mapping Custom3Mapping { get; set; }
        public Mapping Custom4Mapping { get; set; }
        public Mapping Custom5Mapping { get; set; }
        public Mapping Custom6Mapping { get; set; }
        public Mapping Custom7Mapping { get; set; }
        public Mapping Custom8Mapping { get; set; }
        public Mapping Custom9Mapping { get; set; }

        /// <summary>
        /// A new map expects one header row starting at row 1. All 45 Mapping properties stay null
        /// until assigned.
        /// </summary>
        public WorksheetMap()
        {
            ColumnHeaderRowCount = 1;
            ColumnHeaderStartRow = 1;
        }

        /// <summary>
        /// Get all mapped parameter names, in the worksheet, to avoid modifications from any of the unmapped fields.
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllMappedParameterNames()
        {
            // A new list is built on each call, so callers may change it without affecting the
            // map. It is empty when nothing is mapped.
            List<string> result = new List<string>();

            // A name is added only when its Mapping exists and its ParameterName is neither null
            // nor empty. A whitespace-only name still passes, and names are not deduplicated.
            if (RunIDMapping != null && !string.IsNullOrEmpty(RunIDMapping.ParameterName))
            {
                result.Add(RunIDMapping.ParameterName);
            }

            if (EquipmentOriginMapping != null && !string.IsNullOrEmpty(EquipmentOriginMapping.ParameterName))
            {
                result.Add(EquipmentOriginMapping.ParameterName);
            }

            if (OriginLocationMapping != null && !string.IsNullOrEmpty(OriginLocationMapping.ParameterName))
            {
                result.Add(OriginLocationMapping.ParameterName);
            }

            if (EquipmentDestinationMapping != null && !string.IsNullOrEmpty(EquipmentDestinationMapping.ParameterName))
            {
                result.Add(EquipmentDestinationMapping.ParameterName);
            }

            if (DestinationLocationMapping != null && !string.IsNullOrEmpty(DestinationLocationMapping.ParameterName))
            {
                result.Add(DestinationLocationMapping.ParameterName);
            }

            if (EquipmentSizeMapping != null && !string.IsNullOrEmpty(EquipmentSizeMapping.ParameterName))
            {
                result.Add(EquipmentSizeMapping.ParameterName);
            }

            // The order of these checks sets the order of the returned names. Run and equipment
            // entries come first, then panel, feeder, carrier, wire, neutral, phase, ground,
            // totals, status and custom entries.
            if (PanelTypeMapping != null && !string.IsNullOrEmpty(PanelTypeMapping.ParameterName))
            {
                result.Add(PanelTypeMapping.ParameterName);
            }

            if (VoltageMapping != null && !string.IsNullOrEmpty(VoltageMapping.ParameterName))
            {
                result.Add(VoltageMapping.ParameterName);
            }

            if (PanelAicRatingMapping != null && !string.IsNullOrEmpty(PanelAicRatingMapping.ParameterName))
            {
                result.Add(PanelAicRatingMapping.ParameterName);
            }

            if (PanelFeedLocationMapping != null && !string.IsNullOrEmpty(PanelFeedLocationMapping.ParameterName))
            {
                result.Add(PanelFeedLocationMapping.ParameterName);
            }

            if (FeederTagMapping != null && !string.IsNullOrEmpty(FeederTagMapping.ParameterName))
            {
                result.Add(FeederTagMapping.ParameterName);
            }

            if (FeederSetsMapping != null && !string.IsNullOrEmpty(FeederSetsMapping.ParameterName))
            {
                result.Add(FeederSetsMapping.ParameterName);
            }

            // Only ParameterName is read from each Mapping here. Nothing else a Mapping holds
            // affects whether it is listed.
            if (CarrierSizeMapping != null && !string.IsNullOrEmpty(CarrierSizeMapping.ParameterName))
            {
                result.Add(CarrierSizeMapping.ParameterName);
            }

            if (CarrierTypeMapping != null && !string.IsNullOrEmpty(CarrierTypeMapping.ParameterName))
            {
                result.Add(CarrierTypeMapping.ParameterName);
            }

            if (WireDatabaseMapping != null && !string.IsNullOrEmpty(WireDatabaseMapping.ParameterName))
            {
                result.Add(WireDatabaseMapping.ParameterName);
            }

            if (WireQuantityMapping != null && !string.IsNullOrEmpty(WireQuantityMapping.ParameterName))
            {
                result.Add(WireQuantityMapping.ParameterName);
            }

            if (WireSizeMapping != null && !string.IsNullOrEmpty(WireSizeMapping.ParameterName))
            {
                result.Add(WireSizeMapping.ParameterName);
            }

            if (WireTypeMapping != null && !string.IsNullOrEmpty(WireTypeMapping.ParameterName))
            {
                result.Add(WireTypeMapping.ParameterName);
            }

            if (WireInsulationMapping != null && !string.IsNullOrEmpty(WireInsulationMapping.ParameterName))
            {
                result.Add(WireInsulationMapping.ParameterName);
            }

            // Each per-conductor check matches its property one to one. A Mapping left out of this
            // method would never appear in the list, even with a name set.
            if (NeutralWireQuantityMapping != null && !string.IsNullOrEmpty(NeutralWireQuantityMapping.ParameterName))
            {
                result.Add(NeutralWireQuantityMapping.ParameterName);
            }

            if (NeutralWireSizeMapping != null && !string.IsNullOrEmpty(NeutralWireSizeMapping.ParameterName))
            {
                result.Add(NeutralWireSizeMapping.ParameterName);
            }

            if (NeutralWireTypeMapping != null && !string.IsNullOrEmpty(NeutralWireTypeMapping.ParameterName))
            {
                result.Add(NeutralWireTypeMapping.ParameterName);
            }

            if (NeutralWireInsulationMapping != null && !string.IsNullOrEmpty(NeutralWireInsulationMapping.ParameterName))
            {
                result.Add(NeutralWireInsulationMapping.ParameterName);
            }

            if (PhaseWireQuantityMapping != null && !string.IsNullOrEmpty(PhaseWireQuantityMapping.ParameterName))
            {
                result.Add(PhaseWireQuantityMapping.ParameterName);
            }

            if (PhaseWireSizeMapping != null && !string.IsNullOrEmpty(PhaseWireSizeMapping.ParameterName))
            {
                result.Add(PhaseWireSizeMapping.ParameterName);
            }

            if (PhaseWireTypeMapping != null && !string.IsNullOrEmpty(PhaseWireTypeMapping.ParameterName))
            {
                result.Add(PhaseWireTypeMapping.ParameterName);
            }

            if (PhaseWireInsulationMapping != null && !string.IsNullOrEmpty(PhaseWireInsulationMapping.ParameterName))
            {
                result.Add(PhaseWireInsulationMapping.ParameterName);
            }

            // Ground checks follow phase checks, matching the property order above.
            if (GroundQuantityMapping != null && !string.IsNullOrEmpty(GroundQuantityMapping.ParameterName))
            {
                result.Add(GroundQuantityMapping.ParameterName);
            }

            if (GroundSizeMapping != null && !string.IsNullOrEmpty(GroundSizeMapping.ParameterName))
            {
                result.Add(GroundSizeMapping.ParameterName);
            }

            if (GroundTypeMapping != null && !string.IsNullOrEmpty(GroundTypeMapping.ParameterName))
            {
                result.Add(GroundTypeMapping.ParameterName);
            }

            if (GroundInsulationMapping != null && !string.IsNullOrEmpty(GroundInsulationMapping.ParameterName))
            {
                result.Add(GroundInsulationMapping.ParameterName);
            }

            // Installation type is checked alone, before the three totals.
            if (InstallationTypeMapping != null && !string.IsNullOrEmpty(InstallationTypeMapping.ParameterName))
            {
                result.Add(InstallationTypeMapping.ParameterName);
            }

            if (TotalConduitLengthMapping != null && !string.IsNullOrEmpty(TotalConduitLengthMapping.ParameterName))
            {
                result.Add(TotalConduitLengthMapping.ParameterName);
            }

            if (TotalWireLengthMapping != null && !string.IsNullOrEmpty(TotalWireLengthMapping.ParameterName))
            {
                result.Add(TotalWireLengthMapping.ParameterName);
            }

            if (TotalConduitBendAnglesMapping != null && !string.IsNullOrEmpty(TotalConduitBendAnglesMapping.ParameterName))
            {
                result.Add(TotalConduitBendAnglesMapping.ParameterName);
            }

            // Status is collected after every wire and length entry and before the custom slots.
            if (StatusMapping != null && !string.IsNullOrEmpty(StatusMapping.ParameterName))
            {
                result.Add(StatusMapping.ParameterName);
            }

            // Custom slots are checked in numeric order, so a name in Custom3 comes before one in
            // Custom7 whichever was assigned first.
            if (Custom1Mapping != null && !string.IsNullOrEmpty(Custom1Mapping.ParameterName))
            {
                result.Add(Custom1Mapping.ParameterName);
            }

            if (Custom2Mapping != null && !string.IsNullOrEmpty(Custom2Mapping.ParameterName))
            {
                result.Add(Custom2Mapping.ParameterName);
            }

            if (Custom3Mapping != null && !string.IsNullOrEmpty(Custom3Mapping.ParameterName))
            {
                result.Add(Custom3Mapping.ParameterName);
            }

            if (Custom4Mapping != null && !string.IsNullOrEmpty(Custom4Mapping.ParameterName))
            {
                result.Add(Custom4Mapping.ParameterName);
            }

            if (Custom5Mapping != null && !string.IsNullOrEmpty(Custom5Mapping.ParameterName))
            {
                result.Add(Custom5Mapping.ParameterName);
            }

            if (Custom6Mapping != null && !string.IsNullOrEmpty(Custom6Mapping.ParameterName))
            {
                result.Add(Custom6Mapping.ParameterName);
            }

            if (Custom7Mapping != null && !string.IsNullOrEmpty(Custom7Mapping.ParameterName))
            {
                result.Add(Custom7Mapping.ParameterName);
            }

            if (Custom8Mapping != null && !string.IsNullOrEmpty(Custom8Mapping.ParameterName))
            {
                result.Add(Custom8Mapping.ParameterName);
            }

            if (Custom9Mapping != null && !string.IsNullOrEmpty(Custom9Mapping.ParameterName))
            {
                result.Add(Custom9Mapping.ParameterName);
            }

            // With all 45 mappings set to distinct non-empty names, the list has 45 entries.
            return result;
        }
    }
}
