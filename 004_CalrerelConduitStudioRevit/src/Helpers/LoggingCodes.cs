/*
 * Fixed log and analytics texts, each returned by a parameterless method. Most commands have a
 * pair of texts: a readable "started" line for the log, and an action name made only of lower-case
 * letters and underscores. Application settings, connect offset and split settings have only a
 * start text. The aligned split-to-fitting command has only an end text.
 */
namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Log texts of the ribbon commands. LogCommandStart is the analytics tool name of the ribbon;
    /// the End values are the analytics actions and go into the request address.
    /// </summary>
    internal static class LoggingCodes
    {
        internal static string LogCommandStart() => "conduit_studio_ribbon";

        /// <summary>
        /// Start texts are the command's display name followed by "started", so they read as plain
        /// sentences in the log file.
        /// </summary>
        internal static string LogAlignCouplingsStart() => "Align Couplings started";

        /// <summary>
        /// End texts have no spaces or capitals, only lower-case words joined by underscores.
        /// </summary>
        internal static string LogAlignCouplingsEnd() => "align_couplings";

        internal static string LogApplicationSettingsStart() => "Application Settings started";

        internal static string LogAutoNumberStart() => "Auto Number started";

        internal static string LogAutoNumberEnd() => "auto_number";

        internal static string LogConnectOffsetStart() => "Connect Offset started";

        internal static string LogDecoupleRunStart() => "Decouple Run started";

        internal static string LogDecoupleRunEnd() => "decouple_run";

        internal static string LogSingleSplitStart() => "Single Split started";

        internal static string LogSingleSplitEnd() => "single_split";

        internal static string LogSplitMultipleStart() => "Split Multiple started";

        internal static string LogSplitMultipleEnd() => "split_multiple";

        internal static string LogSplitMultipleAlignedStart() => "Split Multiple Aligned started";

        internal static string LogSplitMultipleAlignedEnd() => "split_multiple_aligned";

        internal static string LogSplitMultipleToFittingStart() => "Split Multiple To Fitting started";

        internal static string LogSplitMultipleToFittingEnd() => "split_multiple_to_fitting";

        /// <summary>
        /// No start text is defined for this action.
        /// </summary>
        internal static string LogSplitMultipleToFittingAlignedEnd() => "split_multiple_to_fitting_aligned";

        internal static string LogSplitRunStart() => "Split Run started";

        internal static string LogSplitRunEnd() => "split_run";

        internal static string LogSplitRunMultipleStart() => "Split Run Multiple started";

        internal static string LogSplitRunMultipleEnd() => "split_run_multiple";

        internal static string LogSplitRunMultipleAlignedStart() => "Split Run Multiple Aligned started";

        internal static string LogSplitRunMultipleAlignedEnd() => "split_run_multiple_aligned";

        /// <summary>
        /// Split settings has a start text but no analytics action.
        /// </summary>
        internal static string LogSplitSettingsStart() => "Split Settings started";

        internal static string LogSplitToFittingStart() => "Split To Fitting started";

        internal static string LogSplitToFittingEnd() => "split_to_fitting";

        internal static string LogSyncSelectionStart() => "Sync Selection started";

        internal static string LogSyncSelectionEnd() => "sync_selection";
    }
}
