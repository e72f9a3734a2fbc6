/*
 * Bundles five connectable factories, one each for cable trays, conduits, ducts and pipes, plus a
 * wire-works conduit factory of its own interface type. All five are set only in the constructor
 * and are read-only to callers afterwards.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace Calrerel.Revit.MepSystems.Model
{
    public class SystemGraphConfiguration
    {
        #region " Constructors "
        /// <summary>
        /// Stores each argument as given, with no null checks, so a null argument leaves the
        /// matching property null.
        /// </summary>
        public SystemGraphConfiguration(IConnectableFactory cableTrayConnectableFactory, IConnectableFactory conduitConnectableFactory, IConnectableFactory ductConnectableFactory, IConnectableFactory pipeConnectableFactory, IWireWorksConnectableFactory wireWorksConduitConnectableFactory)
        {
            CableTrayConnectableFactory = cableTrayConnectableFactory;
            ConduitConnectableFactory = conduitConnectableFactory;
            DuctConnectableFactory = ductConnectableFactory;
            PipeConnectableFactory = pipeConnectableFactory;
            WireWorksConduitConnectableFactory = wireWorksConduitConnectableFactory;
        }
        #endregion

        #region " Properties "
        public IConnectableFactory CableTrayConnectableFactory { get; private set; }

        public IConnectableFactory ConduitConnectableFactory { get; private set; }

        public IConnectableFactory DuctConnectableFactory { get; private set; }

        public IConnectableFactory PipeConnectableFactory { get; private set; }

        /// <summary>
        /// Typed as IWireWorksConnectableFactory rather than IConnectableFactory.
        /// </summary>
        public IWireWorksConnectableFactory WireWorksConduitConnectableFactory { get; private set; }

        #endregion
    }
}
