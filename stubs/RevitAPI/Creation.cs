// Stand-in for the CAD host's API (RevitAPI.dll): Autodesk.Revit.Creation — family instances and conduit fittings joined to the given connectors.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() => new CategorySet();
        public ElementBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
        public TypeBinding NewTypeBinding(CategorySet categories) => new TypeBinding(categories);
    }

    public class Document
    {
        private readonly Autodesk.Revit.DB.Document m_doc;
        internal Document(Autodesk.Revit.DB.Document doc) { m_doc = doc; }

        /// <summary>Places an instance of the symbol; it gets the symbol's connectors moved to the point.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            // The structural type argument is ignored in this stub, unlike Revit, where it decides
            // how the placed instance behaves structurally.
            var fi = Place(symbol, location, PartType.Normal);
            fi.LevelId = level?.Id ?? ElementId.InvalidElementId;
            return fi;
        }
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) => NewFamilyInstance(location, symbol, null, structuralType);

        private FamilyInstance Place(FamilySymbol symbol, XYZ p, PartType part)
        {
            // Only a null symbol is rejected here; Revit also throws when the symbol has not been
            // activated, so code that places instances without calling FamilySymbol.Activate can
            // pass here and still fail in Revit.
            if (symbol == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(symbol));
            var fi = new FamilyInstance { Category = symbol.Category, Name = symbol.Name };
            fi.Symbol = symbol;
            fi.Location = new LocationPoint(p);
            int pt = symbol.Family?.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE)?.AsInteger() ?? 0;
            fi.MEPModel = fi.Category?.BuiltInCategory == BuiltInCategory.OST_ConduitFitting || part != PartType.Normal
                ? new MechanicalFitting(fi) { PartType = part != PartType.Normal ? part : (PartType)pt }
                : new MEPModel(fi);
            fi.AddParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, StorageType.String);
            fi.AddParameter(BuiltInParameter.ALL_MODEL_MARK, StorageType.String);
            fi.AddParameter(BuiltInParameter.ELEM_PARTITION_PARAM, StorageType.Integer, true).Set(0);
            m_doc.AddElement(fi);
            return fi;
        }

        private static MEPCurve CurveOf(Connector c, string what)
        {
            if (c == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(what);
            if (!(c.Owner is MEPCurve m) || c.ConnectorType != ConnectorType.End) throw new Autodesk.Revit.Exceptions.ArgumentException("The connector " + what + " is not an end connector of a curve element.");
            return m;
        }
        private static FamilySymbol SymbolOf(MEPCurve m, Func<ConduitType, FamilySymbol> pick, string kind)
        {
            var s = m.MEPCurveType is ConduitType ct ? pick(ct) : null;
            if (s == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("No " + kind + " fitting is set for the type of element " + m.Id + ".");
            return s;
        }
        private static void Trim(MEPCurve m, Connector end, XYZ newEnd)
        {
            var lc = (LocationCurve)m.Location;
            XYZ a = lc.Curve.GetEndPoint(0), b = lc.Curve.GetEndPoint(1);
            if (end.Id == 0) a = newEnd; else b = newEnd;
            if (a.DistanceTo(b) < 0.00256) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The element " + m.Id + " is too short for the fitting.");
            lc.Curve = Line.CreateBound(a, b);
        }
        /// <summary>Closest point between the two unbounded lines (their crossing when they cross).</summary>
        private static XYZ Corner(Line l1, Line l2)
        {
            XYZ d1 = l1.Direction, d2 = l2.Direction, w = l1.Origin - l2.Origin;
            double b = d1.DotProduct(d2), d = d1.DotProduct(w), e = d2.DotProduct(w), den = 1 - b * b;
            if (den < 1e-9) return null;
            double s = (b * e - d) / den, t = (e - b * d) / den;
            return ((l1.Origin + d1 * s) + (l2.Origin + d2 * t)) / 2;
        }
        private static Line LineOf(MEPCurve m) => (Line)((LocationCurve)m.Location).Curve;
        private static XYZ FarEnd(MEPCurve m, Connector c) => LineOf(m).GetEndPoint(1 - c.Id);

        /// <summary>
        /// An elbow where the two curves' lines meet: both curves are trimmed back by the tangent length of the type's bend radius
        /// (R·tan(deflection/2)), the elbow's connectors sit at the trimmed ends and are connected to the given connectors.
        /// </summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            MEPCurve m1 = CurveOf(connector1, nameof(connector1)), m2 = CurveOf(connector2, nameof(connector2));
            XYZ p = Corner(LineOf(m1), LineOf(m2));
            if (p == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The elements are parallel; an elbow cannot join them.");
            XYZ d1 = (FarEnd(m1, connector1) - p).Normalize(), d2 = (FarEnd(m2, connector2) - p).Normalize();
            double deflection = Math.PI - d1.AngleTo(d2);
            var type = m1.MEPCurveType as ConduitType;
            double r = type?.BendRadius ?? 0, tangent = r * Math.Tan(deflection / 2);
            var symbol = SymbolOf(m1, t => t.Elbow, "elbow");
            Trim(m1, connector1, p + d1 * tangent);
            Trim(m2, connector2, p + d2 * tangent);
            var fi = Place(symbol, p, PartType.Elbow);
            var a = fi.MEPModel.ConnectorManager.AddConnector(p + d1 * tangent, d1, connector1.Radius);
            var b = fi.MEPModel.ConnectorManager.AddConnector(p + d2 * tangent, d2, connector2.Radius);
            FittingParameters(fi, m1);
            fi.AddParameter(BuiltInParameter.RBS_CONDUIT_BEND_RADIUS_PARAM, StorageType.Double).Set(r);
            var ang = fi.AddParameter(BuiltInParameter.CONNECTOR_ANGLE, StorageType.Double);
            ang.Set(deflection);
            a.ConnectTo(connector1);
            b.ConnectTo(connector2);
            return fi;
        }

        /// <summary>
        /// A union between two ends that meet in line, centred on the joint; its connectors sit half the union type's
        /// "Length" to either side, and the two curves are trimmed back to them.
        /// </summary>
        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2)
        {
            MEPCurve m1 = CurveOf(connector1, nameof(connector1)), m2 = CurveOf(connector2, nameof(connector2));
            if (LineOf(m1).Direction.CrossProduct(LineOf(m2).Direction).GetLength() > 1e-6)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The elements are not in line; a union cannot join them.");
            XYZ p = (connector1.Origin + connector2.Origin) / 2;
            var symbol = SymbolOf(m1, t => t.Union, "union");
            double half = (symbol.LookupParameter("Length")?.AsDouble() ?? 0) / 2;
            XYZ d1 = (FarEnd(m1, connector1) - p).Normalize(), d2 = (FarEnd(m2, connector2) - p).Normalize();
            if (!connector1.Origin.IsAlmostEqualTo(p + d1 * half)) Trim(m1, connector1, p + d1 * half);
            if (!connector2.Origin.IsAlmostEqualTo(p + d2 * half)) Trim(m2, connector2, p + d2 * half);
            var fi = Place(symbol, p, PartType.Union);
            var a = fi.MEPModel.ConnectorManager.AddConnector(p + d1 * half, d1, connector1.Radius);
            var b = fi.MEPModel.ConnectorManager.AddConnector(p + d2 * half, d2, connector2.Radius);
            FittingParameters(fi, m1);
            a.ConnectTo(connector1);
            b.ConnectTo(connector2);
            return fi;
        }

        /// <summary>A tee where the branch line meets the main line; the three ends are brought to that point and connected.</summary>
        internal FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3)
        {
            // This method is internal in the stub, whereas the host's
            // Creation.Document.NewTeeFitting is public.
            MEPCurve m1 = CurveOf(connector1, nameof(connector1)), m2 = CurveOf(connector2, nameof(connector2)), m3 = CurveOf(connector3, nameof(connector3));
            XYZ p = Corner(LineOf(m1), LineOf(m3));
            if (p == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The branch is parallel to the main; a tee cannot join them.");
            var symbol = SymbolOf(m1, t => t.Tee, "tee");
            var fi = Place(symbol, p, PartType.Tee);
            FittingParameters(fi, m1);
            foreach (var (m, c) in new[] { (m1, connector1), (m2, connector2), (m3, connector3) })
            {
                if (!c.Origin.IsAlmostEqualTo(p)) Trim(m, c, p);
                fi.MEPModel.ConnectorManager.AddConnector(p, (FarEnd(m, c) - p).Normalize(), c.Radius).ConnectTo(c);
            }
            return fi;
        }

        /// <summary>
        /// A tap: the main curve gets a curve connector where the branch end projects onto it; the takeoff fitting's
        /// two connectors join that curve connector and the branch end.
        /// </summary>
        internal FamilyInstance NewTakeoffFitting(Connector connector, MEPCurve curve)
        {
            // This method is internal in the stub, whereas the host's
            // Creation.Document.NewTakeoffFitting is public.
            var branch = CurveOf(connector, nameof(connector));
            if (curve == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(curve));
            var proj = LineOf(curve).Project(connector.Origin);
            XYZ p = proj.XYZPoint, outward = (connector.Origin - p).IsZeroLength() ? (FarEnd(branch, connector) - p).Normalize() : (connector.Origin - p).Normalize();
            var symbol = curve.MEPCurveType is ConduitType ct ? ct.Tee : null;
            var fi = symbol != null ? Place(symbol, p, PartType.TapPerpendicular) : PlaceTap(curve, p);
            var onMain = new Connector(curve.ConnectorManager, curve.ConnectorManager.m_connectors.Count, ConnectorType.Curve) { m_radius = connector.Radius };
            onMain.Place(p, outward);
            curve.ConnectorManager.m_connectors.Add(onMain);
            var cm = curve.ConnectorManager;
            curve.Track(() => cm.m_connectors.Remove(onMain), ChangeType.Geometry);
            var toMain = fi.MEPModel.ConnectorManager.AddConnector(p, outward.Negate(), connector.Radius);
            var toBranch = fi.MEPModel.ConnectorManager.AddConnector(connector.Origin, outward, connector.Radius);
            FittingParameters(fi, branch);
            toMain.ConnectTo(onMain);
            toBranch.ConnectTo(connector);
            return fi;
        }
        private FamilyInstance PlaceTap(MEPCurve main, XYZ p)
        {
            var bic = main.Category.BuiltInCategory == BuiltInCategory.OST_DuctCurves ? BuiltInCategory.OST_DuctFitting
                : main.Category.BuiltInCategory == BuiltInCategory.OST_CableTray ? BuiltInCategory.OST_CableTrayFitting
                : main.Category.BuiltInCategory == BuiltInCategory.OST_PipeCurves ? BuiltInCategory.OST_PipeFitting : BuiltInCategory.OST_ConduitFitting;
            var fam = m_doc.AllElements().OfType<Family>().FirstOrDefault(f => f.Name == "Tap " + bic) ?? Family.Create(m_doc, "Tap " + bic, bic, PartType.TapPerpendicular);
            var sym = m_doc.AllElements().OfType<FamilySymbol>().FirstOrDefault(s => s.Family == fam) ?? FamilySymbol.Create(m_doc, fam, "Tap");
            return Place(sym, p, PartType.TapPerpendicular);
        }

        private static void FittingParameters(FamilyInstance fi, MEPCurve m)
        {
            fi.AddParameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM, StorageType.Double).Set(m.Diameter);
            fi.AddComputed(BuiltInParameter.RBS_CALCULATED_SIZE, () => UnitFormat.Format(fi.Document, SpecTypeId.Length, fi.get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM).AsDouble()), StorageType.String);
            fi.LevelId = m.LevelId;
        }
    }
}
