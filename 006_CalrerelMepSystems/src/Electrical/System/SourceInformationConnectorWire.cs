/*
 * Carries one conductor's catalog data and count as an IWire for a feeder run. The constructors
 * either give empty defaults (plain wire, zero quantity and zero tension), copy every member of
 * another IWire, or take catalog fields from a WireRecord while taking quantity and reel tension
 * from the caller.
 */
using Calrerel.MepSystems.Model;

namespace Calrerel.MepSystems.Electrical.System
{
    public class SourceInformationConnectorWire : IWire
    {
        public SourceInformationConnectorWire()
        {
            Database = string.Empty;
            Gauge = string.Empty;
            ID = string.Empty;
            Insulation = string.Empty;
            Material = string.Empty;
            Quantity = 0;
            ReelTension = 0.0;
            WireType = WireType.Wire;
        }

        public SourceInformationConnectorWire(IWire wire)
        {
            this.Database = wire.Database;
            this.Gauge = wire.Gauge;
            this.ID = wire.ID;
            this.Insulation = wire.Insulation;
            this.Material = wire.Material;
            this.Quantity = wire.Quantity;
            this.ReelTension = wire.ReelTension;
            this.WireType = wire.WireType;
        }

        /// <summary>
        /// SourceInformationConnector's Excel constructor calls this with the schedule quantity and
        /// a reel tension of 0.0.
        /// </summary>
        public SourceInformationConnectorWire(WireRecord wire, int quantity, double reelTension)
        {
            this.Database = wire.Database;
            this.Gauge = wire.Gauge;
            this.ID = wire.ID;
            this.Insulation = wire.Insulation;
            this.Material = wire.Material;
            this.Quantity = quantity;
            this.ReelTension = reelTension;
            this.WireType = wire.WireType;
        }

        public string Database
        {
            set;
            get;
        }

        public string Gauge
        {
            set;
            get;
        }

        public string ID
        {
            set;
            get;
        }

        public string Insulation
        {
            set;
            get;
        }

        public string Material
        {
            set;
            get;
        }

        /// <summary>
        /// Count of conductors of this kind; the connector's length methods multiply run plus
        /// makeup length by it.
        /// </summary>
        public int Quantity
        {
            set;
            get;
        }

        public double ReelTension
        {
            set;
            get;
        }

        public WireType WireType
        {
            set;
            get;
        }
    }
}
