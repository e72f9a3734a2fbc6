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
            var controlledApplication = new UIControlledApplication(new Application());
            var application = new ElectricalApplication();

            Assert.Equal(Result.Succeeded, application.OnStartup(controlledApplication));

            var buttons = controlledApplication.GetRibbonPanels("WireWorks").SelectMany(x => x.GetItems()).OfType<PushButton>().ToList();
            Assert.Equal(new[] { "Conduit", "Wire Pull", "Devices", "Settings" }, controlledApplication.GetRibbonPanels("WireWorks").Select(x => x.Name));
            Assert.Contains(buttons, x => x.ClassName == "Calrerel.Electrical.Revit.Commands.CommandSetup");
            Assert.Contains(buttons, x => x.ClassName == "Calrerel.Electrical.Revit.Commands.CommandShowConduitTools");
            Assert.Contains(buttons, x => x.ClassName == "Calrerel.Electrical.Revit.Commands.CommandShowPullCalculator");
            Assert.Equal(Result.Succeeded, application.OnShutdown(controlledApplication));
        }
    }
}
