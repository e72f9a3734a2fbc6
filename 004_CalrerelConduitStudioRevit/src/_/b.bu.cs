using Calrerel.ConduitStudio.Revit.Helpers;

namespace b
{
    /// <summary>
    /// Hidden strings of the conduit subdivision code (ConduitSubdivision). The texts are not
    /// given here: each member returns its own name, except where a caller needs a working value.
    /// </summary>
    internal static class bu
    {
        /// <summary>
        /// Compared with LFTRibbon.cd, which ConduitTools.SetDisplayUnits sets to UnicodeSymbols.UNIT_FEET for imperial units.
        /// </summary>
        internal static string 눚눓() => UnicodeSymbols.UNIT_FEET;

        internal static string 눚눤() => nameof(눚눤);

        internal static string 눚눿() => nameof(눚눿);

        internal static string 눚뉃() => nameof(눚뉃);

        internal static string 눡() => nameof(눡);

        internal static string 눢눔() => nameof(눢눔);

        internal static string 눢눙() => nameof(눢눙);

        internal static string 눢눜() => nameof(눢눜);

        internal static string 눢눞() => nameof(눢눞);

        internal static string 눢눦() => nameof(눢눦);

        internal static string 눢눨() => nameof(눢눨);

        internal static string 눢눲() => nameof(눢눲);

        internal static string 눢눾() => nameof(눢눾);

        internal static string 눢눿() => nameof(눢눿);

        internal static string 눢뉁() => nameof(눢뉁);

        internal static string 눢뉏() => nameof(눢뉏);

        internal static string 눢뉐() => nameof(눢뉐);

        internal static string 눢뉑() => nameof(눢뉑);

        internal static string 눢뉘() => nameof(눢뉘);

        internal static string 눢뉝() => nameof(눢뉝);

        internal static string 눢뉠() => nameof(눢뉠);

        internal static string 눢뉢() => nameof(눢뉢);

        internal static string 눢뉥() => nameof(눢뉥);

        internal static string 눢뉨() => nameof(눢뉨);

        internal static string 눢뉯() => nameof(눢뉯);

        /// <summary>
        /// Matches the leading digits of a number, as RunDataManager does.
        /// </summary>
        internal static string 눢뉰() => "^\\d+";

        internal static string 눢뉲() => nameof(눢뉲);

        internal static string 눢뉷() => nameof(눢뉷);

        internal static string 눢뉺() => nameof(눢뉺);

        internal static string 눢뉻() => nameof(눢뉻);

        internal static string 눢뉽() => nameof(눢뉽);

        internal static string 눢뉾() => nameof(눢뉾);

        internal static string 눢늁() => nameof(눢늁);

        internal static string 눢늂() => nameof(눢늂);

        internal static string 눢늄() => nameof(눢늄);

        internal static string 눢늈() => nameof(눢늈);

        internal static string 눢늋() => nameof(눢늋);

        internal static string 눢늏() => nameof(눢늏);

        internal static string 뉉() => nameof(뉉);

        internal static string 뉩() => nameof(뉩);

        internal static string 뉴() => nameof(뉴);

        internal static string 뉴뉘() => nameof(뉴뉘);
    }
}
