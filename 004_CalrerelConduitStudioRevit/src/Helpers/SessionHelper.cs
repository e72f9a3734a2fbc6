namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Checks the session before the split settings open. Empty: nothing in the files says what it checks.
    /// </summary>
    internal static class SessionHelper
    {
        internal static void Verify()
        {
        }
    }
}
