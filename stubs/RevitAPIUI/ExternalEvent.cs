// Stand-in for the CAD host's UI API (RevitAPIUI.dll): external events. Raise queues the handler; it runs
// with the host's UIApplication as soon as no other API call is running (at once when raised from
// outside one, as from a pane button), like the host's next idle moment.
using System;

namespace Autodesk.Revit.UI
{
    /// <summary>The work an external event does on the host's API thread.</summary>
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>An event an add-in raises from outside an API call (a modeless window) to run its handler.</summary>
    public class ExternalEvent : IDisposable
    {
        private readonly IExternalEventHandler m_handler;
        private bool m_pending;
        private bool m_disposed;

        private ExternalEvent(IExternalEventHandler handler)
        {
            m_handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            return new ExternalEvent(handler);
        }

        /// <summary>Queues the handler; nothing when it is already queued, once disposed or with no host.</summary>
        public void Raise()
        {
            UISession session = UISession.Current;
            if (m_disposed || session == null || m_pending) return;
            m_pending = true;
            session.Log.Add("external event raised: " + m_handler.GetName());
            session.Pending.Enqueue(() =>
            {
                m_pending = false;
                try
                {
                    m_handler.Execute(new UIApplication(session.Application));
                }
                catch (Exception ex)
                {
                    session.Log.Add("external event " + m_handler.GetName() + " threw " + ex.GetType().Name + ": " + ex.Message);
                }
            });
            session.Pump();
        }

        public void Dispose()
        {
            m_disposed = true;
        }
    }
}
