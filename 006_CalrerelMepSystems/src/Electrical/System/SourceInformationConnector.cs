/*
 * Holds one feeder run's source data for an equipment connector, read either from Revit or from an
 * Excel feeder schedule row, and derives cable lengths from it. The Excel constructor copies the
 * row and looks up as many as four conductor records (wire, ground, phase, neutral) in the wire
 * database, noting whether both the wire and the ground were found. Each length method asks the
 * owning EquipmentConnector for a makeup length between the validated from and to names, adds it
 * to TotalLength and scales the sum by conductor quantities. When a Revit-read run lacks a
 * quantity, the owner's first Excel record supplies it. The tooltip status pairs runs across the
 * two sources by RunID.
 */
using Calrerel.MepSystems.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Calrerel.MepSystems.Electrical.System
{
    public class SourceInformationConnector : SourceInformationBase
    {
        /// <summary>
        /// Key that StatusForTooltip uses to pair this run with a run from the other source.
        /// </summary>
        public string RunID
        {
            set;
            get;
        }

        /// <summary>
        /// Run length before makeup; every length method adds the owner's makeup length to it.
        /// </summary>
        public double TotalLength
        {
            set;
            get;
        }

        public double MaximumPullLength
        {
            set;
            get;
        }

        public double TotalBendAngle
        {
            set;
            get;
        }
        public double MaximumBendAngle
        {
            set;
            get;
        }

        public string FromName
        {
            set;
            get;
        }

        public string FromLocation
        {
            set;
            get;
        }

        public string ToName
        {
            set;
            get;
        }

        public string ToLocation
        {
            set;
            get;
        }

        public string EquipmentSizeLabel
        {
            set;
            get;
        }

        public string PanelType
        {
            set;
            get;
        }

        public string Voltage
        {
            set;
            get;
        }

        public string PanelAicRating
        {
            set;
            get;
        }

        public string PanelFeedLocation
        {
            set;
            get;
        }

        public string FeederTag
        {
            set;
            get;
        }

        public int FeederSets
        {
            set;
            get;
        }

        public FeederSchedule.CarrierType CarrierType
        {
            set;
            get;
        }

        public double CarrierSize
        {
            set;
            get;
        }

        public string CarrierTypeString
        {
            set;
            get;
        }

        public string WireDatabaseLabel
        {
            set;
            get;
        }

        public int WireQuantity
        {
            set;
            get;
        }

        public string WireSizeLabel
        {
            set;
            get;
        }

        public string WireType
        {
            set;
            get;
        }

        public string WireInsulation
        {
            set;
            get;
        }

        public int PhaseWireQuantity
        {
            set;
            get;
        }

        public string PhaseWireSizeLabel
        {
            set;
            get;
        }

        public string PhaseWireType
        {
            set;
            get;
        }

        public string PhaseWireInsulation
        {
            set;
            get;
        }

        public int NeutralWireQuantity
        {
            set;
            get;
        }

        public string NeutralWireSizeLabel
        {
            set;
            get;
        }

        public string NeutralWireType
        {
            set;
            get;
        }

        public string NeutralWireInsulation
        {
            set;
            get;
        }

        public int GroundQuantity
        {
            set;
            get;
        }

        public string GroundSizeLabel
        {
            set;
            get;
        }

        public string GroundType
        {
            set;
            get;
        }

        public string GroundInsulation
        {
            set;
            get;
        }

        public string InstallationType
        {
            set;
            get;
        }

        public string Custom1
        {
            set;
            get;
        }

        public string Custom2
        {
            set;
            get;
        }

        public string Custom3
        {
            set;
            get;
        }

        public string Custom4
        {
            set;
            get;
        }

        public string Custom5
        {
            set;
            get;
        }

        public string Custom6
        {
            set;
            get;
        }

        public string Custom7
        {
            set;
            get;
        }

        public string Custom8
        {
            set;
            get;
        }

        public string Custom9
        {
            set;
            get;
        }

        /// <summary>
        /// Conductors for this run. The setter is private, so each constructor supplies a fresh
        /// list. The Excel constructor fills it in the order wire, ground, phase, neutral, adding
        /// each one only if the database has a match.
        /// </summary>
        public List<SourceInformationConnectorWire> Wires
        {
            private set;
            get;
        }

        /// <summary>
        /// True means a two-entry Wires list is read as wire at index 0 and ground at index 1. It
        /// starts true, so an instance from the Revit constructors treats any two entries that way.
        /// The Excel constructor clears it and sets it again only after a ground lookup succeeds.
        /// </summary>
        private bool wiresAreWireAndGround = true;

        // when reading from Revit
        public SourceInformationConnector() :
            this(null)
        {
        }

        /// <summary>
        /// Starts all quantities at zero and Wires empty. Nothing is looked up, so the length
        /// methods fall back on the scalar quantities and the owner's Excel data.
        /// </summary>
        public SourceInformationConnector(EquipmentConnector owner)
        {
            this.Owner = owner;
            this.WireQuantity = 0;
            this.PhaseWireQuantity = 0;
            this.NeutralWireQuantity = 0;
            this.GroundQuantity = 0;

            this.Wires = new List<SourceInformationConnectorWire>();
        }

        // when reading from Excel
        public SourceInformationConnector(EquipmentConnector owner, FeederSchedule.Record r, string fromName, string toName)
        {
            // Copies the schedule row field by field. fromName and toName come from the caller
            // rather than from the row.
            this.Owner = owner;
            this.RunID = r.RunID;
            this.FromName = fromName;
            this.FromLocation = r.OriginLocation;
            this.ToName = toName;
            this.ToLocation = r.DestinationLocation;
            this.EquipmentSizeLabel = r.EquipmentSizeLabel;
            this.PanelAicRating = r.PanelAicRating;
            this.PanelFeedLocation = r.PanelFeedLocation;
            this.PanelType = r.PanelType;
            this.Voltage = r.Voltage;
            this.CarrierSize = r.CarrierSize;
            this.CarrierType = r.CarrierType;
            this.CarrierTypeString = r.CarrierTypeString;
            this.FeederSets = r.FeederSets;
            this.FeederTag = r.FeederTag;
            this.WireDatabaseLabel = r.WireDatabaseLabel;
            this.WireQuantity = r.WireQuantity;
            // Size, type and insulation strings fall back to empty instead of null, so the
            // database lookups below always receive strings.
            this.WireSizeLabel = r.WireSizeLabel ?? string.Empty;
            this.WireType = r.WireType ?? string.Empty;
            this.WireInsulation = r.WireInsulation ?? string.Empty;
            this.PhaseWireQuantity = r.PhaseWireQuantity;
            this.PhaseWireSizeLabel = r.PhaseWireSizeLabel ?? string.Empty;
            this.PhaseWireType = r.PhaseWireType ?? string.Empty;
            this.PhaseWireInsulation = r.PhaseWireInsulation ?? string.Empty;
            this.NeutralWireQuantity = r.NeutralWireQuantity;
            this.NeutralWireSizeLabel = r.NeutralWireSizeLabel ?? string.Empty;
            this.NeutralWireType = r.NeutralWireType ?? string.Empty;
            this.NeutralWireInsulation = r.NeutralWireInsulation ?? string.Empty;
            this.GroundQuantity = r.GroundQuantity;
            this.GroundSizeLabel = r.GroundSizeLabel ?? string.Empty;
            this.GroundType = r.GroundType ?? string.Empty;
            this.GroundInsulation = r.GroundInsulation ?? string.Empty;
            this.InstallationType = r.InstallationType;
            this.Custom1 = r.Custom1;
            this.Custom2 = r.Custom2;
            this.Custom3 = r.Custom3;
            this.Custom4 = r.Custom4;
            this.Custom5 = r.Custom5;
            this.Custom6 = r.Custom6;
            this.Custom7 = r.Custom7;
            this.Custom8 = r.Custom8;
            this.Custom9 = r.Custom9;

            this.SourceType = SourceType.Excel;
            this.SourceDocumentIndex = r.SourceDocumentIndex;
            // One unique id per Excel record: the row's RecordIndex.
            this.UniqueIds = new List<string>(new string[1] { r.RecordIndex });

            this.Wires = new List<SourceInformationConnectorWire>();
            // Cleared first so the flag stays false unless the ground lookup below succeeds.
            this.wiresAreWireAndGround = false;

            {
                // create a wire
                {
                    // Every lookup shares WireDatabaseLabel. A null result means no matching
                    // record, and that conductor is skipped, so Wires can hold zero to four
                    // entries, each with a reel tension of 0.0.
                    WireRecord wr = WireDatabase.GetRecordByWireData(WireDatabaseLabel, WireType, WireSizeLabel, WireInsulation);
                    if (wr != null)
                    {
                        SourceInformationConnectorWire wire =
                            new SourceInformationConnectorWire(wr, this.WireQuantity, 0.0);
                        this.Wires.Add(wire);
                    }
                }

                // create a ground
                {
                    WireRecord wr = WireDatabase.GetRecordByWireData(WireDatabaseLabel, GroundType, GroundSizeLabel, GroundInsulation);
                    if (wr != null)
                    {
                        SourceInformationConnectorWire wire =
                             new SourceInformationConnectorWire(wr, this.GroundQuantity, 0.0);
                        this.Wires.Add(wire);
                        // True only when the wire lookup also matched, leaving wire at index 0 and
                        // ground at index 1. A later phase or neutral entry raises the count past
                        // two, so the two-entry checks in the length methods no longer apply.
                        this.wiresAreWireAndGround = (this.Wires.Count == 2);
                    }
                }

                // create a phase wire
                {
                    WireRecord wr = WireDatabase.GetRecordByWireData(WireDatabaseLabel, PhaseWireType, PhaseWireSizeLabel, PhaseWireInsulation);
                    if (wr != null)
                    {
                        SourceInformationConnectorWire wire =
                             new SourceInformationConnectorWire(wr, this.PhaseWireQuantity, 0.0);
                        this.Wires.Add(wire);
                    }
                }

                // create a neutral
                {
                    WireRecord wr = WireDatabase.GetRecordByWireData(WireDatabaseLabel, NeutralWireType, NeutralWireSizeLabel, NeutralWireInsulation);
                    if (wr != null)
                    {
                        SourceInformationConnectorWire wire =
                             new SourceInformationConnectorWire(wr, this.NeutralWireQuantity, 0.0);
                        this.Wires.Add(wire);
                    }
                }
            }
        }

        /// <summary>
        /// Returns conductor length for this run. With bForOneWireOnly it is run plus makeup for a
        /// single conductor; otherwise that sum is multiplied by a quantity taken from Wires or
        /// from the scalar fields. Returns 0.0 when Owner is not an EquipmentConnector.
        /// </summary>
        public double TotalWireLength(bool bForOneWireOnly = false)
        {
            string s1, s2;

            double ret = 0.0;

            EquipmentConnector temp = this.Owner as EquipmentConnector;
            if (temp != null)
            {
                // The names produced here, not FromName and ToName directly, select the makeup
                // length.
                temp.ValidateSicFromAndToNames(this, out s1, out s2);
                double l = temp.GetTotalWireMakeupLength(s1, s2);
                if (bForOneWireOnly)
                {
                    ret = this.TotalLength + l;
                }
                else
                {
                    // With exactly a wire plus ground pair only the first entry's quantity counts,
                    // giving the wire length alone. Example: TotalLength 100,
                    // makeup 10, quantities 4 and 1 give 440.
                    if (this.Wires.Count == 2 && this.wiresAreWireAndGround)
                    {
                        ret += ((this.TotalLength + l) * ((double)(this.Wires[0].Quantity)));
                    }
                    else if (this.Wires.Count > 0)
                    {
                        // Without the wire and ground pair, every listed conductor counts, ground
                        // included. Example: run 100, makeup 10, quantities 3, 1 and 1 give 110 ×
                        // 5 = 550.
                        foreach (SourceInformationConnectorWire wire in this.Wires)
                        {
                            ret += ((this.TotalLength + l) * ((double)(wire.Quantity)));
                        }
                    }
                    else
                    {
                        // No conductor records: a Revit-read run borrows the owner's first Excel
                        // record's quantity when its own quantity is zero.
                        SourceInformationConnector other = null;
                        if ((this.SourceType == SourceType.Revit) && (temp.ExcelSourceInformation.FirstOrDefault() != null))
                        {
                            other = temp.ExcelSourceInformation.FirstOrDefault() as SourceInformationConnector;
                        }

                        int quantity = WireQuantity;
                        if (quantity == 0 && other != null && other.WireQuantity > 0)
                        {
                            quantity = other.WireQuantity;
                        }

                        // Defaults to one conductor, so a run with no quantity anywhere still
                        // reports its length. Example: run 50, makeup 10, no quantities gives 60.
                        if (quantity == 0)
                        {
                            quantity = 1;
                        }

                        ret = ((this.TotalLength + l) * ((double)(quantity)));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns ground conductor length for this run, or 0.0 when Owner is not an
        /// EquipmentConnector.
        /// </summary>
        public double TotalGroundLength()
        {
            string s1, s2;

            double ret = 0.0;

            EquipmentConnector temp = this.Owner as EquipmentConnector;
            if (temp != null)
            {
                temp.ValidateSicFromAndToNames(this, out s1, out s2);
                double l = temp.GetTotalWireMakeupLength(s1, s2);
                // Uses the second of two wires as the ground only when the Excel
                // constructor found the wire and ground records and no phase or neutral records.
                if (this.Wires.Count == 2 && this.wiresAreWireAndGround)
                {
                    ret += ((this.TotalLength + l) * ((double)(this.Wires[1].Quantity)));
                }
                else
                {
                    SourceInformationConnector other = null;
                    if ((this.SourceType == SourceType.Revit) && (temp.ExcelSourceInformation.FirstOrDefault() != null))
                    {
                        other = temp.ExcelSourceInformation.FirstOrDefault() as SourceInformationConnector;
                    }

                    // Unlike TotalWireLength there is no default of one. With no ground quantity
                    // here or in the first Excel record, the result is 0.0. Example: run 100,
                    // makeup 10, GroundQuantity 2 gives 220.
                    int quantity = GroundQuantity;
                    if (quantity == 0 && other != null && other.GroundQuantity > 0)
                    {
                        quantity = other.GroundQuantity;
                    }

                    ret = ((this.TotalLength + l) * ((double)(quantity)));
                }
            }

            return ret;
        }

        /// <summary>
        /// Length of the run counted once, plus makeup, ignoring all quantities. Returns 0.0
        /// without an EquipmentConnector owner.
        /// </summary>
        public double TotalCircuitLength()
        {
            string s1, s2;
            double ret = 0.0;
            EquipmentConnector temp = this.Owner as EquipmentConnector;
            if (temp != null)
            {
                temp.ValidateSicFromAndToNames(this, out s1, out s2);
                double l = temp.GetTotalWireMakeupLength(s1, s2);
                ret = this.TotalLength + l;
            }
            return ret;
        }

        /// <summary>
        /// Passes through the owning connector's status, so Owner must be an EquipmentConnector
        /// when this is read.
        /// </summary>
        public string Status
        {
            get
            {
                return (this.Owner as EquipmentConnector).Status;
            }
        }

        /// <summary>
        /// Reports whether a run with the same RunID exists in the other source's list on the
        /// owner. An Excel run is checked against the Revit list, and a Revit run against the Excel
        /// list. Returns an empty string without an EquipmentConnector owner or for any other
        /// source type.
        /// </summary>
        public string StatusForTooltip
        {
            get
            {
                string s = "";

                EquipmentConnector temp = this.Owner as EquipmentConnector;
                if (temp != null)
                {
                    switch (this.SourceType)
                    {
                        case SourceType.Excel:
                            {
                                // Only the first match is needed, so several runs sharing a RunID
                                // still give Found.
                                SourceInformationConnector si = temp.RevitSourceInformation.FirstOrDefault(x => (x as SourceInformationConnector).RunID == this.RunID) as SourceInformationConnector;
                                if (si != null)
                                {
                                    s = "Found";
                                }
                                else
                                {
                                    s = "Not in Revit";
                                }
                            }
                            break;
                        case SourceType.Revit:
                            {
                                SourceInformationConnector si = temp.ExcelSourceInformation.FirstOrDefault(x => (x as SourceInformationConnector).RunID == this.RunID) as SourceInformationConnector;
                                if (si != null)
                                {
                                    s = "Found";
                                }
                                else
                                {
                                    s = "Not in Excel";
                                }
                            }

                            break;
                    }
                }

                return s;
            }
        }
    }
}
