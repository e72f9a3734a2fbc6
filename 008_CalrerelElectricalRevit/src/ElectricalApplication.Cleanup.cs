using System.Collections.Generic;
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.Settings;

namespace Calrerel.Electrical.Revit
{
    /// <summary>
    /// The automatic conduit run cleanup after model changes.
    /// </summary>
    public partial class ElectricalApplication
    {
        /// <summary>
        /// Makes the chosen parameters the same along the changed runs, with the wire pull start
        /// and master flags resolved as in an automatic sync.
        /// </summary>
        static partial void RunAutomaticConduitCleanup(Document document, List<ElementId> changedIds, List<ElementId> selectedIds)
        {
            if (changedIds.Count == 0
                || (Setup.Instance.SelectedParameters.Count == 0 && !Setup.Instance.FixRunAfterChangeType && !Setup.Instance.AutomaticChangeConduitDisplayToFittings))
            {
                return;
            }

            try
            {
                _bAutomaticConduitWireParamSync = true;
                new Commands.CommandConduitRunCleanup().ExecuteOnElementIds(document, changedIds, selectedIds);
            }
            finally
            {
                _bAutomaticConduitWireParamSync = false;
            }
        }
    }
}
