// Stand-in for the CAD host's API (RevitAPI.dll): cable trays, ducts, flex pipes, fabrication parts and tap (takeoff) fittings.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Electrical;

namespace Autodesk.Revit.DB
{
    /// <summary>Common base of conduits and cable trays: both belong to a run.</summary>
    public abstract class CableTrayConduitBase : MEPCurve
    {
        public ElementId RunId => Document == null ? ElementId.InvalidElementId : Document.Internal(() => RunOf()?.Id ?? ElementId.InvalidElementId);
        internal abstract CableTrayConduitRunBase RunOf();
    }

    /// <summary>A run: the conduits or trays joined through their fittings; a union (coupling) ends a run, as in the host.</summary>
    public abstract class CableTrayConduitRunBase : Element
    {
        internal HashSet<ElementId> m_members = new HashSet<ElementId>();
        public double Length => m_members.Select(i => Document.GetElement(i)).OfType<CableTrayConduitBase>().Sum(c => ((LocationCurve)c.Location).Curve.Length);

        /// <summary>
        /// The run of a piece: everything joined to it through connectors of its own kind and its fittings;
        /// a run that already holds one of those elements is reused and trimmed to them.
        /// </summary>
        internal static T Of<T>(CableTrayConduitBase piece, BuiltInCategory fittingCategory, BuiltInCategory runCategory, Func<T> create) where T : CableTrayConduitRunBase
        {
            var doc = piece.Document;
            if (doc == null) return null;
            var comp = new HashSet<ElementId>();
            var stack = new Stack<Element>(); stack.Push(piece);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (!comp.Add(e.Id)) continue;
                var cm = (e as MEPCurve)?.ConnectorManager ?? (e as FamilyInstance)?.MEPModel?.ConnectorManager;
                if (cm == null) continue;
                foreach (var con in cm.m_connectors)
                    foreach (Connector r in con.AllRefs)
                    {
                        var o = r.Owner;
                        if (o != null && doc.GetElement(o.Id) == o && (o.GetType() == piece.GetType() || o.Category?.BuiltInCategory == fittingCategory && !((o as FamilyInstance)?.MEPModel is MechanicalFitting mf && mf.PartType == PartType.Union))) stack.Push(o);
                    }
            }
            var runs = doc.AllElements().OfType<T>().ToList();
            var run = runs.Where(r => r.m_members.Overlaps(comp)).OrderByDescending(r => r.m_members.Contains(piece.Id)).ThenBy(r => r.Id.Value).FirstOrDefault();
            if (run == null)
            {
                run = create();
                run.Category = Category.GetCategory(doc, runCategory);
                run.Name = piece.MEPCurveType?.Name ?? "Run";
                doc.AddElement(run);
                run.AddParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, StorageType.String);
            }
            foreach (var other in runs.Where(r => r != run)) other.m_members.ExceptWith(comp);
            run.m_members = comp;
            return run;
        }
    }

    public enum CheckoutStatus { OwnedByCurrentUser, OwnedByOtherUser, NotOwned }

    /// <summary>Element ownership in a workshared document: a model file marks elements owned by another user.</summary>
    public static class WorksharingUtils
    {
        public static CheckoutStatus GetCheckoutStatus(Document document, ElementId id) =>
            !document.IsWorkshared ? CheckoutStatus.OwnedByCurrentUser
            : document.m_owners.TryGetValue(id, out var u) ? (u == document.Application.Username ? CheckoutStatus.OwnedByCurrentUser : CheckoutStatus.OwnedByOtherUser) : CheckoutStatus.NotOwned;
        /// <summary>Takes the elements no one else owns; returns the ids now owned by the current user.</summary>
        public static ICollection<ElementId> CheckoutElements(Document document, ICollection<ElementId> ids)
        {
            var got = new List<ElementId>();
            foreach (var id in ids)
            {
                if (!document.IsWorkshared) { got.Add(id); continue; }
                var st = GetCheckoutStatus(document, id);
                if (st == CheckoutStatus.OwnedByOtherUser) continue;
                document.m_owners[id] = document.Application.Username;
                got.Add(id);
            }
            return got;
        }
    }

    /// <summary>Nothing in the stand-in makes fabrication parts.</summary>
    public class FabricationPart : Element
    {
        private FabricationPart() { }
        public ConnectorManager ConnectorManager { get; }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    /// <summary>
    /// Internal in this stub, while the host's CableTrayType is a public class.
    /// </summary>
    internal class CableTrayType : MEPCurveType
    {
        public static CableTrayType Create(Document doc, string name)
        {
            var t = new CableTrayType { Name = name, FamilyName = "Cable Tray with Fittings", Category = Category.GetCategory(doc, BuiltInCategory.OST_CableTray) };
            doc.AddElement(t);
            return t;
        }
    }

    /// <summary>
    /// Internal in this stub, while the host's CableTrayRun is a public class.
    /// </summary>
    internal class CableTrayRun : CableTrayConduitRunBase { }

    /// <summary>A straight rectangular cable tray with width and height.</summary>
    internal class CableTray : CableTrayConduitBase
    {
        protected override BuiltInParameter DiameterParameter => BuiltInParameter.RBS_CURVE_DIAMETER_PARAM;
        internal override double ConnectorRadius => Math.Max(Width, Height) / 2;
        internal override CableTrayConduitRunBase RunOf() => CableTrayConduitRunBase.Of(this, BuiltInCategory.OST_CableTrayFitting, BuiltInCategory.OST_CableTrayRun, () => new CableTrayRun());
        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            var c = new CableTray();
            c.AddParameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM, StorageType.Double).Set(1.0);
            c.AddParameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM, StorageType.Double).Set(1.0 / 3);
            c.AddComputed(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, () => c.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble());
            c.AddComputed(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, () => c.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble());
            c.Init(document, cableTrayType, Line.CreateBound(startPoint, endPoint), levelId, BuiltInCategory.OST_CableTray);
            return c;
        }
    }

    public partial class Conduit : CableTrayConduitBase
    {
        internal override CableTrayConduitRunBase RunOf() => CableTrayConduitRunBase.Of(this, BuiltInCategory.OST_ConduitFitting, BuiltInCategory.OST_ConduitRun, () => new ConduitRun());
    }

    public class ConduitRun : CableTrayConduitRunBase { internal ConduitRun() { } }
}

