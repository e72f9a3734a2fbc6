using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Xunit;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// 004.3: splitting a conduit into lengths. The split commands pass the licence check and the
    /// pick (both name WPF types) before they reach breakConduit, so the test starts there.
    /// </summary>
    [Collection("Shared settings")]
    public class ConduitSubdivisionTests
    {
        /// <summary>
        /// Opens the test model after the reset the dock's handler makes before every split.
        /// </summary>
        private static Document OpenModel()
        {
            Lft.ConduitManager.MarkConduitsForDeletion(null, null);
            string path = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(ConduitSubdivisionTests).Assembly.CodeBase).LocalPath), "split-model.json");
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
        }

        private static MethodInfo Method(string name)
        {
            return typeof(눥.ConduitSubdivision).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
        }

        private static ElementId BreakConduit(Document doc, Conduit conduit, XYZ pick, Transaction transaction, out Element union)
        {
            object[] args = { doc, conduit.Id, pick, false, false, transaction, null };
            ElementId next = (ElementId)Method("breakConduit").Invoke(null, args);
            union = (Element)args[6];
            return next;
        }

        [Fact]
        public void BreakConduit_CutsAtMaxLengthFromThePickedEnd_AndJoinsWithAUnion()
        {
            LFTSettings.lftSettings = new LFTRibbonSettings { maxLength = 10, minLength = 0.5 };
            Document doc = OpenModel();
            Conduit conduit = new FilteredElementCollector(doc).OfClass(typeof(Conduit)).Cast<Conduit>().Single();

            using (Transaction transaction = new Transaction(doc, "Split"))
            {
                transaction.Start();
                ElementId next = BreakConduit(doc, conduit, new XYZ(25, 0, 10), transaction, out Element union);
                transaction.Commit();

                Curve kept = ((LocationCurve)conduit.Location).Curve;
                Curve rest = ((LocationCurve)doc.GetElement(next).Location).Curve;
                Assert.Equal(10, kept.Length, 3);
                Assert.True(kept.GetEndPoint(1).IsAlmostEqualTo(new XYZ(15, 0, 10)) || kept.GetEndPoint(0).IsAlmostEqualTo(new XYZ(15, 0, 10)));
                Assert.Equal(15, rest.Length, 3);
                Assert.NotNull(union);
                FamilyInstance coupling = Assert.IsType<FamilyInstance>(union);
                Assert.Equal(13, coupling.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE).AsInteger());
                Assert.Equal(new[] { conduit.Id.IntegerValue, next.IntegerValue }.OrderBy(i => i),
                    coupling.MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                        .SelectMany(c => c.AllRefs.Cast<Connector>()).Select(r => r.Owner.Id.IntegerValue).OrderBy(i => i));
            }
        }
    
        [Fact]
        public void BreakConduit_LeavesAConduitWithinMaxLengthWhole()
        {
            LFTSettings.lftSettings = new LFTRibbonSettings { maxLength = 30, minLength = 0.5 };
            Document doc = OpenModel();
            Conduit conduit = new FilteredElementCollector(doc).OfClass(typeof(Conduit)).Cast<Conduit>().Single();

            using (Transaction transaction = new Transaction(doc, "Split"))
            {
                transaction.Start();
                ElementId next = BreakConduit(doc, conduit, new XYZ(25, 0, 10), transaction, out Element union);
                transaction.Commit();

                Assert.Null(next);
                Assert.Null(union);
                Assert.Equal(25, ((LocationCurve)conduit.Location).Curve.Length, 3);
                Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(Conduit)));
            }
        }

        /// <summary>
        /// 004.5: removing the coupling of a split joins the two conduits into one again.
        /// </summary>
        [Fact]
        public void RemoveCouplings_JoinsTheSplitConduitsAgain()
        {
            LFTSettings.lftSettings = new LFTRibbonSettings { maxLength = 10, minLength = 0.5 };
            Document doc = OpenModel();
            Conduit conduit = new FilteredElementCollector(doc).OfClass(typeof(Conduit)).Cast<Conduit>().Single();

            using (Transaction transaction = new Transaction(doc, "Split and join"))
            {
                transaction.Start();
                BreakConduit(doc, conduit, new XYZ(25, 0, 10), transaction, out Element union);
                Method("removeCouplings").Invoke(null, new object[] { doc, new System.Collections.Generic.List<ElementId> { union.Id } });
                transaction.Commit();
            }

            Conduit joined = new FilteredElementCollector(doc).OfClass(typeof(Conduit)).Cast<Conduit>().Single();
            Assert.Equal(25, ((LocationCurve)joined.Location).Curve.Length, 3);
            Assert.Empty(new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ConduitFitting).WhereElementIsNotElementType());
        }
    }
}
