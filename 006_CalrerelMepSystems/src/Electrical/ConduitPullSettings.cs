/*
 * Holds the inputs for pulling wires through one conduit and derives pull limits from them. The
 * inputs are three parallel lists, where index i of WiresQuantity and WiresReelResistance
 * describes Wires[i], plus a safety factor, a bend limit, a reel-resistance option and the conduit
 * inside diameter. The query methods compute totals, the weakest or widest wire in use, a
 * configuration class, a weight correction factor, and the allowable tension and sidewall
 * pressure. Most of them fall back to 0, null, 1 or Unknown when the list counts differ, so
 * callers must add to each list at the same index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrerel.MepSystems.Model;

namespace Calrerel.MepSystems.Electrical
{
    public class ConduitPullSettings
    {
        public ConduitPullSettings()
        {
            Wires = new List<WireRecord>();
            WiresQuantity = new List<int>();
            WiresReelResistance = new List<double>();

            // A SafetyFactor of 0.6 lets the allowable values use 60% of rated strength, and
            // OutputText prints it as "60.0%".
            SafetyFactor = 0.6;
            MaximumTotalBendAngle = 270.0;

            // With the multiplier on, TotalReelResistance derives resistance from weight per foot
            // and ignores WiresReelResistance.
            UseReelResistanceMultiplier = true;
            ReelResistanceMultiplier = 25;

            // While this stays 0, WireConfiguration returns Unknown and
            // CombinedWeightCorrectionFactor returns 1.
            ConduitInsideDiameter = 0.0;
        }

        /// <summary>
        /// The setters are private, so the lists are edited in place and never replaced.
        /// </summary>
        public List<WireRecord> Wires { get; private set; }
        public List<int> WiresQuantity { get; private set; }
        public List<double> WiresReelResistance { get; private set; }

        public double SafetyFactor { get; set; }         
        public double MaximumTotalBendAngle { get; set; }
        /// <summary>
        /// The constructor does not set this, so it starts at 0.
        /// </summary>
        public double MaximumPullLength { get; set; }

        public bool UseReelResistanceMultiplier { get; set; }
        public double ReelResistanceMultiplier { get; set; }

        public double ConduitInsideDiameter { get; set; }


        /// <summary>
        /// Get total wire quantity within the pull
        /// </summary>
        /// <returns></returns>
        public int TotalWireQuantity()
        {
            // A count mismatch yields 0, which the other methods treat as a pull with no wires.
            if (Wires.Count == WiresQuantity.Count)
            {
                return WiresQuantity.Sum(x => x);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Given information on wires pulling, conduit type and conduit size - Figure out type if could using a simple set of rules
        /// </summary>
        /// <returns></returns>
        public WireConfigurationType WireConfiguration()
        {
            // The value stays Unknown unless there is a wire in use, a positive inside diameter
            // and a positive total.
            WireConfigurationType configuration = WireConfigurationType.Unknown;

            //Get total wire quantity, wire with largest diam and largest inside diameter of a conduit
            int totalWireQuantity = TotalWireQuantity();
            WireRecord wireWithLargestOutsideDiameter = WireWithLargestOutsideDiameter();
           
            //If there are wires and conduit inside diameter is valid
            if (wireWithLargestOutsideDiameter != null && ConduitInsideDiameter > 0 && totalWireQuantity > 0)
            {
                // The class depends on the total conductor count and, for 3 or 4 wires, on the
                // ratio of inside diameter to the largest wire diameter.
                switch (totalWireQuantity)
                {
                    case 1:
                        configuration = WireConfigurationType.Single;
                        break;
                    case 2:
                        configuration = WireConfigurationType.Triangular;
                        break;
                    case 3:
                        // Example: three 1.0 in wires in a 2.4 in conduit give a ratio of 2.4, so
                        // Triangular; in a 3.0 in conduit they are Cradled.
                        if ((ConduitInsideDiameter/wireWithLargestOutsideDiameter.Diameter) < 2.5)
                        {
                            configuration = WireConfigurationType.Triangular;
                        }
                        else
                        {
                            configuration = WireConfigurationType.Cradled;
                        }
                        break;
                    case 4:
                        // Example: four 1.0 in wires in a 2.9 in conduit are Diamond; at a ratio
                        // of 3 or more they are Cradled.
                        if ((ConduitInsideDiameter / wireWithLargestOutsideDiameter.Diameter) < 3)
                        {
                            configuration = WireConfigurationType.Diamond;
                        }
                        else
                        {
                            configuration = WireConfigurationType.Cradled;
                        }
                        break;
                    default:
                        // Five or more wires are always Complex, whatever the diameters.
                        configuration = WireConfigurationType.Complex;
                        break;
                }
            }            
            return configuration;
        }

        /// <summary>
        /// Get a wire with the lowest Tensile Strength
        /// </summary>
        /// <returns></returns>
        public WireRecord WireWithLowestTensileStrength()
        {
            // Only entries with a positive quantity compete, and on a tie the earliest one wins.
            // The result is null if none qualify or the counts differ.
            WireRecord RetWire = null;

            if (Wires.Count == WiresQuantity.Count)
            {
                for (int i = 0; i < Wires.Count; i++)
                {
                    if (WiresQuantity[i] > 0)
                    {
                        if (RetWire == null || Wires[i].TensileStrength < RetWire.TensileStrength)
                        {
                            RetWire = Wires[i];
                        }
                    }
                }
            }

            return RetWire;
        }

        /// <summary>
        /// Get a wire with the lowest Sidewall Strength
        /// </summary>
        /// <returns></returns>
        public WireRecord WireWithLowestSidewallStrength()
        {
            // Same selection rules as WireWithLowestTensileStrength, applied to sidewall strength.
            WireRecord RetWire = null;

            if (Wires.Count == WiresQuantity.Count)
            {
                for (int i = 0; i < Wires.Count; i++)
                {
                    if (WiresQuantity[i] > 0)
                    {
                        if (RetWire == null || Wires[i].SidewallStrength < RetWire.SidewallStrength)
                        {
                            RetWire = Wires[i];
                        }
                    }
                }
            }

            return RetWire;
        }

        /// <summary>
        /// Get wire with lagest diameter
        /// </summary>
        /// <returns></returns>
        public WireRecord WireWithLargestOutsideDiameter()
        {
            // Same selection rules, keeping the largest diameter. WireConfiguration uses it for
            // its diameter ratio.
            WireRecord RetWire = null;

            if (Wires.Count == WiresQuantity.Count)
            {
                for (int i = 0; i < Wires.Count; i++)
                {
                    if (WiresQuantity[i] > 0)
                    {
                        if (RetWire == null || Wires[i].Diameter > RetWire.Diameter)
                        {
                            RetWire = Wires[i];
                        }
                    }
                }
            }

            return RetWire;
        }

        /// <summary>
        /// Return total reel resistance based on Wire quantity multiplied by the provide wire reel resitance 
        /// </summary>
        /// <returns></returns>
        public double TotalReelResistance()
        {
            double RetValue = 0;

            // The reel list must match as well, otherwise the result is 0.
            if (Wires.Count == WiresQuantity.Count && Wires.Count == WiresReelResistance.Count)
            {
                for (int i = 0; i < Wires.Count; i++)
                {
                    // Example: 3 wires at 0.5 lb/ft with a multiplier of 25 give 3 × 25 × 0.5 =
                    // 37.5.
                    if (UseReelResistanceMultiplier)
                    {
                        //You say it's the CPW weight times the pull length, but I find I just use CPW weight and the reel resistance is already for the full pull
                        RetValue += WiresQuantity[i] * ReelResistanceMultiplier * Wires[i].WeightPerFoot;
                    }
                    else
                    {
                        // Each entry adds its quantity times its own reel resistance.
                        RetValue += WiresQuantity[i] * WiresReelResistance[i];
                    }

                }
            }

            return RetValue;
        }

        /// <summary>
        /// Total Weight Per Foot
        /// </summary>
        /// <returns></returns>
        public double TotalWeightPerFoot()
        {
            double RetValue = 0;

            // Entries with zero quantity add nothing, and a count mismatch returns 0.
            if (Wires.Count == WiresQuantity.Count)
            {
                for (int i = 0; i < Wires.Count; i++)
                {
                    RetValue += WiresQuantity[i] * Wires[i].WeightPerFoot;
                }
            }

            return RetValue;
        }

        /// <summary>
        /// Return the ratio of sum of wires X (distance to each wire from wall) to total wire quantity
        /// Returns 1 if there is no wire or 1 wire
        /// </summary>
        /// <returns></returns>
        public double CombinedWeightCorrectionFactor()
        {
            // It returns 1 when there are no wires, no positive inside diameter or mismatched
            // counts.
            double RetValue = 1;

            if (Wires.Count == WiresQuantity.Count && TotalWireQuantity() > 0 && ConduitInsideDiameter > 0)
            {
                double SumX = 0;
                for (int i = 0; i < Wires.Count; i++)
                {
                    if (WiresQuantity[i] > 0)
                    {
                        // Every wire uses the configuration of the whole pull, so one formula
                        // applies to all entries.
                        switch (WireConfiguration())
                        {
                            case WireConfigurationType.Triangular:
                                // d/(D−d) with d = 1 and D = 3 is 0.5, giving 1/√0.75 ≈ 1.155.
                                // When D−d ≤ d, the root's argument is zero or negative, so the
                                // result is infinite or NaN.
                                SumX += WiresQuantity[i] * (1.0 / Math.Sqrt(1.0 - Math.Pow(Wires[i].Diameter / (ConduitInsideDiameter - Wires[i].Diameter), 2)));
                                break;
                            case WireConfigurationType.Cradled:
                                // Example: d = 1 and D = 4 give a ratio of 1/3, so 1 + 4/3 × 1/9 ≈
                                // 1.148.
                                SumX += WiresQuantity[i] * (1.0 + 4.0 / 3.0 * Math.Pow(Wires[i].Diameter / (ConduitInsideDiameter - Wires[i].Diameter), 2));
                                break;
                            case WireConfigurationType.Diamond:
                                // Example: d = 1 and D = 2.5 give a ratio of 0.667, so 1 + 2 ×
                                // 0.444 ≈ 1.889.
                                SumX += WiresQuantity[i] * (1.0 + 2 * Math.Pow(Wires[i].Diameter / (ConduitInsideDiameter - Wires[i].Diameter), 2));
                                break;
                            case WireConfigurationType.Complex:
                                // Complex pulls use a flat 1.4 per wire, with no diameter term.
                                SumX += WiresQuantity[i] * 1.4;
                                break;
                            case WireConfigurationType.Unknown:
                            case WireConfigurationType.Single:
                                // Each wire counts as 1, so a single wire yields exactly 1.
                                SumX += WiresQuantity[i];
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Dividing by the total gives a quantity-weighted average. Example: 3 wires at
                // 1.155 each give 3.465 / 3 = 1.155.
                RetValue = SumX / TotalWireQuantity();
            }

            return RetValue;
        }

        /// <summary>
        /// Return allowable total tension 
        /// </summary>
        /// <returns></returns>
        public double AllowableTotalTension()
        {
            double RetValue = 0;

            WireRecord wire = WireWithLowestTensileStrength();
            if (wire != null)
            {
                // The weakest wire's strength applies to every conductor. Example: 3 wires,
                // weakest 500 lb, factor 0.6 give 500 × 3 × 0.6 = 900 lb.
                RetValue = wire.TensileStrength * TotalWireQuantity() * SafetyFactor;
            }

            return RetValue;
        }

        /// <summary>
        /// Return allowable sidewall pressure
        /// </summary>
        /// <returns></returns>
        public double AllowableSidewallPressure()
        {
            double RetValue = 0;
            WireRecord wire = WireWithLowestSidewallStrength();
            if (wire != null)
            {
                // Unlike tension, this is not multiplied by the wire count.
                RetValue = wire.SidewallStrength * SafetyFactor;
            }
            return RetValue;
        }

        /// <summary>
        /// Builds a one-line summary that starts with a newline. The Wires field lists every ID,
        /// including entries with zero quantity.
        /// </summary>
        public string OutputText()
        {
            //Conduit Settings

            string strLowestWireID = "";
            WireRecord lowestWire = WireWithLowestTensileStrength();
            if (lowestWire != null)
            {
                strLowestWireID = lowestWire.ID;
            }

            string strWires = "";
            foreach (WireRecord wire in Wires)
            {
                // The separator is added only once text exists, so the list has no leading
                // semicolon.
                if (!string.IsNullOrEmpty(strWires))
                {
                    strWires += ";";
                }
                strWires += wire.ID;
            }

            string ret = "\nSETTINGS:  LowestStrengthWire=" + strLowestWireID + "  Wires=" + strWires + "  NumberOfWires=" + TotalWireQuantity().ToString()
                            + "  SafetyFactor=" + (SafetyFactor * 100).ToString("F1") + "%  WireConfiguration=" + WireConfiguration().ToString()
                            + "  MaxTotalBend=" + MaximumTotalBendAngle.ToString();

            if (UseReelResistanceMultiplier)
            {
                // Each branch begins with " deg", which closes the MaxTotalBend field before the
                // reel value.
                ret += " deg  ReelMultiplier=" + ReelResistanceMultiplier.ToString();
            }
            else
            {
                ret += " deg  ReelResistance=" + TotalReelResistance().ToString() + " lbs";
            }

            return ret;
        }
    }
}
