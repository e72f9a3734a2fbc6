using System.Diagnostics;
using System.IO;

namespace Calrerel.Electrical.Revit.Help
{
    /// <summary>
    /// Opens the add-in's help page: Help.html beside the add-in assembly.
    /// </summary>
    public static class Help
    {
        public static void OpenHelpInBrowser()
        {
            string helpFile = Path.Combine(Path.GetDirectoryName(typeof(Help).Assembly.Location), "Help.html");
            Process.Start(new ProcessStartInfo(helpFile) { UseShellExecute = true });
        }
    }
}
