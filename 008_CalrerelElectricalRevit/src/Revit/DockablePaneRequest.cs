using System.Threading;

namespace Calrerel.Electrical.Revit.Revit
{
    /// <summary>
    ///   Track the pending request raised by a dockable pane.
    /// </summary>
    public class DockablePaneRequest
    {
        /// <summary>
        /// Holds a DockablePaneRequestId as an int so Interlocked can swap it; zero means no
        /// request is pending.
        /// </summary>
        private int m_request = 0;

        /// <summary>
        ///   Return the current request and clear it.
        /// </summary>
        public DockablePaneRequestId Take()
        {
            // Reading and clearing in one atomic step means a request made from the UI thread is
            // handed out once only.
            return (DockablePaneRequestId)Interlocked.Exchange(
              ref m_request, 0);
        }

        /// <summary>
        ///   Set the given request, discarding any previous one.
        /// </summary>
        public void Make(DockablePaneRequestId request)
        {
            // Only the latest request survives; a second click before the handler runs replaces
            // the first.
            Interlocked.Exchange(ref m_request, (int)request);
        }
    }
}
