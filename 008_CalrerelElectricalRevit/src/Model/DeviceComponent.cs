/*
 * Models a device component that raises change notifications and serializes through Json.NET,
 * leaving out its sheet back-reference and the derived family type name. Besides cost and labor
 * figures, it holds child components and a free-form string property bag. The Enabled setter works
 * with the owning sheet so that a read-only sheet keeps at least one component enabled.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Calrerel.Electrical.Revit.Model
{
    internal class DeviceComponent : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public DeviceComponentSheet Sheet { get; set; }

        public ObservableCollection<DeviceComponent> Components { get; private set; }
        private bool _Enabled;
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                // Only a disable request on a read-only sheet is checked; enabling, or any change
                // without a sheet, is stored directly.
                if (value == false && Sheet != null && Sheet.IsReadOnly)
                {
                    bool canDisableCurrent = true;

                    // Scans the sheet's other components for one still enabled. For example, with
                    // A enabled and B disabled, disabling A is refused, while disabling B goes
                    // through.
                    foreach (DeviceComponent comp in Sheet.Components)
                    {
                        if (comp != this && comp.Enabled == true)
                        {
                            canDisableCurrent = false;
                            break;
                        }
                    }

                    if (canDisableCurrent)
                    {
                        // The value is left unchanged, but the notification still fires so bound
                        // views re-read the old value and undo their edit; then the sheet is told
                        // the disable was cancelled.
                        OnPropertyChanged("Enabled");
                        Sheet.OnSetComponentDisabledCancelled();
                        return;
                    }
                }

                _Enabled = value;
                OnPropertyChanged("Enabled");
            }
        }
        public string Name { get; set; }
        public double Cost { get; set; }
        public double ShopLabor { get; set; }
        public double FieldLabor { get; set; }
        public string Description { get; set; }

        [JsonIgnore]
        public string FamilyTypeName
        {
            get
            {
                // Yields text only when catalog name, component name and a known type all exist,
                // e.g. type X, catalog "C", name "N" gives "X - C - N"; otherwise an empty string.
                if (Sheet != null && Sheet.Catalog != null && !String.IsNullOrEmpty(Sheet.Catalog.Name) && !String.IsNullOrEmpty(Name) && ComponentType != DeviceComponentType.Unknown)
                {
                    return ComponentType.ToString() + " - " + Sheet.Catalog.Name + " - " + Name;
                }

                return "";
            }
        }



        [JsonProperty]
        public Dictionary<string, string> Properties { get; set; }

        public DeviceComponent()
        {
            Properties = new Dictionary<string, string>();
        }

        internal void SetRawPropertyValue(string propertyName, string propertyValue)
        {
            // Null or empty names are ignored silently.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            // Existing keys are overwritten rather than added, so setting a name twice never
            // throws.
            if (Properties.ContainsKey(propertyName))
            {
                Properties[propertyName] = propertyValue;
            }
            else
            {
                Properties.Add(propertyName, propertyValue);
            }
        }


        public string Family { get; set; }

        public DeviceComponent GetHangerComponentNamed(string name)
        {
            // Returns null when there are no child components or none match; with duplicate names
            // the first match wins.
            return Components?.FirstOrDefault(x => x.Name == name);
        }

        public DeviceComponentType ComponentType { get; set; }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
