using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Xunit;
using static Calrerel.ConduitStudio.Revit.Tests.ConduitModel;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// Align couplings, decouple, connect offset, selection lengths and
    /// the split panel. Align and decouple pass the licence check first, and connect offset
    /// names a WPF message box, so those tests start at the step the command calls next.
    /// couplings-model.json: runs P1-coupling-P2-bend-R and Q1-coupling-Q2 (couplings at x 10
    /// and 10.5, 1.5" long), and two offset conduits S and T.
    /// </summary>
    [Collection("Shared settings")]
    public class ConduitJobsTests
    {
        [Fact]
        public void AlignCouplings_MovesTheCouplingsInLineWithTheOneNearestThePick()
        {
            LFTSettings.lftSettings = new LFTRibbonSettings { maxLength = 10, minLength = 0.5 };
            Document doc = Open("couplings-model.json");
            FamilyInstance[] couplings = Couplings(doc);
            FamilyInstance onP = couplings.Single(f => Point(f).Y == 0);
            Conduit p1 = ConduitAt(doc, new XYZ(5, 0, 10));
            using (Transaction transaction = new Transaction(doc, "Align"))
            {
                transaction.Start();
                Call("alignToNearest", doc, couplings.Select(f => f.Id).ToList(), new XYZ(10.5, 2.2, 10));
                transaction.Commit();
            }

            Assert.All(couplings, f => Assert.Equal(10.5, Point(f).X, 6));
            Assert.Equal(10.4375, Length(p1), 6);
            Assert.True(Joined(onP, p1) && Joined(onP, ConduitAt(doc, new XYZ(15, 0, 10))));
        }

        [Fact]
        public void DecoupleRun_MergesTheConduitsAndReconnectsTheNeighbour()
        {
            LFTSettings.lftSettings = new LFTRibbonSettings { maxLength = 10, minLength = 0.5 };
            Document doc = Open("couplings-model.json");
            FamilyInstance onP = Couplings(doc).Single(f => Point(f).Y == 0);
            FamilyInstance bend = (FamilyInstance)ConduitAt(doc, new XYZ(15, 0, 10)).ConnectorManager.Connectors.Cast<Connector>().First(x => x.Id == 1).AllRefs.Cast<Connector>().First().Owner;
            using (Transaction transaction = new Transaction(doc, "Decouple"))
            {
                transaction.Start();
                Call("removeCouplings", doc, new List<ElementId> { onP.Id });
                transaction.Commit();
            }

            Conduit merged = ConduitAt(doc, new XYZ(5, 0, 10));
            Assert.Same(merged, ConduitAt(doc, new XYZ(15, 0, 10)));
            Assert.Equal(19, Length(merged), 6);
            Assert.True(Joined(merged, bend));
            Assert.Null(doc.GetElement(onP.Id));
        }

        [Fact]
        public void ConnectOffset_BridgesTheNearestEndsWithAConduitAndTwoElbows()
        {
            Document doc = Open("couplings-model.json");
            Conduit s = ConduitAt(doc, new XYZ(2, 6, 10)), t = ConduitAt(doc, new XYZ(10, 9, 10));
            int before = Conduits(doc).Length;
            using (Transaction transaction = new Transaction(doc, "Connect"))
            {
                transaction.Start();
                Tools.ConduitReroute.ConnectConduits(doc, s, t);
                transaction.Commit();
            }

            Conduit bridge = Conduits(doc).Single(c => c.Id != s.Id && c.Id != t.Id && ((LocationCurve)c.Location).Curve.Project(new XYZ(6, 7.5, 10)).XYZPoint.DistanceTo(new XYZ(6, 7.5, 10)) < 1e-6);
            Assert.Equal(before + 1, Conduits(doc).Length);
            Assert.Equal(0.0625, bridge.Diameter, 6);
            Element[] elbows = Tools.ConduitTools.GetConnectors(doc, bridge, true).Select(c => c.conOwner).ToArray();
            Assert.Equal(2, elbows.Length);
            Assert.All(elbows, e => Assert.Equal(5, Tools.ConduitTools.GetPartType(e)));
            Assert.True(elbows.Any(e => Joined(e, s)) && elbows.Any(e => Joined(e, t)));
        }

        /// <summary>
        /// The dock's Refresh Lengths request, run by the request handler as the external event
        /// runs it, over P1, its coupling and P2: in feet and inches, then in millimetres (the
        /// same model with metric units, opened and selected in turn).
        /// </summary>
        [Fact]
        public void DisplaySelection_GivesTheLengthsInImperialAndMetric()
        {
            LFTSettings.lftSettings = new LFTRibbonSettings();
            string path = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(ConduitJobsTests).Assembly.CodeBase).LocalPath), "couplings-model.json");
            Application application = new Application();
            UIApplication uiApplication = new UIApplication(application);
            LFTRibbon.app = application;
            LFTRequestHandler handler = new LFTRequestHandler();

            Measure(uiApplication, path, handler);
            // The runs end at the coupling: P1 and P2-bend-R (R 9 ft); with gaps adds the coupling.
            Assert.Equal(9.9375 + 8.9375 + 9, LFTRequestHandler.m_ConduitInfo.totalLengthWithoutGaps, 6);
            Assert.Equal(9.9375 + 8.9375 + 9 + 0.125, LFTRequestHandler.m_ConduitInfo.totalLengthWithGaps, 6);
            Assert.Equal("19'0\"", LFTRequestHandler.m_ConduitInfo.strTotalSelectionLength);

            JObject model = JObject.Parse(File.ReadAllText(path));
            model["units"] = "metric";
            string metric = Path.Combine(Path.GetTempPath(), "couplings-metric-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(metric, model.ToString());
            try
            {
                Measure(uiApplication, metric, handler);
            }
            finally
            {
                File.Delete(metric);
            }
            LFTRibbon.cd = null;
            Assert.Equal("5791" + global::b.bu.눚눿(), LFTRequestHandler.m_ConduitInfo.strTotalSelectionLength);
        }

        /// <summary>
        /// Opens the model, selects P1, its coupling and P2 and sends the request in the display
        /// units of that model.
        /// </summary>
        private static void Measure(UIApplication uiApplication, string path, LFTRequestHandler handler)
        {
            UIDocument uiDocument = uiApplication.OpenAndActivateDocument(path);
            Document doc = uiDocument.Document;
            ElementId coupling = Couplings(doc).Single(f => Point(f).Y == 0).Id;
            uiDocument.Selection.SetElementIds(new[] { ConduitAt(doc, new XYZ(5, 0, 10)).Id, coupling, ConduitAt(doc, new XYZ(15, 0, 10)).Id });
            LFTRibbon.cd = null;
            Tools.ConduitTools.SetDisplayUnits(doc);
            handler.m_Request.Make(LFTRequestHandler.RequestId.DisplaySelection);
            handler.Execute(uiApplication);
        }

        /// <summary>
        /// The start registers the selection watcher; the host's idling then shows the split panel
        /// while a conduit is selected and hides it again. Another pane shown beside the studio
        /// pane leaves the studio pane open.
        /// </summary>
        [Fact]
        public void SplitPanel_IsShownOnlyWhileConduitsAreSelected_AndOtherPanesLeaveTheStudioPaneOpen()
        {
            string path = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(ConduitJobsTests).Assembly.CodeBase).LocalPath), "bends-model.json");
            Application application = new Application();
            LFTRibbon ribbon = new LFTRibbon();
            bool disable = LFTRibbon.m_DisableRegister;
            string folder = Path.Combine(Path.GetTempPath(), "ConduitStudioTests", Guid.NewGuid().ToString("N"));
            // The start's settings and log go to a test folder (the settings folder is read-only).
            object settingsFolder = typeof(Constants).GetField("SettingsFolder").GetValue(null);
            string logFolder = AppPaths.usingDir;
            typeof(Constants).GetField("SettingsFolder").SetValue(null, folder);
            AppPaths.usingDir = Path.Combine(folder, "Logs");
            LFTRibbon.m_DisableRegister = true;
            try
            {
                Assert.Equal(Result.Succeeded, ribbon.OnStartup(new UIControlledApplication(application)));
            }
            finally
            {
                LFTRibbon.m_DisableRegister = disable;
                NLog.LogManager.Configuration = null;
                typeof(Constants).GetField("SettingsFolder").SetValue(null, settingsFolder);
                AppPaths.usingDir = logFolder;
                Directory.Delete(folder, true);
            }

            UIApplication uiApplication = new UIApplication(application);
            UIDocument uiDocument = uiApplication.OpenAndActivateDocument(path);
            Level level = new FilteredElementCollector(uiDocument.Document).OfClass(typeof(Level)).Cast<Level>().First();

            uiDocument.Selection.SetElementIds(new[] { level.Id, Conduits(uiDocument.Document)[0].Id });
            uiApplication.RaiseIdling();
            Assert.True(ribbon.conduitSplittingPanel.Visible);

            uiDocument.Selection.SetElementIds(new[] { level.Id });
            uiApplication.RaiseIdling();
            Assert.False(ribbon.conduitSplittingPanel.Visible);

            var panes = new[] { new DockablePaneId(new Guid(Strings.CLSID_frmLFTDock)), new DockablePaneId(Guid.NewGuid()) };
            foreach (DockablePaneId pane in panes)
                new UIControlledApplication(application).RegisterDockablePane(pane, "", new EmptyPane());
            uiApplication.GetDockablePane(panes[0]).Show();
            uiApplication.GetDockablePane(panes[1]).Show();
            Assert.True(LFTRibbon.m_DockPaneVisible);
        }

        private sealed class EmptyPane : IDockablePaneProvider
        {
            public void SetupDockablePane(DockablePaneProviderData data) { }
        }
    }
}
