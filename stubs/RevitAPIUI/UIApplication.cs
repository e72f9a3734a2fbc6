// Stand-in for the CAD host's UI API (RevitAPIUI.dll): the UI application and the controlled application
// handed to OnStartup. Every UIApplication made over the same Application shares one session (active
// document, panes, events, posted commands). Members marked "stand-in" are the host's side.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    /// <summary>The running host's UI.</summary>
    public class UIApplication
    {
        internal readonly UISession m_session;

        public UIApplication(Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            m_session = UISession.For(application);
        }

        public UIDocument ActiveUIDocument => m_session.Active;
        public IntPtr MainWindowHandle => IntPtr.Zero;

        /// <summary>Opens a model file and makes it the active document (DocumentOpened, then ViewActivated).</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            m_session.ActivateNextOpened = true;
            Document doc;
            try
            {
                doc = m_session.Application.OpenDocumentFile(fileName);
            }
            finally
            {
                m_session.ActivateNextOpened = false;
            }
            return m_session.Activate(doc, null);
        }

        /// <summary>The registered pane with this id; throws when none was registered.</summary>
        public DockablePane GetDockablePane(DockablePaneId id)
        {
            DockablePane pane = m_session.Panes.FirstOrDefault(p => p.Id.Equals(id));
            if (pane == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The requested dockable pane has not been created yet.");
            return pane;
        }

        /// <summary>Queues a command; it runs once the current API call has returned.</summary>
        public void PostCommand(RevitCommandId commandId)
        {
            if (commandId == null) throw new ArgumentNullException(nameof(commandId));
            if (!CanPostCommand(commandId)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The command cannot be posted.");
            m_session.Log.Add("posted command " + commandId.Name);
            m_session.Pending.Enqueue(() => RunRegisteredCommand(commandId));
            m_session.Pump();
        }

        private bool CanPostCommand(RevitCommandId commandId)
        {
            return commandId != null && commandId.CommandType != null;
        }

        private void RunRegisteredCommand(RevitCommandId commandId)
        {
            string message = "";
            Result result;
            try
            {
                IExternalCommand command = (IExternalCommand)Activator.CreateInstance(commandId.CommandType, true);
                result = RunExternalCommand(command, ref message, new ElementSet());
            }
            catch (Exception ex)
            {
                m_session.Log.Add("command " + commandId.Name + " threw " + ex.GetType().Name + ": " + ex.Message);
                return;
            }
            m_session.Log.Add("command " + commandId.Name + " returned " + result + (string.IsNullOrEmpty(message) ? "" : ": " + message));
        }

        // ---- the host's side (stand-in) ----

        /// <summary>Stand-in: runs an external command as the host does, then what it raised or posted.</summary>
        public Result RunExternalCommand(IExternalCommand command, ref string message, ElementSet elements)
        {
            string msg = message;
            Result result = m_session.RunApiCall(() => command.Execute(new ExternalCommandData(this), ref msg, elements));
            message = msg;
            return result;
        }

        /// <summary>Stand-in: the host is idle; raises Idling, then runs what was raised or posted.</summary>
        public void RaiseIdling()
        {
            m_session.RunApiCall(() => { m_session.Raise(m_session.Idling, this, new IdlingEventArgs(), "Idling"); return 0; });
        }

        /// <summary>Stand-in: the host is closing.</summary>
        public void RaiseApplicationClosing()
        {
            m_session.RunApiCall(() => { m_session.Raise(m_session.ApplicationClosing, this, new ApplicationClosingEventArgs(), "ApplicationClosing"); return 0; });
        }

        /// <summary>Stand-in: the panes registered so far.</summary>
        public IList<DockablePane> GetRegisteredDockablePanes() => m_session.Panes.ToList();

        /// <summary>Stand-in: what the host did on its own (posted commands run, external events raised), and clears it.</summary>
        public IList<string> TakeHostLog()
        {
            List<string> log = m_session.Log.ToList();
            m_session.Log.Clear();
            return log;
        }

        /// <summary>Stand-in: how many handlers each UI event has.</summary>
        public IDictionary<string, int> GetEventSubscriptions()
        {
            return new Dictionary<string, int>
            {
                { "Idling", m_session.Idling?.GetInvocationList().Length ?? 0 },
                { "ViewActivated", m_session.ViewActivated?.GetInvocationList().Length ?? 0 },
                { "DockableFrameVisibilityChanged", m_session.DockableFrameVisibilityChanged?.GetInvocationList().Length ?? 0 },
                { "ApplicationClosing", m_session.ApplicationClosing?.GetInvocationList().Length ?? 0 },
            };
        }
    }

    /// <summary>The host's UI as handed to an add-in's OnStartup/OnShutdown.</summary>
    public class UIControlledApplication
    {
        internal readonly UISession m_session;

        /// <summary>Stand-in: made by the host for each add-in it starts.</summary>
        public UIControlledApplication(Application application)
        {
            m_session = UISession.For(application);
        }

        public ControlledApplication ControlledApplication => m_session.ControlledApplication;
        public AddInId ActiveAddInId => m_session.Application.ActiveAddInId;

        public event EventHandler<IdlingEventArgs> Idling { add => m_session.Idling += value; remove => m_session.Idling -= value; }
        public event EventHandler<ViewActivatedEventArgs> ViewActivated { add => m_session.ViewActivated += value; remove => m_session.ViewActivated -= value; }
        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged { add => m_session.DockableFrameVisibilityChanged += value; remove => m_session.DockableFrameVisibilityChanged -= value; }
        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing { add => m_session.ApplicationClosing += value; remove => m_session.ApplicationClosing -= value; }

        /// <summary>The ribbon tab with this id, or null.</summary>
        private static Autodesk.Windows.RibbonTab FindTab(string id)
        {
            foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
            {
                if (tab.Id == id) return tab;
            }
            return null;
        }

        /// <summary>Adds a tab to the ribbon; throws when a tab with that name exists.</summary>
        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName)) throw new Autodesk.Revit.Exceptions.ArgumentException("The tab name is empty.");
            if (FindTab(tabName) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("A tab with the name " + tabName + " already exists.");
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName });
        }

        /// <summary>A new panel on a tab made with <see cref="CreateRibbonTab"/>; throws when the tab is missing or already holds that panel.</summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            Autodesk.Windows.RibbonTab tab = FindTab(tabName);
            if (tab == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The tab " + tabName + " does not exist.");
            if (string.IsNullOrEmpty(panelName)) throw new Autodesk.Revit.Exceptions.ArgumentException("The panel name is empty.");
            if (RibbonPanel.Registry.Any(p => p.TabName == tabName && p.Name == panelName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The panel " + panelName + " already exists on " + tabName + ".");
            RibbonPanel panel = new RibbonPanel(tab, panelName);
            RibbonPanel.Registry.Add(panel);
            return panel;
        }

        /// <summary>The panels made on this tab.</summary>
        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (FindTab(tabName) == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The tab " + tabName + " does not exist.");
            return RibbonPanel.Registry.Where(p => p.TabName == tabName).ToList();
        }

        /// <summary>Registers a pane; the provider is asked for its content and initial state now.</summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            if (DockablePane.PaneIsRegistered(id)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A pane with this id is already registered.");
            DockablePaneProviderData data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            m_session.Panes.Add(new DockablePane(m_session, id, title, provider) { ProviderData = data });
        }
    }
}
