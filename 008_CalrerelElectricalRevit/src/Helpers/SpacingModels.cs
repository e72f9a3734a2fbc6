using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB;

namespace Calrerel.Electrical.Revit.Helpers
{
    /// <summary>
    /// Class to store Conduit Diameter and its corresponding Horizontal & Vertical Spacing readings from the Spacing Matrix
    /// </summary>
    public class SpacingData
    {
            
        /// <summary>
        /// Diameter is the lookup key, and the two spacing values that follow belong to conduits of
        /// this diameter.
        /// </summary>
        public double Diameter { get; set; }
        public double MinimumHorizontalSpacing { get; set; }
        public double MinimumVerticalSpacing { get; set; }     
    }

    /// <summary>
    /// Contains different props used for offsetBanking conduits, storing refConduit so that we can store X and Y distance for refConduit, from each offsetBank Conduit
    /// </summary>
    public class OffsetBankConduitData
    {
        /// <summary>
        /// Both distances start at zero, so an unmeasured conduit reads as having no offset from
        /// the reference conduit.
        /// </summary>
        public OffsetBankConduitData() 
        {
            this.RefConduitHorizontalDistance = 0;
            this.RefConduitVerticalDistance = 0;
        }
        /// <summary>
        /// Represents Conduit Element
        /// </summary>
        public Conduit Conduit { get; set; }

        /// <summary>
        /// Represents Connector
        /// </summary>
        public Connector Connector { get; set; }

        /// <summary>
        /// Represents Endpoint of Conduit
        /// </summary>
        public XYZ EndPoint { get; set; }

        /// <summary>
        /// Represents the DrawDirection of a Conduit to determine X and Y axis
        /// </summary>
        public XYZ DrawDirection { get; set; }

        /// <summary>
        /// Stores LocalRootConduit 
        /// </summary>
        public Conduit RefConduit { get; set; }

        /// <summary>
        /// Stores value for X Offset Distance of Reference Conduit from specific conduit
        /// </summary>
        public double RefConduitHorizontalDistance { get; set; }

        /// <summary>
        /// Stores value for Y Offset Distance of Reference Conduit from specific conduit
        /// </summary>
        public double RefConduitVerticalDistance { get; set; }

    }

    /// <summary>
    /// Represents result for ConduitLocationComparison on Local and Head Conduits of offsetbanking to determine which side is local and which is head from the user drawn clicks.
    /// </summary>
    public class ConduitLocationComparisonResult
    {
        /// <summary>
        /// Stores comparison results for user drawn clicks
        /// </summary>
        public string Direction { get; set; }
        /// <summary>
        /// Stores Horizontal Distance for Reference Conduit
        /// </summary>
        public double HorizontalDistance { get; set; }
        /// <summary>
        /// Stores Vertical Distance for Reference Conduit
        /// </summary>
        public double VerticalDistance { get; set; }
    }
}
