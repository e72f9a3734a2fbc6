/*
 * Row item for panel export mapping. Each instance holds one panel's export flag, its chosen
 * configuration name and type, its selected insert or schedule, and the option lists a grid row
 * can pick from. Only Export, PanelConfigurationName, PanelConfigurationType and
 * ConfigurationOptions raise PropertyChanged. The other properties are plain, so replacing them
 * after binding does not refresh the view.
 */
using Calrerel.MepSystems.PanelSchedule;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Calrerel.MepSystems.UI.Views.PanelSchedule
{
    public class PanelExportData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The backing store is a private auto-property rather than a field, and the public wrapper
        /// below adds change notification.
        /// </summary>
        private bool export { get; set; }
        public bool Export
        {
            get { return export; }
            set
            {
                export = value;
                OnPropertyChanged("Export");
            }
        }
        public string PanelName { get; set; }

        private string panelConfigurationName { get; set; }
        public string PanelConfigurationName
        {
            get { return panelConfigurationName; }
            set
            {
                panelConfigurationName = value;
                OnPropertyChanged("PanelConfigurationName");
            }
        }

        private string panelConfigurationType { get; set; }
        public string PanelConfigurationType
        {
            get { return panelConfigurationType; }
            set 
            { 
                panelConfigurationType = value;
                OnPropertyChanged("PanelConfigurationType");
            }
        }
        public Insert Insert { get; set; }
        public Schedule PanelSchedule { get; set; }
        public Insert SwitchboardSchedule { get; set; }

        private ObservableCollection<string> configurationOptions { get; set; }
        /// <summary>
        /// Replacing the whole collection raises a notification here, while adding or removing
        /// items is reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<string> ConfigurationOptions
        {
            get
            {
                return configurationOptions;
            }
            set
            {
                configurationOptions = value;
                OnPropertyChanged("ConfigurationOptions");
            }
        }
        public ObservableCollection<Insert> PanelInserts { get; set; }
        public ObservableCollection<Schedule> PanelSchedules { get; set; }
        public ObservableCollection<Insert> SwitchboardSchedules { get; set; }
        public List<string> ExportTypeOptions { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised when no handler is attached or the name is empty. Names are passed
            // as literals and must match the property names exactly for bindings to update.
            if (PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
