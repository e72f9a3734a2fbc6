// Stand-in for the CAD host's UI API (RevitAPIUI.dll): the state the host keeps per running application —
// the open UI documents and the active one, the UI event subscriptions, the registered panes, and the
// queue of raised external events and posted commands that run once the current API call has returned.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    internal sealed class UISession
    {
        private static readonly ConditionalWeakTable<Application, UISession> s_sessions = new ConditionalWeakTable<Application, UISession>();

        /// <summary>The session external events run in: the last one the host made.</summary>
        internal static UISession Current;

        internal static UISession For(Application app)
        {
            return s_sessions.GetValue(app, a => new UISession(a));
        }

        private UISession(Application app)
        {
            Application = app;
            ControlledApplication = new ControlledApplication(app);
            // Subscribed before any add-in: a document opened through OpenAndActivateDocument is the
            // active one by the time the add-ins hear DocumentOpened.
            app.DocumentOpened += OnDocumentOpened;
            app.DocumentClosing += OnDocumentClosing;
            Current = this;
        }

        internal readonly Application Application;
        internal readonly ControlledApplication ControlledApplication;
        internal readonly Dictionary<Document, UIDocument> UIDocuments = new Dictionary<Document, UIDocument>();
        internal UIDocument Active;
        internal View ActiveView;
        internal bool ActivateNextOpened;

        internal readonly List<DockablePane> Panes = new List<DockablePane>();
        internal readonly Queue<Action> Pending = new Queue<Action>();
        internal readonly List<string> Log = new List<string>();
        internal int ApiDepth;

        // The UI events; both UIApplication and UIControlledApplication add to these.
        internal EventHandler<IdlingEventArgs> Idling;
        internal EventHandler<ViewActivatedEventArgs> ViewActivated;
        internal EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged;
        internal EventHandler<ApplicationClosingEventArgs> ApplicationClosing;

        internal UIDocument GetUIDocument(Document doc)
        {
            if (doc == null) return null;
            if (!UIDocuments.TryGetValue(doc, out UIDocument uidoc))
            {
                uidoc = new UIDocument(doc);
                UIDocuments[doc] = uidoc;
            }
            return uidoc;
        }

        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            if (!ActivateNextOpened) return;
            ActivateNextOpened = false;
            Active = GetUIDocument(e.Document);
        }

        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (Active != null && Active.Document == e.Document)
            {
                Active = null;
                ActiveView = null;
            }
            UIDocuments.Remove(e.Document);
        }

        /// <summary>Makes the document active and its view current, raising ViewActivated.</summary>
        internal UIDocument Activate(Document doc, View view)
        {
            UIDocument uidoc = GetUIDocument(doc);
            Active = uidoc;
            if (view == null) view = doc.ActiveView ?? FirstView(doc);
            if (view != null) ChangeView(uidoc, view);
            return uidoc;
        }

        internal static View FirstView(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().FirstOrDefault();
        }

        internal void ChangeView(UIDocument uidoc, View view)
        {
            View previous = ActiveView;
            if (previous != null && previous.Id == view.Id && previous.Document == view.Document)
            {
                uidoc.Document.ActiveView = view;
                return;
            }
            UIApplication sender = new UIApplication(Application);
            uidoc.Document.ActiveView = view;
            ActiveView = view;
            uidoc.OpenView(view);
            Raise(ViewActivated, sender, new ViewActivatedEventArgs(uidoc.Document, previous, view), nameof(ViewActivated));
        }

        /// <summary>
        /// Calls each handler in turn; as in the host, a handler that throws is reported (in the log)
        /// and the others still run.
        /// </summary>
        internal void Raise<T>(EventHandler<T> handlers, object sender, T args, string eventName)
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
                    Log.Add(eventName + " handler " + handler.Method.DeclaringType?.FullName + "." + handler.Method.Name + " threw " + ex.GetType().FullName + ": " + ex.Message);
                }
            }
        }

        /// <summary>Runs an action as an API call; what it raised or posted runs once the outermost call has returned.</summary>
        internal T RunApiCall<T>(Func<T> call)
        {
            ApiDepth++;
            try
            {
                return call();
            }
            finally
            {
                ApiDepth--;
                if (ApiDepth == 0) Pump();
            }
        }

        /// <summary>Runs the raised external events and posted commands, in the order they came.</summary>
        internal void Pump()
        {
            if (ApiDepth > 0) return;
            while (Pending.Count > 0)
            {
                Action next = Pending.Dequeue();
                RunApiCall(() => { next(); return 0; });
            }
        }
    }
}