namespace Autodesk.Revit.DB.Mechanical
{
    /// <summary>
    /// Internal in this stub, while the host's DuctType is a public class.
    /// </summary>
    internal class DuctType : MEPCurveType
    {
        public static DuctType Create(Document doc, string name)
        {
            var t = new DuctType { Name = name, FamilyName = "Round Duct", Category = Category.GetCategory(doc, BuiltInCategory.OST_DuctCurves) };
            doc.AddElement(t);
            return t;
        }
    }

    /// <summary>A straight round duct (diameter parameter).</summary>
    internal class Duct : MEPCurve
    {
        protected override BuiltInParameter DiameterParameter => BuiltInParameter.RBS_CURVE_DIAMETER_PARAM;
        /// <summary>
        /// The system type id is ignored, so the duct is given no mechanical system type, unlike
        /// the host's Duct.Create, which applies the one passed.
        /// </summary>
        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            var d = new Duct();
            var p = d.AddParameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, StorageType.Double);
            p.Set(1.0);
            p.Changed = () => d.PlaceEndConnectors();
            d.Init(document, ductTypeId, Line.CreateBound(startPoint, endPoint), levelId, BuiltInCategory.OST_DuctCurves);
            return d;
        }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    /// <summary>A flexible pipe; nothing in the stand-in makes one.</summary>
    public class FlexPipe : MEPCurve
    {
        private FlexPipe() { }
        protected override BuiltInParameter DiameterParameter => BuiltInParameter.RBS_CURVE_DIAMETER_PARAM;
    }
}
