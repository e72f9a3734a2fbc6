/*
 * Holds a conduit's wire pull selection and moves it between Revit element parameters and a
 * bindable model that a view can edit. The public constructor reads the combined wire parameter
 * from conduit elements, first migrating the legacy per-field parameters into it. It parses each
 * newline-separated entry of the form quantity;database;id;reelTension with an optional ;wireType
 * into a child Wire kept in Wires. Each child offers cascading choice lists: setting Database,
 * Material, Gauge or Insulation rebuilds the lists below it from the global wire databases,
 * guarded by one static flag. ApplyToElements and ElementsToApplyTo write Wires back as queued
 * parameter updates, blank the legacy parameters and rebuild linked source information connectors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using Calrerel.MepSystems.Electrical;
using Calrerel.Electrical.Revit.Settings;
using Autodesk.Revit.DB;
using Calrerel.Revit.Common;
using Calrerel.Electrical.Revit.DocumentManager;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.Electrical.Revit.ParameterDefinitions;
using System.Windows;
using Calrerel.MepSystems.Model;
using Calrerel.MepSystems.Logging;

namespace Calrerel.Electrical.Revit.WirePull
{
    /// <summary>
    /// An instance plays one of two roles. Built by the public constructor, it is a container whose
    /// Wires list holds the whole selection. Built by the private constructor, it is one wire whose
    /// Database, Material, Gauge, Insulation and ID drive the cascading lists, and whose own Wires
    /// stays null.
    /// </summary>
    public class Wire : IWire, INotifyPropertyChanged
    {
	    /// <summary>
	    /// Shared by every instance. The private constructor sets it to the first known database
	    /// name when it is null or empty and at least one database exists; once set, it is left
	    /// unchanged.
	    /// </summary>
	    internal static string DefaultDatabase { get; set; }
	    internal static string DefaultMaterial { get; set; }
	    internal static string DefaultGauge { get; set; }
	    internal static string DefaultInsulation { get; set; }
	    /// <summary>
	    /// The private constructor sets this to "0" whenever it is null or empty, so after the
	    /// first Wire is built it holds "0" unless it was assigned earlier.
	    /// </summary>
	    internal static string DefaultReelTension { get; set; }

        /// <summary>
        /// Names of the legacy per-field parameters. UpgradeWireParameters moves their values into
        /// the combined wire parameter, and the apply methods queue them to be blanked or zeroed on
        /// the elements they write.
        /// </summary>
        private static readonly string WireDatabaseParameterName = "Wire Database (VALRELIO)";
        private static readonly string WireMaterialParameterName = "Wire Material (VALRELIO)";
        private static readonly string WireGaugeParameterName = "Wire Gauge (VALRELIO)";
        private static readonly string WireNameParameterName = "Wire Name (VALRELIO)";
        private static readonly string WireQuantityParameterName = "Wire Quantity (VALRELIO)";
        private static readonly string WireReelTensionParameterName = "Wire Reel Tension (VALRELIO)";
        
	    /// <summary>
	    /// Every constructor path runs this first. It leaves Wires null and fills Databases with
	    /// the names of the global wire databases in their listed order; a name that appears twice
	    /// is added once.
	    /// </summary>
	    private Wire()
		{
	        Wires = null;

            foreach( var database in WireDatabase.GlobalWireDatabases )
            {
                if(!Databases.Contains(database.Name))
                {
                    Databases.Add( database.Name);
                }
            }
            // The shared default is filled only when nothing is set yet. With no databases loaded
            // it stays empty.
            if(string.IsNullOrEmpty(DefaultDatabase) && Databases.Count > 0)
            {
                DefaultDatabase = Databases[0];
            }

            if (string.IsNullOrEmpty(DefaultReelTension))
            {
                DefaultReelTension = "0";
            }
            
	    }

        /// <summary>
        /// Migrates one element from the legacy per-field parameters to the combined wire
        /// parameter. It acts only when four conditions hold: the element has the combined
        /// parameter, that parameter is unset or empty, the legacy name parameter holds non-empty
        /// text, and the element can be checked out through the work-sharing preprocessor.
        /// Otherwise nothing changes. Legacy values are read and then blanked, with strings set to
        /// empty and quantity and reel tension set to zero, and one four-field entry is written to
        /// the combined parameter.
        /// </summary>
        public static void UpgradeWireParameters( Autodesk.Revit.DB.Element element, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor )
        {
            Autodesk.Revit.DB.Parameter wireParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WirePullDefinition.WireParameterName);
            if (wireParameter != null)
            {
                Autodesk.Revit.DB.Parameter wireNameParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireNameParameterName);
                // A non-empty combined value means the element is already migrated, so its legacy
                // data is left as it is.
                if (wireParameter.HasValue == false || string.IsNullOrEmpty(wireParameter.AsString()))
                {
                    // Convert data from the old parameters to the new combined parameter.
                    if ((wireNameParameter != null) && wireNameParameter.HasValue && (string.IsNullOrEmpty(wireNameParameter.AsString()) == false))
                    {
                        // If the checkout fails, the element is skipped without any change. The
                        // conditions above still hold afterwards, so a later call tries the
                        // migration again.
                        if (workSharingFailuresPreprocessor.CheckoutElement(element))
                        {
                            // Retrieve and delete the name from the old parameter.
                            string wireName = wireNameParameter.AsString();
                            // The legacy name becomes the id field of the new entry. Nothing
                            // checks that it matches a record in any database.
                            wireNameParameter.Set(string.Empty);

                            // Each of these stays empty when its legacy parameter is missing or
                            // has no value, which leaves an empty field in the entry.
                            string quantity = "";
                            string database = "";
                            string reelTension = "";

                            // Retrieve and delete the database from the old parameter.
                            Autodesk.Revit.DB.Parameter wireDatabaseParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireDatabaseParameterName);
                            if ((wireDatabaseParameter != null) && wireDatabaseParameter.HasValue)
                            {
                                database = wireDatabaseParameter.AsString();
                                wireDatabaseParameter.Set(string.Empty);
                            }


                            // Delete the material from the old parameter.
                            Autodesk.Revit.DB.Parameter wireMaterialParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireMaterialParameterName);
                            if ((wireMaterialParameter != null) && wireMaterialParameter.HasValue)
                            {
                                // Material and gauge are only blanked, not carried over. Parsing
                                // recovers material, gauge and insulation later from the database
                                // record found by id.
                                wireMaterialParameter.AsString();
                                wireMaterialParameter.Set(string.Empty);
                            }


                            // Delete the gauge from the old parameter.
                            Autodesk.Revit.DB.Parameter wireGaugeParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireGaugeParameterName);
                            if ((wireGaugeParameter != null) && wireGaugeParameter.HasValue)
                            {
                                wireGaugeParameter.AsString();
                                wireGaugeParameter.Set(string.Empty);
                            }


                            // Retrieve and delete the quantity from the old parameter.
                            Autodesk.Revit.DB.Parameter wireQuantityParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireQuantityParameterName);
                            if ((wireQuantityParameter != null) && wireQuantityParameter.HasValue)
                            {
                                // The quantity is held as an integer and written as its decimal
                                // text; for example, 3 becomes "3".
                                quantity = wireQuantityParameter.AsInteger().ToString();
                                wireQuantityParameter.Set(0);
                            }


                            // Retrieve and delete the reel tension from the old parameter.
                            Autodesk.Revit.DB.Parameter wireReelTensionParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireReelTensionParameterName);
                            if ((wireReelTensionParameter != null) && wireReelTensionParameter.HasValue)
                            {
                                // ToString formats with the current culture, and ReelTension later
                                // parses with double.TryParse under the same culture, so the value
                                // reads back on the same machine.
                                reelTension = wireReelTensionParameter.AsDouble().ToString();
                                wireReelTensionParameter.Set(0.0);
                            }

                            // An empty database field falls back to the WireWorks database name,
                            // the same fallback that parsing applies to an empty second field.
                            if (string.IsNullOrEmpty(database))
                            {
                                database = Calrerel.MepSystems.Electrical.WireDatabase.WireWorksDatabaseName;
                            }

                            // Example: quantity 3, database "DB1", name "W12" and tension 150 give
                            // "3;DB1;W12;150". With four fields and no wire type, parsing yields
                            // the enum's default WireType.
                            string wireSelectionString = quantity + ";" + database + ";" + wireName + ";" + reelTension;
                            wireParameter.Set(wireSelectionString);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the container. For each conduit element that carries the combined wire parameter,
        /// it first migrates the legacy values and then parses the parameter. The first element
        /// whose value yields at least one wire supplies the whole Wires list, and the loop stops
        /// there, so later elements are neither read nor migrated. With a null or empty element
        /// list, or no value that parses, Wires is empty but not null.
        /// </summary>
        public Wire(List<Autodesk.Revit.DB.Element> conduitElements, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
            : this()
        {
            Wires = new ObservableCollection<IWire>();
            
            if (conduitElements != null)
            {
                foreach (var element in conduitElements)
                {
                    Autodesk.Revit.DB.Parameter wireParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WirePullDefinition.WireParameterName);
                    if (wireParameter != null)
                    {
                        // First, do the upgrade here because we have a failures preprocessor here.                        
                        UpgradeWireParameters(element, workSharingFailuresPreprocessor);

                        string wireString = wireParameter.HasValue ? wireParameter.AsString() : string.Empty;

                        if (string.IsNullOrEmpty(wireString) == false)
                        {
                            // Each parsed wire is a separate single-wire instance with its own
                            // choice lists, filled through the cascade.
                            List<IWire> wires = Wire.GetWiresFromWireParameterValue(wireString);

                            if (wires.Count > 0)
                            {
                                foreach (var wire in wires)
                                {
                                    Wires.Add(wire);
                                }
                                // Returning here leaves the remaining elements untouched. A
                                // multi-element selection therefore shows the wires of the first
                                // element that has a usable value.
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses a combined wire parameter value into new single-wire instances, one per line. A
        /// line must have exactly four or five ';'-separated fields: quantity, database, id, reel
        /// tension and an optional wire type. Lines with any other count, empty lines included, are
        /// skipped silently, and null or empty input gives an empty list. The string does not store
        /// material, gauge or insulation. They come from the record with that id in the named
        /// database, or stay empty when the database or the record is not found.
        /// </summary>
        public static List<IWire> GetWiresFromWireParameterValue(string wireParameterValue)
        {
            List<IWire> wires = new List<IWire>();

            if (string.IsNullOrEmpty(wireParameterValue) == false)
            {
                var wireStringArray = wireParameterValue.Split(new char[] { '\n' });
                foreach (var wireString in wireStringArray)
                {
                    var wireParts = wireString.Split(new char[] { ';' });
                    // Example: "2;;W12;150" has four fields, so it gets the fallback database and
                    // the default wire type. "2;DB1;W12" has three fields and is dropped.
                    if (wireParts.Length == 4 || wireParts.Length == 5)
                    {
                        string quantity = wireParts[0];
                        string database = wireParts[1];
                        if (string.IsNullOrEmpty(database))
                        {
                            database = WireDatabase.WireWorksDatabaseName;
                        }
                        string id = wireParts[2];
                        string reelTension = wireParts[3];
                        WireType wireType = default(WireType);
                        if (wireParts.Length == 5)
                        {
                            // Enum.TryParse sets the out value to the default on failure, so
                            // unknown or empty wire type text gives the enum's default value.
                            Enum.TryParse<WireType>(wireParts[4], out wireType);
                        }

                        string material = "";
                        string gauge = "";
                        string insulation = "";

                        // Only the first database whose name matches is searched. The loop stops
                        // there whether or not the id is found.
                        foreach (var db in WireDatabase.GlobalWireDatabases)
                        {
                            if (db.Name == database)
                            {
                                // An id missing from that database leaves the three fields empty.
                                // The later setters then empty the dependent selections, while the
                                // stored id is still kept.
                                WireRecord wireRecord = db.GetRecordByID(id);
                                if (wireRecord != null)
                                {
                                    material = wireRecord.Material;
                                    gauge = wireRecord.Gauge;
                                    insulation = wireRecord.Insulation;
                                }
                                break;
                            }
                        }


                        // Database is set first so its cascade fills the lists. Each later setter
                        // reruns the cascade for its level, and the cascade may replace ID when
                        // the id is not among the IDs for the selection at that moment, so the
                        // stored ID is set after the cascades.
                        Wire wire = new Wire() { Database = database };
                        wire.QuantityString = quantity;
                        wire.Material = material;
                        wire.Gauge = gauge;
                        wire.Insulation = insulation;
                        wire.ID = id;
                        // Quantity and reel tension are stored as text. The Quantity and
                        // ReelTension properties parse them on each read and return 0 for text
                        // that does not parse.
                        wire.ReelTensionString = reelTension;
                        wire.WireType = wireType;

                        wires.Add(wire);
                    }
                }
            }

            return wires;
        }

        /// <summary>
        /// A single flag shared by every Wire instance, not one per instance. While any cascade
        /// runs, a setter that calls back into the cascade, on this instance or any other, returns
        /// at once. This stops the Material, Gauge, Insulation and ID assignments made inside a
        /// cascade from starting runs of their own.
        /// </summary>
        static bool RunningUpdateAvailableNames = false;

	    /// <summary>
	    /// Rebuilds the choice lists below the level named by modifiedPropertyName, using the
	    /// records of the global database whose name equals Database. "Database" rebuilds
	    /// Materials, Gauges, Insulations and IDs. "Material" rebuilds from Gauges down, "Gauge"
	    /// from Insulations down, and any other name, such as "Insulation", rebuilds only IDs. Each
	    /// rebuilt list holds the distinct values of records that match every selection above it,
	    /// in record order. A selection missing from its new list is cleared, and an empty
	    /// selection takes the list's first entry.
	    /// </summary>
	    void UpdateAvailableNamesForSelectedDatabaseMaterialGaugeAndInsulation( string modifiedPropertyName )
		{
            if (RunningUpdateAvailableNames == true)
            {
                return;
            }

            RunningUpdateAvailableNames = true;

            // When no database matches, which includes an empty Database, every list and every
            // selection is emptied.
            WireDatabase selectedWireDatabase = null;
            if (string.IsNullOrEmpty(Database) == false)
            {
                foreach (var wireDatabase in WireDatabase.GlobalWireDatabases)
                {
                    if (wireDatabase.Name == Database)
                    {
                        selectedWireDatabase = wireDatabase;
                        break;
                    }
                }
            }

            if(selectedWireDatabase == null)
            {
                Materials.Clear();
                Material = "";
                Gauges.Clear();
                Gauge = "";
                Insulations.Clear();
                Insulation = "";
                IDs.Clear();
                ID = "";
            }
            else
            {
                // Example: records (Cu,12,THHN,A), (Cu,10,THHN,B) and (Al,4,XHHW,C). Setting
                // Database gives Materials [Cu, Al] and Material Cu, then Gauges [12, 10] and
                // Gauge 12, then Insulations [THHN] and Insulation THHN, then IDs [A] and ID A.
                if(modifiedPropertyName == "Database" )
                {
                    Materials.Clear();
                    foreach (var wireRecord in selectedWireDatabase.WireRecords)
                    {
                        if (Materials.Contains(wireRecord.Material) == false)
                        {
                            Materials.Add(wireRecord.Material);
                        }
                    }

                    // A previous material is kept when the new database also offers it. Only a
                    // material the new database lacks falls back to the first entry.
                    if (string.IsNullOrEmpty(Material) == false)
                    {
                        if (Materials.Contains(Material) == false)
                        {
                            Material = "";
                        }
                    }

                    if (string.IsNullOrEmpty(Material))
                    {
                        if (Materials.Count > 0)
                        {
                            Material = Materials[0];
                        }
                    }
                }

                // Gauges are filtered by the Material settled just above, so this step has to
                // follow the material step.
                if((modifiedPropertyName == "Database" ) ||
                   (modifiedPropertyName == "Material" ))
                {
                    Gauges.Clear();
                    foreach (var wireRecord in selectedWireDatabase.WireRecords)
                    {
                        // The Contains check adds each gauge once, even when many records share
                        // it.
                        if (Gauges.Contains(wireRecord.Gauge) == false && wireRecord.Material == Material)
                        {
                            Gauges.Add(wireRecord.Gauge);
                        }
                    }
                    if (string.IsNullOrEmpty(Gauge) == false)
                    {
                        if (Gauges.Contains(Gauge) == false)
                        {
                            Gauge = "";
                        }
                    }
                    if (string.IsNullOrEmpty(Gauge))
                    {
                        if (Gauges.Count > 0)
                        {
                            Gauge = Gauges[0];
                        }
                    }
                }

                // Insulations depend on both Material and Gauge, and the steps above have already
                // settled both.
                if ((modifiedPropertyName == "Database" ) ||
                    (modifiedPropertyName == "Material") ||
                    (modifiedPropertyName == "Gauge"))
                {
                    Insulations.Clear();
                    foreach (var wireRecord in selectedWireDatabase.WireRecords)
                    {
                        if (Insulations.Contains(wireRecord.Insulation) == false && wireRecord.Material == Material && wireRecord.Gauge == Gauge)
                        {
                            Insulations.Add(wireRecord.Insulation);
                        }
                    }
                    if (string.IsNullOrEmpty(Insulation) == false)
                    {
                        if (Insulations.Contains(Insulation) == false)
                        {
                            Insulation = "";
                        }
                    }
                    if (string.IsNullOrEmpty(Insulation))
                    {
                        if (Insulations.Count > 0)
                        {
                            Insulation = Insulations[0];
                        }
                    }
                }

                // IDs are rebuilt on every run, whichever level changed, because each selection
                // above filters them.
                IDs.Clear();
                foreach (var wireRecord in selectedWireDatabase.WireRecords)
                {
                    if (IDs.Contains(wireRecord.ID) == false && wireRecord.Material == Material && wireRecord.Gauge == Gauge && wireRecord.Insulation == Insulation)
                    {
                        IDs.Add(wireRecord.ID);
                    }
                }
                // ID is checked against the new list. When no record matches all three selections,
                // IDs is empty and ID becomes empty as well.
                if (string.IsNullOrEmpty(ID) == false)
                {
                    if (IDs.Contains(ID) == false)
                    {
                        ID = "";
                    }
                }
                if (string.IsNullOrEmpty(ID))
                {
                    if (IDs.Count > 0)
                    {
                        ID = IDs[0];
                    }
                }
            }

            // The flag is cleared only here at the end, so setter calls made after this point
            // start a new cascade.
            RunningUpdateAvailableNames = false;
        }

        /// <summary>
        /// Writes the container's Wires to each conduit element by queuing values on the shared
        /// update manager instead of setting parameters directly. Each wire becomes a five-field
        /// entry, quantity;database;id;reelTension;wireType, and entries are joined by '\n'. With
        /// bPreserveReelTensions, the reel tensions already stored on an element are kept position
        /// by position. A write is queued only when ParameterHelper.CompareParameterValues reports
        /// a difference. Legacy parameters are always queued to be blanked, and each linked source
        /// information connector is rebuilt once.
        /// </summary>
        public void ApplyToElements(Document document, List<Autodesk.Revit.DB.Element> conduitElements, bool bPreserveReelTensions, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
		{
			// A null document, a null element list or an empty list makes the call do nothing.
			if (document != null && (conduitElements != null && conduitElements.Count > 0))
			{
				try
				{
                    // An exception anywhere in this block is caught below, logged and shown to the
                    // user.
                    Project project = DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project;
                    // Tracks the connectors already rebuilt in this call, so a connector shared by
                    // several selected elements is updated and notified only once.
                    List<SourceInformationConnector> modifiedSourceInformationConnectors = new List<SourceInformationConnector>();

                    var updateManager = ElementParameterUpdateManager.Instance;

                    string wireString = "";
                    // Every item is cast to Wire, so Wires must hold only Wire instances. Quantity
                    // writes the parsed integer, so a QuantityString that is not a number is
                    // written as 0. The tension is formatted by DoubleHelper.FormatDouble and the
                    // type by its enum name.
                    foreach (Wire wire in Wires)
                    {
                        if(string.IsNullOrEmpty(wireString) == false)
                        {
                            wireString += "\n";
                        }
                        wireString += wire.Quantity.ToString() + ";" + wire.Database + ";" + wire.ID + ";" + DoubleHelper.FormatDouble(wire.ReelTension) + ";" + wire.WireType.ToString();
                    }

					foreach (var element in conduitElements)
					{
                        Parameter wireParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WirePullDefinition.WireParameterName);
                        if (wireParameter != null)
                        {
                            string currentWireParameterValue = wireParameter.HasValue ? wireParameter.AsString() : string.Empty;
                            // Preservation applies only when the element already has a value. An
                            // empty parameter takes the plain wire string through the branch
                            // below.
                            if (bPreserveReelTensions && string.IsNullOrEmpty(currentWireParameterValue) == false)
                            {
                                string modifiedWireString = wireString;  // The default if we don't find the wires in the existing parameter

                                var wires = GetWiresFromWireParameterValue(currentWireParameterValue);
                                if(wires.Count > 0)
                                {
                                    modifiedWireString = "";
                                    
                                    for(int i = 0; i < Wires.Count; ++i )
                                    {
                                        Wire wire = Wires[i] as Wire;

                                        if (string.IsNullOrEmpty(modifiedWireString) == false)
                                        {
                                            modifiedWireString += "\n";
                                        }
                                        string reelTensionString = DoubleHelper.FormatDouble(wire.ReelTension);
                                        if(i < wires.Count)
                                        {
                                            reelTensionString = DoubleHelper.FormatDouble( wires[i].ReelTension);
                                        }
                                        modifiedWireString += wire.Quantity.ToString() + ";" + wire.Database + ";" + wire.ID + ";" + reelTensionString + ";" + wire.WireType.ToString();
                                    }
                                }

                                // CompareParameterValues decides whether the element really
                                // changes, so an element that already holds this value gets no
                                // queued write.
                                if ( bPreserveReelTensions && Calrerel.Revit.Common.ParameterHelper.CompareParameterValues(wireParameter, modifiedWireString) == false)
                                {
                                    updateManager.AddUpdateData(element, wireParameter, modifiedWireString );
                                }
                            }
                            else if (Calrerel.Revit.Common.ParameterHelper.CompareParameterValues(wireParameter, wireString) == false)
                            {
                                updateManager.AddUpdateData(element, wireParameter, wireString );
                            }
                        }


						// Clear the database parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
						Autodesk.Revit.DB.Parameter wireDatabaseParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireDatabaseParameterName);
						if (wireDatabaseParameter != null )
						{
                            // This is queued even when the parameter is already empty, unlike in
                            // ElementsToApplyTo, so every call adds these writes for each element
                            // that has the legacy parameters.
                            updateManager.AddUpdateData( element, wireDatabaseParameter, string.Empty );
						}

						// Clear the material parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
						Autodesk.Revit.DB.Parameter wireMaterialParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireMaterialParameterName);
						if (wireMaterialParameter != null)
						{
                            updateManager.AddUpdateData( element, wireMaterialParameter, string.Empty);
						}

						// Clear the gauge parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
						Autodesk.Revit.DB.Parameter wireGaugeParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireGaugeParameterName);
						if (wireGaugeParameter != null)
						{
                            updateManager.AddUpdateData( element, wireGaugeParameter, string.Empty);
						}

						// Clear the name parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
						Autodesk.Revit.DB.Parameter wireNameParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireNameParameterName);
						if (wireNameParameter != null)
						{
                            updateManager.AddUpdateData( element, wireNameParameter, string.Empty);
						}

						// Clear the quantity parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
						Autodesk.Revit.DB.Parameter wireQuantityParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireQuantityParameterName);
						if (wireQuantityParameter != null)
						{
                            // Both numeric legacy parameters are queued here with the double 0.0,
                            // whereas ElementsToApplyTo queues the quantity as the text "0".
                            updateManager.AddUpdateData( element, wireQuantityParameter, 0.0);
						}

						// Clear the reel tension parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
						Autodesk.Revit.DB.Parameter wireReelTensionParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireReelTensionParameterName);
						if (wireReelTensionParameter != null)
						{
                            updateManager.AddUpdateData( element, wireReelTensionParameter, 0.0);
						}


                        // A null project skips the connector refresh, but the parameter writes
                        // above are still queued.
                        if (project != null)
                        {
                            // The element's UniqueId is used twice: to find the equipment
                            // connector and to pick which of its source information entries this
                            // element belongs to.
                            EquipmentConnector equipmentConnector = project.FindEquipmentConnectorReferencingUniqueId(element.UniqueId);
                            if (equipmentConnector != null && equipmentConnector.RevitSourceInformation.Count() > 0)
                            {
                                foreach (var sourceInformationBase in equipmentConnector.RevitSourceInformation)
                                {
                                    SourceInformationConnector sic = sourceInformationBase as SourceInformationConnector;
                                    if (sic != null)
                                    {
                                        if (sic.UniqueIds.Contains(element.UniqueId))
                                        {
                                            // A connector already handled for an earlier element
                                            // is skipped. When Wires has zero wires, or three or
                                            // more, its mapped values therefore come from the
                                            // first matching element only.
                                            if (modifiedSourceInformationConnectors.Contains(sic) == false)
                                            { 
                                                UpdateRevitSourceInformationConnector(sic, element);
                                                // Notify that revit source information was changed to update the backend data
                                                equipmentConnector.NotifyPropertiesChanged();
                                                modifiedSourceInformationConnectors.Add(sic);
                                            }
                                        }
                                    }
                                }
                            }
                        }
					}
				}
				catch (System.Exception exception)
				{
					// The exception is logged and shown in a message box and is not rethrown, so
					// the caller sees a normal return. Nothing here removes writes that were
					// queued before the failure.
					LogManager.Logger.Error(exception, "Error in ApplyToElements");
                    MessageBox.Show("There was a problem in the wire selection command.\n\n" + exception.ToString(), "VALRELIO WireWorks");
				}
			}
		}

        /// <summary>
        /// Same flow as ApplyToElements, with these differences. Without preservation the wire
        /// string is queued even when it is unchanged. With preservation it compares by plain
        /// string equality. Legacy parameters are queued only when they hold a value (the integer
        /// quantity and the double reel tension when non-zero), and those two are cleared to zero.
        /// </summary>
        public void ElementsToApplyTo(Document document, List<Autodesk.Revit.DB.Element> conduitElements, bool bPreserveReelTensions, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // A null document, a null element list or an empty list makes the call do nothing.
            if (document != null && (conduitElements != null && conduitElements.Count > 0))
            {
                try
                {
		            var updateManager = ElementParameterUpdateManager.Instance;

                    Project project = DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project;
                    List<SourceInformationConnector> modifiedSourceInformationConnectors = new List<SourceInformationConnector>();

                    string wireString = "";
                    foreach (Wire wire in Wires)
                    {
                        if (string.IsNullOrEmpty(wireString) == false)
                        {
                            wireString += "\n";
                        }
                        wireString += wire.Quantity.ToString() + ";" + wire.Database + ";" + wire.ID + ";" + DoubleHelper.FormatDouble(wire.ReelTension) + ";" + wire.WireType.ToString();
                    }


                    foreach (var element in conduitElements)
                    {
                        Parameter wireParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WirePullDefinition.WireParameterName);
                        if (wireParameter != null)
                        {
                            string currentWireParameterValue = wireParameter.HasValue ? wireParameter.AsString() : string.Empty;

                            // With preservation, the string is rebuilt as in ApplyToElements:
                            // stored tensions replace the new ones position by position, and
                            // stored wires beyond the new count are dropped.
                            if (bPreserveReelTensions && string.IsNullOrEmpty(currentWireParameterValue) == false)
                            {
                                string modifiedWireString = wireString;  // The default if we don't find the wires in the existing parameter

                                var wires = GetWiresFromWireParameterValue(currentWireParameterValue);
                                if (wires.Count > 0)
                                {
                                    modifiedWireString = "";
                                    for (int i = 0; i < Wires.Count; ++i)
                                    {
                                        Wire wire = Wires[i] as Wire;

                                        if (string.IsNullOrEmpty(modifiedWireString) == false)
                                        {
                                            modifiedWireString += "\n";
                                        }
                                        string reelTensionString = DoubleHelper.FormatDouble(wire.ReelTension);
                                        if (i < wires.Count)
                                        {
                                            reelTensionString = DoubleHelper.FormatDouble(wires[i].ReelTension);
                                        }
                                        modifiedWireString += wire.Quantity.ToString() + ";" + wire.Database + ";" + wire.ID + ";" + reelTensionString + ";" + wire.WireType.ToString();
                                    }
                                }

                                // This is an exact string comparison, so a stored value that
                                // differs only in number formatting or field text is rewritten.
                                if ( bPreserveReelTensions && (currentWireParameterValue != modifiedWireString))
                                {
                                    updateManager.AddUpdateData( element, wireParameter, modifiedWireString);
                                }

                            }
                            else
                            {
                                // This branch covers no preservation and an empty parameter under
                                // preservation; both queue the plain wire string.
                                updateManager.AddUpdateData( element, wireParameter, wireString);
                            }
                        }


                        // Clear the database parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
                        Autodesk.Revit.DB.Parameter wireDatabaseParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WireDatabaseParameterName);
                        // IsNullOrEmpty covers both an unset and an empty legacy text value, and
                        // in either case nothing is queued.
                        if (wireDatabaseParameter != null && string.IsNullOrEmpty( wireDatabaseParameter.AsString()) == false)
                        {
                            updateManager.AddUpdateData( element, wireDatabaseParameter, string.Empty);
                        }

                        // Clear the material parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
                        Autodesk.Revit.DB.Parameter wireMaterialParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element,  WireMaterialParameterName);
                        if (wireMaterialParameter != null && string.IsNullOrEmpty(wireMaterialParameter.AsString()) == false)
                        {
                            updateManager.AddUpdateData( element, wireMaterialParameter, string.Empty);
                        }

                        // Clear the gauge parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
                        Autodesk.Revit.DB.Parameter wireGaugeParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element,  WireGaugeParameterName);
                        if (wireGaugeParameter != null && string.IsNullOrEmpty(wireGaugeParameter.AsString()) == false)
                        {
                            updateManager.AddUpdateData( element, wireGaugeParameter, string.Empty);
                        }

                        // Clear the name parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
                        Autodesk.Revit.DB.Parameter wireNameParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element,  WireNameParameterName);
                        if (wireNameParameter != null && string.IsNullOrEmpty(wireNameParameter.AsString()) == false)
                        {
                            updateManager.AddUpdateData( element, wireNameParameter, string.Empty);
                        }

                        // Clear the quantity parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
                        Autodesk.Revit.DB.Parameter wireQuantityParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element,  WireQuantityParameterName);
                        // The quantity is queued as the text "0", while the reel tension below is
                        // queued as the double 0.0.
                        if (wireQuantityParameter != null && wireQuantityParameter.AsInteger() != 0)
                        {
                            updateManager.AddUpdateData( element, wireQuantityParameter, "0");
                        }

                        // Clear the reel tension parameter.  This could be from the old parameter or the new one if we were unable to upgrade.
                        Autodesk.Revit.DB.Parameter wireReelTensionParameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element,  WireReelTensionParameterName);
                        if (wireReelTensionParameter != null && wireReelTensionParameter.AsDouble() != 0)
                        {
                            updateManager.AddUpdateData( element, wireReelTensionParameter, 0.0);
                        }


                        // The connector refresh works as in ApplyToElements, with one rebuild per
                        // connector per call.
                        if (project != null)
                        {
                            EquipmentConnector equipmentConnector = project.FindEquipmentConnectorReferencingUniqueId(element.UniqueId);
                            if (equipmentConnector != null && equipmentConnector.RevitSourceInformation.Count() > 0)
                            {
                                foreach (var sourceInformationBase in equipmentConnector.RevitSourceInformation)
                                {
                                    SourceInformationConnector sourceInformationConnector = sourceInformationBase as SourceInformationConnector;
                                    if (sourceInformationConnector != null)
                                    {
                                        if (sourceInformationConnector.UniqueIds.Contains(element.UniqueId))
                                        {
                                            if (modifiedSourceInformationConnectors.Contains(sourceInformationConnector) == false)
                                            {
                                                UpdateRevitSourceInformationConnector(sourceInformationConnector, element);
                                                // Notify that revit source information was changed to update the backend data
                                                equipmentConnector.NotifyPropertiesChanged();
                                                modifiedSourceInformationConnectors.Add(sourceInformationConnector);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                catch (System.Exception exception)
                {
                    // The log text names ApplyToElements, so entries from both methods look the
                    // same in the log.
                    LogManager.Logger.Error(exception, "Error in ApplyToElements");
                    MessageBox.Show("There was a problem in the wire selection command.\n\n" + exception.ToString(), "VALRELIO WireWorks");
                }
            }
        }

	    /// <summary>
	    /// Rewrites a source information connector's wire summary from this container's Wires.
	    /// Every summary field is reset first, so no value from an earlier selection survives, and
	    /// each wire is copied into sic.Wires. With one or two wires, the first wire fills the
	    /// general wire fields and a second fills the ground fields, leaving phase and neutral
	    /// reset. With no wires or three or more, and a non-null element, values come from element
	    /// parameters named in the default feeder configuration.
	    /// </summary>
	    public void UpdateRevitSourceInformationConnector(SourceInformationConnector sic, Autodesk.Revit.DB.Element element)
	    {
            // Reset each wire type to their default values
            sic.WireDatabaseLabel = "";
            sic.WireQuantity = 0;
            sic.WireSizeLabel = "";
            sic.WireType = "";
            sic.WireInsulation = "";
            sic.PhaseWireQuantity = 0;
            sic.PhaseWireSizeLabel = "";
            sic.PhaseWireType = "";
            sic.PhaseWireInsulation = "";
            sic.NeutralWireQuantity = 0;
            sic.NeutralWireSizeLabel = "";
            sic.NeutralWireType = "";
            sic.NeutralWireInsulation = "";
            sic.GroundQuantity = 0;
            sic.GroundSizeLabel = "";
            sic.GroundType = "";
            sic.GroundInsulation = "";

            // Wires must be non-null and hold only Wire instances, because each item is cast to
            // Wire for the copy.
            sic.Wires.Clear();
            foreach (var wireBase in Wires)
            {
                SourceInformationConnectorWire sourceInformationConnectorWire = new SourceInformationConnectorWire((Wire)wireBase);
                sic.Wires.Add(sourceInformationConnectorWire);
            }

            // Example: wires (3, 12, Cu, THHN) and (1, 10, Cu, THHN) give WireQuantity 3 with size
            // label 12, and GroundQuantity 1 with size label 10.
            if (Wires.Count > 0 && Wires.Count < 3)
            {
                // Only the first wire's database is recorded; the ground wire has no database
                // field to fill.
                sic.WireDatabaseLabel = Wires[0].Database;
                sic.WireQuantity = Wires[0].Quantity;
                sic.WireSizeLabel = Wires[0].Gauge;
                sic.WireType = Wires[0].Material;
                sic.WireInsulation = Wires[0].Insulation;

                if (Wires.Count == 2)
                {
                    sic.GroundQuantity = Wires[1].Quantity;
                    sic.GroundSizeLabel = Wires[1].Gauge;
                    sic.GroundType = Wires[1].Material;
                    sic.GroundInsulation = Wires[1].Insulation;
                }
            }
            else if(element != null)
            {
                // Get the user defined mapping in the feeder configuration.
                Calrerel.MepSystems.FeederSchedule.ExcelImportConfiguration defaultFeederConfig = Calrerel.Electrical.Revit.Settings.Setup.Instance.GetDefaultFeederConfiguration();
                // Without a default configuration or worksheet map, every field stays at its reset
                // value.
                if(defaultFeederConfig != null && defaultFeederConfig.WorksheetMap != null)
                {
                    if (defaultFeederConfig.WorksheetMap.WireQuantityMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.WireQuantityMapping.ParameterName) == false)
                    {
                        string wireQuantityValue;
                        int wireQuantity;
                        // Quantity text must parse as an integer. "3" gives 3, while "3.0" or an
                        // empty value leaves the quantity at 0.
                        if( Calrerel.Revit.Common.ParameterHelper.LookupParameterValue( element, defaultFeederConfig.WorksheetMap.WireQuantityMapping.ParameterName, out wireQuantityValue ) &&
                            int.TryParse( wireQuantityValue, out wireQuantity))
                        {
                            sic.WireQuantity = wireQuantity;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.WireSizeMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.WireSizeMapping.ParameterName) == false)
                    {
                        string wireSize;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.WireSizeMapping.ParameterName, out wireSize))
                        {
                            sic.WireSizeLabel = wireSize;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.WireTypeMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.WireTypeMapping.ParameterName) == false)
                    {
                        string wireType;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.WireTypeMapping.ParameterName, out wireType))
                        {
                            sic.WireType = wireType;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.WireInsulationMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.WireInsulationMapping.ParameterName) == false)
                    {
                        string wireInsulation;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.WireInsulationMapping.ParameterName, out wireInsulation))
                        {
                            sic.WireInsulation = wireInsulation;
                        }
                    }



                    // Phase and neutral fields are filled only here, never from Wires.
                    if (defaultFeederConfig.WorksheetMap.PhaseWireQuantityMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.PhaseWireQuantityMapping.ParameterName) == false)
                    {
                        string wirePhaseQuantityValue;
                        int wirePhaseQuantity;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.PhaseWireQuantityMapping.ParameterName, out wirePhaseQuantityValue) &&
                            int.TryParse(wirePhaseQuantityValue, out wirePhaseQuantity))
                        {
                            sic.PhaseWireQuantity = wirePhaseQuantity;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.PhaseWireSizeMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.PhaseWireSizeMapping.ParameterName) == false)
                    {
                        string wirePhaseSize;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.PhaseWireSizeMapping.ParameterName, out wirePhaseSize))
                        {
                            sic.PhaseWireSizeLabel = wirePhaseSize;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.PhaseWireTypeMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.PhaseWireTypeMapping.ParameterName) == false)
                    {
                        string wirePhaseType;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.PhaseWireTypeMapping.ParameterName, out wirePhaseType))
                        {
                            sic.PhaseWireType = wirePhaseType;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.PhaseWireInsulationMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.PhaseWireInsulationMapping.ParameterName) == false)
                    {
                        string wirePhaseInsulation;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.PhaseWireInsulationMapping.ParameterName, out wirePhaseInsulation))
                        {
                            sic.PhaseWireInsulation = wirePhaseInsulation;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.NeutralWireQuantityMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.NeutralWireQuantityMapping.ParameterName) == false)
                    {
                        string wireNeutralQuantityValue;
                        int wireNeutralQuantity;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.NeutralWireQuantityMapping.ParameterName, out wireNeutralQuantityValue) &&
                            int.TryParse(wireNeutralQuantityValue, out wireNeutralQuantity))
                        {
                            sic.NeutralWireQuantity = wireNeutralQuantity;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.NeutralWireSizeMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.NeutralWireSizeMapping.ParameterName) == false)
                    {
                        string wireNeutralSize;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.NeutralWireSizeMapping.ParameterName, out wireNeutralSize))
                        {
                            sic.NeutralWireSizeLabel = wireNeutralSize;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.NeutralWireTypeMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.NeutralWireTypeMapping.ParameterName) == false)
                    {
                        string wireNeutralType;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.NeutralWireTypeMapping.ParameterName, out wireNeutralType))
                        {
                            sic.NeutralWireType = wireNeutralType;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.NeutralWireInsulationMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.NeutralWireInsulationMapping.ParameterName) == false)
                    {
                        string wireNeutralInsulation;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.NeutralWireInsulationMapping.ParameterName, out wireNeutralInsulation))
                        {
                            sic.NeutralWireInsulation = wireNeutralInsulation;
                        }
                    }


                    // Ground fields read here apply only in the mapping case. With two wires, they
                    // come from the second wire instead.
                    if (defaultFeederConfig.WorksheetMap.GroundQuantityMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.GroundQuantityMapping.ParameterName) == false)
                    {
                        string wireGroundQuantityValue;
                        int wireGroundQuantity;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.GroundQuantityMapping.ParameterName, out wireGroundQuantityValue) &&
                            int.TryParse(wireGroundQuantityValue, out wireGroundQuantity))
                        {
                            sic.GroundQuantity = wireGroundQuantity;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.GroundSizeMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.GroundSizeMapping.ParameterName) == false)
                    {
                        string wireGroundSize;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.GroundSizeMapping.ParameterName, out wireGroundSize))
                        {
                            sic.GroundSizeLabel = wireGroundSize;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.GroundTypeMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.GroundTypeMapping.ParameterName) == false)
                    {
                        string wireGroundType;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.GroundTypeMapping.ParameterName, out wireGroundType))
                        {
                            sic.GroundType = wireGroundType;
                        }
                    }

                    if (defaultFeederConfig.WorksheetMap.GroundInsulationMapping != null && string.IsNullOrEmpty(defaultFeederConfig.WorksheetMap.GroundInsulationMapping.ParameterName) == false)
                    {
                        string wireGroundInsulation;
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, defaultFeederConfig.WorksheetMap.GroundInsulationMapping.ParameterName, out wireGroundInsulation))
                        {
                            sic.GroundInsulation = wireGroundInsulation;
                        }
                    }
                }
            }
	    }


	    // Be sure to call the NotifyPropertyChanged() method whenever the property is updated
	    void NotifyPropertyChanged(string propertyName)
	    {
	    	// With no subscribers nothing is raised. Listeners receive the name exactly as passed,
	    	// so it must match the property name for bindings to refresh.
	    	if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
	    }

	    public event PropertyChangedEventHandler PropertyChanged;


	    /// <summary>
	    /// Null on single wires made by the private constructor; the public constructor assigns a
	    /// new list. The setter is private, so callers change the list's contents, not the list
	    /// itself.
	    /// </summary>
	    public ObservableCollection<IWire> Wires { get; private set; }

	    ObservableCollection<string> _Databases = new ObservableCollection<string>();
	    /// <summary>
	    /// Filled by the private constructor from the global databases at the time the instance is
	    /// built.
	    /// </summary>
	    public ObservableCollection<string> Databases
	    {
	        get { return _Databases; }
	        set
	        {
	            _Databases = value;
	            NotifyPropertyChanged("Databases");
	        }
	    }

	    string _Database = "";
	    /// <summary>
	    /// The event is raised before the cascade runs, so listeners see the new database while the
	    /// lists still belong to the old one. The cascade's own assignments then raise further
	    /// events.
	    /// </summary>
	    public string Database
	    {
	        get { return _Database; }
	        set
	        {
	            // Setting the same value does nothing, so reassigning an unchanged database
	            // neither notifies nor rebuilds the lists.
	            if (_Database != value)
	            {
	                _Database = value;
	                NotifyPropertyChanged("Database");
					UpdateAvailableNamesForSelectedDatabaseMaterialGaugeAndInsulation("Database");
				}
			}
	    }

	    ObservableCollection<string> _Materials = new ObservableCollection<string>();
	    /// <summary>
	    /// The cascade clears and refills this list in place, so bound views follow the
	    /// collection's own change events rather than this setter.
	    /// </summary>
	    public ObservableCollection<string> Materials
	    {
	        get { return _Materials; }
	        set
	        {
	            _Materials = value;
	            NotifyPropertyChanged("Materials");
	        }
	    }

	    string _Material = "";
	    public string Material
	    {
	        get { return _Material; }
	        set
	        {
	            // Setting a different Material starts a cascade that rebuilds Gauges, Insulations
	            // and IDs, unless a cascade is already running.
	            if (_Material != value)
	            {
	                _Material = value;
	                NotifyPropertyChanged("Material");
					UpdateAvailableNamesForSelectedDatabaseMaterialGaugeAndInsulation("Material");
				}
			}
	    }

	    ObservableCollection<string> _Gauges = new ObservableCollection<string>();
	    public ObservableCollection<string> Gauges
	    {
	        get { return _Gauges; }
	        set
	        {
	            _Gauges = value;
	            NotifyPropertyChanged("Gauges");
	        }
	    }

	    string _Gauge = "";
	    public string Gauge
	    {
	        get { return _Gauge; }
	        set
	        {
	            // Setting a different Gauge rebuilds Insulations and IDs.
	            if (_Gauge != value)
	            {
	                _Gauge = value;
	                NotifyPropertyChanged("Gauge");
					UpdateAvailableNamesForSelectedDatabaseMaterialGaugeAndInsulation("Gauge");
				}
			}
	    }

	    ObservableCollection<string> _Insulations = new ObservableCollection<string>();
	    public ObservableCollection<string> Insulations
	    {
	        get { return _Insulations; }
	        set
	        {
	            _Insulations = value;
	            NotifyPropertyChanged("Insulations");
	        }
	    }

	    string _Insulation = "";
	    public string Insulation
	    {
	        get { return _Insulation; }
	        set
	        {
	            // Setting a different Insulation rebuilds only IDs.
	            if (_Insulation != value)
	            {
	                _Insulation = value;
	                NotifyPropertyChanged("Insulation");
					UpdateAvailableNamesForSelectedDatabaseMaterialGaugeAndInsulation("Insulation");
				}
			}
	    }

	    ObservableCollection<string> _IDs = new ObservableCollection<string>();
	    public ObservableCollection<string> IDs
	    {
	        get { return _IDs; }
	        set
	        {
	            _IDs = value;
	            NotifyPropertyChanged("IDs");
	        }
	    }

	    string _ID = "";
	    /// <summary>
	    /// ID starts no cascade and is not checked against IDs, so a parsed id missing from the
	    /// database is kept as stored.
	    /// </summary>
	    public string ID
	    {
	        get { return _ID; }
	        set
	        {
	            if (_ID != value)
	            {
	                _ID = value;
	                NotifyPropertyChanged("ID");
	            }
	        }
	    }

	    /// <summary>
	    /// A new wire starts at "1". The text is not checked when it is set; only Quantity
	    /// interprets it.
	    /// </summary>
	    string _QuantityString = "1";
	    public string QuantityString
	    {
	        get { return _QuantityString; }
	        set
	        {
	            if (_QuantityString != value)
	            {
	                _QuantityString = value;
	                NotifyPropertyChanged("QuantityString");
	            }
	        }
	    }

        /// <summary>
        /// Parsed on every read. Text that is not an integer, such as "two" or "", gives 0, and
        /// that 0 is what the apply methods write.
        /// </summary>
        public int Quantity
        {
            get
            {
                int quantity = 0;
                int.TryParse(QuantityString, out quantity);
                return quantity;
            }
        }

        /// <summary>
        /// Starts at "0" and, like the quantity, is kept as text so it can be edited freely.
        /// </summary>
        string _ReelTensionString = "0";
        public string ReelTensionString
        {
            get { return _ReelTensionString; }
            set
            {
	            if (_ReelTensionString != value)
	            {
                    _ReelTensionString = value;
		            NotifyPropertyChanged("ReelTensionString");
	            }
            }
        }

        /// <summary>
        /// Parsed with the current culture on each read, and unparsable text gives 0.0. For
        /// example, "150.5" gives 150.5 where '.' is the decimal separator.
        /// </summary>
        public double ReelTension
        {
            get
            {
                double reelTension = 0.0;
                double.TryParse(ReelTensionString, out reelTension);
                return reelTension;
            }
        }

        WireType _wireType;
        /// <summary>
        /// Unlike the other selection properties, setting WireType raises no PropertyChanged and
        /// starts no cascade. The apply methods write it as the last field of each entry.
        /// </summary>
        public WireType WireType
        {
            get
            {
                return _wireType;
            }
            set
            {
                if (_wireType != value)
                {
                    _wireType = value;
                }
            }
        }
    }

}
