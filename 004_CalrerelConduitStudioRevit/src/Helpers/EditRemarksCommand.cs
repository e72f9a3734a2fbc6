using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Run remarks written by the auto numbering.
    /// </summary>
    internal static class EditRemarksCommand
    {
        /// <summary>
        /// True when the document of the Auto Number command is workshared.
        /// </summary>
        internal static bool IsHostWorksharingEnabled()
        {
            Document document = AutoNumber.rvtDoc;
            return document != null && document.IsWorkshared;
        }

        /// <summary>
        /// Writes the remark into the comments of the run and of every conduit and bend in it. A
        /// null remark takes the run's current auto-number value. Runs inside the caller's
        /// transaction. With overwrite false, comments that already hold text are kept.
        /// </summary>
        internal static void UpdateLFTRunRemarks(Document document, ConduitRun conduitRun, string remark, bool overwrite)
        {
            if (conduitRun == null)
            {
                return;
            }

            List<ElementId> runElementIds = Tools.ConduitTools.GetRunElements(document, (FilteredElementCollector)null, conduitRun, true);
            if (remark == null && runElementIds.Count > 1)
            {
                remark = AutoNumberCommand.GetCurrentElementParameter(document, document.GetElement(runElementIds[1]));
            }

            foreach (ElementId elementId in runElementIds)
            {
                Parameter comments = document.GetElement(elementId)?.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                if (comments == null || comments.IsReadOnly)
                {
                    continue;
                }

                if (overwrite || string.IsNullOrEmpty(comments.AsString()))
                {
                    comments.Set(remark ?? string.Empty);
                }
            }
        }
    }
}
