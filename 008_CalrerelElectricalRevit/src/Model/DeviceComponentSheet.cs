/*
 * Holds one catalog sheet: the device components read from one worksheet, its Enabled and Visible
 * flags, and product URLs looked up on demand. LoadFromResources reads the catalog workbook's
 * worksheet named after ComponentType and turns each usable row into a DeviceComponent, while
 * LookupComponentURL reads the Types workbook once, on first use, into a part-number map.
 * IsEffectivelyEnabled combines this sheet's and the catalog's Enabled flags and is re-announced
 * when either changes, through the subscription the Catalog setter makes. Catalog has to be set
 * before loading or before reading IsEffectivelyEnabled.
 */
using Calrerel.Common.Data;
using Calrerel.Common.Excel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Calrerel.Electrical.Revit.Model
{
    class DeviceComponentSheet : INotifyPropertyChanged
    {
        [JsonIgnore]
        private DeviceComponentCatalog _Catalog;

        internal DeviceComponentCatalog Catalog
        {
            get
            {
                return _Catalog;
            }
            set
            {
                // Removing the handler before adding it keeps a single handler on the catalog, and
                // value must be non-null because the handler is attached to it.
                if (Catalog != value)
                {
                    _Catalog = value;
                    _Catalog.PropertyChanged -= Catalog_PropertyChanged;
                    _Catalog.PropertyChanged += Catalog_PropertyChanged;
                }
            }
        }

        public string Name { get; set; }

        private bool _Enabled;
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    OnPropertyChanged("Enabled");
                    // IsEffectivelyEnabled is derived from this flag, so its listeners are
                    // notified too.
                    OnPropertyChanged("IsEffectivelyEnabled");
                }
            }
        }

        public event EventHandler SetComponentDisabledCancelled;

        /// <summary>
        /// Raises SetComponentDisabledCancelled with empty EventArgs and can be called from within
        /// the assembly.
        /// </summary>
        internal void OnSetComponentDisabledCancelled()
        {
            SetComponentDisabledCancelled?.Invoke(this, new EventArgs());
        }

        private void Catalog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change to the catalog's Enabled surfaces only as IsEffectivelyEnabled, since the
            // sheet's own Enabled is unchanged.
            if (e.PropertyName == "Enabled")
            {
                OnPropertyChanged("IsEffectivelyEnabled");
            }
        }

        public bool IsReadOnly { get; set; }

        public ObservableCollection<DeviceComponent> Components { get; private set; }

        public DeviceComponentSheet()
        {
            Components = new ObservableCollection<DeviceComponent>();
        }

        public bool IsEffectivelyEnabled
        {
            get
            {
                // For example, a sheet with Enabled true in a catalog with Enabled false reports
                // false.
                return Catalog.Enabled && Enabled;
            }
        }

        public DeviceComponent GetDeviceComponentNamed(string name)
        {
            return Components.FirstOrDefault(x => x.Name == name);
        }

        public void LoadFromResources()
        {
            // Name only has to be non-empty, because the worksheet read is chosen by
            // ComponentType.
            if (!string.IsNullOrEmpty(Name) && Catalog != null && Catalog.GetCatalogsResourceXLSX() != null)
            {
                IEnumerable<System.Dynamic.ExpandoObject> deviceEntries = ExcelHelper.ExportSheetByName(Catalog.GetCatalogsResourceXLSX(), ComponentType.ToString());
                foreach (System.Dynamic.ExpandoObject deviceEntry in deviceEntries)
                {
                    try
                    {
                        // A row missing Part Number, Description or Revit Family throws here and
                        // is skipped by the empty catch.
                        string partNumber = ((IDictionary<string, object>)deviceEntry)["Part Number"].ToString();
                        string description = ((IDictionary<string, object>)deviceEntry)["Description"].ToString();
                        string revitFamily = ((IDictionary<string, object>)deviceEntry)["Revit Family"].ToString();
                        double cost = 0.00;
                        if (((IDictionary<string, object>)deviceEntry).ContainsKey("Cost"))
                        {
                            string costValue = ((IDictionary<string, object>)deviceEntry)["Cost"].ToString();
                            if (!string.IsNullOrEmpty(costValue))
                            {
                                // The dollar sign is stripped first, so "$12.50" gives 12.5, and
                                // text that fails to parse leaves cost at 0.
                                double.TryParse(costValue.Replace("$", ""), out cost);
                            }
                        }
                        // Rows with an empty part number, or one already loaded, are dropped, so
                        // the first row for a part number wins.
                        if (!(string.IsNullOrEmpty(partNumber) || Components.FirstOrDefault(x => x.Name == partNumber) != null))
                        {
                            DeviceComponent device = new DeviceComponent
                            {
                                Sheet = this,
                                Enabled = true,
                                Name = partNumber,
                                Description = description,
                                Family = revitFamily,
                                ComponentType = ComponentType,
                                Cost = cost,
                                ShopLabor = 0.00,
                                FieldLabor = 0.00,
                            };

                            // Every other entry, Revit Family included, is also kept as a raw
                            // property, and a null value in any of them throws before Add, so the
                            // whole row is skipped.
                            foreach (KeyValuePair<string, object> kvp in deviceEntry)
                            {
                                if (kvp.Key != "Part Number" && kvp.Key != "Description" && kvp.Key != "Cost")
                                {
                                    device.SetRawPropertyValue(kvp.Key, kvp.Value.ToString());
                                }
                            }
                            Components.Add(device);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Null means the Types workbook has not been read yet, and after one attempt it stays a
        /// dictionary, even if empty, so the workbook is read at most once per sheet.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, Uri> ComponentURLs;

        private void LoadURLsFromTypesResource()
        {
            if (ComponentURLs == null)
            {
                ComponentURLs = new Dictionary<string, Uri>();
                if (!string.IsNullOrEmpty(Name) && Catalog != null && Catalog.GetTypesResourceXLSX() != null)
                {
                    IEnumerable<System.Dynamic.ExpandoObject> typeEntries = ExcelHelper.ExportSheetByName(Catalog.GetTypesResourceXLSX(), ComponentType.ToString());
                    foreach (System.Dynamic.ExpandoObject typeEntry in typeEntries)
                    {
                        try
                        {
                            // Rows missing either entry, or with a URL that Uri cannot parse, are
                            // skipped, and a repeated part number keeps the last URL.
                            string partNumber = ((IDictionary<string, object>)typeEntry)["Part Number"].ToString();
                            string url = ((IDictionary<string, object>)typeEntry)["URL"].ToString();
                            if (!string.IsNullOrEmpty(partNumber) && !string.IsNullOrEmpty(url))
                            {
                                ComponentURLs[partNumber] = new Uri(url);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        public Uri LookupComponentURL(DeviceComponent deviceComponent)
        {
            if (ComponentURLs == null)
            {
                LoadURLsFromTypesResource();
            }
            // Lookup is by component Name, which for loaded components is the part number, and it
            // returns null for a null component or a name with no entry.
            if (deviceComponent!=null && ComponentURLs != null && ComponentURLs.ContainsKey(deviceComponent.Name))
            {
                return ComponentURLs[deviceComponent.Name];
            }
            return null;
        }

        /// <summary>
        /// Chooses the worksheet in both workbooks and is copied to every component loaded.
        /// </summary>
        public DeviceComponentType ComponentType { get; set; }

        private bool _Visible;
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                if (_Visible != value)
                {
                    _Visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
