// Stand-in for the CAD host's UI API (RevitAPIUI.dll): task dialogs. Nothing is drawn: each dialog shown
// is recorded (TaskDialog.Shown) and answered from a queue (TaskDialog.Answers) that the host or a test
// fills; with nothing queued the dialog is dismissed as a user would close it (its default button,
// else Close/Cancel).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8,
        CommandLink1 = 1001,
        CommandLink2 = 1002,
        CommandLink3 = 1003,
        CommandLink4 = 1004
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    public enum TaskDialogCommandLinkId
    {
        CommandLink1 = 1001,
        CommandLink2 = 1002,
        CommandLink3 = 1003,
        CommandLink4 = 1004
    }

    public enum TaskDialogIcon
    {
        TaskDialogIconNone,
        TaskDialogIconWarning,
        TaskDialogIconError,
        TaskDialogIconInformation,
        TaskDialogIconShield
    }

    /// <summary>A host dialog with a title, texts, common buttons and command links.</summary>
    public class TaskDialog
    {
        /// <summary>Stand-in: the answers the next dialogs get, in order.</summary>
        public static Queue<TaskDialogResult> Answers { get; } = new Queue<TaskDialogResult>();

        /// <summary>Stand-in: every dialog shown, with the answer it got.</summary>
        public static List<TaskDialog> Shown { get; } = new List<TaskDialog>();

        private readonly List<KeyValuePair<TaskDialogCommandLinkId, string>> m_links = new List<KeyValuePair<TaskDialogCommandLinkId, string>>();

        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public string FooterText { get; set; }
        public string VerificationText { get; set; }
        public string ExtraCheckBoxText { get; set; }
        public bool AllowCancellation { get; set; } = true;
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        /// <summary>Stand-in: the command links added, in order (id, text and description).</summary>
        public IList<KeyValuePair<TaskDialogCommandLinkId, string>> CommandLinks => m_links;

        /// <summary>Stand-in: the answer this dialog got.</summary>
        public TaskDialogResult Result { get; private set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => AddCommandLink(id, mainContent, null);

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent)
        {
            m_links.RemoveAll(l => l.Key == id);
            m_links.Add(new KeyValuePair<TaskDialogCommandLinkId, string>(id, string.IsNullOrEmpty(supportingContent) ? mainContent : mainContent + " — " + supportingContent));
        }

        public bool WasVerificationChecked() => false;
        public bool WasExtraCheckBoxChecked() => false;

        /// <summary>Records the dialog and answers it from the queue, else as a user closing it.</summary>
        public TaskDialogResult Show()
        {
            if (Answers.Count > 0) Result = Answers.Dequeue();
            else if (DefaultButton != TaskDialogResult.None) Result = DefaultButton;
            else if (CommonButtons == TaskDialogCommonButtons.None && m_links.Count == 0) Result = TaskDialogResult.Close;
            else if ((CommonButtons & TaskDialogCommonButtons.Close) != 0) Result = TaskDialogResult.Close;
            else Result = TaskDialogResult.Cancel;
            Shown.Add(this);
            return Result;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
        }

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
        }

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons, TaskDialogResult defaultButton)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons, DefaultButton = defaultButton }.Show();
        }

        /// <summary>Stand-in: one line for the record.</summary>
        public override string ToString()
        {
            string text = string.Join(" | ", new[] { MainInstruction, MainContent }.Where(t => !string.IsNullOrEmpty(t)));
            return "[" + Title + "] " + text + " -> " + Result;
        }
    }
}
