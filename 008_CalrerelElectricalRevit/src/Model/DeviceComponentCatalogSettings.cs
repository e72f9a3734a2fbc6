/*
 * Records how a set of catalogs differs from the manager's defaults, and writes those differences
 * back onto catalogs. ExtractSettingsFromCatalogs compares each component with the default of the
 * same catalog, sheet and component name, and stores only deviations plus marker keys for disabled
 * catalogs and sheets. ApplySettingsToCatalogs reads the same three-level dictionary back, copying
 * stored values and, on request, restoring defaults where nothing is stored.
 * DeviceComponentCatalogManager.Instance supplies the defaults for both directions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Autodesk.Revit.DB;

namespace Calrerel.Electrical.Revit.Model
{
    /// <summary>
    /// Value type, so a copy read from Settings can be changed without affecting the stored entry.
    /// </summary>
    internal struct ComponentSettingsData
    {
        public bool Enabled { get; set; }
        public double Cost { get; set; }
        public double ShopLabor { get; set; }
        public double FieldLabor { get; set; }
    }

    internal class DeviceComponentCatalogSettings
    {
        /// <summary>
        /// Marks a disabled catalog. It is used both as the sheet key and as the component key
        /// inside that catalog's entry, so a real sheet with this name would share the slot.
        /// </summary>
        private const string DisabledCatalogPlaceHolder = "DisabledCatalogPlaceHolder";
        /// <summary>
        /// Marks a disabled sheet. It is stored as a component key in that sheet's dictionary.
        /// </summary>
        private const string DisabledSheetPlaceHolder = "DisabledSheetPlaceHolder";

        /// <summary>
        /// Keyed by catalog name, then sheet name, then component name.
        /// </summary>
        public Dictionary<string, Dictionary<string, Dictionary<string, ComponentSettingsData>>> Settings { get; private set; }

        public DeviceComponentCatalogSettings()
        {
            Settings = new Dictionary<string, Dictionary<string, Dictionary<string, ComponentSettingsData>>>();
        }

        /// <summary>
        /// Rebuilds Settings from scratch. Every catalog and every sheet gets an entry even when
        /// nothing differs, so after extraction Settings.ContainsKey is true for each catalog
        /// passed in. Each catalog, sheet and component needs a default with the same names; a
        /// missing one yields null and the next member access throws.
        /// </summary>
        internal void ExtractSettingsFromCatalogs(ObservableCollection<DeviceComponentCatalog> catalogs)
        {
            Settings.Clear();
            foreach (DeviceComponentCatalog c in catalogs)
            {
                DeviceComponentCatalog defaultCatalog = DeviceComponentCatalogManager.Instance.GetDefaultHangerComponentCatalogNamed(c.Name);
                Dictionary<string, Dictionary<string, ComponentSettingsData>> catalogSettings = GetCatalogSettings(Settings, c.Name);

                if (!c.Enabled)
                {
                    GetSheetSettings(catalogSettings, DisabledCatalogPlaceHolder).Add(DisabledCatalogPlaceHolder, new ComponentSettingsData { Enabled = false });
                }

                foreach (DeviceComponentSheet s in c.Sheets)
                {
                    DeviceComponentSheet defaultSheet = defaultCatalog.GetDeviceComponentSheetNamed(s.Name);
                    Dictionary<string, ComponentSettingsData> sheetSettings = GetSheetSettings(catalogSettings, s.Name);
                    if (!s.Enabled)
                    {
                        sheetSettings.Add(DisabledSheetPlaceHolder, new ComponentSettingsData { Enabled = false });
                    }

                    foreach (DeviceComponent d in s.Components)
                    {
                        DeviceComponent defaultComponent = defaultSheet.GetDeviceComponentNamed(d.Name);

                        // A component is skipped only when it is enabled and all three values
                        // exactly equal the default (Double.Equals, no tolerance). Example:
                        // default Cost 10.0 with component Cost 10.0 stores nothing, while Cost
                        // 10.5 or a disabled component stores all four values.
                        if (d.Enabled == true && defaultComponent.Cost.Equals(d.Cost) && defaultComponent.ShopLabor.Equals(d.ShopLabor) && defaultComponent.FieldLabor.Equals(d.FieldLabor))
                        {
                            continue;
                        }
                        // Add throws ArgumentException if two components in one sheet share a
                        // name.
                        sheetSettings.Add(d.Name, new ComponentSettingsData { Enabled = d.Enabled, Cost = d.Cost, ShopLabor = d.ShopLabor, FieldLabor = d.FieldLabor }); continue;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the existing catalog entry, or creates and stores an empty one first;
        /// GetSheetSettings does the same one level down.
        /// </summary>
        private Dictionary<string, Dictionary<string, ComponentSettingsData>> GetCatalogSettings(Dictionary<string, Dictionary<string, Dictionary<string, ComponentSettingsData>>> settings, string catalogName)
        {
            if (!settings.ContainsKey(catalogName))
            {
                settings[catalogName] = new Dictionary<string, Dictionary<string, ComponentSettingsData>>();
            }
            return settings[catalogName];
        }

        private Dictionary<string, ComponentSettingsData> GetSheetSettings(Dictionary<string, Dictionary<string, ComponentSettingsData>> catalogSettings, string sheetName)
        {
            if (!catalogSettings.ContainsKey(sheetName))
            {
                catalogSettings[sheetName] = new Dictionary<string, ComponentSettingsData>();
            }
            return catalogSettings[sheetName];
        }

        /// <summary>
        /// A catalog is processed when Settings holds it or when the reset flag is set. Without the
        /// flag, catalogs, sheets and components with no stored entry keep their current values.
        /// </summary>
        internal void ApplySettingsToCatalogs(System.Collections.ObjectModel.ObservableCollection<DeviceComponentCatalog> catalogs, bool bResetToDefaultWhereOverrideDoesNotExist)
        {
            foreach (DeviceComponentCatalog c in catalogs)
            {
                if (Settings.ContainsKey(c.Name) | bResetToDefaultWhereOverrideDoesNotExist)
                {
                    // The markers only ever set Enabled to false; nothing in this method sets a
                    // catalog or sheet back to enabled.
                    if (Settings.ContainsKey(c.Name) && Settings[c.Name].ContainsKey(DisabledCatalogPlaceHolder))
                    {
                        c.Enabled = false;
                    }

                    foreach (DeviceComponentSheet s in c.Sheets)
                    {
                        if ((Settings.ContainsKey(c.Name) && Settings[c.Name].ContainsKey(s.Name)) | bResetToDefaultWhereOverrideDoesNotExist)
                        {
                            if (Settings.ContainsKey(c.Name) && Settings[c.Name].ContainsKey(s.Name) && Settings[c.Name][s.Name].ContainsKey(DisabledSheetPlaceHolder))
                            {
                                s.Enabled = false;
                            }

                            foreach (DeviceComponent d in s.Components)
                            {
                                // A stored entry wins: all four values are copied, including
                                // Enabled, which can turn a component back on.
                                if (Settings.ContainsKey(c.Name) && Settings[c.Name].ContainsKey(s.Name) && Settings[c.Name][s.Name].ContainsKey(d.Name))
                                {
                                    var compSettings = Settings[c.Name][s.Name][d.Name];
                                    d.Enabled = compSettings.Enabled;
                                    d.Cost = compSettings.Cost;
                                    d.ShopLabor = compSettings.ShopLabor;
                                    d.FieldLabor = compSettings.FieldLabor;
                                    continue;
                                }
                                // Reset to default where no override exists
                                if (bResetToDefaultWhereOverrideDoesNotExist)
                                {
                                    // Looks up the default by the same three names; when none
                                    // exists, the component is left unchanged. Enabled is set to
                                    // true, not copied from the default.
                                    var defaultComponent = DeviceComponentCatalogManager.Instance.GetDefaultDeviceComponent(c.Name, s.Name, d.Name);
                                    if (defaultComponent != null)
                                    {
                                        d.Enabled = true;
                                        d.Cost = defaultComponent.Cost;
                                        d.ShopLabor = defaultComponent.ShopLabor;
                                        d.FieldLabor = defaultComponent.FieldLabor;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
