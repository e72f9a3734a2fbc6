/*
 * Keeps the add-in's settings for one Revit document and persists them as JSON, where only members
 * marked JsonProperty are written or read. Construction applies the built-in defaults, finds the
 * setup file through the per-user mapping file, loads that file over the defaults, and then reads
 * the document's parameters and elements into the lists offered for selection. Loading also adds a
 * placeholder entry to each configuration list, reads the spacing matrix, and swaps the saved
 * single parameters for the matching instances in the available lists. Save writes the setup file,
 * then the spacing matrix, then the document mapping. The static Instance and SettingsFolder are
 * shared by all setups, and StandardOffsetAngle derives the rise and run of a bend angle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.DocumentManager;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Newtonsoft.Json;

namespace Calrerel.Electrical.Revit.Settings
{
    /// <summary>
    /// The add-in's settings for one document. The values are kept in a setup file (JSON); each
    /// user's SetupDocumentManager file maps a document to the setup file it uses, and documents
    /// without a mapping use the default setup file. The parameter lists offered for selection
    /// are read from the document.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Setup : INotifyPropertyChanged
    {
        /// <summary>
        /// Placeholder name for the entry that Load inserts at index 0 of each configuration list;
        /// the default-configuration getters return it only when no real configuration exists.
        /// </summary>
        public const string NewConfigurationName = "<New Configuration>";
        private const string DefaultSetupFileName = "Default.setup";
        private const string DefaultSpacingFileName = "Default.spacing";

        /// <summary>
        /// Paths are built from this folder only when they are computed, so changing SettingsFolder
        /// after construction does not move paths already stored (the setup filename,
        /// SpacingMatrixFileName and WireDatabasePath).
        /// </summary>
        private static string _SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Calrerel.Electrical.Revit");

        /// <summary>
        /// May be null; the document-dependent steps then return early, and the default setup file
        /// is used.
        /// </summary>
        private readonly Document _document;
        /// <summary>
        /// The constructor assigns this field directly, so the first filename raises no
        /// PropertyChanged.
        /// </summary>
        private string _DataSetupFilename;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The Setup of the current document; null until a document is switched to.
        /// </summary>
        public static Setup Instance { get; set; }

        /// <summary>
        /// The folder holding the default setup, the default spacing matrix, the wire databases
        /// and the users' document mappings.
        /// </summary>
        public static string SettingsFolder
        {
            get { return _SettingsFolder; }
            set { _SettingsFolder = value; }
        }

        /// <summary>
        /// The setup of the given document: its mapped setup file, else the default one, read over
        /// the default values, with the parameter lists read from the document.
        /// </summary>
        public Setup(Document document)
        {
            _document = document;
            // Defaults must be set before Load: PopulateObject overwrites only the keys that exist
            // in the file, so any setting absent from an older or partial file keeps its default
            // value here.
            SetDefaults();
            // The mapping is read before Load so that Load reads the file the user last saved for
            // this document.
            _DataSetupFilename = GetSetupFilenameForDocument(document);
            // isGlobalLoad is true, so a missing setup file is created from the defaults instead
            // of only being logged.
            Load(isGlobalLoad: true);
            // Reading the document runs after Load. The ResolveSelectedParameters call inside Load
            // ran against still-empty available lists, and ReadDocumentParameters runs it again
            // once the lists are filled.
            ReadDocumentParameters();
        }

        #region Setup file

        public string DataSetupFilename
        {
            get { return _DataSetupFilename; }
            set
            {
                // Only the name changes; Load must be called afterwards for the values in the new
                // file to be read.
                _DataSetupFilename = value;
                NotifyPropertyChanged(nameof(DataSetupFilename));
            }
        }

        /// <summary>
        /// Reads the values in the setup file over the present ones, then the spacing matrix the
        /// setup names. A missing file on the global load (the one made for the document) is
        /// written with the present values; a missing file chosen by the user is only logged.
        /// </summary>
        public void Load(bool isGlobalLoad)
        {
            try
            {
                if (File.Exists(DataSetupFilename))
                {
                    // Replace makes each collection in the file replace the default collection
                    // instead of being added to it. With the default handling, the five default
                    // offset angles plus the five saved ones would give ten entries.
                    var settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
                    // Only JsonProperty members are filled, so SpacingSettings and the available
                    // lists are never read from the setup file.
                    JsonConvert.PopulateObject(File.ReadAllText(DataSetupFilename), this, settings);
                }
                else if (isGlobalLoad)
                {
                    // The new file holds the present values, which are the defaults when this runs
                    // from the constructor.
                    WriteSetupFile();
                }
                else
                {
                    // The present values stay as they are, but the steps after the try block still
                    // run.
                    LogManager.Logger.Warn("Setup file not found: " + DataSetupFilename);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not thrown, so a broken file leaves the values as they
                // stand and loading continues.
                LogManager.Logger.Error(ex, "Unable to read the setup file " + DataSetupFilename);
            }

            // The file may set a list to null or leave out the placeholder. A saved file already
            // contains the placeholder, and the name check keeps it from being added twice.
            EnsureNewConfigurationEntries();
            // Must run after the setup is read, because the file may name a different
            // SpacingMatrixFileName.
            LoadSpacingSettings();
            // Remaps the single parameters the file just set to instances in the available lists.
            ResolveSelectedParameters();
        }

        /// <summary>
        /// Writes the setup file and the spacing matrix, and maps the document to this setup file.
        /// </summary>
        public void Save()
        {
            // Errors are logged inside WriteSetupFile, so Save still writes the spacing matrix and
            // the mapping even when this write fails.
            WriteSetupFile();

            // Skipped when no matrix is loaded or no file is named, so an empty name never reaches
            // the helper.
            if (SpacingSettings != null && !string.IsNullOrEmpty(SpacingMatrixFileName))
            {
                try
                {
                    ConduitSpacingHelper.SaveSpacingSettingsVM(SpacingMatrixFileName, SpacingSettings);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, "Unable to write the spacing matrix file " + SpacingMatrixFileName);
                }
            }

            // Runs last, so the mapping points at a setup file that has just been written.
            WriteSetupDocumentManager();
        }

        private void WriteSetupFile()
        {
            try
            {
                // GetFullPath gives a bare relative name a real directory; GetDirectoryName of a
                // bare name is empty, and CreateDirectory rejects an empty path.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DataSetupFilename)));
                // SerializeObject writes only the JsonProperty members, which matches what Load
                // reads back.
                File.WriteAllText(DataSetupFilename, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to write the setup file " + DataSetupFilename);
            }
        }

        /// <summary>
        /// Records in the user's mapping file that the document uses this setup file.
        /// </summary>
        public void WriteSetupDocumentManager()
        {
            // A setup without a document has no key to map, so no mapping file is touched.
            if (_document == null)
            {
                return;
            }

            try
            {
                // Read-modify-write of the user's whole mapping file; mappings for other documents
                // are copied through unchanged.
                var manager = ReadSetupDocumentManager();
                var documentKey = DocumentDataManager.GetDocumentKey(_document);
                // Any earlier entries for this document key are dropped, so the new entry becomes
                // its only entry. A missing array counts as empty.
                var mappings = (manager.SetupUpFileMappings ?? new SetupFileMapping[0]).Where(x => x.FileName != documentKey).ToList();
                mappings.Add(new SetupFileMapping
                {
                    FileName = documentKey,
                    SetupFileLocation = DataSetupFilename,
                    TimeStamp = DateTime.Now
                });
                manager.SetupUpFileMappings = mappings.ToArray();

                Directory.CreateDirectory(SettingsFolder);
                // The whole file is rewritten with every kept mapping plus the new one.
                File.WriteAllText(GetSetupDocumentManagerFilename(), JsonConvert.SerializeObject(manager, Formatting.Indented));
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Unable to write the setup document mapping.");
            }
        }

        private static SetupDocumentManager ReadSetupDocumentManager()
        {
            var filename = GetSetupDocumentManagerFilename();
            SetupDocumentManager manager = null;
            if (File.Exists(filename))
            {
                try
                {
                    // A failed parse is logged and leaves manager null, so the caller gets an
                    // empty manager. The next write then saves only that empty manager plus the
                    // new entry.
                    manager = JsonConvert.DeserializeObject<SetupDocumentManager>(File.ReadAllText(filename));
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, "Unable to read the setup document mapping " + filename);
                }
            }

            // Also covers a missing file and a file whose JSON is null.
            return manager ?? new SetupDocumentManager(Environment.UserName);
        }

        private static string GetSetupDocumentManagerFilename()
        {
            // One mapping file per Windows user name, so users who share SettingsFolder keep
            // separate document mappings.
            return Path.Combine(SettingsFolder, "SetupDocumentManager." + Environment.UserName + ".json");
        }

        /// <summary>
        /// The setup file the user last saved for the document, else the default setup file.
        /// </summary>
        private static string GetSetupFilenameForDocument(Document document)
        {
            if (document != null)
            {
                var documentKey = DocumentDataManager.GetDocumentKey(document);
                // Entries with an empty location are skipped. When one key has several entries,
                // the one with the latest TimeStamp wins.
                var mapping = (ReadSetupDocumentManager().SetupUpFileMappings ?? new SetupFileMapping[0])
                    .Where(x => x.FileName == documentKey && !string.IsNullOrEmpty(x.SetupFileLocation))
                    .OrderByDescending(x => x.TimeStamp)
                    .FirstOrDefault();
                if (mapping != null)
                {
                    return mapping.SetupFileLocation;
                }
            }

            // Documents with no usable mapping, and a null document, share this default file.
            return Path.Combine(SettingsFolder, DefaultSetupFileName);
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Parameters of the document's conduits, fittings and runs, offered for the cleanup list.
        /// </summary>
        public ObservableCollection<SetupParameter> AvailableParameters { get; private set; } = new ObservableCollection<SetupParameter>();

        /// <summary>
        /// Parameters of the equipment and the conduits, offered for the schematic lists.
        /// </summary>
        public ObservableCollection<SetupParameter> AvailableParametersSchematic { get; private set; } = new ObservableCollection<SetupParameter>();

        public List<string> CircuitParameters { get; private set; } = new List<string>();
        public List<string> PanelParameters { get; private set; } = new List<string>();

        public ObservableCollection<SetupParameter> PanelInserts { get; private set; } = new ObservableCollection<SetupParameter>();
        public ObservableCollection<SetupParameter> PanelSchedules { get; private set; } = new ObservableCollection<SetupParameter>();
        public ObservableCollection<SetupParameter> SwitchboardSchedules { get; private set; } = new ObservableCollection<SetupParameter>();

        [JsonProperty]
        public ObservableCollection<SetupParameter> SelectedParameters { get; set; }
        [JsonProperty]
        public ObservableCollection<SetupParameter> SelectedParametersPanel { get; set; }
        [JsonProperty]
        public ObservableCollection<SetupParameter> SelectedParametersFrom { get; set; }
        [JsonProperty]
        public ObservableCollection<SetupParameter> SelectedParametersTo { get; set; }
        [JsonProperty]
        public ObservableCollection<SetupParameter> SelectedParametersRunId { get; set; }

        /// <summary>
        /// Every parameter the cleanup keeps the same along a run: the cleanup list, then the
        /// from, to and run id parameters, each once.
        /// </summary>
        public List<SetupParameter> AllCleanUpParameters
        {
            get
            {
                // A new list is built on each get, so changing the result does not change the
                // selected collections.
                var all = new List<SetupParameter>();
                // SelectedParametersPanel is not part of the cleanup set. Duplicates are judged by
                // ID and the first occurrence is kept; for example, a parameter in both
                // SelectedParameters and SelectedParametersRunId appears once, at its
                // SelectedParameters position.
                foreach (var collection in new[] { SelectedParameters, SelectedParametersFrom, SelectedParametersTo, SelectedParametersRunId })
                {
                    if (collection == null)
                    {
                        continue;
                    }

                    foreach (var parameter in collection)
                    {
                        if (!SetupParameterCollectionContains(all, parameter))
                        {
                            all.Add(parameter);
                        }
                    }
                }

                return all;
            }
        }

        [JsonProperty]
        public SetupParameter JunctionNameParameter { get; set; }
        [JsonProperty]
        public SetupParameter OffsetIdParameter { get; set; }
        [JsonProperty]
        public SetupParameter OffsetRiseParameter { get; set; }
        [JsonProperty]
        public SetupParameter OffsetRunParameter { get; set; }
        [JsonProperty]
        public SetupParameter OffsetLengthParameter { get; set; }
        [JsonProperty]
        public SetupParameter OffsetRotationalAngleParameter { get; set; }
        [JsonProperty]
        public SetupParameter OffsetBendSummaryParameter { get; set; }

        /// <summary>
        /// True when a parameter with the same ID is in the collection.
        /// </summary>
        public static bool SetupParameterCollectionContains(IEnumerable<SetupParameter> collection, SetupParameter parameter)
        {
            // A null parameter gives false; the collection itself must not be null.
            return parameter != null && collection.Any(x => x.ID == parameter.ID);
        }

        /// <summary>
        /// Matches by Name instead of ID, so two entries with the same name but different IDs match
        /// here but not in SetupParameterCollectionContains.
        /// </summary>
        public static bool SetupParameterCollectionContainsNameMatching(IEnumerable<SetupParameter> collection, SetupParameter parameter)
        {
            return parameter != null && collection.Any(x => x.Name == parameter.Name);
        }

        public static void SetupParameterCollectionRemoveNameMatching(ObservableCollection<SetupParameter> collection, SetupParameter parameter)
        {
            // The matches are copied with ToList before removing, because removing from an
            // ObservableCollection while enumerating it throws. Every entry with the name is
            // removed; parameter must not be null.
            foreach (var match in collection.Where(x => x.Name == parameter.Name).ToList())
            {
                collection.Remove(match);
            }
        }

        /// <summary>
        /// Reads the parameter lists and panel schedules offered by the document.
        /// </summary>
        private void ReadDocumentParameters()
        {
            if (_document == null)
            {
                return;
            }

            try
            {
                // Flex pipe curves are read together with the conduit categories.
                var conduitCategories = new[] { BuiltInCategory.OST_Conduit, BuiltInCategory.OST_ConduitFitting, BuiltInCategory.OST_ConduitRun, BuiltInCategory.OST_FlexPipeCurves };
                // Each list is replaced by a new instance rather than refilled, so code holding
                // the old collection keeps the old contents.
                AvailableParameters = new ObservableCollection<SetupParameter>(ReadParametersOfCategories(conduitCategories));
                AvailableParametersSchematic = new ObservableCollection<SetupParameter>(
                    ReadParametersOfCategories(conduitCategories.Concat(GetActiveEquipmentCategories(out _)).Concat(new[] { BuiltInCategory.OST_ElectricalFixtures })));
                // Only the names are kept for circuits and panels.
                CircuitParameters = ReadParametersOfCategories(new[] { BuiltInCategory.OST_ElectricalCircuit }).Select(x => x.Name).ToList();
                PanelParameters = ReadParametersOfCategories(new[] { BuiltInCategory.OST_ElectricalEquipment }).Select(x => x.Name).ToList();

                // Each element becomes an entry of its element name and its element id as text,
                // not a document parameter.
                PanelInserts = new ObservableCollection<SetupParameter>(ReadElementsOfCategory(BuiltInCategory.OST_ElectricalEquipment));
                PanelSchedules = new ObservableCollection<SetupParameter>(ReadElementsOfCategory(BuiltInCategory.OST_PanelScheduleGraphics));
                SwitchboardSchedules = new ObservableCollection<SetupParameter>(ReadElementsOfCategory(BuiltInCategory.OST_SwitchboardScheduleGraphics));
            }
            catch (Exception ex)
            {
                // Lists already assigned before the failure keep their new contents; the rest keep
                // their previous values.
                LogManager.Logger.Error(ex, "Unable to read the document's parameters.");
            }

            // Runs even when reading failed, against whatever the available lists now hold.
            ResolveSelectedParameters();
        }

        /// <summary>
        /// The parameters found on the elements of the categories, each name once, by name.
        /// </summary>
        private List<SetupParameter> ReadParametersOfCategories(IEnumerable<BuiltInCategory> categories)
        {
            var parameters = new List<SetupParameter>();
            foreach (var category in categories)
            {
                // Only placed instances are scanned, not types, so type parameters are left out,
                // and a category with no placed elements adds nothing.
                foreach (Element element in new FilteredElementCollector(_document).OfCategory(category).WhereElementIsNotElementType())
                {
                    foreach (Parameter parameter in element.Parameters)
                    {
                        // Parameters without a definition are skipped. When several elements share
                        // a parameter name, the first one found supplies the entry.
                        if (parameter.Definition != null && !parameters.Any(x => x.Name == parameter.Definition.Name))
                        {
                            parameters.Add(new SetupParameter(parameter));
                        }
                    }
                }
            }

            // Sorted by name for display; the order in which elements were scanned is not kept.
            return parameters.OrderBy(x => x.Name).ToList();
        }

        private List<SetupParameter> ReadElementsOfCategory(BuiltInCategory category)
        {
            return new FilteredElementCollector(_document).OfCategory(category).WhereElementIsNotElementType()
                .Select(x => new SetupParameter(x.Name, x.Id.IntegerValue.ToString()))
                .OrderBy(x => x.Name)
                .ToList();
        }

        /// <summary>
        /// The single parameters read from the file are replaced by the matching entries of the
        /// available list, so the dialog's lists show them selected.
        /// </summary>
        private void ResolveSelectedParameters()
        {
            // Each property is looked up by ID. A parameter the document no longer offers keeps
            // the object read from the file, and a null stays null.
            JunctionNameParameter = FindAvailableParameter(JunctionNameParameter);
            OffsetIdParameter = FindAvailableParameter(OffsetIdParameter);
            OffsetRiseParameter = FindAvailableParameter(OffsetRiseParameter);
            OffsetRunParameter = FindAvailableParameter(OffsetRunParameter);
            OffsetLengthParameter = FindAvailableParameter(OffsetLengthParameter);
            OffsetRotationalAngleParameter = FindAvailableParameter(OffsetRotationalAngleParameter);
            OffsetBendSummaryParameter = FindAvailableParameter(OffsetBendSummaryParameter);
        }

        private SetupParameter FindAvailableParameter(SetupParameter parameter)
        {
            if (parameter == null)
            {
                return null;
            }

            // AvailableParameters is searched before the schematic list, so an ID present in both
            // resolves to the cleanup list's instance.
            return AvailableParameters.FirstOrDefault(x => x.ID == parameter.ID)
                ?? AvailableParametersSchematic.FirstOrDefault(x => x.ID == parameter.ID)
                ?? parameter;
        }

        #endregion

        #region Configurations

        [JsonProperty]
        public ObservableCollection<ExcelImportConfiguration> FeederConfigurations { get; set; }

        [JsonProperty]
        public ObservableCollection<Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration> PanelConfigurations { get; set; }

        /// <summary>
        /// The default feeder configuration, else the first real one, else the entry for a new
        /// configuration.
        /// </summary>
        public ExcelImportConfiguration GetDefaultFeederConfiguration()
        {
            // The placeholder is never marked default, so it comes last. Example: with [<New
            // Configuration>, A, B marked default] the result is B; with nothing marked default it
            // is A; with only the placeholder it is the placeholder. The list must not be null.
            return FeederConfigurations.FirstOrDefault(x => x.IsDefault)
                ?? FeederConfigurations.FirstOrDefault(x => x.Name != NewConfigurationName)
                ?? FeederConfigurations.FirstOrDefault();
        }

        /// <summary>
        /// Makes the configuration the only default one; null leaves the defaults as they are.
        /// </summary>
        public void SetDefaultFeederConfiguration(ExcelImportConfiguration configuration)
        {
            if (configuration == null)
            {
                return;
            }

            foreach (var c in FeederConfigurations)
            {
                // Compared by reference, so a configuration that is not in the list clears the
                // default flag on every entry.
                c.IsDefault = c == configuration;
            }
        }

        public Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration GetDefaultPanelScheduleConfiguration()
        {
            // Same fallback order as the feeder configurations: marked default, then first real
            // one, then the placeholder.
            return PanelConfigurations.FirstOrDefault(x => x.IsDefault)
                ?? PanelConfigurations.FirstOrDefault(x => x.Name != NewConfigurationName)
                ?? PanelConfigurations.FirstOrDefault();
        }

        /// <summary>
        /// Each list offers an entry to create a new configuration from.
        /// </summary>
        private void EnsureNewConfigurationEntries()
        {
            if (FeederConfigurations == null)
            {
                FeederConfigurations = new ObservableCollection<ExcelImportConfiguration>();
            }

            if (!FeederConfigurations.Any(x => x.Name == NewConfigurationName))
            {
                // Inserted at index 0 so the new-configuration entry is listed first.
                FeederConfigurations.Insert(0, new ExcelImportConfiguration { Name = NewConfigurationName });
            }

            if (PanelConfigurations == null)
            {
                PanelConfigurations = new ObservableCollection<Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration>();
            }

            if (!PanelConfigurations.Any(x => x.Name == NewConfigurationName))
            {
                PanelConfigurations.Insert(0, new Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration { Name = NewConfigurationName });
            }
        }

        #endregion

        #region Conduit cleanup and routing

        [JsonProperty]
        public bool CategoryFlexPipe { get; set; }
        [JsonProperty]
        public bool FixRunAfterChangeType { get; set; }
        [JsonProperty]
        public bool AutomaticChangeConduitDisplayToFittings { get; set; }
        [JsonProperty]
        public bool ConduitCleanupByView { get; set; }
        [JsonProperty]
        public bool ConduitCleanupByProject { get; set; }
        [JsonProperty]
        public bool WarnAboutRunIDChange { get; set; }
        [JsonProperty]
        public bool WorksetSynchronization { get; set; }
        [JsonProperty]
        public bool ApplyMasterConduit { get; set; }
        [JsonProperty]
        public bool WriteToOffsetTails { get; set; }

        /// <summary>
        /// The angle (degrees, as text) the offset commands start with.
        /// </summary>
        [JsonProperty]
        public string DefaultOffsetAngle { get; set; }

        /// <summary>
        /// "Decimal Feet", "Decimal Inches" or "Feet-Inches Fraction".
        /// </summary>
        [JsonProperty]
        public string OffsetValueFormatting { get; set; }

        [JsonProperty]
        public ObservableCollection<StandardOffsetAngle> StandardOffsetAndKickAngles { get; set; }

        #endregion

        #region Conduit spacing

        [JsonProperty]
        public string SpacingMatrixFileName { get; set; }

        public string DefaultSpacingMatrixFileName
        {
            get { return Path.Combine(SettingsFolder, DefaultSpacingFileName); }
        }

        /// <summary>
        /// The spacing matrix per conduit type, read from SpacingMatrixFileName.
        /// </summary>
        public Dictionary<string, Settings.SpacingMatrixVM> SpacingSettings { get; set; }

        [JsonProperty]
        public bool ApplyConuitTypeSpacingToAllTypes { get; set; }
        [JsonProperty]
        public string DefaultSpacingConuitType { get; set; }

        /// <summary>
        /// "Top", "Bottom" or "Auto": which side of a tier the vertical spacing is measured from.
        /// </summary>
        [JsonProperty]
        public string VerticalAlignment { get; set; }

        [JsonProperty]
        public bool ShowParallelConduitOverrideWindow { get; set; }
        [JsonProperty]
        public bool ShowWarningOnProblemFittings { get; set; }

        private void LoadSpacingSettings()
        {
            // A null name is turned into an empty string, which File.Exists rejects, so the
            // default matrix file is used instead.
            var fileName = File.Exists(SpacingMatrixFileName ?? "") ? SpacingMatrixFileName : DefaultSpacingMatrixFileName;
            // Reset first, so a missing or unreadable file leaves an empty dictionary instead of
            // the previous matrix.
            SpacingSettings = new Dictionary<string, Settings.SpacingMatrixVM>();
            if (File.Exists(fileName))
            {
                try
                {
                    SpacingSettings = ConduitSpacingHelper.LoadSpacingSettingsVM(fileName);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, "Unable to read the spacing matrix file " + fileName);
                }
            }
        }

        #endregion

        #region Schematic

        [JsonProperty]
        public string ConduitExtendToPanelTolerance { get; set; }
        [JsonProperty]
        public string ConduitRadiusToPanelTolerance { get; set; }
        [JsonProperty]
        public string ConduitExtendToRoomTolerance { get; set; }
        [JsonProperty]
        public string ConduitRadiusToRoomTolerance { get; set; }

        [JsonProperty]
        public bool AnalyzeLinkedModelsForSchematic { get; set; }
        [JsonProperty]
        public bool AutomaticSchematicNodeDetection { get; set; }
        [JsonProperty]
        public bool IncludeRevitOnlyConduitRuns { get; set; }
        [JsonProperty]
        public bool Persistent3DView { get; set; }

        /// <summary>
        /// Wire makeup length (feet) added at each end of a feeder.
        /// </summary>
        [JsonProperty]
        public double WireMakeupLengthValue { get; set; }

        /// <summary>
        /// The categories whose elements are schematic equipment.
        /// </summary>
        [JsonProperty]
        public List<BuiltInCategory> ActiveEquipmentCategories { get; set; }

        public ICollection<BuiltInCategory> GetActiveEquipmentCategories(out bool useElectricalEquipmentCategory)
        {
            // Reports through the out flag whether electrical equipment is among the active
            // categories; ActiveEquipmentCategories must not be null.
            useElectricalEquipmentCategory = ActiveEquipmentCategories.Contains(BuiltInCategory.OST_ElectricalEquipment);
            // Returns a copy, so callers can change the result without changing the setting.
            return new List<BuiltInCategory>(ActiveEquipmentCategories);
        }

        public bool IsActiveEquipmentCategory(int categoryId)
        {
            // A built-in category's enum value equals its category id, so the category's integer
            // id can be compared directly with the enum values.
            return ActiveEquipmentCategories.Any(x => (int)x == categoryId);
        }

        #endregion

        #region Pull calculator

        /// <summary>
        /// The folder searched for wire database workbooks.
        /// </summary>
        [JsonProperty]
        public string WireDatabasePath { get; set; }

        [JsonProperty]
        public bool AutomaticWirePullCalculations { get; set; }

        /// <summary>
        /// Percent (1 to 100) of the wires' strength that may be used.
        /// </summary>
        [JsonProperty]
        public string SafetyFactor { get; set; }
        [JsonProperty]
        public string AllowableFill { get; set; }
        [JsonProperty]
        public string JamRatioLow { get; set; }
        [JsonProperty]
        public string JamRatioHigh { get; set; }
        [JsonProperty]
        public string CoefficientOfFriction { get; set; }
        [JsonProperty]
        public string ReelResistanceMultiplier { get; set; }

        /// <summary>
        /// Degrees of bend allowed between pull points.
        /// </summary>
        [JsonProperty]
        public string MaximumTotalBendAngle { get; set; }

        /// <summary>
        /// Feet of conduit allowed between pull points.
        /// </summary>
        [JsonProperty]
        public double MaximumPullLengthValue { get; set; }

        public double CoefficientOfFrictionValue
        {
            // Text that does not parse falls back to the default; for example "abc" gives 0.35 and
            // "0.4" gives 0.4.
            get { return ParseOrDefault(CoefficientOfFriction, DefaultCoefficientOfFriction); }
        }

        public double MaximumTotalBendAngleValue
        {
            get { return ParseOrDefault(MaximumTotalBendAngle, DefaultMaximumTotalBendAngle); }
        }

        private const double DefaultCoefficientOfFriction = 0.35;
        private const double DefaultMaximumTotalBendAngle = 360;

        /// <summary>
        /// The number in the text, else the default value.
        /// </summary>
        private static double ParseOrDefault(string text, double defaultValue)
        {
            // Parses with the current culture, the same culture SetDefaults uses when it turns the
            // defaults into text.
            return double.TryParse(text, out double value) ? value : defaultValue;
        }

        #endregion

        /// <summary>
        /// Called only from the constructor, before the setup file is read; these are the values
        /// that keys missing from a file keep.
        /// </summary>
        private void SetDefaults()
        {
            SelectedParameters = new ObservableCollection<SetupParameter>();
            SelectedParametersPanel = new ObservableCollection<SetupParameter>();
            SelectedParametersFrom = new ObservableCollection<SetupParameter>();
            SelectedParametersTo = new ObservableCollection<SetupParameter>();
            SelectedParametersRunId = new ObservableCollection<SetupParameter>();
            FeederConfigurations = new ObservableCollection<ExcelImportConfiguration>();
            PanelConfigurations = new ObservableCollection<Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration>();

            ConduitCleanupByProject = true;
            WarnAboutRunIDChange = true;
            DefaultOffsetAngle = "45";
            OffsetValueFormatting = "Feet-Inches Fraction";
            // Five standard bend angles in degrees; a saved list replaces them entirely.
            StandardOffsetAndKickAngles = new ObservableCollection<StandardOffsetAngle>(
                new[] { 10.0, 22.5, 30.0, 45.0, 60.0 }.Select(x => new StandardOffsetAngle(x)));

            // Same path that DefaultSpacingMatrixFileName gives while SettingsFolder is unchanged.
            SpacingMatrixFileName = Path.Combine(SettingsFolder, DefaultSpacingFileName);
            VerticalAlignment = "Auto";
            ShowParallelConduitOverrideWindow = true;
            ShowWarningOnProblemFittings = true;

            ConduitExtendToPanelTolerance = "1";
            ConduitRadiusToPanelTolerance = "1";
            ConduitExtendToRoomTolerance = "10";
            ConduitRadiusToRoomTolerance = "10";
            AutomaticSchematicNodeDetection = true;
            WireMakeupLengthValue = 0;
            // By default only electrical equipment counts as schematic equipment.
            ActiveEquipmentCategories = new List<BuiltInCategory> { BuiltInCategory.OST_ElectricalEquipment };

            WireDatabasePath = Path.Combine(SettingsFolder, "Wire Databases");
            SafetyFactor = "60";
            AllowableFill = "40";
            JamRatioLow = "2.8";
            JamRatioHigh = "3.2";
            // Stored as text built from the same constant the parse fallback uses, so the text and
            // the fallback agree.
            CoefficientOfFriction = DefaultCoefficientOfFriction.ToString();
            ReelResistanceMultiplier = "25";
            MaximumTotalBendAngle = DefaultMaximumTotalBendAngle.ToString();
            MaximumPullLengthValue = 1000;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // Only DataSetupFilename raises this event; it is safe to raise with no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A standard offset and kick bend angle, with the rise and run of one unit of travel
    /// between its two bends.
    /// </summary>
    public class StandardOffsetAngle
    {
        /// <summary>
        /// Leaves BendAngle at 0, which gives a rise of 0 and a run of 1.
        /// </summary>
        public StandardOffsetAngle()
        {
        }

        public StandardOffsetAngle(double bendAngle)
        {
            BendAngle = bendAngle;
        }

        /// <summary>
        /// Degrees.
        /// </summary>
        public double BendAngle { get; set; }

        public string BendAngleString
        {
            // Formatted with the current culture.
            get { return BendAngle.ToString(); }
        }

        public double OffsetRise
        {
            // Rise per unit of travel is the sine of the angle, rounded to four places; for
            // example 30° gives 0.5 and 45° gives 0.7071.
            get { return Math.Round(Math.Sin(BendAngle * Math.PI / 180.0), 4); }
        }

        public double OffsetRun
        {
            // Run per unit of travel is the cosine of the angle, rounded to four places; for
            // example 60° gives 0.5 and 30° gives 0.866.
            get { return Math.Round(Math.Cos(BendAngle * Math.PI / 180.0), 4); }
        }
    }
}
