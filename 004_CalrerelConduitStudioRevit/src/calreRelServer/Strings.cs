namespace Calrerel.ConduitStudio.Revit.calreRelServer
{
    /// <summary>
    /// Names used by the ribbon and by the bend profiles written on bend sheets.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Add-in, tab and panel name.
        /// </summary>
        internal const string HardCoded_1739 = "Conduit Studio";

        internal const string EMT_Bend_Profile_3777 = "EMT";
        internal const string Liquitite_Bend_Profile_3260 = "Zinc Die Cast Synthetic";
        internal const string Rigid1_Bend_Profile_3260 = "Rigid1";
        internal const string Rigid2_Bend_Profile_3260 = "Rigid2";
        internal const string Rigid3_Bend_Profile_3260 = "Rigid3";
        internal const string Rigid4_Bend_Profile_3260 = "Rigid4";
    }
}
