// Stand-in for the CAD host's API (RevitAPI.dll): type ids for specs, the document's unit system and length formatting.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        internal string TypeId { get; }
        internal bool Empty() => TypeId.Length == 0;
        /// <summary>The id without its version suffix ("autodesk.spec.aec:length-2.0.0" → "autodesk.spec.aec:length").</summary>
        internal string Schema { get { int i = TypeId.LastIndexOf('-'); return i > TypeId.IndexOf(':') && i > 0 ? TypeId.Substring(0, i) : TypeId; } }
        public override bool Equals(object obj) => obj is ForgeTypeId o && o.Schema == Schema;
        public override int GetHashCode() => Schema.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class SpecTypeId
    {
        internal static ForgeTypeId Length => new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        internal static ForgeTypeId Angle => new ForgeTypeId("autodesk.spec.aec:angle-2.0.0");
        public static ForgeTypeId Number => new ForgeTypeId("autodesk.spec:number-2.0.0");
        public static class String { public static ForgeTypeId Text => new ForgeTypeId("autodesk.spec:spec.string-2.0.0"); }
        public static class Boolean { public static ForgeTypeId YesNo => new ForgeTypeId("autodesk.spec:spec.bool-1.0.0"); }
        internal static class Int { public static ForgeTypeId Integer => new ForgeTypeId("autodesk.spec:spec.int64-2.0.0"); }
    }

    internal enum UnitSystem { Imperial, Metric }

    public class Units
    {
        internal Units(UnitSystem system) { System = system; }
        internal UnitSystem System { get; }
    }

    public static class UnitFormatUtils
    {
        /// <summary>
        /// This stub ignores forEditing; Revit uses it to produce text suited to editing.
        /// </summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing) => UnitFormat.Format(units, specTypeId, value);
    }

    /// <summary>Length display: imperial as feet and fractional inches (to 1/256"), metric as whole millimetres; angles in degrees.</summary>
    internal static class UnitFormat
    {
        private static bool IsLength(ForgeTypeId spec) => spec != null && (spec.Schema == "autodesk.spec.aec:length" || spec.Schema == "autodesk.spec.aec.electrical:conduitSize");
        private static bool IsAngle(ForgeTypeId spec) => spec != null && spec.Schema == "autodesk.spec.aec:angle";
        internal static string Format(Document d, ForgeTypeId spec, double v) => Format(d?.GetUnits(), spec, v);
        /// <summary>
        /// Only the unit system decides the output here, while Revit formats with the Units
        /// object's format options for the spec, such as the chosen unit and rounding.
        /// </summary>
        internal static string Format(Units u, ForgeTypeId spec, double v)
        {
            var inv = CultureInfo.InvariantCulture;
            if (IsAngle(spec)) return (v * 180 / Math.PI).ToString("0.00", inv) + "°";
            if (!IsLength(spec)) return v.ToString("0.###", inv);
            if (u?.System == UnitSystem.Metric) return Math.Round(v * 304.8).ToString("0", inv);
            bool neg = v < 0;
            long n256 = (long)Math.Round(Math.Abs(v) * 12 * 256);
            long feet = n256 / (12 * 256), rest = n256 % (12 * 256);
            long inches = rest / 256, frac = rest % 256, den = 256;
            while (frac != 0 && frac % 2 == 0) { frac /= 2; den /= 2; }
            string inch = inches.ToString(inv) + (frac != 0 ? " " + frac + "/" + den : "");
            return (neg ? "-" : "") + feet + "' - " + inch + "\"";
        }
    }
}
