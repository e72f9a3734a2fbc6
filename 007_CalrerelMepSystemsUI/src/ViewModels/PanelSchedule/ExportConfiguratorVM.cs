/*
 * Holds the state of a dialog that names a panel schedule export configuration and picks an Excel
 * workbook, alongside the parameter lists and the two observable collections of field mappings
 * passed in by the caller. The caller supplies parameters and mappings through the constructor and
 * may replace OtherConfigurationNames afterwards. The entered name is checked against that list to
 * decide whether saving is allowed. Each setter raises change notifications for its own property
 * and for every read-only property derived from it, so bound views refresh the dependent state
 * together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.PanelSchedule;
using Microsoft.Win32;

namespace Calrerel.MepSystems.UI.ViewModels.PanelSchedule
{
    public class ExportConfiguratorVM : INotifyPropertyChanged
    {
        private const string DELIMITER = "^^^";

        private ILogger logger;

        private string configurationName;

        private string excelFilePath;

        public bool IsViewLoaded { get; set; }

        /// <summary>
        /// Names already taken by other configurations; IsConfigurationNameValid rejects any of
        /// them. Assigning this raises no notification, so bindings re-read validity only when
        /// ConfigurationName next changes.
        /// </summary>
        public IEnumerable<string> OtherConfigurationNames { get; set; }

        public IEnumerable<string> CircuitParameters { get; set; }

        public IEnumerable<string> PanelParameters { get; set; }

        public ObservableCollection<FieldMapping> CircuitMappings { get; set; }

        public ObservableCollection<FieldMapping> PanelMappings { get; set; }

        public string ConfigurationName
        {
            get
            {
                return this.configurationName;
            }
            set
            {
                if (this.configurationName != value)
                {
                    this.configurationName = value;
                    // IsConfigurationNameValid and IsSaveEnabled are computed from the name and
                    // have no setters, so they are announced here too; without this a bound Save
                    // button would keep its old enabled state.
                    this.OnPropertyChanged("ConfigurationName");
                    this.OnPropertyChanged("IsConfigurationNameValid");
                    this.OnPropertyChanged("IsSaveEnabled");
                }
            }
        }

        public string ExcelFilePath
        {
            get
            {
                return this.excelFilePath;
            }
            set
            {
                if (this.excelFilePath != value)
                {
                    this.excelFilePath = value;
                    // ExcelFileNameOnly and HasExcelFile are derived from the path, so this setter
                    // is the only place their change is announced.
                    this.OnPropertyChanged("ExcelFileNameOnly");
                    this.OnPropertyChanged("ExcelFilePath");
                    this.OnPropertyChanged("HasExcelFile");
                }
            }
        }

        public string ExcelFileNameOnly
        {
            get
            {
                // Returns just the file name only when the path points to a file that exists right
                // now; a null, empty or missing path gives the empty string. For example, an
                // existing path ending in Export.xlsx gives Export.xlsx.
                if (!string.IsNullOrEmpty(this.excelFilePath))
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(this.excelFilePath);
                    if (fileInfo.Exists)
                    {
                        return fileInfo.Name;
                    }
                }
                return string.Empty;
            }
        }

        public bool HasExcelFile
        {
            get
            {
                // Only checks that a path is set, not that the file exists, so this can be true
                // while ExcelFileNameOnly is empty.
                if (!string.IsNullOrEmpty(this.excelFilePath))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsConfigurationNameValid
        {
            get
            {
                // A null, empty or whitespace-only name fails, so a fresh instance is invalid
                // until a name is entered.
                return !string.IsNullOrWhiteSpace(this.ConfigurationName) && !this.OtherConfigurationNames.Contains(this.ConfigurationName);
            }
        }

        public bool IsSaveEnabled
        {
            get
            {
                return this.IsConfigurationNameValid;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ExportConfiguratorVM(IEnumerable<string> circuitParameters, IEnumerable<string> panelParameters, ObservableCollection<Calrerel.MepSystems.PanelSchedule.FieldMapping> circuitMappings, ObservableCollection<Calrerel.MepSystems.PanelSchedule.FieldMapping> panelMappings, ILogger logger)
        {
            this.logger = logger;

            // Starts empty rather than null so IsConfigurationNameValid can call Contains before
            // the caller supplies the taken names.
            this.OtherConfigurationNames = new string[0];
            this.CircuitParameters = circuitParameters;
            this.PanelParameters = panelParameters;
            this.CircuitMappings = circuitMappings;
            this.PanelMappings = panelMappings;
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached or the name is empty.
            if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
