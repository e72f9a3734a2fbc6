/*
 * Builds small electrical models with ElectricalTestModel and checks what SchematicControl and the
 * panel schedule exporter make of them. The checks cover feeders traced from conduit runs, a
 * merged feeder schedule, run id and end writes, pull points and junction boxes, a placed part's
 * name, and an exported schedule. Load replays the load steps in order inside one transaction,
 * calling the private steps through Invoke by reflection. Each test adds to the shared
 * Setup.Instance before building, and the shared collection name keeps xUnit from running these
 * tests alongside the others in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Electrical.Revit.Model;
using Calrerel.Electrical.Revit.Schematic;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Strings;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Model;
using Xunit;

namespace Calrerel.Electrical.Revit.Tests
{
    /// <summary>
    /// SchematicControl's public load and update (InitializeProjectFromRevitModel,
    /// OnRevitDocumentChange) show WPF message boxes, so the tests take the steps they take, in
    /// their order, one layer down.
    /// </summary>
    [Collection("Settings folder")]
    public class SchematicTests
    {
        // Panel P1 - run - junction box JB1 - run - panel P2; the open ends find their
        // equipment within the Setup tolerances.
        [Fact]
        public void Schematic_IsBuiltFromTheModel_AndFollowsADeletedRun()
        {
            // Panels sit at (0,0), (21,10) and (41,10), and the conduits below stop one unit short
            // of them, as at x = 1 beside P1 and x = 20 beside JB1, so each open end must be
            // matched to equipment by distance.
            using (var model = new ElectricalTestModel(Panel("P1", 0, 0), Panel("JB1", 21, 10), Panel("P2", 41, 10)))
            {
                // The node keys asserted below are the names handed to Panel, read through this
                // parameter.
                Setup.Instance.SelectedParametersPanel.Add(new SetupParameter { Name = "Panel Name" });
                // Set before Load, since the tracing reads these values from Setup.Instance.
                Setup.Instance.IncludeRevitOnlyConduitRuns = true;
                // The first run is traced from its middle conduit (made first, lowest id).
                Conduit middle = model.Conduit(10, 0, 10, 10, 1.0), c1 = model.Conduit(1, 0, 10, 0, 1.0), last = model.Conduit(10, 10, 20, 10, 1.0);
                // The elbows join c1, middle and last into one run from near P1 to near JB1; c2
                // alone is the run from JB1 to P2.
                model.Elbow(c1, middle);
                model.Elbow(middle, last);
                Conduit c2 = model.Conduit(22, 10, 40, 10, 1.0);
                // It lies far from every panel, so no feeder should reference it.
                Conduit stray = model.Conduit(0, 30, 10, 30, 1.0);
                model.Commit();

                SchematicControl schematic = Load(model.Doc);

                // Sorted so the check does not depend on the dictionary's order.
                Assert.Equal(new[] { "JB1", "P1", "P2" }, schematic.Project.AllEquipmentNodes.Keys.OrderBy(x => x));
                // Each run is a feeder from P1 to P2 through the junction box, whose source
                // information keeps the ends the conduit meets.
                var feeders = schematic.Project.AllEquipmentConnectors.Values.Select(x => x.OriginKey + "-" + x.DestinationKey);
                Assert.Equal(new[] { "P1-P2", "P1-P2" }, feeders);
                // Looks up the feeder holding a conduit and joins its single source entry's ends:
                // the legs P1-JB1 and JB1-P2, while both feeders span P1-P2.
                Func<Conduit, string> ends = c => schematic.Project.FindEquipmentConnectorReferencingUniqueId(c.UniqueId).RevitSourceInformation
                    .Cast<SourceInformationConnector>().Select(x => x.FromName + "-" + x.ToName).Single();
                Assert.Equal(("P1-JB1", "JB1-P2"), (ends(c1), ends(c2)));
                Assert.Null(schematic.Project.FindEquipmentConnectorReferencingUniqueId(stray.UniqueId));
                // Only the range is checked here; the feeder schedule test asserts an exact value.
                Assert.InRange(schematic.PercentComplete, 0, 100);

                // Stored in the document and read back with the links between nodes and feeders.
                using (var t = new Transaction(model.Doc, "store"))
                {
                    // Store writes into the document, so it runs inside an open transaction.
                    t.Start();
                    schematic.Store();
                    t.Commit();
                }
                // A fresh control on the same document gives the project read back from what Store
                // wrote.
                var stored = new SchematicControl(model.Doc).Project;
                Assert.Equal(new[] { "P1-P2", "P1-P2" }, stored.AllEquipmentConnectors.Values.Select(x => x.OriginKey + "-" + x.DestinationKey));
                // Same, not Equal: the feeder's Origin must be the very node object in
                // AllEquipmentNodes, so the links are rebuilt on reading.
                Assert.Same(stored.AllEquipmentNodes["P1"], stored.AllEquipmentConnectors.Values.First().Origin);

                // The conduit length report: a line per run.
                using (var workbook = new ClosedXML.Excel.XLWorkbook(new System.IO.MemoryStream(schematic.GetConduitLengthReport())))
                {
                    var sheet = workbook.Worksheet(SchematicControl.ConduitLengthSheetName);
                    // A header row plus one row for each of the two runs gives a last used row of
                    // 3.
                    Assert.Equal(("Run", 3), (sheet.Cell(1, 1).GetString(), sheet.LastRowUsed().RowNumber()));
                }

                using (var t = new Transaction(model.Doc, "delete"))
                {
                    t.Start();
                    // The model change and the handler call are separate steps here; the handler
                    // is given only the id of an element already gone.
                    model.Doc.Delete(c2.Id);
                    t.Commit();
                }
                Invoke(schematic, "OnRevitElementDeleted", c2.Id);

                // Only the deleted conduit drops out; the run through c1 is still found.
                Assert.Null(schematic.Project.FindEquipmentConnectorReferencingUniqueId(c2.UniqueId));
                Assert.NotNull(schematic.Project.FindEquipmentConnectorReferencingUniqueId(c1.UniqueId));
            }
        }

        // With the feeder schedule: its records are added before the runs are traced; the
        // feeder the model traces holds both sources, the one it lacks is "Not in Revit".
        [Fact]
        public void FeederSchedule_IsLoadedBeforeTheRuns_AndMergedWithThem()
        {
            // P1 is at x = 0 and P2 at x = 21, with the conduit from 1 to 20 between them.
            using (var model = new ElectricalTestModel(Panel("P1", 0), Panel("P2", 21)))
            {
                Setup.Instance.SelectedParametersPanel.Add(new SetupParameter { Name = "Panel Name" });
                Conduit conduit = model.Conduit(1, 0, 20, 0, 1.0);
                model.Commit();
                var configuration = new ExcelImportConfiguration { ExcelTemplateFilePath = System.IO.Path.Combine(model.Folder, "feeders.xlsx"), IsDefault = true };
                using (var workbook = new ClosedXML.Excel.XLWorkbook())
                {
                    var sheet = workbook.Worksheets.Add("Feeders");
                    // R1 matches the run the model traces; R2 goes to P3, which the model lacks.
                    string[][] rows = { new[] { "Run ID", "From", "To" }, new[] { "R1", "P1", "P2" }, new[] { "R2", "P1", "P3" } };
                    for (int r = 0; r < rows.Length; r++)
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            // ClosedXML counts rows and columns from 1, hence the offsets.
                            sheet.Cell(r + 1, c + 1).Value = rows[r][c];
                        }
                    }
                    workbook.SaveAs(configuration.ExcelTemplateFilePath);
                }
                // Every field mapped as the configuration editor maps it; three have columns.
                configuration.WorksheetMap.WorksheetName = "Feeders";
                // Each mapping goes to the WorksheetMap property named from its MappingProperty:
                // RunIDColumn loses Column and gains Mapping, giving RunIDMapping.
                foreach (Mapping mapping in new ColumnHeaderMapper().ColumnHeaderMap)
                {
                    typeof(WorksheetMap).GetProperty(mapping.MappingProperty.Replace("Column", "") + "Mapping").SetValue(configuration.WorksheetMap, mapping);
                }
                // Column indexes count from 0 here, so 0, 1 and 2 are the Run ID, From and To
                // columns A to C written above.
                configuration.WorksheetMap.RunIDMapping.Target = new ColumnHeader { ColumnIndex = 0 };
                configuration.WorksheetMap.EquipmentOriginMapping.Target = new ColumnHeader { ColumnIndex = 1 };
                configuration.WorksheetMap.EquipmentDestinationMapping.Target = new ColumnHeader { ColumnIndex = 2 };
                Setup.Instance.FeederConfigurations.Add(configuration);

                // With a configuration, Load resets the project and adds the schedule's records
                // before the model is traced.
                SchematicControl schematic = Load(model.Doc, configuration);

                EquipmentConnector traced = schematic.Project.FindEquipmentConnectorReferencingUniqueId(conduit.UniqueId);
                Assert.Equal(("P1-P2", EquipmentConnector.StatusValid), (traced.OriginKey + "-" + traced.DestinationKey, traced.Status));
                // The two entries asserted here both carry the schedule's run id R1.
                Assert.Equal(new[] { "R1", "R1" }, traced.SourceInformation.Cast<SourceInformationConnector>().Select(x => x.RunID));
                EquipmentConnector missing = schematic.Project.AllEquipmentConnectors.Values.Single(x => x != traced);
                Assert.Equal(("P1-P3", EquipmentConnector.StatusNotInRevit), (missing.OriginKey + "-" + missing.DestinationKey, missing.Status));
                // One of the two feeders is found in the model, and the value asserted is 50.
                Assert.Equal(50, schematic.PercentComplete);
            }
        }

        // Keeping in step writes the run id (where its mapping writes), origin and destination
        // that differ from the element's.
        [Fact]
        public void RunIdFromAndTo_AreWrittenWhereTheyDiffer()
        {
            using (var model = new ElectricalTestModel("{ \"class\": \"Conduit\", \"type\": \"T1\", \"level\": \"L1\", \"start\": [0, 0, 0], \"end\": [10, 0, 0], \"diameter\": 0.08333333333333333, \"parameters\": { \"Run ID\": \"R1\", \"From\": \"P1\", \"To\": \"P2\" } }"))
            {
                Conduit conduit = new FilteredElementCollector(model.Doc).OfClass(typeof(Conduit)).Cast<Conduit>().Single();
                model.Commit();
                var configuration = new ExcelImportConfiguration();
                // Only the run id mapping sets SetParameterValue; From and To name their
                // parameters without it.
                configuration.WorksheetMap.RunIDMapping = new Mapping("Run ID", "RunIDColumn") { ParameterName = "Run ID", SetParameterValue = true };
                configuration.WorksheetMap.EquipmentOriginMapping = new Mapping("Equipment Origin", "EquipmentOriginColumn") { ParameterName = "From" };
                configuration.WorksheetMap.EquipmentDestinationMapping = new Mapping("Equipment Destination", "EquipmentDestinationColumn") { ParameterName = "To" };

                // Against the element's R1, P1 and P2, the values R2 and P3 differ and P1 matches.
                Invoke(new SchematicControl(model.Doc), "GetDataToSetElementToFromBasedAndRunId", conduit, configuration, "R2", "P1", "P3", false);
                // The writes are queued by the call above and applied here, with no failures
                // preprocessor.
                ElementParameterUpdateManager.Instance.ExecuteElementUpdates(model.Doc, null);

                Assert.Equal(("R2", "P1", "P3"), (conduit.LookupParameter("Run ID").AsString(), conduit.LookupParameter("From").AsString(), conduit.LookupParameter("To").AsString()));
            }
        }

        // Pull points: a fitting flagged on its type or instance; junction boxes by name.
        [Fact]
        public void PullPointsAndJunctionBoxes_AreFound()
        {
            using (var model = new ElectricalTestModel(Panel("P1", 50), Panel("jb-7", 60)))
            {
                Setup.Instance.SelectedParametersPanel.Add(new SetupParameter { Name = "Panel Name" });
                Conduit a = model.Conduit(0, 0, 10, 0, 1.0), b = model.Conduit(10, 0, 10, 10, 1.0), c = model.Conduit(10, 10, 20, 10, 1.0);
                FamilyInstance flagged = model.Elbow(a, b), plain = model.Elbow(b, c);
                // Flags the first elbow on its instance; the second elbow stays unflagged.
                flagged.get_Parameter(Calrerel.Electrical.Revit.ParameterDefinitions.WirePullDefinition.IsPullPointParameterGuid).Set(1);
                FamilyInstance panel = model.Equipment("P1"), box = model.Equipment("jb-7");
                model.Commit();

                Dictionary<Document, List<ElementId>> panels = null, boxes = null;
                // Both dictionaries go in null and come back keyed by document.
                SchematicControl.GetValidJunctionElementIdsFromRevitDocument(model.Doc, ref panels, ref boxes);

                Assert.Equal(new[] { flagged.Id }, SchematicControl.GetPullPointElementIds(model.Doc));
                Assert.Equal(new[] { panel.Id }, panels[model.Doc]);
                // The box is found by its jb name and the flagged elbow as a pull point; the
                // expected order puts the box first.
                Assert.Equal(new[] { box.Id, flagged.Id }, boxes[model.Doc]);
            }
        }

        // Place part: the name picked for placing is given to the next equipment added, which
        // the update adds as a node; the search dialog's ranking finds it by a near name.
        [Fact]
        public void PlacedPart_TakesThePendingName_AndIsFoundBySearch()
        {
            // The second equipment has an empty name; it is the part being placed.
            using (var model = new ElectricalTestModel(Panel("P1", 0), Panel("", 20)))
            {
                Setup.Instance.SelectedParametersPanel.Add(new SetupParameter { Name = "Panel Name" });
                FamilyInstance placed = model.Equipment("");
                model.Commit();
                SchematicControl schematic = new SchematicControl(model.Doc);
                // The project gets this document as its source, as Load adds it before updating.
                schematic.Project.SourceDocuments.Add(new SourceDocument { Name = model.Doc.PathName });
                // These static fields are the pending placement the handler consumes; the handler
                // sets the flag back to false, as asserted after.
                ElectricalApplication._bInPlacePart = true;
                ElectricalApplication._sPlacePartName = "LP-9";

                using (var transaction = new Transaction(model.Doc, "place"))
                {
                    transaction.Start();
                    Dictionary<Document, List<ElementId>> panels = null, boxes = null;
                    var graphs = new List<Calrerel.MepSystems.Model.SystemGraph>();
                    // Called with null dictionaries, an empty graph list and no preprocessor,
                    // inside an open transaction since the handler writes the name to the element.
                    Invoke(schematic, "OnRevitElementModified", placed.Id, panels, boxes, graphs, false, null, false);
                    transaction.Commit();
                }

                Assert.False(ElectricalApplication._bInPlacePart);
                Assert.Equal("LP-9", placed.LookupParameter("Panel Name").AsString());
                // Ranks keys by the distance between the upper-cased query and each key; counted
                // as edits, LP 9 is one change from LP-9 and three from P1.
                string best = schematic.Project.AllEquipmentNodes.Keys
                    .OrderBy(k => "lp 9".ToUpper().GetLevenshteinDistance(k.ToUpper())).First();
                Assert.Equal("LP-9", best);
            }
        }

        // The export window's panels and choices, then a schedule written through the
        // configuration's field mappings (the window itself is WPF).
        [Fact]
        public void PanelSchedules_AreExportedThroughTheFieldMappings()
        {
            // Panel LP-1 of 42 poles, switchboard MSB, and LP-1's circuits.
            string[] elements = new[] { "3", "1", "12", "2" }.Select(number =>
                "{ \"class\": \"Element\", \"category\": \"OST_ElectricalCircuit\", \"name\": \"Circuit " + number + "\", \"parameters\": { \"RBS_ELEC_CIRCUIT_PANEL_PARAM\": \"LP-1\", \"RBS_ELEC_CIRCUIT_NUMBER\": \"" + number + "\", \"Load Name\": \"Load " + number + "\" } }")
                .Prepend(TestModelFile.Equipment("Switchboard", "MSB", "MSB", 10, 0, "SwitchBoard"))
                .Prepend(Panel("LP-1", 0, 0, "\"RBS_ELEC_MAX_POLE_BREAKERS\": 42")).ToArray();
            // LP-1 comes first with 42 poles, then switchboard MSB, then LP-1's circuits numbered
            // 3, 1, 12, 2, out of order.
            using (var model = new ElectricalTestModel(elements))
            {
                Setup.Instance.SelectedParametersPanel.Add(new SetupParameter { Name = "Panel Name" });
                model.Commit();
                var configuration = new Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration { Name = "Standard" };
                configuration.PanelMappings.Add(new Calrerel.MepSystems.PanelSchedule.FieldMapping { ParameterName = "Panel Name", ExcelCell = "B1" });
                configuration.CircuitMappings.Add(new Calrerel.MepSystems.PanelSchedule.FieldMapping { ParameterName = "Circuit Number", ExcelCell = "A3" });
                configuration.CircuitMappings.Add(new Calrerel.MepSystems.PanelSchedule.FieldMapping { ParameterName = "Load Name", ExcelCell = "B3" });
                var exporter = new Calrerel.Electrical.Revit.Revit.PanelScheduleExporter(model.Doc);

                // Each panel name maps to its kind and a poles:phases string, as the asserts show.
                var panelData = exporter.GetPanelData();
                Calrerel.Electrical.Revit.Revit.PanelScheduleExporter.CreateScheduleChoices(new[] { configuration }, panelData, out var inserts, out var schedules, out var switchboards);
                // Export writes LP-1's schedule into the folder and returns the file path.
                string path = exporter.Export("LP-1", configuration, model.Folder);

                Assert.Equal(new KeyValuePair<string, string>("PanelBoard", "42:3"), panelData["LP-1"]);
                Assert.Equal(new KeyValuePair<string, string>("Switchboard", "0:3"), panelData["MSB"]);
                Assert.Equal(("Standard", "42", "3"), (inserts.Single().ExportConfiguration, switchboards.Single().NumberOfCircuits, schedules.Single().NumberOfPhases));
                using (var workbook = new ClosedXML.Excel.XLWorkbook(path))
                {
                    var sheet = workbook.Worksheets.First();
                    Assert.Equal("LP-1", sheet.Cell("B1").GetString());
                    // Rows 3 to 6 list the circuits in numeric order, 1, 2, 3, 12; text order
                    // would put 12 before 2.
                    Assert.Equal(new[] { "1", "2", "3", "12" }, Enumerable.Range(3, 4).Select(r => sheet.Cell(r, 1).GetString()));
                    // B7 stays empty because there are only four circuits.
                    Assert.Equal(("Load 1", "Load 12", ""), (sheet.Cell("B3").GetString(), sheet.Cell("B6").GetString(), sheet.Cell("B7").GetString()));
                }
            }
        }

        /// <summary>A panel of its own family "Panelboard " + name, with further parameters if given.</summary>
        private static string Panel(string name, double x, double y = 0, string parameters = null) =>
            TestModelFile.Equipment("Panelboard " + name, "Standard", name, x, y, parameters: parameters);

        /// <summary>
        /// InitializeProjectFromRevitModel's steps, inside its transaction.
        /// </summary>
        private static SchematicControl Load(Document doc, ExcelImportConfiguration configuration = null)
        {
            var schematic = new SchematicControl(doc);
            if (configuration != null)
            {
                // RequestLoadFeederSchedule's steps before InitializeProjectFromRevitModel.
                schematic.ResetProject(configuration);
                schematic.AddFeederScheduleToProject(configuration);
            }
            // Later steps receive a configuration even when none was given, so an empty one is
            // used.
            configuration = configuration ?? new ExcelImportConfiguration();
            schematic.Project.SourceDocuments.Add(new SourceDocument { Name = doc.PathName });
            // The index of this document in SourceDocuments, passed to every step below.
            int index = schematic.Project.SourceDocuments.Count - 1;
            using (var transaction = new Transaction(doc, "VALRELIO WireWorks Load Feeder Schedule"))
            {
                // Applied before Start, and passed on to each tracing call and to
                // ExecuteElementUpdates.
                var preprocessor = WorkSharingFailuresPreprocessor.ApplyToTransaction(transaction);
                transaction.Start();
                Dictionary<Document, List<ElementId>> panels = null, boxes = null;
                // Fills the panel and junction box id lists used by every later step.
                SchematicControl.GetValidJunctionElementIdsFromRevitDocument(doc, ref panels, ref boxes);
                object[] args = { panels, boxes, index };
                Invoke(schematic, "AddRevitPanelsAndJunctionsToProject", args);
                // AddRevitConduitSystemsToProject, whose progress dialog is WPF: each traced run,
                // then (with automatic node detection) the connections no run took.
                var graphs = SystemGraphHelper.GetSystemGraphs(doc, null, new SystemGraphConfiguration(null, null, null, null,
                    new WireWorksConduitConnectableFactory(null, boxes, Setup.Instance.CategoryFlexPipe)));
                // Connection is a private nested type, so the list the private steps share is
                // built as List<Connection> by reflection to match their parameter type.
                Type connectionType = typeof(SchematicControl).GetNestedType("Connection", BindingFlags.NonPublic);
                var connections = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(connectionType));
                var names = new List<string>();
                foreach (var graph in graphs)
                {
                    // Each graph is traced starting from the element of its first connectable.
                    Invoke(schematic, "UpdateEquipmentConnectorFromRevitSystemGraph", doc.GetElement(graph.GetFirstConnectableUniqueId()), configuration, graph, index, panels, boxes, preprocessor, connections, false, names);
                }
                // Iterates over a copy, since each call is handed connections and may change it.
                foreach (object connection in connections.Cast<object>().ToList())
                {
                    // Only connections whose Added is still false are traced again from their own
                    // element and graph.
                    if (!(bool)connectionType.GetProperty("Added").GetValue(connection))
                    {
                        Invoke(schematic, "UpdateEquipmentConnectorFromRevitSystemGraph", connectionType.GetProperty("Element").GetValue(connection), configuration,
                            connectionType.GetProperty("SystemGraph").GetValue(connection), index, panels, boxes, preprocessor, connections, false, names);
                    }
                }
                // Runs after all feeders exist; percent complete and the element id map are
                // refreshed after it.
                Invoke(schematic, "UpdateSupplyConnectionsFromRevit", index, panels, boxes);
                schematic.CalculatePercentComplete();
                schematic.UpdateElementIdToUniqueIdMap();
                // Queued parameter writes are applied before Commit, inside the same transaction.
                ElementParameterUpdateManager.Instance.ExecuteElementUpdates(doc, preprocessor);
                transaction.Commit();
            }
            return schematic;
        }

        private static object Invoke(SchematicControl schematic, string name, params object[] args)
        {
            // Finds only non-public instance methods, by name.
            MethodInfo method = typeof(SchematicControl).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                return method.Invoke(schematic, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the method's own exception, so Assert.Throws and the test output see
                // its real type rather than TargetInvocationException.
                throw ex.InnerException;
            }
        }
    }
}
