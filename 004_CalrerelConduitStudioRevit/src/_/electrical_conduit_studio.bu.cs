namespace electrical_conduit_studio
{
    /// <summary>
    /// Hidden strings of the licence check (LicenseManager). The texts are not
    /// given here: each member returns its own name, except where a caller needs a working value.
    /// </summary>
    internal static class bu
    {
        internal static string 눚눘() => nameof(눚눘);

        internal static string 눚눠() => nameof(눚눠);

        internal static string 눚눣() => nameof(눚눣);

        internal static string 눚눰() => nameof(눚눰);

        internal static string 눚눱() => nameof(눚눱);

        internal static string 눚눵() => nameof(눚눵);

        internal static string 눚눹() => nameof(눚눹);

        internal static string 눚눽() => nameof(눚눽);

        internal static string 눚뉃() => nameof(눚뉃);

        internal static string 눚뉈() => nameof(눚뉈);

        internal static string 눚뉓() => nameof(눚뉓);

        internal static string 눚뉟() => nameof(눚뉟);

        internal static string 눚뉱() => nameof(눚뉱);

        internal static string 눚뉹() => nameof(눚뉹);
    }
}
