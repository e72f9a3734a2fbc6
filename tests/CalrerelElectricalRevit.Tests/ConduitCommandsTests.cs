/*
 * Tests the conduit routing helpers and the electrical add-in's commands against real model
 * documents. ConduitModel writes a model description to a temporary file and opens it, optionally
 * as the active document of a UIApplication, then deletes the file. It also offers helpers to draw
 * conduits, read line ends and connectors, list elbows, pair a selection as the commands do, and
 * check whether two ends are joined through a fitting. ConduitRoutingTests checks the geometry of
 * trim-to-corner, kicks, offsets and stacked-bank offsets. ConduitCommandsTests covers offset
 * parameters, vertical placement, spacing settings, the dockable pane's external event, wire
 * parameters, run lookup and cleanup, and several of its tests assign the static Setup.Instance
 * before calling code that reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Electrical.Revit.Commands;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.Settings;
using Xunit;

namespace Calrerel.Electrical.Revit.Tests
{
    /// <summary>
    /// A model file written for the test and opened as the host opens it: a level and an "EMT" conduit type whose elbows
    /// sit at the corner (bend radius 0 unless given), with the given sizes of the standard and further elements.
    /// </summary>
    internal sealed class ConduitModel
    {
        /// <summary>
        /// The opened document, its single level and its single conduit type; the constructor's
        /// Single calls throw if the file holds none or more than one.
        /// </summary>
        public readonly Document Doc;
        public readonly Level Level;
        public readonly ConduitType Type;

        /// <param name="uiApplication">When given, the model is opened there as the active document.</param>
        public ConduitModel(double bendRadius = 0, string sizes = "", string[] elements = null, Autodesk.Revit.UI.UIApplication uiApplication = null)
        {
            // Each model gets a uniquely named temp file, so two models never write the same file;
            // a null elements argument is passed on as an empty array.
            string path = TestModelFile.Write(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "conduits-" + Guid.NewGuid().ToString("N") + ".json"), "Conduits", bendRadius, sizes, elements ?? new string[0]);
            try
            {
                // With a UIApplication the file opens as the active document, so ActiveUIDocument
                // and its selection refer to this model; otherwise a plain Application opens it.
                Doc = uiApplication != null ? uiApplication.OpenAndActivateDocument(path).Document : new Application().OpenDocumentFile(path);
            }
            finally
            {
                // The file is deleted whether or not opening succeeded.
                System.IO.File.Delete(path);
            }
            Level = new FilteredElementCollector(Doc).OfClass(typeof(Level)).Cast<Level>().Single();
            Type = new FilteredElementCollector(Doc).OfClass(typeof(ConduitType)).Cast<ConduitType>().Single();
        }

        /// <summary>
        /// Creates one conduit of Type on Level between the two points, in a transaction it opens
        /// and commits itself; callers must not hold an open transaction when calling it.
        /// </summary>
        public Conduit Conduit(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            using (var t = new Transaction(Doc, "conduit"))
            {
                t.Start();
                var c = Autodesk.Revit.DB.Electrical.Conduit.Create(Doc, Type.Id, new XYZ(x0, y0, z0), new XYZ(x1, y1, z1), Level.Id);
                t.Commit();
                return c;
            }
        }

        /// <summary>
        /// The cast assumes a straight conduit with a LocationCurve; end 0 is the start point given
        /// to Conduit and end 1 the end point.
        /// </summary>
        public static Line Line(Conduit c) => (Line)((LocationCurve)c.Location).Curve;

        /// <summary>
        /// Tests use connector id 0 for a conduit's start and 1 for its end; First throws if no
        /// connector has the id.
        /// </summary>
        public static Connector End(Conduit c, int index) => c.ConnectorManager.Connectors.Cast<Connector>().First(x => x.Id == index);

        /// <summary>
        /// Every family instance in the conduit fitting category counts here, so the count covers
        /// all fittings in the document.
        /// </summary>
        public List<FamilyInstance> Elbows() => new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).Cast<FamilyInstance>().ToList();

        /// <summary>The selection paired as the connect and trim commands pair it.</summary>
        public void Pair(IList<ElementId> ids, out Dictionary<Element, Element> conduits, out Dictionary<Connector, Connector> connectors)
        {
            // The selection ids become elements, then conduit sets, then their end point lists,
            // then the closest pairing of ends, and finally the matched conduits and connectors.
            ConduitRoutingHelper.GetConnectorsFromPointSet(ConduitRoutingHelper.CompareConnectorSetsAndReturnClosest(
                ConduitSelectionHelper.GetEndPointLists(ConduitSelectionHelper.GetConduitSets(ConduitSelectionHelper.GetElementList(Doc, ids)))),
                out conduits, out connectors);
        }

        /// <summary>
        /// IsAlmostEqualTo compares within Revit's tolerance, and the failure message shows both
        /// points.
        /// </summary>
        public static void Near(XYZ expected, XYZ actual) => Assert.True(expected.IsAlmostEqualTo(actual), "expected " + expected + " but was " + actual);

        /// <summary>
        /// Two ends count as joined only when a fitting attached at a has a connector whose
        /// references include b; a direct conduit-to-conduit connection does not count, because
        /// only FamilyInstance owners are followed.
        /// </summary>
        public static bool Joined(Connector a, Connector b) => a.AllRefs.Cast<Connector>().SelectMany(x => x.Owner is FamilyInstance fi ? fi.MEPModel.ConnectorManager.Connectors.Cast<Connector>() : new Connector[0]).SelectMany(x => x.AllRefs.Cast<Connector>()).Contains(b);
    }

    public class ConduitRoutingTests
    {
        [Fact]
        public void TrimToCornerPairsClosestEndsAndNestsTheElbows()
        {
            var m = new ConduitModel();
            // Two east-running conduits at y = 0 and 1 stop at x = 10, short of two north-running
            // conduits at x = 12 and 13 that start at y = 3.
            var east0 = m.Conduit(0, 0, 0, 10, 0, 0);
            var east1 = m.Conduit(0, 1, 0, 10, 1, 0);
            var north12 = m.Conduit(12, 3, 0, 12, 10, 0);
            var north13 = m.Conduit(13, 3, 0, 13, 10, 0);

            m.Pair(new[] { east0.Id, east1.Id, north12.Id, north13.Id }, out var conduits, out var connectors);
            using (var t = new Transaction(m.Doc, "trim"))
            {
                t.Start();
                // The helper runs inside the test's open transaction.
                ConduitRoutingHelper.connectConduitsToEachOther(conduits, connectors, m.Doc.Create);
                t.Commit();
            }

            // The inner conduits turn inside the outer ones.
            Assert.Same(north12, conduits[east1]);
            Assert.Same(north13, conduits[east0]);
            // With bend radius 0 the elbows sit at the corners: east1 extends to x = 12 where
            // north12 now starts, meeting at (12, 1, 0), and east0 meets north13 at (13, 0, 0).
            ConduitModel.Near(new XYZ(12, 1, 0), ConduitModel.Line(east1).GetEndPoint(1));
            ConduitModel.Near(new XYZ(12, 1, 0), ConduitModel.Line(north12).GetEndPoint(0));
            ConduitModel.Near(new XYZ(13, 0, 0), ConduitModel.Line(east0).GetEndPoint(1));
            // One elbow per paired corner.
            Assert.Equal(2, m.Elbows().Count);
            Assert.True(ConduitModel.Joined(ConduitModel.End(east0, 1), ConduitModel.End(north13, 0)));
        }

        [Fact]
        public void DrawKicksBringsTheBankToOneLineAndTurnsEachLeg()
        {
            var m = new ConduitModel();
            // first ends at x = 10 and second, one foot over, at x = 8, so the bank has staggered
            // ends.
            var first = m.Conduit(0, 0, 0, 10, 0, 0);
            var second = m.Conduit(0, 1, 0, 8, 1, 0);

            var bank = ConduitSelectionHelper.GetOffsetBankConduitData(new List<Element> { first, second });
            var drawDirection = ConduitSelectionHelper.GetDrawDirection(bank[0].Conduit);
            // lineEnd is the common line along drawDirection that every conduit of the bank is
            // brought to.
            var lineEnd = ConduitSelectionHelper.GetConduitOffsetBankEndPoint(bank, drawDirection);
            // Each leg starts at its conduit's connector, aligned to the common line; the end
            // point asserted below shows a 4 foot leg at 30 degrees.
            var legs = bank.Select(x => ConduitRoutingHelper.DrawKick(m.Doc, x.Conduit, x.Connector,
                ConduitRoutingHelper.GetAlignedEndpoint(x.Connector.Origin, lineEnd, drawDirection), drawDirection, "Up - Left",
                true, true, false, false, 0, 0, 4, 30)).ToList();

            // second lies one foot horizontally from the reference conduit.
            Assert.Equal(1, bank[1].RefConduitHorizontalDistance, 9);
            // second is extended from x = 8 to the common line at x = 10.
            ConduitModel.Near(new XYZ(10, 1, 0), ConduitModel.Line(second).GetEndPoint(1));
            // A 4 foot leg at 30 degrees moves cos 30 × 4 ≈ 3.46 sideways and sin 30 × 4 = 2 up,
            // so second's leg ends near (10, 4.46, 2).
            double c30 = Math.Cos(Math.PI / 6) * 4, s30 = Math.Sin(Math.PI / 6) * 4;
            ConduitModel.Near(new XYZ(10, 1 + c30, s30), ConduitModel.Line(legs[1]).GetEndPoint(1));
            Assert.True(ConduitModel.Joined(ConduitModel.End(second, 1), ConduitModel.End(legs[1], 0)));
            // One elbow at each conduit where it turns into its leg.
            Assert.Equal(2, m.Elbows().Count);
        }

        [Fact]
        public void ConnectKickLeavesTheFirstConduitAtTheAngleAndMeetsTheSecondEnd()
        {
            var m = new ConduitModel();
            var low = m.Conduit(0, 0, 0, 10, 0, 0);
            // low ends at (10, 0, 0) and high starts at (20, 0, 5): a 10 foot gap with a 5 foot
            // rise.
            var high = m.Conduit(20, 0, 5, 30, 0, 5);
            m.Pair(new[] { low.Id, high.Id }, out var conduits, out _);

            // Called with no transaction open by the test.
            ConduitRoutingHelper.ConnectKick(conduits, "Vertical", 0, 0, 45);

            // At 45 degrees a 5 foot rise needs a 5 foot run, so low is extended from x = 10 to 15
            // and the leg climbs from there to high's start at (20, 0, 5).
            ConduitModel.Near(new XYZ(15, 0, 0), ConduitModel.Line(low).GetEndPoint(1));
            // The leg is the only conduit besides the two selected ones.
            var leg = new FilteredElementCollector(m.Doc).OfClass(typeof(Conduit)).Cast<Conduit>().Single(x => x.Id != low.Id && x.Id != high.Id);
            ConduitModel.Near(new XYZ(20, 0, 5), ConduitModel.Line(leg).GetEndPoint(1));
            Assert.True(ConduitModel.Joined(ConduitModel.End(low, 1), ConduitModel.End(leg, 0)));
            Assert.True(ConduitModel.Joined(ConduitModel.End(leg, 1), ConduitModel.End(high, 0)));
        }

        [Fact]
        public void ConnectOffsetCentresTwoBendsInTheGap()
        {
            var m = new ConduitModel();
            var low = m.Conduit(0, 0, 0, 10, 0, 0);
            var high = m.Conduit(20, 0, 4, 30, 0, 4);
            m.Pair(new[] { low.Id, high.Id }, out var conduits, out _);

            // high is 4 above low across a gap from x = 10 to 20; two 45 degree bends need a 4
            // foot run for the 4 foot rise, centred in the gap from x = 13 to 17.
            ConduitRoutingHelper.ConnectOffset(conduits, null, 0, 0, 45, m.Doc);

            ConduitModel.Near(new XYZ(13, 0, 0), ConduitModel.Line(low).GetEndPoint(1));
            ConduitModel.Near(new XYZ(17, 0, 4), ConduitModel.Line(high).GetEndPoint(0));
            Assert.Equal(2, m.Elbows().Count);
            // CONNECTOR_ANGLE is in radians, so each elbow reads π/4.
            Assert.True(m.Elbows().All(x => Math.Abs(x.get_Parameter(BuiltInParameter.CONNECTOR_ANGLE).AsDouble() - Math.PI / 4) < 1e-9));
        }

        [Fact]
        public void ConnectOffsetRefusesEndsTooCloseForTheAngleAndKeepsTheModel()
        {
            var m = new ConduitModel();
            var low = m.Conduit(0, 0, 0, 10, 0, 0);
            // Here the gap from x = 10 to 12 is only 2 feet, less than the 4 foot run a 45 degree
            // offset of 4 needs.
            var high = m.Conduit(12, 0, 4, 30, 0, 4);
            m.Pair(new[] { low.Id, high.Id }, out var conduits, out _);

            // The call throws, and the model afterwards shows low still ending at x = 10 with no
            // elbows.
            Assert.Throws<InvalidOperationException>(() => ConduitRoutingHelper.ConnectOffset(conduits, null, 0, 0, 45, m.Doc));

            ConduitModel.Near(new XYZ(10, 0, 0), ConduitModel.Line(low).GetEndPoint(1));
            Assert.Empty(m.Elbows());
        }

        [Fact]
        public void DrawOffsetsNestTheBendsOfAStackedBank()
        {
            var m = new ConduitModel();
            var bottom = m.Conduit(0, 0, 0, 10, 0, 0);
            // top runs one foot directly above bottom.
            var top = m.Conduit(0, 0, 1, 10, 0, 1);

            // The bank is offset Up at 45 degrees; the tail heights asserted below show a 2 foot
            // rise.
            CommandDrawOffsets.DrawOffsets(m.Doc, new List<Element> { bottom, top }, "Up", false, true, true, false, 2, 0, 0, 45);

            // The upper conduit bends earlier by tan(22.5°) times its height over the first one.
            ConduitModel.Near(new XYZ(10, 0, 0), ConduitModel.Line(bottom).GetEndPoint(1));
            // tan(22.5°) ≈ 0.414, so top ends near x = 9.586 while bottom keeps x = 10.
            ConduitModel.Near(new XYZ(10 - Math.Tan(Math.PI / 8), 0, 1), ConduitModel.Line(top).GetEndPoint(1));
            // Tails are the new horizontal conduits, excluding the two originals, whose start
            // heights are bottom's 0 + 2 and top's 1 + 2.
            var tails = new FilteredElementCollector(m.Doc).OfClass(typeof(Conduit)).Cast<Conduit>()
                .Where(x => Math.Abs(ConduitModel.Line(x).Direction.Z) < 1e-9 && x.Id != bottom.Id && x.Id != top.Id).ToList();
            // Rounding to 9 places absorbs floating-point noise before comparing the heights.
            Assert.Equal(new[] { 2.0, 3.0 }, tails.Select(x => Math.Round(ConduitModel.Line(x).GetEndPoint(0).Z, 9)).OrderBy(x => x));
            // Two elbows per conduit: one into the slope and one out of it.
            Assert.Equal(4, m.Elbows().Count);
        }
    }

    [Collection("Settings folder")]
    public class ConduitCommandsTests
    {
        [Fact]
        public void IdentifyOffsetsWritesTheOffsetMeasuresOnTheSlopedConduitAndItsTails()
        {
            // Each settings-folder test runs inside a TestFolder, which is disposed when the test
            // ends.
            using (new TestFolder())
            {
                var m = new ConduitModel();
                var low = m.Conduit(0, 0, 0, 10, 0, 0);
                var high = m.Conduit(20, 0, 4, 30, 0, 4);
                m.Pair(new[] { low.Id, high.Id }, out var conduits, out _);
                // Builds the same 4 foot rise, 45 degree offset as in the routing tests, so the
                // sloped leg spans x = 13 to 17.
                ConduitRoutingHelper.ConnectOffset(conduits, null, 0, 0, 45, m.Doc);
                Setup.Instance = new Setup(m.Doc);
                // The rise goes to Comments and the bend summary to Mark, both named together with
                // the id strings passed as the second argument.
                Setup.Instance.OffsetRiseParameter = new SetupParameter("Comments", "-1010106");
                Setup.Instance.OffsetBendSummaryParameter = new SetupParameter("Mark", "-1001203");

                var leg = new FilteredElementCollector(m.Doc).OfClass(typeof(Conduit)).Cast<Conduit>().Single(x => x.Id != low.Id && x.Id != high.Id);
                // A flat conduit yields no offset data; only the sloped leg does.
                Assert.Null(ConduitRoutingHelper.GetOffsetData(m.Doc, low));
                var offset = ConduitRoutingHelper.GetOffsetData(m.Doc, leg);
                using (var t = new Transaction(m.Doc, "identify"))
                {
                    t.Start();
                    ConduitRoutingHelper.AddOffsetPropertiesToConduitElements(m.Doc, offset, leg, true);
                    t.Commit();
                }

                // A rise of 4 and a run of 4 give a leg length of 4√2 ≈ 5.66.
                Assert.Equal(4, offset.Rise, 9);
                Assert.Equal(4, offset.Run, 9);
                Assert.Equal(4 * Math.Sqrt(2), offset.Length, 9);
                Assert.Equal(0, offset.RotationalAngle);
                // The rise, in feet-and-inches form, is written on the leg and on the tail after
                // it, while the bend summary "2 x 45°" goes on the tail before it.
                Assert.Equal("4'-0\"", leg.LookupParameter("Comments").AsString());
                Assert.Equal("4'-0\"", high.LookupParameter("Comments").AsString());
                Assert.Equal("2 x 45°", low.LookupParameter("Mark").AsString());
            }
        }

        [Fact]
        public void PlaceVerticalConduitRunsDownFromTheElevationWithTheRunId()
        {
            using (new TestFolder())
            {
                var m = new ConduitModel();
                Setup.Instance = new Setup(m.Doc);
                // The run id is written into the Comments parameter registered here.
                Setup.Instance.SelectedParametersRunId.Add(new SetupParameter("Comments", "-1010106"));

                // The given point supplies only X and Y: the conduit starts at elevation 10 and
                // runs Down for 3, ending at z = 7.
                var stub = CommandPlaceVerticalConduit.PlaceVerticalConduit(m.Doc, new XYZ(3, 4, 99), "EMT", "R-7", "Down", 3, 10);

                ConduitModel.Near(new XYZ(3, 4, 10), ConduitModel.Line(stub).GetEndPoint(0));
                ConduitModel.Near(new XYZ(3, 4, 7), ConduitModel.Line(stub).GetEndPoint(1));
                Assert.Equal("R-7", stub.LookupParameter("Comments").AsString());
                // Passing PVC, which this model has no type for, together with an empty run id,
                // throws ArgumentException.
                Assert.Throws<ArgumentException>(() => CommandPlaceVerticalConduit.PlaceVerticalConduit(m.Doc, XYZ.Zero, "PVC", "", "Up", 3, 0));
            }
        }

        [Fact]
        public void SpaceParallelReadsTheDefaultMatrixInFeetAndTiersTopDown()
        {
            using (var folder = new TestFolder())
            {
                // EMT sizes 1/2" and 1": nominal, inner and outer diameter, bend radius.
                var m = new ConduitModel(sizes: string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0:R}, {1:R}, {2:R}, 0], [{3:R}, {3:R}, {4:R}, 0]", 0.5 / 12, 0.6 / 12, 0.7 / 12, 1.0 / 12, 1.2 / 12));
                // Sizes are in feet, so 0.5 / 12 is half an inch, and the R format keeps the
                // doubles exact in the text. low1 and low2 differ by 0.01 in height and high sits
                // 0.05 above low1, all flat, while sloped rises from z = 0 to 1.
                var low1 = m.Conduit(0, 0, 0, 10, 0, 0);
                var low2 = m.Conduit(0, 1, 0.01, 10, 1, 0.01);
                var high = m.Conduit(0, 0.5, 0.05, 10, 0.5, 0.05);
                var sloped = m.Conduit(0, 3, 0, 10, 3, 1);
                Setup.Instance = new Setup(m.Doc);

                // The default matrix is written first, then read back by the file name
                // Setup.Instance holds.
                ConduitSpacingHelper.WriteDefaultMatrixSettings(m.Doc);
                var matrix = ConduitSpacingHelper.LoadSpacingSettings(Setup.Instance.DefaultSpacingMatrixFileName);
                Assert.True(ConduitSpacingHelper.GetHorizontalSpacingValueFromSettings(Setup.Instance, low1, out var horizontal));

                // The matrix keys are the nominal sizes in feet-and-inches form.
                Assert.Equal(new[] { "0'-1/2\"", "0'-1\"" }, matrix["EMT"].Keys);
                // The horizontal spacing for low1's size is 1/12 foot, one inch.
                Assert.Equal(1.0 / 12, horizontal, 9);
                var banks = ConduitSelectionHelper.GetConduitBanks(new List<Element> { low1, sloped, low2, high });
                // The three flat conduits form one bank and the sloped one its own, giving counts
                // of 3 and 1.
                Assert.Equal(new[] { 3, 1 }, banks.Select(x => x.Count));

                // The tiers of the flat bank, as the spacing command reads them (the selection's
                // tier step behind its sloped-conduit message box).
                var selection = (ConduitSelection)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ConduitSelection));
                // GetUninitializedObject skips ConduitSelection's constructor, and the private
                // tier method is then called by reflection on the flat bank.
                var tiers = (List<ConduitSelectionTier>)typeof(ConduitSelection).GetMethod("BreakLevelSelectionIntoTiers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(selection, new object[] { banks[0] });
                Assert.Single(tiers);
                Assert.Equal(3, tiers[0].ElementIds.Count);
                // All three flat conduits land in one tier, whose highest vertical clearance is
                // 1/12 foot.
                Assert.Equal(1.0 / 12, tiers[0].HighestVerticalClearance, 9);
            }
        }

        [Fact]
        public void PaneButtonPostsTheTrimCommandThroughTheExternalEventAndItTrims()
        {
            // The host application is created here so the model can open as the active document
            // and the pane's commands can run against it.
            var uiApplication = new Autodesk.Revit.UI.UIApplication(new Application());
            var m = new ConduitModel(uiApplication: uiApplication);
            var east = m.Conduit(0, 0, 0, 10, 0, 0);
            var north = m.Conduit(12, 3, 0, 12, 10, 0);
            // The trim command works on the current selection, so east and north are selected
            // first.
            uiApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { east.Id, north.Id });
            // The manifest's commands are registered before the handler posts one.
            RegisterManifestCommands();
            var handler = new Revit.DockablePaneRequestHandler();
            var externalEvent = Autodesk.Revit.UI.ExternalEvent.Create(handler);

            // The request is stored on the handler and then run by raising the event; the host log
            // records the command's result.
            handler.Request.Make(Revit.DockablePaneRequestId.MultiTrimConduitsToCorner);
            externalEvent.Raise();

            Assert.Contains("command 441A42D4-CA2F-4997-8572-5E3389A92117 returned Succeeded", uiApplication.TakeHostLog());
            // east extends from x = 10 to north's line at x = 12, meeting at the corner through
            // one elbow.
            ConduitModel.Near(new XYZ(12, 0, 0), ConduitModel.Line(east).GetEndPoint(1));
            Assert.Single(m.Elbows());
        }

        [Fact]
        public void EveryConduitToolsRequestPostsAManifestCommandOfThisAssembly()
        {
            var uiApplication = new Autodesk.Revit.UI.UIApplication(new Application());
            new ConduitModel(uiApplication: uiApplication);
            RegisterManifestCommands();
            var handler = new Revit.DockablePaneRequestHandler();
            var externalEvent = Autodesk.Revit.UI.ExternalEvent.Create(handler);
            var requests = new[]
            {
                Revit.DockablePaneRequestId.DrawOffsets, Revit.DockablePaneRequestId.DrawKicks, Revit.DockablePaneRequestId.PlaceVerticalConduit,
                Revit.DockablePaneRequestId.MultiTrimConduitsToCorner, Revit.DockablePaneRequestId.SpaceParallelConduits,
                Revit.DockablePaneRequestId.ConnectKick, Revit.DockablePaneRequestId.ConnectOffset
            };

            // Each request is made and raised in turn.
            foreach (var request in requests)
            {
                handler.Request.Make(request);
                externalEvent.Raise();
            }

            // Only lines starting with "posted command " are counted, and their count must equal
            // the seven requests.
            Assert.Equal(requests.Length, uiApplication.TakeHostLog().Count(x => x.StartsWith("posted command ")));
        }

        /// <summary>Registers the manifest's commands (copied beside the add-in) whose classes this assembly holds, as the host does on loading it.</summary>
        private static void RegisterManifestCommands()
        {
            // The manifest is read from the test's base directory, where it is copied beside the
            // add-in.
            var manifest = System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalrerelElectricalRevit.addin"));
            // Only Command entries are read, and a class name this assembly does not hold is
            // skipped.
            foreach (var addIn in manifest.Descendants("AddIn").Where(x => (string)x.Attribute("Type") == "Command"))
            {
                var type = typeof(ElectricalApplication).Assembly.GetType((string)addIn.Element("FullClassName"));
                if (type != null)
                {
                    // Each command class is registered under its manifest AddInId.
                    Autodesk.Revit.UI.RevitCommandId.RegisterExternalCommand((string)addIn.Element("AddInId"), type);
                }
            }
        }

        [Fact]
        public void WirePullParametersAndFiltersAreCreatedOnce()
        {
            using (new TestFolder())
            {
                var m = new ConduitModel();
                var conduit = m.Conduit(0, 0, 0, 10, 0, 0);
                var north = m.Conduit(12, 3, 0, 12, 10, 0);
                Setup.Instance = new Setup(m.Doc);

                bool first, second;
                using (var t = new Transaction(m.Doc, "parameters"))
                {
                    t.Start();
                    m.Doc.Create.NewElbowFitting(ConduitModel.End(conduit, 1), ConduitModel.End(north, 0));
                    // The first call returns true and the second false, both inside the same
                    // transaction.
                    first = ParameterDefinitions.WirePullDefinition.CreateConduitPullProjectParametersAndFilters(m.Doc);
                    second = ParameterDefinitions.WirePullDefinition.CreateConduitPullProjectParametersAndFilters(m.Doc);
                    t.Commit();
                }

                Assert.True(first);
                Assert.False(second);
                Assert.NotNull(conduit.get_Parameter(ParameterDefinitions.WirePullDefinition.WireParameterGuid));
                // The document then holds eight parameter filters in all.
                Assert.Equal(8, new FilteredElementCollector(m.Doc).OfClass(typeof(ParameterFilterElement)).Count());
            }
        }

        [Fact]
        public void WireSelectionMovesLegacyWireValuesIntoTheWireParameterAndReadsThemBack()
        {
            using (new TestFolder())
            {
                // A conduit with the wire parameters of earlier versions, not filled in yet.
                var m = new ConduitModel(elements: new[] { "{ \"class\": \"Conduit\", \"type\": \"T1\", \"level\": \"L1\", \"start\": [0, 0, 0], \"end\": [10, 0, 0], \"parameters\": { \"Wire Name (VALRELIO)\": null, \"Wire Quantity (VALRELIO)\": 0 } }" });
                // The only conduit, taken from the element description passed to ConduitModel,
                // carries the legacy wire name and quantity parameters, empty and 0.
                var conduit = new FilteredElementCollector(m.Doc).OfClass(typeof(Conduit)).Cast<Conduit>().Single();
                Setup.Instance = new Setup(m.Doc);
                // The wire databases are loaded so that the first record of the first database can
                // be used as the wire.
                ElectricalApplication.LoadWireDatabases();
                var record = Calrerel.MepSystems.Electrical.WireDatabase.GlobalWireDatabases[0].WireRecords[0];

                WirePull.Wire wire;
                using (var t = new Transaction(m.Doc, "wires"))
                {
                    // The preprocessor is attached before Start and then handed to the Wire
                    // constructor.
                    var preprocessor = Calrerel.Revit.Common.WorkSharingFailuresPreprocessor.ApplyToTransaction(t);
                    t.Start();
                    ParameterDefinitions.WirePullDefinition.CreateConduitPullProjectParametersAndFilters(m.Doc);
                    conduit.LookupParameter("Wire Name (VALRELIO)").Set(record.ID);
                    conduit.LookupParameter("Wire Quantity (VALRELIO)").Set(3);

                    // The Wire is built from the conduit while the transaction is still open,
                    // after the legacy parameters are filled in.
                    wire = new WirePull.Wire(new List<Element> { conduit }, preprocessor);
                    t.Commit();
                }

                // The wire parameter holds quantity, database name and record id, each followed by
                // a semicolon, for example "3;name;id;".
                Assert.Equal("3;" + Calrerel.MepSystems.Electrical.WireDatabase.WireWorksDatabaseName + ";" + record.ID + ";",
                    conduit.get_Parameter(ParameterDefinitions.WirePullDefinition.WireParameterGuid).AsString());
                // The legacy parameters are left as an empty name and a quantity of 0.
                Assert.Equal("", conduit.LookupParameter("Wire Name (VALRELIO)").AsString());
                Assert.Equal(0, conduit.LookupParameter("Wire Quantity (VALRELIO)").AsInteger());
                // The Wire built from the conduit reads back one wire with the same quantity, id
                // and gauge.
                var read = (WirePull.Wire)wire.Wires.Single();
                Assert.Equal(3, read.Quantity);
                Assert.Equal(record.ID, read.ID);
                Assert.Equal(record.Gauge, read.Gauge);
            }
        }

        [Fact]
        public void ClearValuesReachesTheWholeRunOfTheSelectedConduit()
        {
            var m = new ConduitModel();
            var east = m.Conduit(0, 0, 0, 10, 0, 0);
            var north = m.Conduit(12, 3, 0, 12, 10, 0);
            // other is never connected, so it must not appear in the run.
            var other = m.Conduit(0, 20, 0, 10, 20, 0);
            m.Pair(new[] { east.Id, north.Id }, out var conduits, out var connectors);
            using (var t = new Transaction(m.Doc, "trim"))
            {
                t.Start();
                ConduitRoutingHelper.connectConduitsToEachOther(conduits, connectors, m.Doc.Create);
                t.Commit();
            }
            // The run id cache is cleared so the lookup below works from the trimmed model rather
            // than earlier entries.
            Caches.ElementIdToRunIdsCache.Clear();

            // Starting from north alone, the lookup fills in the run's conduits, its fittings, the
            // run itself and any flex conduits.
            Revit.ConduitHelper.Instance.GetAllConduitsFittingsAndRunsFor(m.Doc, new List<ElementId> { north.Id },
                out var runConduits, out var fittings, out var runs, out var flexes);

            // Ids are sorted by integer value so the assertion does not depend on the order
            // returned.
            Assert.Equal(new[] { east.Id, north.Id }, runConduits.Select(x => x.Id).OrderBy(x => x.IntegerValue));
            Assert.Single(fittings);
            Assert.Equal(north.RunId, runs.Single().Id);
            Assert.DoesNotContain(other, runConduits);
        }

        [Fact]
        public void RunCleanupMapsAMasterConduitToTheRunPartsBehindIt()
        {
            using (new TestFolder())
            {
                var m = new ConduitModel(bendRadius: 1);
                var east = m.Conduit(0, 0, 0, 10, 0, 0);
                var north = m.Conduit(12, 3, 0, 12, 10, 0);
                Setup.Instance = new Setup(m.Doc);
                // With ApplyMasterConduit on, east is then marked as master by setting its master
                // conduit parameter to 1.
                Setup.Instance.ApplyMasterConduit = true;
                FamilyInstance elbow;
                using (var t = new Transaction(m.Doc, "run"))
                {
                    t.Start();
                    elbow = m.Doc.Create.NewElbowFitting(ConduitModel.End(east, 1), ConduitModel.End(north, 0));
                    ParameterDefinitions.WirePullDefinition.CreateConduitPullProjectParametersAndFilters(m.Doc);
                    east.get_Parameter(ParameterDefinitions.WirePullDefinition.MasterConduitParameterGuid).Set(1);
                    t.Commit();
                }

                // The fittings as the cleanup collects them: under the conduit fitting category.
                var fittings = new FilteredElementCollector(m.Doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).ToList();
                // The private ProcessWirePullMasterList is called by reflection on a new command
                // instance, with the conduits and the fittings as arguments.
                var masters = (Dictionary<ElementId, List<ElementId>>)typeof(CommandConduitRunCleanup)
                    .GetMethod("ProcessWirePullMasterList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(new CommandConduitRunCleanup(), new object[] { new List<Element> { east, north }, fittings });

                Assert.Equal(new[] { east.Id }, masters.Keys);
                // The master maps to the parts after it in order: the elbow, then north.
                Assert.Equal(new[] { elbow.Id, north.Id }, masters[east.Id]);
            }
        }

        [Fact]
        public void CleanupAfterATypeChangeCopiesSavedValuesOntoTheConduitAtTheSamePlaceOnly()
        {
            using (new TestFolder())
            {
                var m = new ConduitModel();
                var before = m.Conduit(0, 0, 0, 10, 0, 0);
                Setup.Instance = new Setup(m.Doc);
                // Comments is the one parameter chosen for copying from saved elements.
                Setup.Instance.SelectedParameters.Add(new SetupParameter(before.LookupParameter("Comments")));
                // _SavedElements is static, so its value is kept here and restored in finally for
                // other tests.
                var saved = ElectricalApplication._SavedElements;
                try
                {
                    using (var t = new Transaction(m.Doc, "saved"))
                    {
                        t.Start();
                        before.LookupParameter("Comments").Set("Feeder A");
                        // The saved record is taken after Comments is set, so it holds "Feeder A",
                        // and only then is the original conduit deleted.
                        ElectricalApplication._SavedElements = new List<Model.ConduitData> { new Model.ConduitData(before) };
                        m.Doc.Delete(before.Id);
                        t.Commit();
                    }
                    // after is redrawn exactly where the deleted conduit was, and moved one foot
                    // over.
                    var after = m.Conduit(0, 0, 0, 10, 0, 0);
                    var moved = m.Conduit(0, 1, 0, 10, 1, 0);

                    using (var t = new Transaction(m.Doc, "fix"))
                    {
                        var preprocessor = Calrerel.Revit.Common.WorkSharingFailuresPreprocessor.ApplyToTransaction(t);
                        t.Start();
                        // Each call copies saved values only onto a conduit at the saved element's
                        // place, so after receives "Feeder A" and moved stays empty.
                        Revit.ConduitHelper.CloneParametersFromSavedElements(after, preprocessor);
                        Revit.ConduitHelper.CloneParametersFromSavedElements(moved, preprocessor);
                        t.Commit();
                    }

                    Assert.Equal("Feeder A", after.LookupParameter("Comments").AsString());
                    Assert.True(string.IsNullOrEmpty(moved.LookupParameter("Comments").AsString()));
                }
                finally
                {
                    ElectricalApplication._SavedElements = saved;
                }
            }
        }
    }
}
