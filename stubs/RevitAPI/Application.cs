// Stand-in for the CAD host's API (RevitAPI.dll): the application object, its events (raised by the host) and documents.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public Application() { Create = new Autodesk.Revit.Creation.Application(); }

        public Autodesk.Revit.Creation.Application Create { get; }
        /// <summary>
        /// Fixed at 2024 unless set, whereas Revit's read-only VersionNumber reports the release
        /// that is running.
        /// </summary>
        public string VersionNumber { get; set; } = "2024";
        public string Username { get; set; } = Environment.UserName;
        public string SharedParametersFilename { get; set; } = "";
        /// <summary>The add-in whose code runs now; the host sets it before calling into an add-in.</summary>
        public AddInId ActiveAddInId { get; set; }

        /// <summary>Opens a model file (the stand-in's JSON format, see <see cref="ModelFile"/>) and raises DocumentOpened.</summary>
        public Document OpenDocumentFile(string path)
        {
            var doc = ModelFile.Load(this, path);
            doc.RequireTransactions = true;
            // Only DocumentOpened is raised here, after the file is loaded; Revit also raises
            // DocumentOpening before it opens the file.
            Raise(DocumentOpened, this, new DocumentOpenedEventArgs(doc), nameof(DocumentOpened));
            return doc;
        }

        /// <summary>The shared parameter file named by <see cref="SharedParametersFilename"/>; null when unnamed or unreadable.</summary>
        public DefinitionFile OpenSharedParameterFile() => DefinitionFile.Open(SharedParametersFilename);

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        // Add-ins subscribe to these through ControlledApplication; nothing here raises DocumentCreated, DocumentSavingAs or DocumentSavedAs.
        internal event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        internal event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;
        internal event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;
        /// <summary>
        /// Internal in this stub, so code holding the Application cannot subscribe to it and only
        /// ControlledApplication reaches it; in Revit, FailuresProcessing is a public event of
        /// Application.
        /// </summary>
        internal event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        internal void RaiseFailuresProcessing(FailuresProcessingEventArgs e) => Raise(FailuresProcessing, this, e, nameof(FailuresProcessing));
        internal void RaiseDocumentChanged(DocumentChangedEventArgs e) => Raise(DocumentChanged, this, e, nameof(DocumentChanged));
        internal void RaiseDocumentClosing(Document d) => Raise(DocumentClosing, this, new DocumentClosingEventArgs(d), nameof(DocumentClosing));

        /// <summary>
        /// Calls each handler in turn; as in the host, a handler that throws is reported (on the error
        /// output) and not thrown back into the call that raised the event; the others still run.
        /// </summary>
        internal static void Raise<T>(EventHandler<T> handlers, object sender, T args, string eventName)
        {
            if (handlers == null) return;
            foreach (EventHandler<T> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(sender, args);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(eventName + " handler " + handler.Method.DeclaringType?.FullName + "." + handler.Method.Name + " threw " + ex.GetType().FullName + ": " + ex.Message);
                }
            }
        }
    }

    public class ControlledApplication
    {
        public ControlledApplication(Application app) { Application = app; }
        internal Application Application;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => Application.DocumentOpened += value; remove => Application.DocumentOpened -= value; }
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated { add => Application.DocumentCreated += value; remove => Application.DocumentCreated -= value; }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => Application.DocumentChanged += value; remove => Application.DocumentChanged -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => Application.DocumentClosing += value; remove => Application.DocumentClosing -= value; }
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs { add => Application.DocumentSavingAs += value; remove => Application.DocumentSavingAs -= value; }
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs { add => Application.DocumentSavedAs += value; remove => Application.DocumentSavedAs -= value; }
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing { add => Application.FailuresProcessing += value; remove => Application.FailuresProcessing -= value; }
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;
        /// <summary>The host calls this once start-up is done.</summary>
        public void RaiseApplicationInitialized() => Application.Raise(ApplicationInitialized, this, new ApplicationInitializedEventArgs(), nameof(ApplicationInitialized));
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs { internal DocumentOpenedEventArgs(Document d) { Document = d; } public Document Document { get; } }
    /// <summary>Not raised by the stand-in.</summary>
    public class DocumentCreatedEventArgs : EventArgs { private DocumentCreatedEventArgs() { } public Document Document { get; } }
    public class DocumentClosingEventArgs : EventArgs { internal DocumentClosingEventArgs(Document d) { Document = d; } public Document Document { get; } }
    public class DocumentSavingEventArgs : EventArgs { internal DocumentSavingEventArgs(Document d) { Document = d; } public Document Document { get; } }
    /// <summary>Not raised by the stand-in.</summary>
    public class DocumentSavedAsEventArgs : EventArgs { private DocumentSavedAsEventArgs() { } public Document Document { get; } }
    /// <summary>Not raised by the stand-in.</summary>
    public class DocumentSavingAsEventArgs : EventArgs { private DocumentSavingAsEventArgs() { } public Document Document { get; } }
    public class ApplicationInitializedEventArgs : EventArgs { internal ApplicationInitializedEventArgs() { } }
    public class FailuresProcessingEventArgs : EventArgs
    {
        private readonly FailuresAccessor m_acc;
        internal FailuresProcessingEventArgs(FailuresAccessor accessor) { m_acc = accessor; }
        public FailuresAccessor GetFailuresAccessor() => m_acc;
        internal FailureProcessingResult m_result;
        public void SetProcessingResult(FailureProcessingResult result) => m_result = result;
    }

    public enum UndoOperation { TransactionCommitted, TransactionUndone, TransactionRedone }

    public class DocumentChangedEventArgs : EventArgs
    {
        public UndoOperation Operation { get; set; } = UndoOperation.TransactionCommitted;
        private readonly Document m_doc;
        private readonly ICollection<ElementId> m_added, m_modified, m_deleted;
        internal DocumentChangedEventArgs(Document doc, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        { m_doc = doc; m_added = added; m_modified = modified; m_deleted = deleted; }
        public Document GetDocument() => m_doc;
        public ICollection<ElementId> GetAddedElementIds() => m_added;
        public ICollection<ElementId> GetModifiedElementIds() => m_modified;
        public ICollection<ElementId> GetDeletedElementIds() => m_deleted;
    }
}
