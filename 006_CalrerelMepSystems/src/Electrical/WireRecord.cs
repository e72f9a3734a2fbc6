/*
 * Carries one wire type's catalogue data: identifying strings (database, ID, material, gauge,
 * insulation) and the physical values (diameter, weight per foot, tensile and sidewall strength)
 * that pull calculations compare and sum. The constructor makes every string empty rather than
 * null and every number zero, and leaves WireType at its default.
 */
using Calrerel.MepSystems.Model;

namespace Calrerel.MepSystems.Electrical
{
    public class WireRecord
    {
        public WireRecord()
        {
            Database = "";
            ID = "";
            Material = "";
            Gauge = "";
            Insulation = "";
            Diameter = 0;
            WeightPerFoot = 0;
            TensileStrength = 0;
            SidewallStrength = 0;
        }

        /// <summary>
        /// Return wire data in a text string (From Legacy)
        /// </summary>
        /// <returns></returns>
        public string OutputText()
        {
            // The leading newline lets several records be joined. Diameter prints to 3 decimals,
            // weight to 2, and strengths as whole numbers.
            return "\nWIRE:  ID=" + ID + "  Material=" + Material + "  Gauge=" + Gauge
                + "  Insulation=" + Insulation + "  Diameter=" + Diameter.ToString("F3") + " in   WeightPerFoot=" + WeightPerFoot.ToString("F2")
                + " lbs/ft  TensileStrength=" + TensileStrength.ToString("F0") + " lbs  SidewallStrength=" + SidewallStrength.ToString("F0") + " lbs/ft";
        }

        public string Database { get; set; }
        public string ID { get; set; }
        public string Material { get; set; }
        public string Gauge { get; set; }
        public string Insulation { get; set; }
        public double Diameter { get; set; }
        public double WeightPerFoot { get; set; }
        public double TensileStrength { get; set; }
        public double SidewallStrength { get; set; }
        public WireType WireType { get; set; }
    }
}
