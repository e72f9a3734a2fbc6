using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Xunit;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// 004.7: the dock's Refresh Lengths request, run by the request handler as the external
    /// event runs it.
    /// </summary>
    [Collection("Shared settings")]
    public class LFTRequestHandlerTests
    {
        [Fact]
        public void DisplaySelection_TotalsTheSelectedConduits_InFeetAndInches()
        {
            LFTSettings.lftSettings = new LFTRibbonSettings();
            string path = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(LFTRequestHandlerTests).Assembly.CodeBase).LocalPath), "split-model.json");
            Autodesk.Revit.ApplicationServices.Application application = new Autodesk.Revit.ApplicationServices.Application();
            UIApplication uiApplication = new UIApplication(application);
            UIDocument uiDocument = uiApplication.OpenAndActivateDocument(path);
            // What OnDocumentOpened keeps: the application and the document's display units.
            LFTRibbon.app = application;
            Tools.ConduitTools.SetDisplayUnits(uiDocument.Document);
            Conduit conduit = new FilteredElementCollector(uiDocument.Document).OfClass(typeof(Conduit)).Cast<Conduit>().Single();
            uiDocument.Selection.SetElementIds(new[] { conduit.Id });

            LFTRequestHandler handler = new LFTRequestHandler();
            handler.m_Request.Make(LFTRequestHandler.RequestId.DisplaySelection);
            handler.Execute(uiApplication);

            Assert.Equal(25, LFTRequestHandler.m_ConduitInfo.totalSelectionLength, 3);
            Assert.Equal(25, LFTRequestHandler.m_ConduitInfo.totalLengthWithoutGaps, 3);
            Assert.Equal("25'0\"", LFTRequestHandler.m_ConduitInfo.strTotalSelectionLength);
        }
    }
}
