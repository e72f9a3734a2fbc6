/*
 * Supplies device component catalogs to the UI and resolves component names back to catalog
 * entries. Catalogs is loaded lazily from DeviceComponentCatalogManager.Instance, and each sheet's
 * SetComponentDisabledCancelled event is routed to a message box. GetFamilyNameList writes
 * "Sheet_Catalog_Component" strings, and GetDeviceComponent splits them to find the component
 * again. The static helpers build their own view model to search by component name, and
 * GetDeviceComponentFromName then asks the manager for the match using the static document, which
 * must be set first.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Calrerel.Electrical.Revit.InWallDevice
{
    class DeviceSettingsVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until Catalogs is first read; the filled collection is then returned on every
        /// later read and is never reloaded for this instance.
        /// </summary>
        ObservableCollection<DeviceComponentCatalog> _Catalogs;

        public ObservableCollection<DeviceComponentCatalog> Catalogs
        {
            get
            {
                if (_Catalogs == null)
                {
                    _Catalogs = new ObservableCollection<DeviceComponentCatalog>();

                    foreach (DeviceComponentCatalog deviceComponentCatalog in DeviceComponentCatalogManager.Instance.DeviceComponentCatalogs)
                    {
                        _Catalogs.Add(deviceComponentCatalog.Clone());
                    }

                    //check that at least one component is enabled each time.
                    foreach (DeviceComponentCatalog deviceComponentCatalog in _Catalogs)
                    {
                        foreach (DeviceComponentSheet deviceComponentSheet in deviceComponentCatalog.Sheets)
                        {
                            // Removing the handler before adding it keeps it attached only once to
                            // each sheet, even if the sheet already carried it.
                            deviceComponentSheet.SetComponentDisabledCancelled -= Sheet_SetComponentDisabledCancelled;
                            deviceComponentSheet.SetComponentDisabledCancelled += Sheet_SetComponentDisabledCancelled;
                        }
                    }
                }

                return _Catalogs;
            }
        }

        /// <summary>
        /// The message names the catalog and sheet only when the sender is a sheet with a catalog;
        /// otherwise generic text is shown.
        /// </summary>
        void Sheet_SetComponentDisabledCancelled(object sender, EventArgs e)
        {
            string message = "At least one component must be enabled for this sheet.";
            DeviceComponentSheet sheet = sender as DeviceComponentSheet;
            if ((sheet != null) && (sheet.Catalog != null))
            {
                message = string.Format("At least one component must be enabled for Catalog '{0}' Sheet '{1}'.", sheet.Catalog.Name, sheet.Name);
            }
            System.Windows.MessageBox.Show(message, "BRATERIO HangerWorks", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Only enabled catalogs and enabled components are included, and in each catalog only the
        /// first sheet whose name exactly equals componentTypeName. For example, sheet "Boxes" in
        /// catalog "Main" with component "B100" yields "Boxes_Main_B100".
        /// </summary>
        public List<string> GetFamilyNameList(string componentTypeName)
        {
            List<string> StrList = new List<string>();
            foreach (DeviceComponentCatalog deviceComponentCatalog in Catalogs)
            {
                if (deviceComponentCatalog.Enabled)
                {
                    DeviceComponentSheet sheet = deviceComponentCatalog.Sheets.FirstOrDefault(c => c.Name.Equals(componentTypeName));
                    if (sheet == null)
                    {
                        continue;
                    }
                    
                    foreach (DeviceComponent deviceComponent in sheet.Components)
                    {
                        if (deviceComponent.Enabled)
                        {
                            StrList.Add(deviceComponent.Sheet.Name + "_" + sheet.Catalog.Name + "_" + deviceComponent.Name);
                        }
                    }
                }
            }
            return StrList;
        }

        public DeviceComponent GetDeviceComponent(string componentName)
        {
            // The pieces are read as sheet [0], catalog [1] and component [2], the order
            // GetFamilyNameList writes. A name that itself contains '_' shifts the pieces, and
            // fewer than three pieces can make the indexing throw.
            string[] componentNameData = componentName.Split('_');

            DeviceComponentCatalog deviceComponentCatalog = Catalogs.FirstOrDefault(c => c.Name.Equals(componentNameData[1]));
            if (deviceComponentCatalog != null)
            {
                DeviceComponentSheet deviceComponentSheet = deviceComponentCatalog.Sheets.FirstOrDefault(c => c.Name.Equals(componentNameData[0]));
                if (deviceComponentSheet != null)
                {
                    DeviceComponent deviceComponent = deviceComponentSheet.Components.FirstOrDefault(c => c.Name.Equals(componentNameData[2]));
                    if (deviceComponent != null)
                    {
                        return deviceComponent;
                    }
                }
            }
            return null;
        }

        internal static void GetCatalogNameAndPartNumber(string typeName, out DeviceComponentType deviceComponentType, out string catalogName, out string partNumber)
        {
            deviceComponentType = DeviceComponentType.Unknown;
            catalogName = string.Empty;
            partNumber = string.Empty;

            // Any exception leaves the outputs at Unknown and empty strings, the same result as
            // finding no match.
            try
            {
                // The fresh view model loads its own Catalogs, and enabled flags are not checked:
                // every sheet of every catalog is searched for a component named exactly typeName,
                // and the first match wins.
                DeviceSettingsVM vm = new DeviceSettingsVM();

                foreach (DeviceComponentCatalog deviceComponentCatalog in vm.Catalogs)
                {
                    foreach (DeviceComponentSheet deviceComponentSheet in deviceComponentCatalog.Sheets)
                    {
                        DeviceComponent deviceComponent = deviceComponentSheet.Components.FirstOrDefault(x => x.Name.Equals(typeName));
                        if (deviceComponent != null)
                        {
                            deviceComponentType = deviceComponent.ComponentType;
                            catalogName = deviceComponentCatalog.Name;
                            partNumber = deviceComponent.Name;
                            break;
                        }
                    }
                    // The inner break only leaves the sheet loop; a non-empty partNumber marks a
                    // match and stops the catalog loop as well.
                    if (!string.IsNullOrEmpty(partNumber))
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Looks up the supplied DeviceComponent 
        /// </summary>
        internal static DeviceComponent GetDeviceComponentFromName(string componentName)
        {
            string catalogName;
            string partNumber;
            DeviceComponentType deviceType;
            DeviceSettingsVM.GetCatalogNameAndPartNumber(componentName, out deviceType, out catalogName, out partNumber);

            //Lookup DeviceComponent and normalize against the ReferenceData catalogs.
            return DeviceComponentCatalogManager.Instance.GetAllComponentsWithOverridesAppliedOfType(document, deviceType).FirstOrDefault(c => (c.Sheet.Catalog.Name.Equals(catalogName) && (c.Name.Equals(partNumber))));
            
        }

        /// <summary>
        /// Static and shared by all instances. GetDeviceComponentFromName passes it to the manager,
        /// so it must be assigned before that call.
        /// </summary>
        public static Document document;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null or empty names are dropped, so this method cannot signal that all properties
        /// changed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
