/*
 * Covers the MEP systems library: wire databases read from workbooks and the embedded default,
 * lookups by id or by material, gauge and insulation, runs built from feeder-schedule records,
 * conduit pull settings math, pull results written to and read back from JSON, and project totals
 * and status. WireDatabase.GlobalWireDatabases is static, so every wire test resets it at the
 * start and again at the end to keep its databases from reaching other tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrerel.MepSystems.Electrical;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Model;
using Xunit;
using static CalrerelMepSystems.Tests.Model;

namespace CalrerelMepSystems.Tests
{
    public class ElectricalTests
    {
        /// <summary>
        /// The eight columns each sheet starts with; a file from CreateNewWireDatabaseFile is
        /// expected to have the same header, ending with SidewallStrength in H1.
        /// </summary>
        private static readonly object[] Header = { "ID", "Material", "Gauge", "Insulation", "Diameter", "WeightPerFoot", "TensileStrength", "SidewallStrength" };

        [Fact]
        public void WireDatabases_LoadFromWorkbookAndEmbeddedDefault_LookUp_AndCreateFromTemplate()
        {
            // Two sheets are read: rows S1 and S3 are complete, while S2 has a null gauge.
            string path = TestWorkbook.Create(
                ("Copper", new[] { Header, new object[] { "S1", "Copper", "4", "THHN", 0.324, 0.15, 334, 500 },
                                           new object[] { "S2", "Copper", null, "THHN", 0.4, 0.2, 400, 500 } }),
                ("Aluminum", new[] { Header, new object[] { "S3", "Aluminum", "2", "XHHW", 0.4, 0.1, 300, 500 } }));

            WireDatabase.ResetGlobalWireDatabases();
            var site = new WireDatabase("Site", path);
            WireDatabase.GlobalWireDatabases.Add(site);
            // Called twice, yet the count stays 2, so adding the default a second time is skipped.
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();

            Assert.Equal(new[] { "S1", "S3" }, site.WireRecords.Select(x => x.ID));   // the row without a gauge is left out
            Assert.Equal(334.0, site.GetRecordByID("S1").TensileStrength);
            Assert.Equal("Aluminum", WireDatabase.GetRecordByDatabaseAndID("Site", "S3").Material);
            Assert.Equal(2, WireDatabase.GlobalWireDatabases.Count);
            // The default database finds copper, gauge 4, THHN with diameter 0.324 and reports its
            // Database name.
            var fromDefault = WireDatabase.GetRecordByWireData(WireDatabase.WireWorksDatabaseName, "Copper", "4", "THHN");
            Assert.Equal(("WireWorks", 0.324), (fromDefault.Database, fromDefault.Diameter));

            string newFile = TestWorkbook.NewPath();
            WireDatabase.CreateNewWireDatabaseFile(newFile);
            // The new file holds only the header row, so no records are read from it.
            Assert.Empty(new WireDatabase("New", newFile).WireRecords);
            Assert.Equal("SidewallStrength", TestWorkbook.Cell(newFile, "Wires", "H1"));
            WireDatabase.ResetGlobalWireDatabases();
        }

        [Fact]
        public void UnknownWire_IsNotFound_AndExcelRunKeepsOnlyKnownWires()
        {
            WireDatabase.ResetGlobalWireDatabases();
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();
            // PVC is not among the default database's insulations, so the lookup returns null
            // rather than a near match.
            Assert.Null(WireDatabase.GetRecordByWireData("WireWorks", "Copper", "4", "PVC"));
            Assert.Equal("WireWorks", WireDatabase.GetRecordByWireData("", "Copper", "4", "THHN").Database);   // no database name: the default
            Assert.Null(WireDatabase.GetRecordByDatabaseAndID("Nowhere", "CU-4-THHN"));

            // The main wire uses the unknown PVC insulation and the ground uses THHN, so the run
            // is expected to keep just the ground wire: id CU-10-THHN, quantity 1.
            var record = new Calrerel.MepSystems.FeederSchedule.Record()
            {
                RecordIndex = "S[Feeders]R[2]", RunID = "R1", WireDatabaseLabel = "WireWorks",
                WireType = "Copper", WireSizeLabel = "4", WireInsulation = "PVC", WireQuantity = 3,
                GroundType = "Copper", GroundSizeLabel = "10", GroundInsulation = "THHN", GroundQuantity = 1
            };
            var run = new SourceInformationConnector(new EquipmentConnector(new Project()), record, "PNL-A", "PNL-B");

            var wire = Assert.Single(run.Wires);
            Assert.Equal(("CU-10-THHN", 1), (wire.ID, wire.Quantity));
            // A run built from a spreadsheet row takes that row's RecordIndex as its unique id.
            Assert.Equal(new[] { "S[Feeders]R[2]" }, run.UniqueIds);
            WireDatabase.ResetGlobalWireDatabases();
        }

        [Fact]
        public void ExcelRunWithPhaseAndNeutralOnly_CountsBothInWireLength_AndHasNoGround()
        {
            WireDatabase.ResetGlobalWireDatabases();
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();
            var project = new Project();
            var feeder = Feeder(project, Node(project, "PNL-A"), Node(project, "PNL-B"));
            var record = new Calrerel.MepSystems.FeederSchedule.Record()
            {
                RecordIndex = "S[Feeders]R[2]", RunID = "R1", WireDatabaseLabel = "WireWorks",
                PhaseWireType = "Copper", PhaseWireSizeLabel = "4", PhaseWireInsulation = "THHN", PhaseWireQuantity = 3,
                NeutralWireType = "Copper", NeutralWireSizeLabel = "4", NeutralWireInsulation = "THHN", NeutralWireQuantity = 1
            };
            var run = new SourceInformationConnector(feeder, record, "PNL-A", "PNL-B") { TotalLength = 100 };

            // Phase and neutral wires keep separate entries with quantities 3 and 1; with no
            // ground given, the ground length is zero.
            Assert.Equal(new[] { 3, 1 }, run.Wires.Select(x => x.Quantity));
            Assert.Equal(480.0, run.TotalWireLength());     // (100 + 20) x (3 phases + 1 neutral)
            Assert.Equal(0.0, run.TotalGroundLength());
            WireDatabase.ResetGlobalWireDatabases();
        }

        [Fact]
        public void PullSettings_GiveConfigurationAllowablesAndReelResistance()
        {
            // Inside diameter 1.049 against a largest wire of 0.324 gives a ratio of about 3.24.
            var settings = new ConduitPullSettings() { ConduitInsideDiameter = 1.049 };
            settings.Wires.Add(new WireRecord() { ID = "A", Diameter = 0.324, WeightPerFoot = 0.15, TensileStrength = 334, SidewallStrength = 500 });
            settings.Wires.Add(new WireRecord() { ID = "G", Diameter = 0.164, WeightPerFoot = 0.04, TensileStrength = 83, SidewallStrength = 400 });
            settings.WiresQuantity.AddRange(new[] { 3, 1 });
            settings.WiresReelResistance.AddRange(new[] { 5.0, 2.0 });

            Assert.Equal(WireConfigurationType.Cradled, settings.WireConfiguration());   // 4 wires, 1.049 / 0.324 >= 3
            // a and g are each wire's d / (D - d); the factor expected below averages them by wire
            // count, three of A and one of G.
            double a = 0.324 / (1.049 - 0.324), g = 0.164 / (1.049 - 0.164);
            Assert.Equal((3 * (1 + 4.0 / 3 * a * a) + (1 + 4.0 / 3 * g * g)) / 4, settings.CombinedWeightCorrectionFactor(), 9);   // cradled: 1 + 4/3 (d/(D-d))^2
            // The smaller tensile strength, 83, times all four wires, times 0.6 gives 199.2.
            Assert.Equal(83 * 4 * 0.6, settings.AllowableTotalTension(), 6);
            // The smaller sidewall strength, 400, times 0.6 gives 240.
            Assert.Equal(400 * 0.6, settings.AllowableSidewallPressure(), 6);
            // With the multiplier: 3 x 25 x 0.15 + 25 x 0.04 = 12.25, from weight per foot,
            // ignoring the set reel resistances; without it: 3 x 5 + 1 x 2 = 17.
            Assert.Equal(3 * 25 * 0.15 + 25 * 0.04, settings.TotalReelResistance(), 6);
            settings.UseReelResistanceMultiplier = false;
            Assert.Equal(17.0, settings.TotalReelResistance(), 6);
        }

        [Fact]
        public void PullResults_RoundTripThroughJson_WithOverallResult()
        {
            // The graph starts at c1 and holds three pieces; From and To are never set on the
            // results, and the loaded ones are expected to match what each Piece reports.
            var graph = new SystemGraph() { SystemNode = new SystemNode(new Piece("c1")) };
            graph.Connectables.AddRange(new IConnectable[] { new Piece("c1"), new Piece("f1"), new Piece("c2") });
            var results = new ConduitPullResults(graph)
            {
                RunID = "R1", WireConfiguration = WireConfigurationType.Triangular, MaxTension = 512.5,
                TensionResult = "Jam Possible", SidewallPressureResult = "Acceptable", TotalBendAngleResult = "Acceptable"
            };
            results.Rows.Add(new ConduitPullResultsRow(graph.StartConnectable) { Index = 1, TensionEnd = 12.5 });
            var project = new ConduitPullProject();
            project.Results.Add(results);

            // The JSON is expected to carry schema version 2.1, and reading it back must keep the
            // ids in order and the row data.
            Assert.Contains("\"JsonSchemaVersionNumber\":\"2.1\"", project.GetJSON());
            var loaded = ConduitPullProject.CreateFromJsonString(project.GetJSON()).Results.Single();

            Assert.Equal(("PNL-A", "PNL-B", "R1", 512.5), (loaded.From, loaded.To, loaded.RunID, loaded.MaxTension));
            Assert.Equal(new[] { "c1", "f1", "c2" }, loaded.UniqueIds);
            Assert.Equal(WireConfigurationType.Triangular, loaded.WireConfiguration);
            Assert.Equal(("c1", 12.5), (loaded.Rows.Single().UniqueId, loaded.Rows.Single().TensionEnd));
            // With only the tension result not Acceptable, the overall result shows it; a later
            // Failure on max pull length is expected to take over.
            Assert.Equal("Jam Possible", loaded.OverallResult);
            loaded.MaxPullLengthResult = "Failure";
            Assert.Equal("Failure", loaded.OverallResult);
        }

        [Fact]
        public void ConnectorAndNodeTotals_AndStatus()
        {
            var project = new Project();
            var a = Node(project, "PNL-A");
            // Built with 5.0 and an empty name; the expected make-up from PNL-A to it is 15.
            var room = Node(project, "101", 5.0);
            room.Name = string.Empty;
            var feeder = Feeder(project, a, room);
            var excel = Run(feeder, SourceType.Excel, "R1", 0);
            excel.WireQuantity = 4;
            excel.GroundQuantity = 1;
            var revit = Run(feeder, SourceType.Revit, "R1", 100);
            // A second feeder, to PNL-C, has only a model run, with no spreadsheet run beside it.
            Run(Feeder(project, a, Node(project, "PNL-C")), SourceType.Revit, "R2", 20);

            // With an empty Name, both Key and DisplayName are expected to fall back to "101".
            Assert.Equal(("101", "101"), (room.Key, room.DisplayName));
            Assert.Equal(15.0, project.GetTotalWireMakeupLength("PNL-A", "101"));
            Assert.Equal(460.0, revit.TotalWireLength());       // (100 + 15) x the spreadsheet's 4 wires
            // Passing true gives just the length plus make-up, 115, without multiplying by the
            // spreadsheet's wire count; ground and circuit lengths are 115 as well.
            Assert.Equal(115.0, revit.TotalWireLength(true));
            Assert.Equal(115.0, revit.TotalGroundLength());
            Assert.Equal(115.0, revit.TotalCircuitLength());
            Assert.Equal(("Valid", "Found", "Found"), (revit.Status, revit.StatusForTooltip, excel.StatusForTooltip));
            // 50 is expected with two feeders, only one of which has a spreadsheet run beside its
            // model run.
            Assert.Equal(50.0, project.CalculatePercentComplete());

            // A single reconcile warning on the feeder turns its run's status to Mismatch, and the
            // percent complete drops to 0.
            feeder.ReconcileWarnings.Add("Carrier Type does not match");
            Assert.Equal("Mismatch", revit.Status);
            Assert.Equal(0.0, project.CalculatePercentComplete());
        }

        /// <summary>
        /// A minimal connectable and conduit with a fixed id and fixed ends, PNL-A to PNL-B, used
        /// as the pull graph's pieces.
        /// </summary>
        private class Piece : IConnectable, IConduit
        {
            public Piece(string id) { UniqueId = id; }
            public string UniqueId { get; }
            public string From => "PNL-A";
            public string To => "PNL-B";
        }
    }
}
