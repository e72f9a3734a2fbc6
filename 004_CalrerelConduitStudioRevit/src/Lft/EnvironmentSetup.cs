using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Calrerel.ConduitStudio.Revit.Lft
{
    /// <summary>
    /// Checks and setup of the add-in's environment.
    /// </summary>
    internal static class EnvironmentSetup
    {
        /// <summary>
        /// True when the active document is a project, not a family.
        /// </summary>
        internal static bool InProject()
        {
            UIDocument uiDocument = LFTRibbon.app == null ? null : new UIApplication(LFTRibbon.app).ActiveUIDocument;
            return uiDocument != null && !uiDocument.Document.IsFamilyDocument;
        }
    }
}
