/*
 * Checks the save rule of both configurator view models. IsSaveEnabled stays false for a blank
 * name or one equal to another configuration's name, and the import side also stays false while a
 * mapping asks to set a parameter without naming one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Calrerel.MepSystems.PanelSchedule;
using Calrerel.MepSystems.UI.ViewModels.FeederSchedule;
using Calrerel.MepSystems.UI.ViewModels.PanelSchedule;
using Xunit;

namespace Calrerel.MepSystems.UI.Tests
{
    /// <summary>
    /// A configuration may be saved only under a name that is not blank and not already taken.
    /// </summary>
    public class ConfigurationNameTests
    {
        [Fact]
        public void ExportConfiguration_SavesOnlyUnderAFreeName()
        {
            var vm = new ExportConfiguratorVM(new[] { "Circuit Number" }, new[] { "Panel Name" },
                new ObservableCollection<FieldMapping>(), new ObservableCollection<FieldMapping>(), new RecordingLogger());
            vm.OtherConfigurationNames = new[] { "Main", "Annex" };
            var raised = new List<string>();
            vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            vm.ConfigurationName = "  ";
            Assert.False(vm.IsSaveEnabled);
            vm.ConfigurationName = "Main";
            Assert.False(vm.IsSaveEnabled);
            // "main" differs from the taken "Main" only in case and is accepted, so the name
            // comparison is expected to be case-sensitive.
            vm.ConfigurationName = "main";
            Assert.True(vm.IsSaveEnabled);
            // The view model must raise IsSaveEnabled notifications so that anything bound to it
            // refreshes.
            Assert.Contains("IsSaveEnabled", raised);
        }

        [Fact]
        public void ImportConfiguration_AlsoNeedsAParameterForEveryMappingThatSetsOne()
        {
            var vm = new ImportConfiguratorVM(new List<string> { "Run Number" }, new List<string>(), new List<string>(), new List<string>(), new RecordingLogger());
            vm.OtherConfigurationNames = new[] { "Main" };
            vm.ConfigurationName = "Annex";
            Assert.True(vm.IsSaveEnabled);

            var runId = vm.MappingList.First(x => x.MappingLabel == "Run ID");
            // Turning on SetParameterValue without a parameter name blocks saving until a name
            // from the parameter list is given.
            runId.SetParameterValue = true;
            Assert.False(vm.IsSaveEnabled);
            runId.ParameterName = "Run Number";
            Assert.True(vm.IsSaveEnabled);
        }
    }
}
