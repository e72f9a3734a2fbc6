using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// The conduit models beside the tests, opened as the host opens them, and the steps of
    /// Tools.ConduitSubdivision that the split, align and decouple commands run once their licence
    /// check, pick and auto-number dialog (WPF) are passed.
    /// </summary>
    internal static class ConduitModel
    {
        /// <summary>
        /// Opens a model after the reset the dock's handler makes before every split.
        /// </summary>
        internal static Document Open(string file)
        {
            Lft.ConduitManager.MarkConduitsForDeletion(null, null);
            string path = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(ConduitModel).Assembly.CodeBase).LocalPath), file);
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
        }

        internal static Conduit[] Conduits(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(Conduit)).Cast<Conduit>().ToArray();
        }

        /// <summary>
        /// The first conduit whose location line passes through the point.
        /// </summary>
        internal static Conduit ConduitAt(Document doc, XYZ point)
        {
            return Conduits(doc).First(c => ((LocationCurve)c.Location).Curve.Project(point).XYZPoint.DistanceTo(point) < 1e-6);
        }

        internal static FamilyInstance[] Couplings(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(f => Tools.ConduitTools.GetPartType(f) == 13).ToArray();
        }

        internal static double Length(Element conduit)
        {
            return ((LocationCurve)conduit.Location).Curve.Length;
        }

        internal static XYZ Point(Element fitting)
        {
            return ((LocationPoint)fitting.Location).Point;
        }

        /// <summary>
        /// True when a connector of the one element is connected to a connector of the other.
        /// </summary>
        internal static bool Joined(Element a, Element b)
        {
            return Tools.ConduitTools.GetConnectors(a.Document, a, true).Any(c => c.conOwner.Id == b.Id);
        }

        internal static object Call(string method, params object[] args)
        {
            return typeof(Tools.ConduitSubdivision).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// One breakConduit call as the split loops make it: the bend count reset, then the break
        /// in the started transaction. Returns the conduit to go on with; coupling is the new one.
        /// </summary>
        internal static ElementId Break(Document doc, ElementId conduitId, XYZ pick, bool ignoreRun, bool checkLengths, Transaction transaction, out Element coupling)
        {
            typeof(Tools.ConduitSubdivision).GetField("bendCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            object[] args = { doc, conduitId, pick, ignoreRun, checkLengths, transaction, null };
            ElementId next = (ElementId)Call("breakConduit", args);
            coupling = (Element)args[6];
            return next;
        }

        /// <summary>
        /// The follow loop of the "run" and "to fitting" picks (subdivideByPick): break, then
        /// break the returned piece from its new coupling until nothing is returned.
        /// </summary>
        internal static void FollowRun(Document doc, ElementId conduitId, XYZ pick, bool ignoreRun)
        {
            using (Transaction transaction = new Transaction(doc, "Split"))
            {
                transaction.Start();
                while (conduitId != null)
                {
                    conduitId = Break(doc, conduitId, pick, ignoreRun, false, transaction, out Element coupling);
                    if (coupling != null)
                    {
                        Tools.ConduitTools.GetLocationPoint(out pick, coupling);
                    }
                }
                transaction.Commit();
            }
        }
    }
}
