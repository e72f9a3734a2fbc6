/*
 * Starts the add-in on a new host application, checks that the tab's panels come in order and hold
 * the setup, conduit-tool and pull-calculator buttons, then opens a model with an active plan view
 * through the same application and shuts the add-in down.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Xunit;

namespace Calrerel.Electrical.Revit.Tests
{
    [Collection("Settings folder")]
    public class StartTests
    {
        [Fact]
        public void StartBuildsTheRibbonAndShutdownSucceeds()
        {
            // This Application object is used again below to open and activate the model, so the
            // opening goes through the same application the add-in started on.
            var revitApplication = new Application();
            var controlledApplication = new UIControlledApplication(revitApplication);
            var application = new ElectricalApplication();

            Assert.Equal(Result.Succeeded, application.OnStartup(controlledApplication));

            // Buttons are gathered from every panel of the tab, so each command can be found
            // whichever panel holds it.
            var buttons = controlledApplication.GetRibbonPanels("WireWorks").SelectMany(x => x.GetItems()).OfType<PushButton>().ToList();
            Assert.Equal(new[] { "Conduit", "Wire Pull", "Devices", "Settings" }, controlledApplication.GetRibbonPanels("WireWorks").Select(x => x.Name));
            Assert.Contains(buttons, x => x.ClassName == "Calrerel.Electrical.Revit.Commands.CommandSetup");
            Assert.Contains(buttons, x => x.ClassName == "Calrerel.Electrical.Revit.Commands.CommandShowConduitTools");
            Assert.Contains(buttons, x => x.ClassName == "Calrerel.Electrical.Revit.Commands.CommandShowPullCalculator");

            // A model opened and its view activated: the unit text follows the document; the
            // refused licence builds no per-document data.
            string path = TestModelFile.Write(Path.Combine(Path.GetTempPath(), "activated-" + Guid.NewGuid().ToString("N") + ".json"), "Activated", 0, "",
                "{ \"class\": \"ViewPlan\", \"name\": \"Level 1\", \"level\": \"L1\", \"active\": true }");
            // The model file is deleted in finally as soon as opening returns or throws, so no
            // temporary file is left behind.
            try
            {
                new UIApplication(revitApplication).OpenAndActivateDocument(path);
            }
            finally
            {
                File.Delete(path);
            }
            Assert.IsType<Revit.FeetAndInchesConverter>(Calrerel.MepSystems.UI.Converters.ExternalConverters.FeetAndInchesConverter);
            Assert.Null(DocumentManager.DocumentDataManager.Instance.CurrentDocumentData);
            Assert.False(ElectricalApplication.ApplicationIsLicensed(false));
            Assert.Equal(Result.Succeeded, application.OnShutdown(controlledApplication));
        }
    }
}
