using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using UTL_Helper_v3;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// runs-model.json opened as the host opens it: a run C1-E1-C2-E2-C3 with two 90° bends
    /// (data on C1 only; C2 checked out by "someone else", which counts once the document is
    /// workshared) and a straight run C4. Settings hold the two data columns the Data Manager
    /// shows, Circuit (identifier and key) and Feeder.
    /// </summary>
    internal class RunModel
    {
        internal readonly UIApplication UiApp;
        internal readonly UIDocument UiDoc;
        internal readonly Document Doc;

        internal RunModel()
        {
            LFTSettings.lftSettings = new LFTRibbonSettings
            {
                dataParameters = new List<DataParameter>
                {
                    new DataParameter { dataParameter = "Circuit", columnHeader = "Circuit", identifier = true, key = true },
                    new DataParameter { dataParameter = "Feeder", columnHeader = "Feeder" }
                }
            };
            LFTRibbon.unitSystem = "imperial";
            string path = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(RunModel).Assembly.CodeBase).LocalPath), "runs-model.json");
            Autodesk.Revit.ApplicationServices.Application application = new Autodesk.Revit.ApplicationServices.Application();
            UiApp = new UIApplication(application);
            UiDoc = UiApp.OpenAndActivateDocument(path);
            Doc = UiDoc.Document;
            // What OnDocumentOpened keeps for the dock's requests.
            LFTRibbon.app = application;
            RunDataManager.CollectRunData(Doc, ElementId.InvalidElementId);
        }

        /// <summary>The conduits in the order of the file (C1..C4).</summary>
        internal List<Conduit> Conduits => new FilteredElementCollector(Doc).OfClass(typeof(Conduit)).Cast<Conduit>().OrderBy(c => c.Id.IntegerValue).ToList();

        internal int BentRunId => Conduits[0].RunId.IntegerValue;

        internal int StraightRunId => Conduits[3].RunId.IntegerValue;

        internal ConduitRunData Row(int runId) => RunDataManager.RunData.Single(r => r.RunId == runId);

        /// <summary>Every element of a run (the run, its conduits and bends).</summary>
        internal List<Element> RunElements(int runId) => Tools.ConduitTools.GetRunElements(Doc, (FilteredElementCollector)null, Doc.GetElement(new ElementId(runId)) as ConduitRun, true).Select(Doc.GetElement).ToList();

        internal string Value(Element element, string name) => element.LookupParameter(name)?.AsString();

        /// <summary>Sends a dock request through the handler, as the external event does.</summary>
        internal void Request(LFTRequestHandler.RequestId request)
        {
            LFTRequestHandler handler = new LFTRequestHandler();
            handler.m_Request.Make(request);
            handler.Execute(UiApp);
        }
    }
}
