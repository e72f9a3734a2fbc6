/*
 * Runs, inside a Revit API context, whatever action the dockable pane last asked for. UI code
 * stores a request id in the shared DockablePaneRequest and raises an ExternalEvent; Revit then
 * calls Execute, which takes and clears the id, maps it to a fixed command id string and hands
 * that to PostCommand. PostCommand looks the string up as a RevitCommandId and posts it, so the
 * command itself runs later, after this handler returns, rather than inside Execute.
 */
using System;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Logging;

namespace Calrerel.Electrical.Revit.Revit
{
    /// <summary>
    /// The pane writes requests into this instance's Request, so the ExternalEvent it raises has to
    /// wrap this same instance for Execute to see them.
    /// </summary>
    public class DockablePaneRequestHandler : IExternalEventHandler
    {
        /// <summary>
        /// Holds at most one pending request; a later Make before Execute runs replaces the earlier
        /// one, so only the latest click is carried out.
        /// </summary>
        private DockablePaneRequest m_request = new DockablePaneRequest();

        /// <summary>
        ///   Access the external command request object.
        /// </summary>
        public DockablePaneRequest Request => m_request;

        /// <summary>
        ///   Retrieve the name of the handler.
        /// </summary>
        public string GetName()
        {
            return "Contoso WireWorks Dockable Pane Request Handler";
        }

        /// <summary>
        ///   Execute the request of the dockable pane.
        /// </summary>
        public void Execute(UIApplication uiapp)
        {
            //  Perform the actual request.

            switch (Request.Take())
            {
                // Each case maps one request id to one fixed command id string. Take resets the
                // stored value to 0, so a second Execute without a new Make finds 0, matches no
                // case and does nothing; the same holds for any id without a case here.
                case DockablePaneRequestId.SchematicExportConduitLength:
                    PostCommand(uiapp, "FBC4F3B6-49B5-4D32-82AF-6B4CFBA780BD");
                    break;
                case DockablePaneRequestId.SchematicLoadFeederSchedule:
                    PostCommand(uiapp, "46F561FE-97B7-437F-B28C-4A585C320E82");
                    break;
                case DockablePaneRequestId.SchematicPlaceElement:
                    PostCommand(uiapp, "B786B529-B422-4AF0-BE6A-15180465ABD7");
                    break;
                case DockablePaneRequestId.SchematicPropertyChanged:
                    PostCommand(uiapp, "DBBE025D-F200-45A9-805B-7288DE1E1C48");
                    break;
                case DockablePaneRequestId.SchematicSelectElement:
                    PostCommand(uiapp, "74680865-6337-40D8-BFAF-B74F14BBD2BE");
                    break;
                case DockablePaneRequestId.SchematicZoomElement:
                    PostCommand(uiapp, "A68E918A-D4F4-48AF-AF7F-8EF7448277EB");
                    break;
                case DockablePaneRequestId.PullCalculatorExecute:
                    PostCommand(uiapp, "84927D61-FF3F-4D09-A5A9-006C0148CFD9");
                    break;
                case DockablePaneRequestId.PullCalculatorSelectRun:
                    PostCommand(uiapp, "B39C41EA-7BCB-4708-BCF5-9C77448E2D5C");
                    break;
                case DockablePaneRequestId.PullCalculatorZoomRun:
                    PostCommand(uiapp, "8CA0DEB4-5BA1-456C-8560-28E9BEEE36B5");
                    break;
                case DockablePaneRequestId.MultiTrimConduitsToCorner:
                    PostCommand(uiapp, "441A42D4-CA2F-4997-8572-5E3389A92117");
                    break;
                case DockablePaneRequestId.SpaceParallelConduits:
                    PostCommand(uiapp, "6C718A0F-143B-43E2-829B-FE78A056D472");
                    break;
                case DockablePaneRequestId.ConnectOffset:
                    PostCommand(uiapp, "D17ED551-BEAA-4983-8545-3FEFF75EFB0A");
                    break;
                case DockablePaneRequestId.ConnectKick:
                    PostCommand(uiapp, "5F1161E1-DAA0-43AC-B27A-D63EEA6A42D4");
                    break;
                case DockablePaneRequestId.PlaceVerticalConduit:
                    PostCommand(uiapp, "9D016153-82CC-4FF2-A7B9-AC0922D23684");
                    break;
                case DockablePaneRequestId.DrawParallelConduits:
                    PostCommand(uiapp, "827BE5DF-6CF8-4229-A24F-07BC91E591FC");
                    break;
                case DockablePaneRequestId.DrawKicks:
                    PostCommand(uiapp, "00A22B37-E047-4031-AC6A-FC6FC555658A");
                    break;
                case DockablePaneRequestId.DrawOffsets:
                    PostCommand(uiapp, "5938DB91-C9CC-42A0-8CB1-DA2F4E591627");
                    break;
                case DockablePaneRequestId.ExportPanelSchedules:
                    PostCommand(uiapp, "2A4DF932-7B66-44C5-90D6-CFA39B08A928");
                    break;
            }
        }

        /// <summary>
        /// Post a Revit command by its id
        /// </summary>
        /// <param name="uiapp">A valid UIApplication object</param>
        /// <param name="sCommandId">A valid Command String ID</param>
        private void PostCommand(UIApplication uiapp, string sCommandId)
        {
            // A null application or no open document makes the request a silent no-op; Take has
            // already cleared it, so it is lost rather than retried.
            if (uiapp is null)
                return;

            if (uiapp.ActiveUIDocument is null)
                return;

            // The id string is lowercased before lookup; if Revit knows no command by that id,
            // LookupCommandId yields null and nothing is posted.
            var cmd = RevitCommandId.LookupCommandId(sCommandId.ToLower());
            if (cmd is not null)
            {
                // Any exception from PostCommand is logged and not rethrown, so a failed post
                // never propagates out of Execute.
                try
                {
                    uiapp.PostCommand(cmd);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, "Error posting command");
                }
            }
        }
    }
}
