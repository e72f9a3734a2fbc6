/*
 * Holds the results of conduit pull analyses as a bindable model that round-trips through JSON. A
 * ConduitPullProject owns a collection of ConduitPullResults. Each result is built from a
 * SystemGraph: the graph's anchor conduit supplies the From and To ends, and its connectables
 * supply the UniqueIds. Each result also holds ConduitPullResultsRow entries keyed by a
 * connectable's UniqueId. The per-check result strings on a result are folded into one
 * OverallResult verdict, which is left out of the JSON and recomputed whenever it is read.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Calrerel.MepSystems.Model;
using Newtonsoft.Json;

namespace Calrerel.MepSystems.Electrical
{
	#region ConduitPullProject

	public class ConduitPullProject : INotifyPropertyChanged
	{

		public ConduitPullProject( )
		{
			// Stamps each newly constructed project with the current schema version constant.
			JsonSchemaVersionNumber = JsonSchemaVersion21;
		}

		public const string JsonSchemaVersion21 = "2.1";

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged( String propertyName )
		{
			if( PropertyChanged != null )
			{
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}

		/// <summary>
		/// The version number of our JSON schema rules
		/// </summary>
		public string JsonSchemaVersionNumber { get; private set; }

		/// <summary>
		/// Left null until Results is first read, which creates it on demand.
		/// </summary>
		private ObservableCollection<ConduitPullResults> _Results;

		/// <summary>
		/// Accessor to retrieve the project's list of Analysis Results
		/// </summary>
		public ObservableCollection<ConduitPullResults> Results
		{
			get
			{
				// Lazy creation means Results never returns null, so callers can add to it without
				// assigning a collection first.
				if( _Results == null )
				{
					_Results = new ObservableCollection<ConduitPullResults>( );
				}
				return _Results;
			}
			private set
			{
				_Results = value;
				// Raised only by the private setter; adding or removing items is reported through
				// the collection's own change events instead.
				NotifyPropertyChanged( "Results" );
			}
		}

		/// <summary>
		/// Constructs a project from the passed project JSON data string
		/// </summary>
		/// <param name="sJSON">The string of project data formatted as JSON</param>
		/// <returns></returns>
		public static ConduitPullProject CreateFromJsonString( string sJSON )
		{
			// TypeNameHandling.Auto matches the setting GetJSON writes with, so $type names
			// emitted for values whose runtime type differs from the declared type are honoured
			// when reading back.
			var jsonSerializerSettings = new JsonSerializerSettings( )
			{
				TypeNameHandling = TypeNameHandling.Auto
			};
			var temp = JsonConvert.DeserializeObject<ConduitPullProject>( sJSON, jsonSerializerSettings );
			return temp;
		}

		/// <summary>
		/// Serializes the project to JSON from the project results
		/// </summary>
		public string GetJSON( bool useIndentFormatting = false )
		{
			// ReferenceLoopHandling.Ignore skips a property whose value points back to an object
			// already being written, instead of failing with a self-referencing loop error.
			var jsonSerializerSettings = new JsonSerializerSettings( )
			{
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				TypeNameHandling = TypeNameHandling.Auto
			};

			// Indented output is easier to read; None writes the whole project on one line.
			var indentSetting = useIndentFormatting ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;

			var serializedProject = JsonConvert.SerializeObject( this, indentSetting, jsonSerializerSettings );
			return serializedProject;
		}
	}

	#endregion

	#region ConduitPullResults

	public class ConduitPullResults : INotifyPropertyChanged
    {
        /// <summary>
        /// A null graph, or one whose anchor connectable is not an IConduit, leaves From and To
        /// null and UniqueIds as the empty list made here; the wire and numeric fields get the
        /// empty-string and zero defaults set below either way.
        /// </summary>
        public ConduitPullResults(SystemGraph systemGraph)
		{
			UniqueIds = new global::System.Collections.Generic.List<string>();

			WireDatabase = "";
			WireID       = "";
			NumWires     = 0;

			TotalLength             = 0.0;
			TotalBendAngle          = 0.0;
			MaxTension              = 0.0;
			MaxSidewallPressure     = 0.0;

			// Each link in the chain is tested before use, so a partly built graph is skipped
			// rather than dereferenced.
			if (systemGraph != null && systemGraph.SystemNode != null && systemGraph.SystemNode.AnchorConnectable != null && systemGraph.SystemNode.AnchorConnectable is IConduit)
			{
				From = ((systemGraph.SystemNode.AnchorConnectable) as IConduit).From;
				To   = ((systemGraph.SystemNode.AnchorConnectable) as IConduit).To;

                // Replaces the empty list created above with the ids of the connectables the graph
                // reports.
                UniqueIds = systemGraph.GetAllConnectableUniqueIds();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string propertyName)
		{
			if( PropertyChanged != null )
			{
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}

		public string       Settings                   	           { get; set; }
		public global::System.Collections.Generic.List<string>
					        UniqueIds                 	    { get; private set; }
		public string       PullSettings                           { get; set; }
		public string       SystemDescription                      { get; set; }
		public string       RunID                                  { get; set; }
		public string       From                            	   { get; set; }
		public string       To                              	   { get; set; }
		public string       WireData                        	   { get; set; }
		public int          NumWires                        	   { get; set; }

        public WireConfigurationType WireConfiguration             { get; set; }
        public string       WireID                                 { get; set; }
		public string       WireDatabase                           { get; set; }
		public double       AllowableFillPercent                   { get; set; }
		public double       ActualFillPercent                      { get; set; }
		public double       JamRatio                               { get; set; }
		public int          PartCount                              { get; set; }
		public double       TotalLength                            { get; set; }
		public double       TotalBendAngle                         { get; set; }
        public double       TotalReelResistance                    { get; set; }
		public double       AllowableTotalTension                  { get; set; }
		public double       AllowableSidewallPressure              { get; set; }
		public double       AllowableTotalBendAngle                { get; set; }
        public double       AllowablePullLength                    { get; set; }
		public double       MaxTension                             { get; set; }
		public double       MaxSidewallPressure                    { get; set; }
		public string       TotalBendAngleResult                   { get; set; }
		public string       MaxPullLengthResult                    { get; set; }
		public string       TensionResult                   	   { get; set; }
		public string       SidewallPressureResult                 { get; set; }

		/// <summary>
		/// Derived from the check strings on every read, so it is kept out of JSON and never
		/// stored.
		/// </summary>
		[JsonIgnore]
		public string OverallResult
		{
			get
			{
                // Precedence is fixed: any Failure wins, then the Exceeds Fill and Jam Possible
                // states of TensionResult, then Invalid, which ignores MaxPullLengthResult. For
                // example, TensionResult "Jam Possible" with TotalBendAngleResult "Invalid" yields
                // "Jam Possible", and adding MaxPullLengthResult "Failure" turns it into
                // "Failure".
                if (TotalBendAngleResult == "Failure" ||
                    TensionResult == "Failure" ||
					SidewallPressureResult == "Failure" ||
					MaxPullLengthResult == "Failure")
				{
					return "Failure";
				}
				else if (
					TensionResult == "Exceeds Fill")
				{
					return "Exceeds Fill";
				}
				else if(TensionResult == "Jam Possible")
                {
					return "Jam Possible";
                }
				else if (TotalBendAngleResult == "Invalid" ||
					TensionResult == "Invalid" ||
					SidewallPressureResult == "Invalid")
				{
					return "Invalid";
				}
				else
				{
					// Reached whenever no string matches, including when every result string is
					// still null.
					return "Acceptable";
				}
			}
        }

	    /// <summary>
	    /// Created eagerly, unlike the project's Results; the setter swaps the collection without
	    /// raising PropertyChanged.
	    /// </summary>
	    private global::System.Collections.ObjectModel.ObservableCollection<ConduitPullResultsRow> _Rows = new global::System.Collections.ObjectModel.ObservableCollection<ConduitPullResultsRow>();
		public  global::System.Collections.ObjectModel.ObservableCollection<ConduitPullResultsRow> Rows { get { return _Rows; } set { _Rows = value; } }
	}

	#endregion

	#region ConduitPullResultsRow

    public class ConduitPullResultsRow : INotifyPropertyChanged
    {
        /// <summary>
        /// A null connectable leaves UniqueId null; all other properties start at their defaults.
        /// </summary>
        public ConduitPullResultsRow(IConnectable connectable)
        {
            if (connectable != null) UniqueId = connectable.UniqueId;
        }

        public string       UniqueId            { get; set; }
        public int          Index               { get; set; }
        public string       Type                { get; set; }
        public double       Length              { get; set; }
        public double       BendRadius          { get; set; }
        public double       BendAngle           { get; set; }
        public string       BendAngleResult     { get; set; }
		public string       MaxPullLengthResult { get; set; }
		public double       TensionStart        { get; set; }
        public string       TensionStartResult  { get; set; }
        public double       TensionEnd          { get; set; }
        public string       TensionEndResult    { get; set; }
        public double       SidewallPressure    { get; set; }
        public string       SidewallPressureResult { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
	#endregion
}
