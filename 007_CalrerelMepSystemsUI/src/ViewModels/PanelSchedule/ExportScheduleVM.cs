/*
 * Builds the option lists for a schedule export dialog. Panel inserts, panel schedules and
 * switchboard schedules are grouped by their circuit count (and, for schedules, also by phase
 * count). Each group collects the export configuration names of its members and preselects the
 * first one. The constructor does all the grouping once; the three observable collections it fills
 * are not rebuilt afterwards. Three boolean properties act as a radio group over one private enum
 * field, so exactly one of them reads true at a time, with panel inserts as the default.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Calrerel.MepSystems.PanelSchedule;

namespace Calrerel.MepSystems.UI.ViewModels.PanelSchedule
{
    public class ExportScheduleVM : INotifyPropertyChanged
    {
        private string folder;

        /// <summary>
        /// Backing state for the three Create properties; its default value 0 selects PanelInsert,
        /// so CreatePanelInserts reads true until another choice is made.
        /// </summary>
        private ExportScheduleVM.CreateTypes createType;

        public string Folder
        {
            get
            {
                return this.folder;
            }
            set
            {
                if (this.folder != value)
                {
                    this.folder = value;
                    this.OnPropertyChanged("Folder");
                }
            }
        }

        public bool CreatePanelInserts
        {
            get
            {
                return this.createType.Equals(CreateTypes.PanelInsert);
            }
            set
            {
                // Any assignment selects this type, even assigning false; the value written is
                // ignored. All three properties are announced because changing one changes what
                // the other two return.
                this.createType = CreateTypes.PanelInsert;
                this.OnPropertyChanged("CreatePanelInserts");
                this.OnPropertyChanged("CreatePanelSchedules");
                this.OnPropertyChanged("CreateSwitchboardSchedules");
            }
        }

        public bool CreatePanelSchedules
        {
            get
            {
                return this.createType.Equals(CreateTypes.PanelSchedule);
            }
            set
            {
                this.createType = CreateTypes.PanelSchedule;
                this.OnPropertyChanged("CreatePanelInserts");
                this.OnPropertyChanged("CreatePanelSchedules");
                this.OnPropertyChanged("CreateSwitchboardSchedules");
            }
        }

        public bool CreateSwitchboardSchedules
        {
            get
            {
                return this.createType.Equals(CreateTypes.SwitchboardSchedule);
            }
            set
            {
                this.createType = CreateTypes.SwitchboardSchedule;
                this.OnPropertyChanged("CreatePanelInserts");
                this.OnPropertyChanged("CreatePanelSchedules");
                this.OnPropertyChanged("CreateSwitchboardSchedules");
            }
        }

        /// <summary>
        /// Assigned only by the constructor, with one entry per distinct circuit count text.
        /// </summary>
        public ObservableCollection<Calrerel.MepSystems.PanelSchedule.InsertOptions> PanelInsertOptions { get; private set; }

        public ObservableCollection<Calrerel.MepSystems.PanelSchedule.ScheduleOptions> PanelScheduleOptions { get; private set; }

        public ObservableCollection<Calrerel.MepSystems.PanelSchedule.InsertOptions> SwitchboardScheduleOptions { get; private set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ExportScheduleVM(ObservableCollection<Calrerel.MepSystems.PanelSchedule.Insert> panelInserts, ObservableCollection<Calrerel.MepSystems.PanelSchedule.Schedule> panelSchedules, ObservableCollection<Calrerel.MepSystems.PanelSchedule.Insert> switchboardSchedules, string folder)
        {
            // Goes through the Folder setter, but no handler can be subscribed yet inside the
            // constructor, so no event reaches anyone.
            this.Folder = folder;
            List<Calrerel.MepSystems.PanelSchedule.InsertOptions> panelInsertOptions = new List<Calrerel.MepSystems.PanelSchedule.InsertOptions>();
            // Sorted by circuit count as a number, so rows come out ascending (24 before 100).
            // OrderBy is stable, so inserts with equal counts keep their input order.
            foreach (Calrerel.MepSystems.PanelSchedule.Insert panelInsert in panelInserts.OrderBy((Calrerel.MepSystems.PanelSchedule.Insert i) => CountSortKey(i.NumberOfCircuits)))
            {
                // Groups by the exact text of NumberOfCircuits, so "24" and "024" sort together
                // but form two separate options. Example: inserts with counts 42, 24 and 42 and
                // configurations A, B and C yield option 24 with [B] and option 42 with [A, C],
                // and A is preselected.
                if (!panelInsertOptions.Any((Calrerel.MepSystems.PanelSchedule.InsertOptions i) => i.NumberOfCircuits.Equals(panelInsert.NumberOfCircuits)))
                {
                    panelInsertOptions.Add(new Calrerel.MepSystems.PanelSchedule.InsertOptions
                    {
                        ExportConfigurations = new List<string>(),
                        NumberOfCircuits = panelInsert.NumberOfCircuits
                    });
                }
                // Finds the entry just added or the earlier one for this count, then appends this
                // insert's configuration; duplicate configuration names are kept.
                Calrerel.MepSystems.PanelSchedule.InsertOptions insertOptions = panelInsertOptions.FirstOrDefault((Calrerel.MepSystems.PanelSchedule.InsertOptions i) => i.NumberOfCircuits.Equals(panelInsert.NumberOfCircuits));
                if (insertOptions != null)
                {
                    insertOptions.ExportConfigurations.Add(panelInsert.ExportConfiguration);
                }
                // Runs for every member but always picks the first configuration added to the
                // group. After the stable sort, that is the configuration of the earliest input
                // insert with this count.
                insertOptions.SelectedExportConfiguration = insertOptions.ExportConfigurations[0];
            }
            this.PanelInsertOptions = new System.Collections.ObjectModel.ObservableCollection<Calrerel.MepSystems.PanelSchedule.InsertOptions>(panelInsertOptions);
            
            List<Calrerel.MepSystems.PanelSchedule.ScheduleOptions> panelScheduleOptions = new List<Calrerel.MepSystems.PanelSchedule.ScheduleOptions>();
            // The second OrderBy makes phase count the primary key. Because OrderBy is stable,
            // schedules with equal phases stay in circuit order, giving for example 1 phase/24, 1
            // phase/42, then 3 phase/24.
            foreach (Calrerel.MepSystems.PanelSchedule.Schedule panelSchedule in panelSchedules
                .OrderBy((Calrerel.MepSystems.PanelSchedule.Schedule s) => CountSortKey(s.NumberOfCircuits))
                .OrderBy((Calrerel.MepSystems.PanelSchedule.Schedule s) => CountSortKey(s.NumberOfPhases)))
            {
                // A schedule joins an existing option only when both circuit and phase counts
                // match as text; otherwise a new option starts with an empty configuration list.
                if (!panelScheduleOptions.Any((Calrerel.MepSystems.PanelSchedule.ScheduleOptions s) => s.NumberOfCircuits.Equals(panelSchedule.NumberOfCircuits) && s.NumberOfPhases.Equals(panelSchedule.NumberOfPhases)))
                {
                    panelScheduleOptions.Add(new Calrerel.MepSystems.PanelSchedule.ScheduleOptions
                    {
                        ExportConfigurations = new List<string>(),
                        NumberOfCircuits = panelSchedule.NumberOfCircuits,
                        NumberOfPhases = panelSchedule.NumberOfPhases
                    });
                }
                Calrerel.MepSystems.PanelSchedule.ScheduleOptions scheduleOptions = panelScheduleOptions.FirstOrDefault((Calrerel.MepSystems.PanelSchedule.ScheduleOptions s) => s.NumberOfCircuits.Equals(panelSchedule.NumberOfCircuits) && s.NumberOfPhases.Equals(panelSchedule.NumberOfPhases));
                if (scheduleOptions != null)
                {
                    scheduleOptions.ExportConfigurations.Add(panelSchedule.ExportConfiguration);
                }
                // As for inserts, the option preselects the first configuration collected for its
                // pair of counts.
                scheduleOptions.SelectedExportConfiguration = scheduleOptions.ExportConfigurations[0];
            }
            
            this.PanelScheduleOptions = new System.Collections.ObjectModel.ObservableCollection<Calrerel.MepSystems.PanelSchedule.ScheduleOptions>(panelScheduleOptions);
            
            List<Calrerel.MepSystems.PanelSchedule.InsertOptions> switchboardScheduleOptions = new List<Calrerel.MepSystems.PanelSchedule.InsertOptions>();
            // Switchboard schedules use the same single-key grouping as panel inserts, giving one
            // option per distinct circuit count.
            foreach (Calrerel.MepSystems.PanelSchedule.Insert switchboardSchedule in switchboardSchedules.OrderBy((Calrerel.MepSystems.PanelSchedule.Insert i) => CountSortKey(i.NumberOfCircuits)))
            {
                if (!switchboardScheduleOptions.Any((Calrerel.MepSystems.PanelSchedule.InsertOptions i) => i.NumberOfCircuits.Equals(switchboardSchedule.NumberOfCircuits)))
                {
                    switchboardScheduleOptions.Add(new Calrerel.MepSystems.PanelSchedule.InsertOptions
                    {
                        ExportConfigurations = new List<string>(),
                        NumberOfCircuits = switchboardSchedule.NumberOfCircuits
                    });
                }
                Calrerel.MepSystems.PanelSchedule.InsertOptions insertOptions = switchboardScheduleOptions.FirstOrDefault((Calrerel.MepSystems.PanelSchedule.InsertOptions i) => i.NumberOfCircuits.Equals(switchboardSchedule.NumberOfCircuits));
                if (insertOptions != null)
                {
                    insertOptions.ExportConfigurations.Add(switchboardSchedule.ExportConfiguration);
                }
                insertOptions.SelectedExportConfiguration = insertOptions.ExportConfigurations[0];
            }
            this.SwitchboardScheduleOptions = new System.Collections.ObjectModel.ObservableCollection<Calrerel.MepSystems.PanelSchedule.InsertOptions>(switchboardScheduleOptions);
            
        }

        /// <summary>
        /// Sort key of a circuit or phase count held as text, so "24" sorts before "100"; text that
        /// is not a number sorts last.
        /// </summary>
        private static int CountSortKey(string count)
        {
            int value;
            // TryParse also fails on null, empty or decimal text such as "12.5", so each of these
            // gets int.MaxValue; the stable sort keeps them in input order among themselves. A
            // negative count such as "-5" parses and sorts first.
            return int.TryParse(count, out value) ? value : int.MaxValue;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private enum CreateTypes
        {
            PanelInsert = 0,
            PanelSchedule = 1,
            SwitchboardSchedule = 2
        }
    }
}
