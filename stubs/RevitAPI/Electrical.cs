// Stand-in for the CAD host's API (RevitAPI.dll): conduits, conduit types, runs and size settings (Autodesk.Revit.DB.Electrical).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Electrical
{
    /// <summary>A conduit standard (e.g. "EMT"); a conduit type's Standard parameter holds its id.</summary>
    internal class ConduitStandard : Element
    {
        public static ConduitStandard Create(Document doc, string name)
        {
            var s = new ConduitStandard { Name = name, Category = Category.GetCategory(doc, BuiltInCategory.OST_ConduitStandards) };
            doc.AddElement(s);
            return s;
        }
    }

    public partial class ConduitType : MEPCurveType
    {
        private ConduitType() { }
        internal bool IsWithFitting => FamilyName != "Conduit without Fittings";
        internal FamilySymbol Elbow { get; set; }
        internal FamilySymbol Union { get; set; }
        internal FamilySymbol Tee { get; set; }
        /// <summary>Bend radius given to elbows made for conduits of this type (0: the elbow sits at the corner).</summary>
        internal double BendRadius => get_Parameter(BuiltInParameter.RBS_CONDUIT_BEND_RADIUS_PARAM)?.AsDouble() ?? 0;
        internal ElementId StandardId => get_Parameter(BuiltInParameter.RBS_CONDUIT_STANDARD_TYPE_PARAM)?.AsElementId() ?? ElementId.InvalidElementId;

        /// <summary>A conduit type ("Conduit with Fittings" family) of the given standard.</summary>
        internal static ConduitType Create(Document doc, string name, ElementId standardId, double bendRadius = 0, string familyName = "Conduit with Fittings")
        {
            var t = new ConduitType { Name = name, FamilyName = familyName, Category = Category.GetCategory(doc, BuiltInCategory.OST_Conduit) };
            doc.AddElement(t);
            t.AddParameter(BuiltInParameter.RBS_CONDUIT_STANDARD_TYPE_PARAM, StorageType.ElementId).Set(standardId ?? ElementId.InvalidElementId);
            t.AddParameter(BuiltInParameter.RBS_CONDUIT_BEND_RADIUS_PARAM, StorageType.Double).Set(bendRadius);
            t.AddParameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, StorageType.String);
            t.AddParameter(BuiltInParameter.SYMBOL_NAME_PARAM, StorageType.String, true).Force(name);
            if (t.IsWithFitting)
            {
                t.Elbow = FittingSymbol(doc, "Conduit Elbow", PartType.Elbow, name);
                t.Union = FittingSymbol(doc, "Conduit Union", PartType.Union, name);
                t.Tee = FittingSymbol(doc, "Conduit Tee", PartType.Tee, name);
            }
            return t;
        }
    }

    public partial class ConduitType
    {
        /// <summary>The symbol of a conduit fitting family (made on first use) named after the conduit type.</summary>
        private static FamilySymbol FittingSymbol(Document doc, string familyName, PartType part, string typeName)
        {
            var fam = doc.AllElements().OfType<Family>().FirstOrDefault(f => f.Name == familyName) ?? Family.Create(doc, familyName, BuiltInCategory.OST_ConduitFitting, part);
            var symbol = doc.AllElements().OfType<FamilySymbol>().FirstOrDefault(s => s.Family == fam && s.Name == typeName) ?? FamilySymbol.Create(doc, fam, typeName);
            // a union's type parameter: the length of the coupling between its two connectors (0 unless set)
            if (part == PartType.Union && symbol.LookupParameter("Length") == null) symbol.AddParameter("Length", StorageType.Double);
            return symbol;
        }
    }

    /// <summary>A straight conduit: location line, nominal diameter (inner/outer from the size table), a type and two end connectors.</summary>
    public partial class Conduit
    {
        protected override BuiltInParameter DiameterParameter => BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM;
        private Conduit() { }
        internal override double ConnectorRadius => (get_Parameter(BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM)?.AsDouble() ?? 0) / 2;
        public bool IsWithFitting() => (MEPCurveType as ConduitType)?.IsWithFitting ?? true;

        public static Conduit Create(Document document, ElementId conduitType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            if (!(document.GetElement(conduitType) is ConduitType type)) throw new Autodesk.Revit.Exceptions.ArgumentException("The conduit type is not valid.");
            if (!(document.GetElement(levelId) is Level)) throw new Autodesk.Revit.Exceptions.ArgumentException("The level is not valid.");
            var c = new Conduit();
            var diam = c.AddParameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM, StorageType.Double);
            var size0 = ConduitSizeSettings.SizesOf(document, type).FirstOrDefault();
            diam.Set(size0?.NominalDiameter ?? 0.5 / 12);
            c.AddComputed(BuiltInParameter.RBS_CONDUIT_INNER_DIAM_PARAM, () => c.SizeRow()?.InnerDiameter ?? c.Diameter);
            c.AddComputed(BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM, () => c.SizeRow()?.OuterDiameter ?? c.Diameter);
            c.AddComputed(BuiltInParameter.RBS_CTC_TOP_ELEVATION, () => c.LevelOffset + c.ConnectorRadius);
            c.AddComputed(BuiltInParameter.RBS_CTC_BOTTOM_ELEVATION, () => c.LevelOffset - c.ConnectorRadius);
            c.AddComputed(BuiltInParameter.RBS_CALCULATED_SIZE, () => UnitFormat.Format(c.Document, SpecTypeId.Length, c.Diameter), StorageType.String);
            diam.Changed = () => c.PlaceEndConnectors();
            c.Init(document, conduitType, Line.CreateBound(startPoint, endPoint), levelId, BuiltInCategory.OST_Conduit);
            return c;
        }
        internal ConduitSize SizeRow() => ConduitSizeSettings.SizesOf(Document, MEPCurveType as ConduitType).FirstOrDefault(s => Math.Abs(s.NominalDiameter - Diameter) < 1e-6);
        internal override bool DependsOn(Element e) => false;
    }

    public class ConduitSize
    {
        /// <summary>
        /// The constructor is internal and takes four values here, unlike Revit, whose public
        /// ConduitSize constructor also takes whether the size is used in size lists and whether it
        /// is used in sizing.
        /// </summary>
        internal ConduitSize(double nominalDiameter, double innerDiameter, double outerDiameter, double minimumBendRadius)
        {
            NominalDiameter = nominalDiameter; InnerDiameter = innerDiameter; OuterDiameter = outerDiameter; BendRadius = minimumBendRadius;
        }
        public double NominalDiameter { get; }
        /// <summary>
        /// InnerDiameter, OuterDiameter and BendRadius are internal in this stub, while Revit
        /// exposes them as public read-only properties.
        /// </summary>
        internal double InnerDiameter { get; }
        internal double OuterDiameter { get; }
        internal double BendRadius { get; }
    }

    public class ConduitSizes : IEnumerable<ConduitSize>
    {
        internal readonly List<ConduitSize> m_sizes = new List<ConduitSize>();
        internal ConduitSizes() { }
        internal void AddSize(ConduitSize s) { m_sizes.RemoveAll(x => Math.Abs(x.NominalDiameter - s.NominalDiameter) < 1e-9); m_sizes.Add(s); m_sizes.Sort((a, b) => a.NominalDiameter.CompareTo(b.NominalDiameter)); }
        public IEnumerator<ConduitSize> GetEnumerator() => m_sizes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The document's size table: standard name → sizes.</summary>
    public class ConduitSizeSettings : Element, IEnumerable<KeyValuePair<string, ConduitSizes>>
    {
        internal readonly Dictionary<string, ConduitSizes> m_table = new Dictionary<string, ConduitSizes>();
        private ConduitSizeSettings() { }
        public static ConduitSizeSettings GetConduitSizeSettings(Document doc)
        {
            var s = doc.AllElements().OfType<ConduitSizeSettings>().FirstOrDefault();
            if (s == null) { s = new ConduitSizeSettings { Name = "Conduit Size Settings" }; doc.AddElement(s); }
            return s;
        }
        internal bool AddSize(string standardName, ConduitSize size)
        {
            if (!m_table.TryGetValue(standardName, out var l)) m_table[standardName] = l = new ConduitSizes();
            l.AddSize(size);
            return true;
        }
        internal static IEnumerable<ConduitSize> SizesOf(Document doc, ConduitType type)
        {
            if (doc == null || type == null) return Enumerable.Empty<ConduitSize>();
            var std = doc.GetElement(type.StandardId);
            var s = GetConduitSizeSettings(doc);
            return std != null && s.m_table.TryGetValue(std.Name, out var l) ? (IEnumerable<ConduitSize>)l : Enumerable.Empty<ConduitSize>();
        }
        IEnumerator<KeyValuePair<string, ConduitSizes>> IEnumerable<KeyValuePair<string, ConduitSizes>>.GetEnumerator() => m_table.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_table.GetEnumerator();
    }
}
