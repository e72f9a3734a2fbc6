namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Checks the session before the split settings open. Nothing needs checking there yet.
    /// </summary>
    internal static class SessionHelper
    {
        internal static void Verify()
        {
        }
    }
}
