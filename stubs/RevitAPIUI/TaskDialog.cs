// Stand-in for the CAD host's UI API (RevitAPIUI.dll): task dialogs. Nothing is drawn: each dialog shown
// is recorded (TaskDialog.Shown) and answered from a queue (TaskDialog.Answers) that the host or a test
// fills; with nothing queued the dialog is dismissed as a user would close it (Close, or Cancel when
// it has command links).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
        Close = 8,
        CommandLink1 = 1001,
        CommandLink2 = 1002
    }

    public enum TaskDialogCommandLinkId
    {
        CommandLink1 = 1001,
        CommandLink2 = 1002
    }

    /// <summary>A host dialog with a title, texts and command links.</summary>
    public class TaskDialog
    {
        /// <summary>Stand-in: the answers the next dialogs get, in order.</summary>
        public static Queue<TaskDialogResult> Answers { get; } = new Queue<TaskDialogResult>();

        /// <summary>Stand-in: every dialog shown, with the answer it got.</summary>
        public static List<TaskDialog> Shown { get; } = new List<TaskDialog>();

        private readonly List<TaskDialogCommandLinkId> m_links = new List<TaskDialogCommandLinkId>();

        public TaskDialog(string title)
        {
            Title = title;
        }

        private string Title { get; }
        private string MainInstruction { get; set; }
        public string MainContent { get; set; }

        /// <summary>Stand-in: the answer this dialog got.</summary>
        internal TaskDialogResult Result { get; private set; }

        /// <summary>Stand-in: only whether the dialog has links is kept (it decides the answer when none is queued).</summary>
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent)
        {
            if (!m_links.Contains(id)) m_links.Add(id);
        }

        /// <summary>Records the dialog and answers it from the queue, else as a user closing it.</summary>
        public TaskDialogResult Show()
        {
            if (Answers.Count > 0) Result = Answers.Dequeue();
            else if (m_links.Count == 0) Result = TaskDialogResult.Close;
            else Result = TaskDialogResult.Cancel;
            Shown.Add(this);
            return Result;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
        }

        /// <summary>Stand-in: one line for the record.</summary>
        public override string ToString()
        {
            string text = string.Join(" | ", new[] { MainInstruction, MainContent }.Where(t => !string.IsNullOrEmpty(t)));
            return "[" + Title + "] " + text + " -> " + Result;
        }
    }
}
