/*
 * Tests the wire pull calculator against models built by ElectricalTestModel, which writes a model
 * file into a fresh folder, opens it, and resets the static Setup and wire databases before each
 * test. Each test builds conduits and elbows inside the model's open transaction, sets the wire
 * parameters and commits. It then runs PullCalculator.UpdateProjectFromRevitModel and checks the
 * run results, the values written back to the element parameters, and in one case the stored
 * results and the exported workbook. Setup.Instance and WireDatabase.GlobalWireDatabases are
 * static, so every class here shares the "Settings folder" collection, and xUnit runs tests in one
 * collection one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Common.Data;
using Calrerel.Electrical.Revit.ParameterDefinitions;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.Electrical.Revit.WirePull;
using Calrerel.MepSystems.Electrical;
using Calrerel.Reporting;
using Calrerel.Reporting.Processors;
using ClosedXML.Excel;
using Xunit;

namespace Calrerel.Electrical.Revit.Tests
{
    [Collection("Settings folder")]
    public class WirePullTests
    {
        // A 3-wire run of conduit, elbow, conduit: tension rises along the straights and
        // through the bend, the results land in the parameters and in the exported workbook.
        [Fact]
        public void PullResults_RiseAlongTheRun_AreWrittenToParameters_AndExported()
        {
            using (var model = new ElectricalTestModel())
            {
                // c1 runs 100 ft along X and c2 60 ft along Y from c1's end, both 1.25 in inside
                // diameter, so they meet at a right angle for the elbow.
                Conduit c1 = model.Conduit(0, 0, 100, 0, 1.25), c2 = model.Conduit(100, 0, 100, 60, 1.25);
                // Joins c1's end connector (id 1) to c2's start connector (id 0), so the run reads
                // c1, elbow, c2.
                FamilyInstance elbow = model.Elbow(c1, c2);
                // Only c1 carries wires and the pull start flag, which makes c1 the first row of
                // the run.
                model.SetWires(c1, 3, model.Copper4Id, start: true);
                // Ends the build transaction; the calculator reads the committed model.
                model.Commit();

                var calculator = new PullCalculator(model.Doc);
                // With null for the element list, the calculator covers every wired run in the
                // model; the second test gets all four of its wired runs this way.
                calculator.UpdateProjectFromRevitModel(null, false);

                // All three elements are connected, so they form exactly one run.
                ConduitPullResults run = Assert.Single(calculator.Project.Results);
                Assert.Equal(new[] { "Straight", "Elbow", "Straight" }, run.Rows.Select(r => r.Type));
                Assert.Equal(new[] { c1.UniqueId, elbow.UniqueId, c2.UniqueId }, run.Rows.Select(r => r.UniqueId));
                // Rebuilds the run's wire settings here so the expected tensions can be computed
                // independently of the calculator's internals.
                WireRecord wire = WireDatabase.GetRecordByDatabaseAndID("WireWorks", model.Copper4Id);
                var settings = new ConduitPullSettings { ConduitInsideDiameter = 1.25 };
                settings.Wires.Add(wire);
                settings.WiresQuantity.Add(3);
                settings.WiresReelResistance.Add(0);
                // w is the combined weight per foot of the three wires, f the friction coefficient
                // from Setup, and c the weight correction factor for three wires in a 1.25 in
                // conduit.
                double w = 3 * wire.WeightPerFoot, f = Setup.Instance.CoefficientOfFrictionValue, c = settings.CombinedWeightCorrectionFactor();
                double[] tension = run.Rows.Select(r => r.TensionEnd).ToArray();
                // The starting tension equals 25 feet of the combined wire weight.
                Assert.Equal(3 * 25 * wire.WeightPerFoot, run.Rows[0].TensionStart, 6);
                // A straight adds weight times friction times length times the correction factor;
                // for example, w = 3 lb/ft, f = 0.5, L = 90 ft and c = 1.1 add 148.5.
                Assert.Equal(run.Rows[0].TensionStart + w * f * run.Rows[0].Length * c, tension[0], 6);
                // A bend multiplies its entry tension by e^(c·f·θ), with θ = π/2 radians for the
                // 90° elbow.
                Assert.Equal(tension[0] * Math.Exp(c * f * Math.PI / 2), tension[1], 6);
                // Sidewall pressure is the tension leaving the bend divided by the bend radius,
                // which is 1 ft from the conduit type.
                Assert.Equal(tension[1] / 1.0, run.Rows[1].SidewallPressure, 6);
                Assert.Equal(tension[1] + w * f * run.Rows[2].Length * c, tension[2], 6);
                Assert.True(tension[0] < tension[1] && tension[1] < tension[2]);
                // The bend angle is reported in degrees, and the 1.0 radius comes from the bend
                // radius ElectricalTestModel writes for type T1.
                Assert.Equal((90.0, 1.0), (run.Rows[1].BendAngle, run.Rows[1].BendRadius));
                Assert.Equal((90.0, run.Rows[2].TensionEnd, 3), (run.TotalBendAngle, run.MaxTension, run.NumWires));
                // Fill percent is the total wire cross-section over the conduit's: 3·d²/1.25²·100.
                Assert.Equal(3 * wire.Diameter * wire.Diameter / (1.25 * 1.25) * 100, run.ActualFillPercent, 6);
                Assert.Equal("Acceptable", run.OverallResult);

                // Run values are written back onto the run's elements: the end tension on c2, the
                // start tension on the elbow, and the total bend and overall result on c1.
                Assert.Equal(run.MaxTension, c2.get_Parameter(WirePullDefinition.TensionEndParameterGuid).AsDouble(), 6);
                Assert.Equal(run.Rows[1].TensionStart, elbow.get_Parameter(WirePullDefinition.TensionStartParameterGuid).AsDouble(), 6);
                Assert.Equal(90.0, c1.get_Parameter(WirePullDefinition.TotalBendParameterGuid).AsDouble(), 6);
                Assert.Equal("Acceptable", c1.get_Parameter(WirePullDefinition.TensionResultParameterGuid).AsString());
                // Store writes to the document, so it needs an open transaction of its own once
                // the build transaction has been committed.
                using (var t = new Transaction(model.Doc, "store"))
                {
                    t.Start();
                    calculator.Store();
                    t.Commit();
                }
                // A fresh calculator on the same document reads the stored run back with the same
                // maximum tension.
                Assert.Equal(run.MaxTension, Assert.Single(new PullCalculator(model.Doc).Project.Results).MaxTension, 6);

                // The pane's export: run line, then its parts, through the template's table.
                var items = new List<ReportItem>();
                // The first report line holds the run's ID, maximum tension and overall result;
                // one line per row follows.
                var line = new ReportItem();
                line.Parameters.Add("ID", run.RunID);
                line.Parameters.Add("Tension", run.MaxTension);
                line.Parameters.Add("Overall Result", run.OverallResult);
                items.Add(line);
                foreach (ConduitPullResultsRow row in run.Rows)
                {
                    var part = new ReportItem();
                    part.Parameters.Add("Type", row.Type);
                    part.Parameters.Add("Tension", row.TensionEnd);
                    items.Add(part);
                }
                var processor = new ExcelTableProcessor();
                // The header overrides fix the column order of the "Results" table: ID, Type,
                // Tension, Overall Result.
                processor.SetColumnHeaderNameOverrides("Results", new List<string> { "ID", "Type", "Tension", "Overall Result" });
                byte[] bytes = processor.ProcessReportTemplateBytes(EmbeddedResource.GetReportBytes("WirePullResults.xlsx"),
                    new Dictionary<string, List<ReportItem>> { ["Results"] = items }, out string error);

                // An empty error string means the template was processed.
                Assert.Equal(string.Empty, error);
                using (var workbook = new XLWorkbook(new MemoryStream(bytes)))
                {
                    IXLWorksheet sheet = workbook.Worksheet("Results");
                    // Row 1 holds the headers and row 2 the run line, so the parts fill rows 3 to
                    // 5 in run order.
                    Assert.Equal("Overall Result", sheet.Cell(1, 4).GetString());
                    Assert.Equal("Acceptable", sheet.Cell(2, 4).GetString());
                    // Row 4 is the second part (the elbow), and row 5 is the last straight, whose
                    // end tension is the run's maximum.
                    Assert.Equal("Elbow", sheet.Cell(4, 2).GetString());
                    Assert.Equal(run.MaxTension, sheet.Cell(5, 3).GetDouble(), 6);
                }
            }
        }

        // Fill, jam, unknown wires, runs without wires and a start at the far end.
        [Fact]
        public void PullResults_FillJamInvalidAndStartAtTheFarEnd()
        {
            using (var model = new ElectricalTestModel())
            {
                // The jam conduit's inside diameter is set to exactly three wire diameters, so its
                // jam ratio comes out as 3.0 with three wires.
                double d = WireDatabase.GetRecordByDatabaseAndID("WireWorks", model.Copper4Id).Diameter;
                Conduit jam = model.Conduit(0, 0, 50, 0, 3.0 * d);
                // Four wires in a 0.9 in conduit are more than the fill limit allows.
                Conduit fill = model.Conduit(0, 20, 50, 20, 0.9);
                Conduit unknown = model.Conduit(0, 40, 50, 40, 1.0);
                // This conduit gets no wire parameter, so no result is produced for it.
                Conduit empty = model.Conduit(0, 60, 50, 60, 1.0);
                Conduit near = model.Conduit(0, 80, 50, 80, 1.0), far = model.Conduit(50, 80, 50, 120, 1.0);
                model.Elbow(near, far);
                model.SetWires(jam, 3, model.Copper4Id, true);
                model.SetWires(fill, 4, model.Copper4Id, true);
                model.SetWires(unknown, 3, "NO-SUCH-WIRE", true);
                // Wires and the start flag go on far, so the pull of the near–far run starts at
                // far.
                model.SetWires(far, 1, model.Copper4Id, true);
                model.Commit();

                var calculator = new PullCalculator(model.Doc);
                calculator.UpdateProjectFromRevitModel(null, false);
                // Finds the one result whose run contains the given conduit.
                Func<Conduit, ConduitPullResults> resultOf = c => calculator.Project.Results.Single(r => r.UniqueIds.Contains(c.UniqueId));

                // Four results: jam, fill, unknown and the near–far run; the empty conduit adds
                // none.
                Assert.Equal(4, calculator.Project.Results.Count);
                Assert.DoesNotContain(calculator.Project.Results, r => r.UniqueIds.Contains(empty.UniqueId));
                Assert.Equal(("Jam Possible", 3.0), (resultOf(jam).OverallResult, Math.Round(resultOf(jam).JamRatio, 6)));
                Assert.Equal("Exceeds Fill", resultOf(fill).OverallResult);
                // An unknown wire id makes the run invalid and counts no wires.
                Assert.Equal(("Invalid", 0), (resultOf(unknown).OverallResult, resultOf(unknown).NumWires));
                Assert.Equal(far.UniqueId, resultOf(far).Rows[0].UniqueId);
                Assert.Equal("Jam Possible", jam.get_Parameter(WirePullDefinition.TensionResultParameterGuid).AsString());
            }
        }

        // A stored wire keeps its id when its material is not the database's first and other
        // wires share its material, gauge and insulation.
        [Fact]
        public void PullResults_KeepTheStoredWire_AmongWiresOfTheSameMaterialGaugeAndInsulation()
        {
            using (var model = new ElectricalTestModel())
            {
                // Writes a second wire workbook; the calculator later reads it through the "Site"
                // database.
                string path = Path.Combine(model.Folder, "Site.xlsx");
                using (var workbook = new XLWorkbook())
                {
                    IXLWorksheet sheet = workbook.AddWorksheet("Wires");
                    // Aluminum is not the first material in the sheet, and AL-A and AL-B share
                    // material, gauge and insulation, so a lookup by those fields alone could
                    // return AL-A.
                    object[][] rows =
                    {
                        new object[] { "ID", "Material", "Gauge", "Insulation", "Diameter", "WeightPerFoot", "TensileStrength", "SidewallStrength" },
                        new object[] { "CU-12", "Copper", "12", "THHN", 0.13, 0.024, 52, 500 },
                        new object[] { "AL-2", "Aluminum", "2", "XHHW", 0.4, 0.1, 300, 500 },
                        new object[] { "AL-A", "Aluminum", "1/0", "XHHW", 0.49, 0.17, 844, 500 },
                        new object[] { "AL-B", "Aluminum", "1/0", "XHHW", 0.5, 0.2, 900, 500 },
                    };
                    // Sheet cells are 1-based, so array row r goes to sheet row r + 1; row 1 holds
                    // the headers.
                    for (int r = 0; r < rows.Length; r++)
                        for (int c = 0; c < rows[r].Length; c++)
                            sheet.Cell(r + 1, c + 1).Value = rows[r][c];
                    workbook.SaveAs(path);
                }
                WireDatabase.GlobalWireDatabases.Add(new WireDatabase("Site", path));
                Conduit conduit = model.Conduit(0, 0, 50, 0, 2.0);
                // The stored value names the "Site" database and wire AL-B; the result must keep
                // AL-B rather than AL-A.
                conduit.get_Parameter(WirePullDefinition.WireParameterGuid).Set("1;Site;AL-B;0;Phase");
                model.Commit();

                var calculator = new PullCalculator(model.Doc);
                calculator.UpdateProjectFromRevitModel(null, false);

                Assert.Equal("AL-B", Assert.Single(calculator.Project.Results).WireID);
            }
        }

        // Over the allowables: tension and sidewall (safety factor as a percent), total bend in
        // degrees and pull length.
        [Fact]
        public void PullResults_FailWhenOverTheAllowables()
        {
            using (var model = new ElectricalTestModel())
            {
                Conduit c1 = model.Conduit(0, 0, 100, 0, 1.25), c2 = model.Conduit(100, 0, 100, 60, 1.25);
                FamilyInstance elbow = model.Elbow(c1, c2);
                model.SetWires(c1, 3, model.Copper4Id, true);
                model.Commit();
                // Changed after the model is built; the next ElectricalTestModel assigns a new
                // Setup, so these limits do not carry into later tests.
                Setup.Instance.SafetyFactor = "0.1";
                Setup.Instance.MaximumTotalBendAngle = "80";
                // The safety factor "0.1" is read as 0.1 percent, the bend limit 80° is below the
                // run's 90°, and 150 ft is below the run's length.
                Setup.Instance.MaximumPullLengthValue = 150;

                var calculator = new PullCalculator(model.Doc);
                // Only c2 is passed, yet the whole run, starting at c1, is calculated.
                calculator.UpdateProjectFromRevitModel(new List<ElementId> { c2.Id }, false);

                ConduitPullResults run = Assert.Single(calculator.Project.Results);
                WireRecord wire = WireDatabase.GetRecordByDatabaseAndID("WireWorks", model.Copper4Id);
                // Allowable tension is tensile strength times three wires times 0.001 (0.1
                // percent).
                Assert.Equal(wire.TensileStrength * 3 * 0.001, run.AllowableTotalTension, 9);
                Assert.Equal(("Failure", "Failure", "Failure", "Failure"), (run.TensionResult, run.SidewallPressureResult, run.TotalBendAngleResult, run.MaxPullLengthResult));
                // The straight c1 passes, and the rows from the elbow on fail because the 90° bend
                // is over the 80° limit.
                Assert.Equal(new[] { "Acceptable", "Failure", "Failure" }, run.Rows.Select(r => r.BendAngleResult));
                Assert.Equal("Failure", elbow.get_Parameter(WirePullDefinition.SidewallPressureResultParameterGuid).AsString());
                Assert.Equal("Failure", c2.get_Parameter(WirePullDefinition.TotalBendResultParameterGuid).AsString());
            }
        }
    }

    [Collection("Settings folder")]
    public class LegacyWirePullParameterTests
    {
        // Each legacy parameter is looked for on its own (the filters of one search do not carry
        // over to the next).
        [Fact]
        public void AnyOneLegacyParameter_IsFound()
        {
            using (var model = new ElectricalTestModel())
            {
                // Only one legacy parameter exists here, so the check must find it on its own.
                Conduit conduit = model.Conduit(0, 0, 10, 0, 1.0);
                // The shared wire parameter of earlier versions, bound to conduits as they bound it.
                CategorySet conduits = model.Doc.Application.Create.NewCategorySet();
                conduits.Insert(model.Doc.Settings.Categories[BuiltInCategory.OST_Conduit]);
                // Binds the old shared wire parameter to the conduit category by name with a new
                // GUID, so it is found by name and not by a known GUID.
                Calrerel.Revit.Common.ParameterHelper.CreateParameter(model.Doc, "Wire (VALRELIO)", "Legacy", SpecTypeId.String.Text, Guid.NewGuid(), "", true, true, conduits, BuiltInParameterGroup.PG_DATA);
                conduit.LookupParameter("Wire (VALRELIO)").Set("3;WireWorks;" + model.Copper4Id + ";0");
                model.Commit();

                Assert.True(new LegacyParameterManager(model.Doc, LogManager.Logger).HasLegacyParameters());
            }
        }
    }

    /// <summary>
    /// A model written into a fresh settings folder and opened as the host opens it (a level, an
    /// "EMT" conduit type with a bend radius of 1 ft and the given elements), with the wire pull
    /// parameters, a Setup from that folder and the default wire database; conduits are built
    /// inside one open transaction.
    /// </summary>
    internal sealed class ElectricalTestModel : IDisposable
    {
        /// <summary>
        /// Owns the folder holding the model file and any extra workbooks; Dispose deletes it.
        /// </summary>
        private readonly TestFolder _folder = new TestFolder();
        public readonly Document Doc;
        public readonly Transaction Transaction;
        public readonly Level Level;
        public readonly ConduitType ConduitType;
        public readonly string Copper4Id;

        public string Folder => _folder.Path;

        public ElectricalTestModel(params string[] elements)
        {
            // The model file is JSON despite its .rvt name; the bend radius is 1.0 ft and the
            // conduit standard has no sizes.
            Doc = new Application().OpenDocumentFile(TestModelFile.Write(_folder.File("Plant.rvt"), "Plant", 1.0, "", elements));
            // Single holds because the written file has exactly one level and one conduit type.
            Level = new FilteredElementCollector(Doc).OfClass(typeof(Level)).Cast<Level>().Single();
            ConduitType = new FilteredElementCollector(Doc).OfClass(typeof(ConduitType)).Cast<ConduitType>().Single();
            Setup.Instance = new Setup(Doc);
            // Clears any wire databases left by earlier tests before adding the default
            // "WireWorks" one.
            WireDatabase.ResetGlobalWireDatabases();
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();
            // Tests refer to the wire by this looked-up id (Copper, 4, THHN) rather than a fixed
            // string.
            Copper4Id = WireDatabase.GetRecordByWireData("WireWorks", "Copper", "4", "THHN").ID;
            Transaction = new Transaction(Doc, "build");
            // The transaction stays open until Commit, so the parameters created below and every
            // conduit, elbow and wire value set afterward are saved in one commit.
            Transaction.Start();
            WirePullDefinition.CreateConduitPullProjectParametersAndFilters(Doc);
        }

        /// <summary>The electrical equipment of this panel name.</summary>
        public FamilyInstance Equipment(string panelName) =>
            new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ElectricalEquipment).Cast<FamilyInstance>().Single(x => x.LookupParameter("Panel Name").AsString() == panelName);

        /// <summary>A conduit between two points (feet) with the given inside diameter (inches).</summary>
        public Conduit Conduit(double x0, double y0, double x1, double y1, double insideDiameter)
        {
            Conduit conduit = Autodesk.Revit.DB.Electrical.Conduit.Create(Doc, ConduitType.Id, new XYZ(x0, y0, 0), new XYZ(x1, y1, 0), Level.Id);
            // The diameter parameter is in feet, so inches are divided by 12; for example, 1.25 in
            // becomes about 0.104 ft.
            conduit.get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM).Set(insideDiameter / 12.0);
            return conduit;
        }

        /// <summary>
        /// Connector 1 is a's end and connector 0 is b's start, so the elbow turns from a into b.
        /// </summary>
        public FamilyInstance Elbow(MEPCurve a, MEPCurve b) =>
            Doc.Create.NewElbowFitting(a.ConnectorManager.Connectors.Cast<Connector>().First(x => x.Id == 1), b.ConnectorManager.Connectors.Cast<Connector>().First(x => x.Id == 0));

        public void SetWires(Element element, int quantity, string wireId, bool start)
        {
            // The value reads quantity;database;wire id;0;Phase, the same format the third test
            // sets by hand.
            element.get_Parameter(WirePullDefinition.WireParameterGuid).Set(quantity + ";WireWorks;" + wireId + ";0;Phase");
            element.get_Parameter(WirePullDefinition.WirePullStartParameterGuid).Set(start ? 1 : 0);
        }

        /// <summary>
        /// Call this only once, after building; the calculator and Store both work on the committed
        /// document.
        /// </summary>
        public Document Commit()
        {
            Transaction.Commit();
            return Doc;
        }

        public void Dispose()
        {
            // Clears the global wire databases so that no workbook database registered in this
            // test outlives its folder.
            WireDatabase.ResetGlobalWireDatabases();
            _folder.Dispose();
        }
    }
}
