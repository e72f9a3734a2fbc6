/*
 * Builds wire length report rows from a Project's equipment connectors, then joins rows of the
 * same run that meet at an unspliced junction box into single rows. Each source information
 * connector gives one row per listed wire, or a phase row plus an optional ground row when it
 * lists no wires. Junction box names are first replaced by element ids from the supplied
 * dictionary. Rows are built and merged in a local list for each connector and only then appended
 * to the result, so rows from different connectors are never merged.
 */
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.Systems.Feeder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.MepSystems.FeederSchedule
{
    /// <summary>
    /// Holds only the logger passed in, and GenerateItems works entirely on local lists, so one
    /// instance can produce several reports in turn.
    /// </summary>
    public class WireLengthReportGenerator
    {
        private ILogger logger;
        public WireLengthReportGenerator(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Builds a new list on each call, and a project with no equipment connectors gives an
        /// empty list. The dictionary is keyed by the raw junction box names from
        /// ValidateSicFromAndToNames.
        /// </summary>
        public IEnumerable<WireLengthReportItem> GenerateItems(Project project, Dictionary<string, JunctionBoxData> junctionBoxElementInfo)
        {
            List<WireLengthReportItem> wireLengthData = new List<WireLengthReportItem>();

            // Counts equipment connectors from 1 in the order the Values collection yields them.
            // It becomes Run when a connector without listed wires has a blank RunID.
            int index = 0;
            foreach (EquipmentConnector equipmentConnector in project.AllEquipmentConnectors.Values)
            {
                // Initiaize the wire result items list for every new equipment connector.
                index++;
                var equipmentConnectorWireLengthData = new List<WireLengthReportItem>();

                foreach (SourceInformationConnector sic in equipmentConnector.RevitSourceInformation)
                {
                    string from;
                    string to;

                    // from and to keep the raw names, which are what GetTotalConnectors and
                    // GetTotalWireMakeupLength receive below. fromElement and toElement may
                    // instead become junction box element ids, and those are what rows show and
                    // merging compares.
                    equipmentConnector.ValidateSicFromAndToNames(sic, out from, out to);
                    var fromElement = from;
                    var toElement = to;
                    // Ends default to spliced and not a junction box. An ordinary equipment end
                    // therefore never satisfies the merge test, which needs an unspliced junction
                    // box on both rows.
                    bool isSplicedFrom = true;
                    bool isSplicedTo = true;
                    bool isJBoxFrom = false;
                    bool isJBoxTo = false;

                    // Both checks are needed. A name that looks like a junction box but has no
                    // dictionary entry keeps its name and the spliced default, so it cannot be
                    // merged through.
                    if (Project.IsJBoxName(from) && junctionBoxElementInfo.ContainsKey(from))
                    {
                        // Junction box element info found.

                        fromElement = junctionBoxElementInfo[from].ElementId;
                        isSplicedFrom = junctionBoxElementInfo[from].IsSpliced;
                        isJBoxFrom = true;

                    }

                    if (Project.IsJBoxName(to) && junctionBoxElementInfo.ContainsKey(to))
                    {
                        // Junction box element info found.

                        toElement = junctionBoxElementInfo[to].ElementId;
                        isSplicedTo = junctionBoxElementInfo[to].IsSpliced;
                        isJBoxTo = true;

                    }

                    // When wires are listed, each becomes a row, and only the second in the list
                    // (wireIndex 1) is marked as ground. Otherwise the row comes from the
                    // connector's own wire fields.
                    if (sic.Wires.Count > 0)
                    {
                        int wireIndex = 0;
                        foreach (var wire in sic.Wires)
                        {
                            // Couplings counts one per full 10 units of conduit, less 0.001 so an
                            // exact multiple does not add one. Lengths 25, 10 and 20.5 give 2, 0
                            // and 2, and non-conduit carriers get 0. WireLength adds makeup length
                            // to carrier length, and TotalWireLength multiplies it by quantity:
                            // length 40, makeup 5 and quantity 3 give 45 and 135. Run is RunID as
                            // is, with no index fallback.
                            equipmentConnectorWireLengthData.Add(new WireLengthReportItem()
                            {
                                Run = sic.RunID,
                                Carrier = sic.CarrierType.ToString(),
                                Type = sic.CarrierTypeString,
                                Length = sic.TotalLength,
                                Size = sic.CarrierSize,
                                From = fromElement,
                                To = toElement,
                                Couplings = sic.CarrierType == CarrierType.Conduit ? Convert.ToInt32(Math.Floor((sic.TotalLength - 0.001) / 10d)) : 0,
                                Connectors = equipmentConnector.Owner.GetTotalConnectors(from, to),
                                WireLength = sic.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(from, to),
                                WireMaterial = wire.Material,
                                WireInsulation = wire.Insulation,
                                WireSize = wire.Gauge,
                                WireQuantity = wire.Quantity,
                                WireDatabase = wire.Database,
                                WireType = wire.WireType.ToString(),
                                TotalWireLength = (sic.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(from, to)) * wire.Quantity,
                                Ground = wireIndex == 1 ? "Yes" : "No",
                                Status = equipmentConnector.Status,
                                IsSplicedFrom = isSplicedFrom,
                                IsSplicedTo = isSplicedTo,
                                IsJBoxFrom = isJBoxFrom,
                                IsJBoxTo = isJBoxTo,
                                JunctionsVisited = string.Empty,
                            });

                            wireIndex++;
                        }

                    }
                    else
                    {
                        // A blank or whitespace RunID becomes the connector index. Rows of
                        // connector 3 without ids therefore share Run "3" and can merge with each
                        // other.
                        equipmentConnectorWireLengthData.Add(new WireLengthReportItem()
                        {

                            Run = string.IsNullOrWhiteSpace(sic.RunID) ? index.ToString() : sic.RunID,
                            Carrier = sic.CarrierType.ToString(),
                            Type = sic.CarrierTypeString,
                            Length = sic.TotalLength,
                            Size = sic.CarrierSize,
                            From = fromElement,
                            To = toElement,
                            Couplings = sic.CarrierType == CarrierType.Conduit ? Convert.ToInt32(Math.Floor((sic.TotalLength - 0.001) / 10d)) : 0,
                            Connectors = equipmentConnector.Owner.GetTotalConnectors(from, to),
                            WireLength = sic.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(from, to),
                            WireMaterial = sic.WireType,
                            WireInsulation = sic.WireInsulation,
                            WireSize = sic.WireSizeLabel,
                            WireQuantity = sic.WireQuantity,
                            WireDatabase = sic.WireDatabaseLabel,
                            WireType = sic.WireType,
                            TotalWireLength = (sic.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(from, to)) * sic.WireQuantity,
                            Ground = "No",
                            Status = equipmentConnector.Status,
                            IsSplicedFrom = isSplicedFrom,
                            IsSplicedTo = isSplicedTo,
                            IsJBoxFrom = isJBoxFrom,
                            IsJBoxTo = isJBoxTo,
                            JunctionsVisited = string.Empty,
                        });

                        // The ground row is added only with a size label and a positive quantity.
                        // It reuses WireDatabaseLabel and WireType from the phase fields, and its
                        // Ground "Yes" stops it merging with the phase row.
                        if (!string.IsNullOrEmpty(sic.GroundSizeLabel) && sic.GroundQuantity > 0)
                        {
                            // Also include ground wire information.

                            equipmentConnectorWireLengthData.Add(new WireLengthReportItem()
                            {
                                Run = string.IsNullOrWhiteSpace(sic.RunID) ? index.ToString() : sic.RunID,
                                Carrier = sic.CarrierType.ToString(),
                                Type = sic.CarrierTypeString,
                                Length = sic.TotalLength,
                                Size = sic.CarrierSize,
                                From = fromElement,
                                To = toElement,
                                Couplings = sic.CarrierType == CarrierType.Conduit ? Convert.ToInt32(Math.Floor((sic.TotalLength - 0.001) / 10d)) : 0,
                                Connectors = equipmentConnector.Owner.GetTotalConnectors(from, to),
                                WireLength = sic.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(from, to),
                                WireMaterial = sic.GroundType,
                                WireInsulation = sic.GroundInsulation,
                                WireSize = sic.GroundSizeLabel,
                                WireQuantity = sic.GroundQuantity,
                                WireDatabase = sic.WireDatabaseLabel,
                                WireType = sic.WireType,
                                TotalWireLength = (sic.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(from, to)) * sic.GroundQuantity,
                                Ground = "Yes",
                                Status = equipmentConnector.Status,
                                IsSplicedFrom = isSplicedFrom,
                                IsSplicedTo = isSplicedTo,
                                IsJBoxFrom = isJBoxFrom,
                                IsJBoxTo = isJBoxTo,
                                JunctionsVisited = string.Empty,
                            });

                        }
                    }

                }


                // Each j that joins into i is removed, and j restarts just after i so no item is
                // skipped. Because i then has new ends, it can join more items further along,
                // chaining several runs through successive junction boxes into one line.
                for (int i = 0; i < equipmentConnectorWireLengthData.Count - 1; i++)
                {
                    // After a merge j is set to i, and the loop increment brings it back to i + 1.
                    // Rows after i are then rescanned against the extended item i.
                    for (int j = i + 1; j < equipmentConnectorWireLengthData.Count; j++)
                    {
                        string junctionName, destinationName;

                        // Order matters: row i is item1 and survives, while row j supplies the
                        // shared junction and its far end.
                        if (WiresAreCompatibleAndConnectedAtJunction(equipmentConnectorWireLengthData[i], equipmentConnectorWireLengthData[j], out junctionName, out destinationName))
                        {
                            // Row j is the source and row i the destination, so i absorbs j's
                            // lengths, counts, status and far end.
                            CombineWireResultItems(equipmentConnectorWireLengthData[j], equipmentConnectorWireLengthData[i], junctionName, destinationName);

                            // Removing shifts every later row down one place, which is why j is
                            // reset instead of simply advancing.
                            equipmentConnectorWireLengthData.RemoveAt(j);
                            j = i;

                        }
                    }

                }

                wireLengthData.AddRange(equipmentConnectorWireLengthData);
            }
            return wireLengthData;
        }

        /// <summary>
        /// This function assumes that the two wire items have only one common junction box that they have in common and can be used to combine them into one wire item length.
        /// </summary>
        private bool WiresAreCompatibleAndConnectedAtJunction(WireLengthReportItem item1, WireLengthReportItem item2, out string junctionName, out string destinationName)
        {
            // Both outputs stay empty whenever false is returned.
            junctionName = string.Empty;
            destinationName = string.Empty;

            // Rows must agree on run, ground flag, wire size, material, insulation and quantity,
            // and must not have identical From and To. They must also share an end that is an
            // unspliced junction box in both rows. A→J and J→B at unspliced J match through
            // item1.To == item2.From, but the same rows spliced at J do not.
            if (item1.Run == item2.Run &&
                item1.Ground == item2.Ground &&
                item1.WireSize == item2.WireSize &&
                item1.WireMaterial == item2.WireMaterial &&
                item1.WireInsulation == item2.WireInsulation &&
                item1.WireQuantity == item2.WireQuantity &&
                !(item1.From == item2.From && item1.To == item2.To) &&
                (
                !item1.IsSplicedFrom && item1.IsJBoxFrom && item1.From == item2.From && item2.IsJBoxFrom && !item2.IsSplicedFrom ||
                !item1.IsSplicedFrom && item1.IsJBoxFrom && item1.From == item2.To && item2.IsJBoxTo && !item2.IsSplicedTo ||
                !item1.IsSplicedTo && item1.IsJBoxTo && item1.To == item2.From && item2.IsJBoxFrom && !item2.IsSplicedFrom ||
                !item1.IsSplicedTo && item1.IsJBoxTo && item1.To == item2.To && item2.IsJBoxTo && !item2.IsSplicedTo
                ))
            {

                // Plain equality is tested in the order From/From, From/To, To/From, To/To, and
                // the first equal pair wins. junctionName is that shared value and destinationName
                // is item2's other end, so A→J and J→B give J and B.
                if (item1.From == item2.From)
                {
                    junctionName = item2.From;
                    destinationName = item2.To;
                }
                else if (item1.From == item2.To)
                {
                    junctionName = item2.To;
                    destinationName = item2.From;
                }
                else if (item1.To == item2.From)
                {
                    junctionName = item2.From;
                    destinationName = item2.To;
                }
                else if (item1.To == item2.To)
                {
                    junctionName = item2.To;
                    destinationName = item2.From;
                }

                return true;

            }

            return false;
        }


        /// <summary>
        /// Folds itemSource into itemDestination and leaves itemSource unchanged for the caller to
        /// remove. Counts and all three lengths are summed over the joined segments. Carrier, size
        /// and wire fields keep the destination's values.
        /// </summary>
        private void CombineWireResultItems(WireLengthReportItem itemSource, WireLengthReportItem itemDestination, string junctionName, string destinationName)
        {
            itemDestination.Connectors += itemSource.Connectors;
            itemDestination.Couplings += itemSource.Couplings;

            itemDestination.Length += itemSource.Length;
            itemDestination.TotalWireLength += itemSource.TotalWireLength;
            itemDestination.WireLength += itemSource.WireLength;

            // If the destination is Valid and the Source is Warning, update the Destination status to Warning.
            if (itemDestination.Status.StartsWith("Valid") && !itemSource.Status.StartsWith("Valid"))
            {
                // A status not starting with "Valid" replaces a Valid one. Once a merged row holds
                // a non-Valid status, later merges keep that first one.
                itemDestination.Status = itemSource.Status;
            }


            // Determine the direction by identifying which is the common junction between the two wire length reports.
            if (!string.IsNullOrEmpty(itemDestination.JunctionsVisited))
            {
                // Builds a comma-separated list in merge order, such as "J1, J2" after chaining
                // A→J1, J1→J2 and J2→B.
                itemDestination.JunctionsVisited += ", ";
            }

            itemDestination.JunctionsVisited += junctionName;

            // Swapping the shared end for the far end lets row i merge again: A→J1 plus J1→J2
            // becomes A→J2 with J1 visited, ready to meet J2→B. If neither end equals
            // junctionName, both ends stay as they are.
            if (itemDestination.From == junctionName)
            {
                // Destination's From value will be replaced with the source's To, as it will be the source for the next comparison.
                itemDestination.From = destinationName;
            }
            else if (itemDestination.To == junctionName)
            {
                // Destination's To value will be replaced with the source's From, as it will be the source for the next comparison.
                itemDestination.To = destinationName;

            }


        }
    }

    /// <summary>
    /// One report row. CombineWireResultItems changes rows in place, so a merged row's values are
    /// totals over every segment it absorbed.
    /// </summary>
    public class WireLengthReportItem
    {
        /// <summary>
        /// From SourceInformationConnector.RunID, if not empty. Otherwise, use index of EquipmentConnector.
        /// </summary>
        public string Run { get; set; }

        /// <summary>
        /// Source element name, or the junction box element id.
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// Destination element name, or the junction box element id.
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// SourceInformationConnector.CarrierType
        /// </summary>
        public string Carrier { get; set; }

        /// <summary>
        /// SourceInformationConnector.CarrierSize
        /// </summary>
        public double Size { get; set; }

        /// <summary>
        /// SourceInformationConnector.CarrierTypeString
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// SourceInformationConnector.TotalLength
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// Number of couplings, for conduit carriers only.
        /// </summary>
        public int Couplings { get; set; }

        /// <summary>
        /// Total connectors between the source and the destination.
        /// </summary>
        public int Connectors { get; set; }

        /// <summary>
        /// Carrier length plus the wire makeup length.
        /// </summary>
        public double WireLength { get; set; }

        /// <summary>
        /// Wire material.
        /// </summary>
        public string WireMaterial { get; set; }

        /// <summary>
        /// Wire insulation.
        /// </summary>
        public string WireInsulation { get; set; }

        /// <summary>
        /// Wire quantity.
        /// </summary>
        public int WireQuantity { get; set; }

        /// <summary>
        /// Wire size label.
        /// </summary>
        public string WireSize { get; set; }

        /// <summary>
        /// Wire database label.
        /// </summary>
        public string WireDatabase { get; set; }

        /// <summary>
        /// Wire type.
        /// </summary>
        public string WireType { get; set; }

        /// <summary>
        /// WireLength multiplied by WireQuantity.
        /// </summary>
        public double TotalWireLength { get; set; }

        /// <summary>
        /// Yes if this is a ground wire, otherwise No
        /// </summary>
        public string Ground { get; set; }

        /// <summary>
        /// EquipmentConnector.Status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// True when From was replaced by a junction box element id. Together with IsSplicedFrom it
        /// decides whether this end may join another row.
        /// </summary>
        public bool IsJBoxFrom { get; set; }

        public bool IsJBoxTo { get; set; }

        /// <summary>
        /// Stays true for ends that are not known junction boxes, and a merge needs it false on the
        /// shared end.
        /// </summary>
        public bool IsSplicedFrom { get; set; }

        public bool IsSplicedTo { get; set; }

        /// <summary>
        /// Empty for an unmerged row, otherwise the comma-separated junction names it was merged
        /// through.
        /// </summary>
        public string JunctionsVisited { get; set; }
    }
}
