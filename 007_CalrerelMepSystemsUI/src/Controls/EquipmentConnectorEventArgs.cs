/*
 * Event data that carries one EquipmentConnector in a settable property, which stays null until
 * assigned.
 */
using System;
using Calrerel.MepSystems.Electrical.System;

namespace Calrerel.MepSystems.UI.Controls
{
    public class EquipmentConnectorEventArgs : EventArgs
    {
        public EquipmentConnector EquipmentConnector { get; set; }
    }
}
