namespace EVVETOR.Resources
{
    /// <summary>
    /// Texts of the connect-offset tool (ConduitReroute).
    /// </summary>
    internal static class constants
    {
        internal const string PICK_MESSAGE = "Pick a conduit to connect";
        internal const string TRANSACTION_NAME = "Connect Offset";
        internal const string ERROR = "Connect Offset Error";
    }
}
