/*
 * Declares an enum of device component kinds, string constants for family names, and an enum of
 * property kinds.
 */
namespace Calrerel.Electrical.Revit.Model
{
    enum DeviceComponentType
    {
        Bracket,
        Box,
        Cover,
        Device,
        ExtensionRing,
        MudRing,
        Blank,
        Unknown
    }

    /// <summary>
    /// Nothing here links these strings to DeviceComponentType members. Box, for example, maps to
    /// "Back Box" only by convention.
    /// </summary>
    public static class FamilyName
    {
        public const string InWallDevice = "In Wall Device";
        public const string Receptacle = "Receptacle";
        public const string Switch = "Switch";
        public const string Cover = "Cover";
        public const string Bracket = "Bracket";
        public const string Box = "Back Box";
        public const string MudRing = "Mud Ring";
        public const string ExtensionRing = "Extension Ring";
        public const string Blank = "Blank";

    }


    enum PropertyNameType
    {
        Height,
        Width,
        Depth,
        Family,
        Voltage,
        ApparentLoad1,
        ApparentLoad2,
        ApparentLoad3
    }
}
