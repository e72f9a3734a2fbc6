using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace Calrerel.Electrical.Revit.Helpers
{
    /// <summary>
    /// Gives the add-in's windows the host application's main window as owner, so modal dialogs
    /// stay in front of it.
    /// </summary>
    public static class WindowOwnerHelper
    {
        public static void SetOwnerToApplicationWindow(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            interopHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}
