using System.Collections.Generic;

namespace Calrerel.Electrical.Revit.InWallDevice
{
    /// <summary>
    /// One device slot of a bracket position as chosen in the Device Selector: the device and its
    /// cover (names in the "Sheet_Catalog_Part" form of DeviceSettingsVM.GetFamilyNameList) and
    /// its circuit data. DeviceId is "bracket position-slot", e.g. "2-1".
    /// </summary>
    public class DevicePositionData
    {
        public DevicePositionData(string deviceName, string coverName, short bracketPosition, string deviceId, bool circuiting, int poleCount, string voltage, List<double> apparentLoads)
        {
            DeviceName = deviceName;
            CoverName = coverName;
            BracketPosition = bracketPosition;
            DeviceId = deviceId;
            Circuiting = circuiting;
            PoleCount = poleCount;
            Voltage = voltage;
            ApparentLoads = apparentLoads ?? new List<double>();
        }

        public string DeviceName { get; private set; }
        public string CoverName { get; private set; }
        public short BracketPosition { get; private set; }
        public string DeviceId { get; private set; }
        public bool Circuiting { get; private set; }
        public int PoleCount { get; private set; }
        public string Voltage { get; private set; }
        public List<double> ApparentLoads { get; private set; }

        /// <summary>
        /// The text shown under the slot in the In-Wall Device dialog: device and cover, and for a
        /// circuited device its voltage, poles and loads, e.g. "Device_Generic_DPLX20 /
        /// Cover_Generic_CVRDPLX, 120 V, 1 pole, 180 VA".
        /// </summary>
        public string DeviceDescription
        {
            get
            {
                string description = DeviceName + " / " + CoverName;
                if (Circuiting)
                {
                    description += ", " + Voltage + ", " + PoleCount + (PoleCount == 1 ? " pole" : " poles");
                    foreach (double apparentLoad in ApparentLoads)
                    {
                        description += ", " + apparentLoad + " VA";
                    }
                }
                return description;
            }
        }
    }
}
