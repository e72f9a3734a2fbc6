namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Bend rotations of each bend profile, in the form the bend sheet builds for a run: each
    /// rotation in degrees followed by a comma, the first one always 0.
    /// </summary>
    internal static class BendProfiles
    {
        internal static string currentBendOptions = "0,90,";
        internal static string liquititeBendOptions = "0,-90,";
        internal static string rigid1BendOptions = "0,180,";
        internal static string rigid2BendOptions = "0,90,90,";
        internal static string rigid3BendOptions = "0,-90,-90,";
        internal static string rigid4BendOptions = "0,180,180,";
    }
}
