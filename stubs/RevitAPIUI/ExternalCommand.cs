// Stand-in for the CAD host's UI API (RevitAPIUI.dll): the add-in entry interfaces and the command data.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>What an external command or application reports back to the host.</summary>
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    /// <summary>A command the host runs from a button, a manifest entry or a posted command id.</summary>
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>An application the host starts from its manifest.</summary>
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>What the host hands a command: the UI application.</summary>
    public class ExternalCommandData
    {
        /// <summary>Made by the host when it runs a command.</summary>
        internal ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; set; }
    }
}
