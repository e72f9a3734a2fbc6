/*
 * Represents a named device catalog made of sheets loaded from embedded Excel workbooks.
 * LoadFromResources builds the workbook resource name from Name, adds one sheet per worksheet
 * whose name parses as a DeviceComponentType, and then has each sheet read its own rows. Sheets
 * point back to this catalog and listen to its PropertyChanged, so a change to Enabled reaches
 * them. Clone copies the whole tree through a JSON round trip and then restores those
 * back-references.
 */
using Calrerel.Common.Excel;
using Calrerel.Common.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Calrerel.Electrical.Revit.Model
{
    class DeviceComponentCatalog
    {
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
                }
            }
        }

        /// <summary>
        /// Copies through JSON: Ignore drops properties that would loop back to an object already
        /// being written, and Auto writes type names only where the runtime type differs from the
        /// declared one.
        /// </summary>
        public DeviceComponentCatalog Clone()
        {
            string serializedVersion = Newtonsoft.Json.JsonConvert.SerializeObject(this, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto
            });
            DeviceComponentCatalog result = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceComponentCatalog>
                (serializedVersion,
                new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    TypeNameHandling = TypeNameHandling.Auto
                });
            // The internal Catalog property is not serialized by default, so each copied sheet and
            // component is re-attached to the copy, and assigning Catalog also hooks the sheet to
            // the copy's PropertyChanged.
            foreach (var Sheet in result.Sheets)
            {
                Sheet.Catalog = result;
                foreach (var component in Sheet.Components)
                {
                    component.Sheet = Sheet;
                }
            }
            return result;
        }

        public bool IsReadOnly { get; set; }

        public ObservableCollection<DeviceComponentSheet> Sheets { get; private set; }

        public DeviceComponentCatalog()
        {
            Sheets = new ObservableCollection<DeviceComponentSheet>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exact, case-sensitive match that returns null when no sheet has that name and the first
        /// one when several do.
        /// </summary>
        public DeviceComponentSheet GetDeviceComponentSheetNamed(string name)
        {
            return Sheets.FirstOrDefault(x => x.Name == name);
        }

        public EmbeddedResource GetCatalogsResourceXLSX()
        {
            // For example, Name "Generic" resolves to
            // "Calrerel.Electrical.Data.Catalogs.Generic.xlsx".
            return EmbeddedResource.GetResourceByName("Calrerel.Electrical.Data.Catalogs." + Name + ".xlsx");
        }

        /// <summary>
        /// Uses the same naming scheme as the catalog workbook but under the Types prefix, and
        /// sheets read part-number URLs from it.
        /// </summary>
        public EmbeddedResource GetTypesResourceXLSX()
        {
            return EmbeddedResource.GetResourceByName("Calrerel.Electrical.Data.Types." + Name + ".xlsx");
        }

        public void LoadFromResources()
        {
            if (GetCatalogsResourceXLSX() != null)
            {
                IEnumerable<string> worksheetNames = ExcelHelper.GetWorksheetNames(GetCatalogsResourceXLSX());
                foreach (string worksheetName in worksheetNames)
                {
                    try
                    {
                        // Enum.Parse throws for worksheet names that are not DeviceComponentType
                        // members, so the empty catch skips those worksheets.
                        DeviceComponentType componentType = (DeviceComponentType)Enum.Parse(typeof(DeviceComponentType), worksheetName);
                        // Sheets are read-only only when the catalog is named exactly Generic.
                        Sheets.Add(new DeviceComponentSheet
                        {
                            Catalog = this,
                            Name = worksheetName,
                            Enabled = true,
                            ComponentType = componentType,
                            IsReadOnly = Name.Equals("Generic"),
                            Visible = true,
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
                // Rows are loaded only after every sheet exists, and each sheet reads the
                // worksheet that matches its ComponentType.
                foreach (DeviceComponentSheet Sheet in Sheets)
                {
                    Sheet.LoadFromResources();
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
