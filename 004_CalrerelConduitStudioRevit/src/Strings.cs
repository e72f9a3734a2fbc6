/*
 * Gathers the add-in's fixed texts in one static class: log messages, dialog and event titles,
 * analytics tool and action names, the dock pane id and the parts of the settings file name.
 * Constants are fixed into each caller when that caller is built, whereas Updater_2810 and the
 * four methods are evaluated on every call. Updater_2810 forwards to the application settings, so
 * the updater address comes from configuration rather than from this class. R.QRS.눚뉪 joins the
 * file name and extension behind a leading backslash to give "\ConduitStudioSettings.json", which
 * is placed under the settings folder.
 */
namespace Calrerel.ConduitStudio.Revit
{
    /// <summary>
    /// Log texts, analytics names, dialog titles and fixed ids of the add-in. Analytics names
    /// (the values passed to AnalyticsController) are lower case with underscores.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Log lines for start-up, shut-down and the dock window opening and closing. External_784
        /// differs from External_786 only in naming OnDocumentOpened as the place where the start
        /// happened.
        /// </summary>
        internal const string External_784 = "Conduit Studio has started, on OnDocumentOpened";
        internal const string External_786 = "Conduit Studio has started";
        internal const string External_787 = "Conduit Studio has shut down";
        internal const string External_792 = "Conduit studio window is now opened";
        internal const string External_793 = "Conduit studio window is now closed";
        /// <summary>
        /// Ends with a colon and a space so that an error text can be appended directly after it.
        /// </summary>
        internal const string OnStartupIssue_642 = "Starting the app for OnStartup - System error: ";

        /// <summary>
        /// Title of the handler's error dialogs.
        /// </summary>
        internal const string External_511 = "Lead & Feeder Tool";

        /// <summary>
        /// Name Revit reports for the dock's external event.
        /// </summary>
        internal const string External_2670 = "Executing Conduit Studio";

        /// <summary>
        /// Analytics tool name of the dock's requests.
        /// </summary>
        internal const string External_35 = "conduit_studio_dock";

        /// <summary>
        /// Titles that name the dock's operations, most of them beginning with "Executing". Each
        /// aligned variant has its own entry beside the plain one; for example, External_2738 and
        /// External_2754 are the two forms of split run multiple to fitting.
        /// </summary>
        internal const string External_2664 = "Attach Feeder Schedule";
        internal const string External_2666 = "Splits Run to Align";
        internal const string External_2673 = "Auto Number Data Manager";
        internal const string External_2677 = "Executing Locate Run";
        internal const string External_2686 = "Executing Display Selection";
        internal const string External_2702 = "Refresh Parameter Listener";
        internal const string External_2708 = "Executing Split Run Multiple to Align";
        internal const string External_2710 = "Executing printing bend file";
        internal const string External_2712 = "Sync Feeder Schedule";
        internal const string External_2713 = "Executing Splits To Align";
        internal const string External_2717 = "Import From Excel";
        internal const string External_2718 = "Executing Check Rows in Bends";
        internal const string External_2719 = "Executing Check Rows in Table";
        internal const string External_2722 = "Executing Align to Fittings";
        internal const string External_2726 = "Executing Decouple Run";
        internal const string External_2730 = "Executing SplitRunMultiple";
        internal const string External_2734 = "Executing Splits to Fittings";
        internal const string External_2738 = "Executing Split Run Multiple to Fitting";
        internal const string External_2740 = "Sync Data";
        internal const string External_2741 = "Export to Excel";
        internal const string External_2746 = "Executing Multi Splits to Fittings";
        internal const string External_2750 = "Executing Multi Splits to Fittings with alignment";
        internal const string External_2754 = "Executing Split Run Multiple to Fitting with Align";

        /// <summary>
        /// Analytics action names, kept lower case with underscores. An "_aligned" suffix marks the
        /// aligned form of an action, so split_run_multiple_to_fitting and
        /// split_run_multiple_to_fitting_aligned are separate names. Attach and detach of the
        /// feeder schedule likewise have separate names.
        /// </summary>
        internal const string External_2681 = "single_split";
        internal const string External_2704 = "split_run";
        internal const string External_2706 = "split_to_fitting";
        internal const string External_2685 = "multi_split_aligned";
        internal const string External_2689 = "multi_split";
        internal const string External_2693 = "align_couplings";
        internal const string External_2687 = "decouple_run";
        internal const string External_2678 = "split_run_multiple_aligned";
        internal const string External_2683 = "split_run_multiple_to_fitting";
        internal const string External_2699 = "split_run_multiple_to_fitting_aligned";
        internal const string External_2698 = "display_selection";
        internal const string External_2703 = "populate_conduit_runs";
        internal const string External_2672 = "locate_run";
        internal const string External_2668 = "write_to_elements";
        internal const string External_2709 = "print_bend_file";
        internal const string External_2715 = "check_rows";
        internal const string External_2736 = "check_rows_with_bends";
        internal const string External_2742 = "excel";
        internal const string External_2724 = "auto_number_data_manager";
        internal const string External_2737 = "sync_data";
        internal const string External_2662 = "attach_feeder_schedule";
        internal const string External_2663 = "detach_feeder_schedule";
        internal const string External_2729 = "sync_feeder_schedule";

        /// <summary>
        /// First part of the Source Id of the collaboration panel on the production tab.
        /// </summary>
        internal const string Conduit_Studio_Prod_Collaboration = "Collaboration";

        /// <summary>
        /// Id of the Conduit Studio dockable pane.
        /// </summary>
        internal const string CLSID_frmLFTDock = "3C5B6E0A-7E2F-4B1D-9A43-6F0D2C8E5B17";

        /// <summary>
        /// Address opened by the Update Available button.
        /// </summary>
        internal static string Updater_2810 => Properties.Settings.Default.updaterAddress;

        /// <summary>
        /// Folder under Public Documents that holds the product folders.
        /// </summary>
        internal static string CommonFolderName() => "Calrerel";

        /// <summary>
        /// The name is kept apart from the extension so that QRS.눚뉪 can join the two. Changing
        /// either one changes the settings file path built from them.
        /// </summary>
        internal static string SettingsFileName() => "ConduitStudioSettings";

        internal static string SettingsFileExtension() => ".json";

        internal static string Identifier() => "Calrerel.ConduitStudio";
    }
}
