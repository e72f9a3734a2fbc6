/*
 * Checks how ExportScheduleVM groups templates into option rows. Inserts and switchboard inserts
 * are grouped by circuit count, and schedules by phase count and then circuit count, with numbers
 * compared as numbers rather than as text. Each row lists its export configurations in input order
 * and preselects the first.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Calrerel.MepSystems.PanelSchedule;
using Calrerel.MepSystems.UI.ViewModels.PanelSchedule;
using Xunit;

namespace Calrerel.MepSystems.UI.Tests
{
    /// <summary>
    /// The export settings that the panel-schedule export window opens group the templates
    /// into option rows (the export window's own filtering is WPF code-behind).
    /// </summary>
    public class ExportScheduleVMTests
    {
        private static Insert Insert(string circuits, string configuration)
        {
            return new Insert { NumberOfCircuits = circuits, ExportConfiguration = configuration };
        }

        private static Schedule Schedule(string circuits, string phases, string configuration)
        {
            return new Schedule { NumberOfCircuits = circuits, NumberOfPhases = phases, ExportConfiguration = configuration };
        }

        [Fact]
        public void Inserts_AreGroupedByCircuitCountInNumericOrder()
        {
            var vm = new ExportScheduleVM(
                new ObservableCollection<Insert> { Insert("42", "A"), Insert("100", "D"), Insert("24", "B"), Insert("42", "C") },
                new ObservableCollection<Schedule>(),
                new ObservableCollection<Insert> { Insert("800", "SB-L"), Insert("1200", "SB-XL") },
                "/tmp/out");

            // A text sort would put "100" before "24", so this order shows a numeric sort.
            Assert.Equal(new[] { "24", "42", "100" }, vm.PanelInsertOptions.Select(x => x.NumberOfCircuits));
            // The two 42-circuit inserts share one row in input order (A, then C), and the first
            // is selected.
            Assert.Equal(new[] { "A", "C" }, vm.PanelInsertOptions[1].ExportConfigurations);
            Assert.Equal("A", vm.PanelInsertOptions[1].SelectedExportConfiguration);
            Assert.Equal(new[] { "800", "1200" }, vm.SwitchboardScheduleOptions.Select(x => x.NumberOfCircuits));
            // The folder is expected back unchanged.
            Assert.Equal("/tmp/out", vm.Folder);
        }

        [Fact]
        public void Schedules_AreGroupedByCircuitAndPhaseCount_PhasesFirst()
        {
            // A null folder is accepted when the view model is built.
            var vm = new ExportScheduleVM(
                new ObservableCollection<Insert>(),
                new ObservableCollection<Schedule> { Schedule("42", "3", "P42"), Schedule("24", "1", "S24"), Schedule("24", "3", "P24"), Schedule("42", "3", "P42b") },
                new ObservableCollection<Insert>(),
                null);

            // Phases are compared first: "1/24" comes before "3/24", and circuits then order
            // "3/24" before "3/42".
            Assert.Equal(new[] { "1/24", "3/24", "3/42" }, vm.PanelScheduleOptions.Select(x => x.NumberOfPhases + "/" + x.NumberOfCircuits));
            Assert.Equal(new[] { "P42", "P42b" }, vm.PanelScheduleOptions[2].ExportConfigurations);
            Assert.Empty(vm.PanelInsertOptions);
        }
    }
}
