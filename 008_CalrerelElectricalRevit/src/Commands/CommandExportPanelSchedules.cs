/*
 * Exports panel schedules to workbooks. Execute checks the license, the active document and the
 * Setup, then collects the panel data and the named configurations. It builds the insert and
 * schedule choices from them and shows the export window with a default folder. After the window
 * closes, each row still marked for export that has a configuration name is written through the
 * same PanelScheduleExporter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.PanelSchedule;
using Calrerel.MepSystems.UI.Views.PanelSchedule;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Opens the panel schedule export window with the document's panels and the Setup's panel
    /// schedule configurations, then writes a schedule for every panel left marked for export.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandExportPanelSchedules : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // A missing license, document or Setup ends the command as Cancelled, not Failed.
            if (!ElectricalApplication.ApplicationIsLicensed(true) || commandData.Application.ActiveUIDocument == null || Setup.Instance == null)
            {
                return Result.Cancelled;
            }

            try
            {
                Document document = commandData.Application.ActiveUIDocument.Document;
                // Entries named "<New Configuration>" are left out of both the window's list and
                // the name lookup below.
                List<ExcelExportConfiguration> configurations = Setup.Instance.PanelConfigurations.Where(x => x.Name != "<New Configuration>").ToList();
                var exporter = new PanelScheduleExporter(document);
                Dictionary<string, KeyValuePair<string, string>> panelData = exporter.GetPanelData();
                ObservableCollection<Insert> panelInserts;
                ObservableCollection<Schedule> panelSchedules;
                ObservableCollection<Insert> switchboardSchedules;
                PanelScheduleExporter.CreateScheduleChoices(configurations, panelData, out panelInserts, out panelSchedules, out switchboardSchedules);
                // An unsaved document has an empty PathName, so the desktop becomes the default
                // folder; otherwise the document's own folder is used.
                string folder = string.IsNullOrEmpty(document.PathName) ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : Path.GetDirectoryName(document.PathName);

                var exportWindow = new ExportPanelSchedules(panelData, configurations.Select(x => x.Name), panelInserts, panelSchedules, switchboardSchedules, folder);
                WindowOwnerHelper.SetOwnerToApplicationWindow(exportWindow);
                exportWindow.ShowDialog();

                // The window only closes; what is left marked for export is written.
                foreach (PanelExportData row in exportWindow.exportData.Where(x => x.Export && !string.IsNullOrEmpty(x.PanelConfigurationName)))
                {
                    // Configurations are matched by exact name and the first match wins; a row
                    // whose name has no match is skipped silently.
                    ExcelExportConfiguration configuration = configurations.FirstOrDefault(x => x.Name == row.PanelConfigurationName);
                    if (configuration != null)
                    {
                        // Written to the folder left in the window, which may differ from the
                        // default passed in.
                        exporter.Export(row.PanelName, configuration, exportWindow.Folder);
                    }
                }
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // An exception stops the remaining exports; it is logged, and its message goes
                // back through message.
                LogManager.Logger.Error(ex, "There was a problem exporting the panel schedules.");
                message = ex.Message;
                return Result.Failed;
            }
        }
    }
}
