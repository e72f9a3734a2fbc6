// Stand-in for the CAD host's API (RevitAPI.dll): type ids for specs, the document's unit system and length formatting and parsing.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this("") { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        internal string TypeId { get; }
        public bool Empty() => TypeId.Length == 0;
        /// <summary>The id without its version suffix ("autodesk.spec.aec:length-2.0.0" → "autodesk.spec.aec:length").</summary>
        internal string Schema { get { int i = TypeId.LastIndexOf('-'); return i > TypeId.IndexOf(':') && i > 0 ? TypeId.Substring(0, i) : TypeId; } }
        public bool Equals(ForgeTypeId o) => !(o is null) && o.Schema == Schema;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => Schema.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length => new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Angle => new ForgeTypeId("autodesk.spec.aec:angle-2.0.0");
        public static ForgeTypeId Number => new ForgeTypeId("autodesk.spec:number-2.0.0");
        public static ForgeTypeId ConduitSize => new ForgeTypeId("autodesk.spec.aec.electrical:conduitSize-2.0.0");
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
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing) => UnitFormat.Format(units, specTypeId, value);
        public static bool TryParse(Units units, ForgeTypeId specTypeId, string text, out double value) => UnitFormat.TryParse(units, specTypeId, text, out value);
    }

    /// <summary>Length display: imperial as feet and fractional inches (to 1/256"), metric as whole millimetres; angles in degrees.</summary>
    internal static class UnitFormat
    {
        private static bool IsLength(ForgeTypeId spec) => spec != null && (spec.Schema == "autodesk.spec.aec:length" || spec.Schema == "autodesk.spec.aec.electrical:conduitSize");
        private static bool IsAngle(ForgeTypeId spec) => spec != null && spec.Schema == "autodesk.spec.aec:angle";
        internal static string Format(Document d, ForgeTypeId spec, double v) => Format(d?.GetUnits(), spec, v);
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
        /// <summary>Reads 10' - 6 1/2", 6", 6 1/2", 3/4", 10', 10.5 (feet) or millimetres in metric.</summary>
        internal static bool TryParse(Units u, ForgeTypeId spec, string text, out double v)
        {
            v = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            var inv = CultureInfo.InvariantCulture;
            text = text.Trim();
            if (IsAngle(spec)) { bool ok = double.TryParse(text.TrimEnd('°'), NumberStyles.Float, inv, out double deg); v = deg * Math.PI / 180; return ok; }
            if (!IsLength(spec)) return double.TryParse(text, NumberStyles.Float, inv, out v);
            if (u?.System == UnitSystem.Metric && !text.Contains("'") && !text.Contains("\""))
            {
                bool ok = double.TryParse(text.Replace("mm", "").Trim(), NumberStyles.Float, inv, out double mm); v = mm / 304.8; return ok;
            }
            var m = Regex.Match(text, "^(-)?\\s*(?:(\\d+(?:\\.\\d+)?)\\s*')?\\s*-?\\s*(?:(\\d+(?:\\.\\d+)?)?\\s*(?:(\\d+)/(\\d+))?\\s*\")?$");
            if (!m.Success || text.Length == 0) return false;
            if (!text.Contains("'") && !text.Contains("\""))
                return double.TryParse(text, NumberStyles.Float, inv, out v);
            double ft = m.Groups[2].Success ? double.Parse(m.Groups[2].Value, inv) : 0;
            double inch = m.Groups[3].Success ? double.Parse(m.Groups[3].Value, inv) : 0;
            if (m.Groups[4].Success) inch += double.Parse(m.Groups[4].Value, inv) / double.Parse(m.Groups[5].Value, inv);
            v = (ft + inch / 12) * (m.Groups[1].Success ? -1 : 1);
            return true;
        }
    }
}
