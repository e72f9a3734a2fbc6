/*
 * Event data that carries one EquipmentNode in a settable property, which stays null until
 * assigned.
 */
using System;
using Calrerel.MepSystems.Electrical.System;

namespace Calrerel.MepSystems.UI.Controls
{
    public class EquipmentNodeEventArgs : EventArgs
    {
        public EquipmentNode EquipmentNode { get; set; }
    }
}
