/*
 * Holds the default device component catalogs in memory and answers queries against them. One
 * lazily created instance fills itself from resources on first use. It then serves four kinds of
 * lookup: component lists filtered by component type (optionally only enabled items), searches by
 * catalog, sheet and component name, catalog lookups by name, and a parser for "Sheet - Catalog -
 * Device" family type names. DeviceComponentCatalogSettings calls the catalog and component
 * lookups to compare user values with defaults and to restore them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


using Autodesk.Revit.DB;

namespace Calrerel.Electrical.Revit.Model
{
    internal class DeviceComponentCatalogManager
    {
        private static DeviceComponentCatalogManager _Instance;
        /// <summary>
        /// Creates the instance on first read and loads it once; later reads return the same
        /// object. Because _Instance is assigned before LoadFromResources runs, a read of Instance
        /// made during loading returns this partly loaded object rather than building a second one.
        /// </summary>
        public static DeviceComponentCatalogManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new DeviceComponentCatalogManager();

                    _Instance.LoadFromResources();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// The setter is private, so callers can change the collection's contents but cannot
        /// replace it.
        /// </summary>
        public ObservableCollection<DeviceComponentCatalog> DeviceComponentCatalogs { get; private set; }

        /// <summary>
        /// Private, so Instance is the only way to obtain a manager.
        /// </summary>
        private DeviceComponentCatalogManager()
        {
            DeviceComponentCatalogs = new ObservableCollection<DeviceComponentCatalog>();
        }

        /// <summary>
        /// Clones each stored catalog, then walks every sheet whose ComponentType equals
        /// componentType, enabled or not, and returns its components in catalog, sheet and
        /// component order. Components are read from the Clone() results, not from
        /// DeviceComponentCatalogs. The result is empty when no sheet matches.
        /// </summary>
        public List<DeviceComponent> GetAllComponentsWithOverridesAppliedOfType(Document document, DeviceComponentType componentType)
        {
            ObservableCollection<DeviceComponentCatalog> catalogs = new ObservableCollection<DeviceComponentCatalog>();

            foreach (DeviceComponentCatalog catalog in DeviceComponentCatalogs)
            {
                catalogs.Add(catalog.Clone());
            }

            List<DeviceComponent> list = new List<DeviceComponent>();

            foreach (DeviceComponentCatalog c in catalogs)
            {
                foreach (DeviceComponentSheet s in c.Sheets)
                {
                    if (s.ComponentType == componentType)
                    {
                        foreach (DeviceComponent d in s.Components)
                        {
                            list.Add(d);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Wraps the single type in a one-element array so the multi-type overload does the work.
        /// </summary>
        public List<DeviceComponent> GetEnabledComponentsWithOverridesAppliedOfType(Document document, DeviceComponentType componentType)
        {
            return GetEnabledComponentsWithOverridesAppliedOfType(document, new[] {componentType});
        }

        /// <summary>
        /// Filters at three levels: a component is returned only if its catalog, its sheet and the
        /// component itself are all Enabled and the sheet's type is in componentTypes. A disabled
        /// catalog therefore hides every component under it, even enabled ones. An empty
        /// componentTypes gives an empty list.
        /// </summary>
        public List<DeviceComponent> GetEnabledComponentsWithOverridesAppliedOfType(Document document, IEnumerable<DeviceComponentType> componentTypes)
        {

            ObservableCollection<DeviceComponentCatalog> catalogs = new ObservableCollection<DeviceComponentCatalog>();

            foreach (DeviceComponentCatalog catalog in DeviceComponentCatalogs)
            {
                catalogs.Add(catalog.Clone());
            }

            List<DeviceComponent> list = new List<DeviceComponent>();

            foreach (DeviceComponentCatalog c in catalogs.Where(x => x.Enabled))
            {
                foreach (DeviceComponentSheet s in c.Sheets.Where(x => x.Enabled))
                {
                    if (componentTypes.Contains(s.ComponentType))
                    {
                        foreach (DeviceComponent d in s.Components.Where(x => x.Enabled))
                        {
                            list.Add(d);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Searches the stored catalogs, not clones, by name at each level and takes the first
        /// match. It returns null as soon as the catalog or sheet is missing, or when no component
        /// matches.
        /// </summary>
        public DeviceComponent GetDeviceComponent(string catalogName, string sheetName, string componentName)
        {
            DeviceComponent component = null;

            // find catalog
            DeviceComponentCatalog catalog = DeviceComponentCatalogs.FirstOrDefault(c => c.Name.Equals(catalogName));
            if (catalog != null)
            {
                // find sheet
                DeviceComponentSheet sheet = catalog.Sheets.FirstOrDefault(s => s.Name.Equals(sheetName));
                if (sheet != null)
                {
                    // find component
                    component = sheet.Components.FirstOrDefault(c => c.Name.Equals(componentName));
                }
            }

            return component;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match; the first catalog wins when names repeat, and null
        /// is returned when none matches.
        /// </summary>
        public DeviceComponentCatalog GetDefaultDeviceComponentCatalogNamed(string name)
        {
            return DeviceComponentCatalogs.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// Performs the same lookup as GetDefaultDeviceComponentCatalogNamed;
        /// DeviceComponentCatalogSettings uses this variant to find default catalogs.
        /// </summary>
        public DeviceComponentCatalog GetDefaultHangerComponentCatalogNamed(string name)
        {
            return DeviceComponentCatalogs.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// Performs the same three-level lookup as GetDeviceComponent, but through the catalog and
        /// sheet name helpers; DeviceComponentCatalogSettings calls it to restore default values.
        /// </summary>
        public DeviceComponent GetDefaultDeviceComponent(string sCatalog, string sSheet, string sComponent)
        {
            DeviceComponent component = null;

            DeviceComponentCatalog catalog = GetDefaultDeviceComponentCatalogNamed(sCatalog);
            if (catalog != null)
            {
                DeviceComponentSheet sheet = catalog.GetDeviceComponentSheetNamed(sSheet);
                if (sheet != null)
                {
                    component = sheet.GetDeviceComponentNamed(sComponent);
                }
            }

            return component;
        }

        /// <summary>
        /// Splits the name on " - " into sheet, catalog and device. For "T - Generic - D", where T
        /// names a DeviceComponentType member, sheetName is "T", catalogName is "Generic" and
        /// deviceName is "D". The device part runs to the end of the string, so it may itself
        /// contain " - ". Returns null for null or empty input, or when any part fails to parse or
        /// match.
        /// </summary>
        public DeviceComponent GetDeviceComponentByFamilyTypeName(string familyTypeName)
        {
            DeviceComponent device = null;

            if (!string.IsNullOrEmpty(familyTypeName))
            {
                string catalogName = "";
                string deviceName = "";
                string sheetName = "";
                DeviceComponentType componentType = DeviceComponentType.Unknown;
                try
                {
                    // When " - " is absent, IndexOf gives -1 and Substring throws; the catch then
                    // leaves every name empty, so the guard below rejects the input.
                    sheetName = familyTypeName.Substring(0, familyTypeName.IndexOf(" - "));
                    // The offset of 3 is the length of " - ". For "T - Generic - D", parsing
                    // starts at index 4, the remaining text "Generic - D" has its separator at 7,
                    // and catalogName becomes "Generic".
                    catalogName = familyTypeName.Substring(sheetName.Length + 3, familyTypeName.Substring(sheetName.Length + 3).IndexOf(" - "));
                    // Skips the sheet, the catalog and two separators: 1 + 7 + 6 = 14, which
                    // leaves "D".
                    deviceName = familyTypeName.Substring(sheetName.Length + catalogName.Length + 6);
                    // When the sheet text is not a DeviceComponentType name, Parse throws after
                    // both names are set; componentType stays Unknown and the guard below rejects
                    // the input.
                    componentType = (DeviceComponentType)System.Enum.Parse(typeof(DeviceComponentType), sheetName);
                }
                catch (System.Exception) { }

                if (!string.IsNullOrEmpty(catalogName) && !string.IsNullOrEmpty(deviceName) && componentType != DeviceComponentType.Unknown)
                {
                    foreach (DeviceComponentCatalog c in DeviceComponentCatalogs)
                    {
                        if (c.Name == catalogName)
                        {
                            foreach (DeviceComponentSheet s in c.Sheets)
                            {
                                if (s.Name == componentType.ToString())
                                {
                                    foreach (DeviceComponent d in s.Components)
                                    {
                                        if (d.Name == deviceName)
                                        {
                                            device = d;
                                            break;
                                        }
                                    }
                                    if (device != null) break;
                                }
                            }
                            // Only the first catalog with a matching name is searched, whether or
                            // not the device was found in it.
                            break;
                        }
                    }
                }
            }
            
            return device;
        }

        /// <summary>
        /// Registers a single "Generic" catalog, enabled and read-only, then has each catalog in
        /// the collection load its own content.
        /// </summary>
        private void LoadFromResources()
        {
            DeviceComponentCatalogs.Add(new DeviceComponentCatalog { Name = "Generic", Enabled = true, IsReadOnly = true });

            foreach (DeviceComponentCatalog c in DeviceComponentCatalogs)
            {
                c.LoadFromResources();
            }
        }
    }
}
