using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;

using Calrerel.MepSystems.Excel;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.Strings;

namespace Calrerel.MepSystems.UI.ViewModels.FeederSchedule
{
    /// <summary>
    /// Maps row and column data from a spreadsheet into a schedule for import to revit db elements.
    /// </summary>
    public class ImportConfiguratorVM : INotifyPropertyChanged
    {
        private ILogger logger;
        private const string DELIMITER = "^^^"; 

        private string configurationName;
        private string currentWorksheetName;
        private string excelFilePath;
        private int headerRowStartNumber;
        private int numberOfHeaderRows;

        private DataTable worksheetDataTable;
        private ObservableCollection<string> worksheetNames;

        private ObservableCollection<Mapping> mappingList;
        private ObservableCollection<ColumnHeader> worksheetColumnHeaders;
        private ObservableCollection<string> parameterNames;


        /// <summary>
        /// This property is used to determine whether the view may have been loaded
        /// for a more intelligent mapping scheme upon view load.  The idea is
        /// to suppress the view model logic heueristic mapping until the window is visible to the user.
        /// </summary>
        public bool IsViewLoaded { get; set; }

        /// <summary>
        /// These are configuration names used by other worksheet mappings already saved
        /// </summary>
        public IEnumerable<string> OtherConfigurationNames { get; set; }

        /// <summary>
        /// This is used to name this configuration of worksheet mapping
        /// </summary>
        public string ConfigurationName
        {
            get
            {
                return configurationName;
            }
            set
            {
                // The dependent properties are raised with it so that validation and the save
                // state refresh.
                if (configurationName != value)
                {
                    configurationName = value;
                    OnPropertyChanged("ConfigurationName");
                    OnPropertyChanged("IsConfigurationNameValid");
                    OnPropertyChanged("IsSaveEnabled");
                }
            }
        }

        /// <summary>
        /// The user selected worksheet name to map
        /// </summary>
        public string CurrentWorksheetName
        {
            get
            {
                return currentWorksheetName;
            }
            set
            {
                if (currentWorksheetName != value)
                {
                    currentWorksheetName = value;
                    OnPropertyChanged("CurrentWorksheetName");
                    BuildDataTable(currentWorksheetName, numberOfHeaderRows, headerRowStartNumber);
                }
            }
        }

        /// <summary>
        /// The full excel document file path to map
        /// </summary>
        public string ExcelFilePath
        {
            get
            {
                return excelFilePath;
            }
            set
            {
                if (excelFilePath != value)
                {
                    excelFilePath = value;
                    OnPropertyChanged("ExcelFileNameOnly");
                    OnPropertyChanged("ExcelFilePath");
                }
                // Runs even when the path is unchanged, so setting the same path reads the
                // workbook again and resets the worksheet selection.
                LoadWorksheetNames(value);
            }
        }

        /// <summary>
        /// The excel file name without directory
        /// </summary>
        public string ExcelFileNameOnly
        {
            get
            {
                // Empty when the path is unset or the file no longer exists. Each read checks the
                // file system.
                if (!string.IsNullOrEmpty(excelFilePath))
                {
                    FileInfo info = new FileInfo(excelFilePath);
                    if (info.Exists)
                    {
                        return info.Name;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// These names are associated to revit parameters of family instances located 
        /// at beginning of a feeder in the revit model
        /// </summary>
        public List<string> SelectedParametersFrom
        {
            get;
            set;
        }

        /// <summary>
        /// These names are associated to revit parameters of family instances located 
        /// at end of a feeder in the revit model
        /// </summary>
        public List<string> SelectedParametersTo
        {
            get;
            set;
        }

        /// <summary>
        /// These names are associated to revit parameters of family instances containing user provided unique id per feeder
        /// </summary>
        public List<string> SelectedParametersRunId
        {
            get;
            set;
        }

        /// <summary>
        /// A two column list of header labels with associated data table columns from the excel workbook
        /// </summary>
        public ObservableCollection<Mapping> MappingList
        {
            get
            {
                return mappingList;
            }
        }

        /// <summary>
        /// The number of rows containing column header text in the worksheet
        /// </summary>
        public int NumberOfHeaderRows
        {
            get
            {
                return numberOfHeaderRows;
            }
            set
            {
                if (numberOfHeaderRows != value)
                {
                    numberOfHeaderRows = value;
                    OnPropertyChanged("NumberOfHeaderRows");
                    BuildDataTable(currentWorksheetName, numberOfHeaderRows, headerRowStartNumber);
                }
            }
        }

        /// <summary>
        /// The worksheet row index to start at for retrieving column headers
        /// </summary>
        public int HeaderRowStartNumber
        {
            get
            {
                return headerRowStartNumber;
            }
            set
            {
                if (headerRowStartNumber != value)
                {
                    headerRowStartNumber = value;
                    OnPropertyChanged("HeaderRowStartNumber");
                    BuildDataTable(currentWorksheetName, numberOfHeaderRows, headerRowStartNumber);
                }
            }
        }

        /// <summary>
        /// A tabular view of the excel workbook's worksheet cell range
        /// </summary>
        public DataTable WorksheetDataTable
        {
            get
            {
                return worksheetDataTable;
            }
        }

        /// <summary>
        /// A list of worksheet names within the excel workbook
        /// </summary>
        public ObservableCollection<string> WorksheetNames
        {
            get
            {
                return worksheetNames;
            }
        }

        /// <summary>
        /// Whether there are worksheet names in the worksheet names list
        /// </summary>
        public bool WorksheetNamesHasValues
        {
            get
            {
                return worksheetNames.Any();
            }
        }

        /// <summary>
        /// All family instance parameter names the user may select from within the worksheet name column headers
        /// This list of parameter names exist at the top of the worksheet when exported from Revit
        /// </summary>
        public ObservableCollection<string> ParameterNames
        {
            get
            {
                return parameterNames;
            }
        }

        /// <summary>
        /// The mapping column header selections the user pairs to a board enumeration value
        /// </summary>
        public ObservableCollection<ColumnHeader> WorksheetColumnHeaders
        {
            get
            {
                return worksheetColumnHeaders;
            }
        }

        /// <summary>
        /// Whether the user provided configuration name is valid according to the business rules
        /// </summary>
        public bool IsConfigurationNameValid
        {
            get
            {
                // The comparison is case-sensitive, and OtherConfigurationNames must not be null.
                // Changing OtherConfigurationNames raises no notification, so this value refreshes
                // only when ConfigurationName changes.
                return !string.IsNullOrWhiteSpace(ConfigurationName) && !OtherConfigurationNames.Contains(ConfigurationName);
            }
        }

        /// <summary>
        /// Whether the worksheet mapping is complete to warrant saving
        /// </summary>
        public bool IsSaveEnabled
        {
            get
            {
                // With an empty mapping list, only the configuration name decides.
                if (!IsConfigurationNameValid)
                {
                    return false;
                }
                foreach (Mapping map in mappingList)
                {
                    if (!map.IsValid)
                    {
                        return false;
                    }
                }
                return true;
            }
        }


        /// <summary>
        /// View model object instance constructor
        /// </summary>
        public ImportConfiguratorVM(List<string> availableParameterNames, 
            List<string> selectedFromParameters, List<string> selectedToParameters,
            List<string> selectedRunIdParameters,
            ILogger logger)
        {
            this.logger = logger;

            worksheetNames = new ObservableCollection<string>();
            worksheetColumnHeaders = new ObservableCollection<ColumnHeader>();
            worksheetDataTable = new DataTable();
            // Non-null so that IsConfigurationNameValid works before the caller supplies names.
            OtherConfigurationNames = new string[] { };
            mappingList = InitializeLocalMapping();

            // Set through the fields so that no table is built during construction.
            numberOfHeaderRows = 1;
            headerRowStartNumber = 1;

            SelectedParametersFrom = selectedFromParameters;
            SelectedParametersTo = selectedToParameters;
            SelectedParametersRunId = selectedRunIdParameters;
            parameterNames = new ObservableCollection<string>();

            // because combo editor binding doesnt work for list view column grid; we have to dynamically populate the column with parameter names
            parameterNames.Add(string.Empty);
            foreach (string name in availableParameterNames)
            {
                parameterNames.Add(name);
            }
        }

        /// <summary>
        /// Initializes a new collection to make an isolated copy of the default collection.
        /// </summary>
        /// <returns>A new mapping collection</returns>
        private ObservableCollection<Mapping> InitializeLocalMapping()
        {
            ObservableCollection<Mapping> list = new ObservableCollection<Mapping>();
            foreach (Mapping defaultMapping in new ColumnHeaderMapper().ColumnHeaderMap)
            {
                list.Add(defaultMapping.Clone());
            }
            // Handlers are attached only after every clone is in the list. Mapping_PropertyChanged
            // walks the mappingList field, which is assigned only after this method returns.
            foreach (Mapping map in list)
            {
                map.PropertyChanged += Mapping_PropertyChanged;
            }

            return list;
        }

        /// <summary>
        /// When a target excel worksheet column header is assigned a mapping, only allow a worksheet column header index 
        /// to be associated with only one equipment data enumeration.  All other equipment data enumerations can not contain
        /// the previously assigned worksheet column header; so pull out; and assign the empty column header
        /// to the pulled out equipment data enumeration.  Insulation and wire type mappings may share a column.
        /// </summary>
        /// <param name="sender">The mapping whose property changed.</param>
        /// <param name="e">The property change details.</param>
        private void Mapping_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Target")
            {
                Mapping activeMap = sender as Mapping;
                if (activeMap != null && activeMap.Target != null)
                {
                    foreach (Mapping map in mappingList)
                    {
                        if (map != activeMap && map.Target != null)
                        {
                            if (map.Target.ColumnIndex == activeMap.Target.ColumnIndex)
                            {
                                // The exemption is tested on the mapping losing the column, so
                                // Insulation and Wire Type mappings keep a shared column while any
                                // other mapping is cleared.
                                if (!map.MappingLabel.Contains("Insulation") && !map.MappingLabel.Contains("Wire Type"))
                                {
                                    map.Target = WorksheetColumnHeaders.FirstOrDefault(x => x.HeaderText == string.Empty);
                                }
                            }
                        }
                    }
                }
            }
            // Raised for every property change on any mapping, not only Target, because
            // IsSaveEnabled reads each mapping's IsValid.
            OnPropertyChanged("IsSaveEnabled");
        }

        /// <summary>
        /// Reads the excel workbook file and pulls back its worksheet names into a collection view.
        /// If it could not read the worksheet names; a warning is logged; and the UI when looking
        /// at the worksheet names combo box; there are no workbook names to select.
        /// </summary>
        /// <param name="value">The excel document file path.</param>
        private void LoadWorksheetNames(string value)
        {
            WorksheetNames.Clear();
            WorksheetNames.Add("<Select All>");
            // Setting null clears the selection; BuildDataTable returns early for a null name.
            CurrentWorksheetName = null;

            ExcelDocumentReader reader = new ExcelDocumentReader();
            List<string> xlsNames = reader.ReadWorksheetNames(value);
            if (xlsNames.Any())
            {
                foreach (string name in xlsNames)
                {
                    worksheetNames.Add(name);
                }
            }
            else
            {
                logger.WarnFormat("Could not read worksheet names from the workbook \"{0}\"", this.ExcelFilePath);
            }
            OnPropertyChanged("WorksheetNamesHasValues");
        }

        /// <summary>
        /// This method coordinates a number of things based a given worksheet name and the user specified header row count; and headerRowStartNumber worksheet.
        /// <para>First it reads a row of cell text in the worksheet as given by the user into a column in the data table.  
        /// This column header builds the column header collection for mapping back to equipment data enumerations by the user/consultant.</para>
        /// <para>Second it configures a data table that displays the worksheet cell data to the user/consultant in preview format
        /// so they can make column mapping decisions more easily.  It is tough to decide mapping decisions when the worksheet does not contain
        /// hightlighted column headers.</para>
        /// <para>Third it performs an automated mapping if the user has visited the view and not just defaulted into the view>
        /// The idea is to streamline by offering a best effort to map easily identified columns.  Not all values can be mapped this way.
        /// </para>
        /// </summary>
        /// <param name="worksheetName">The worksheet name.</param>
        /// <param name="headerRowCount">The number of rows the column header spans.</param>
        /// <param name="headerRowStartNumber">The 1 based row index from the top of the worksheet where the header begins.</param>
        private void BuildDataTable(string worksheetName, int headerRowCount, int headerRowStartNumber)
        {
            // A null or empty name, as set by LoadWorksheetNames, leaves the table and headers as
            // they were.
            if (string.IsNullOrEmpty(worksheetName))
            {
                return;
            }

            ExcelDocumentReader reader = new ExcelDocumentReader();
            const int COLUMN_CHAR_LENGTH = 33; // limited by revit length parameters

            // Cleared first so a failed read leaves a null preview. The change notifications below
            // are raised whether or not reading succeeded.
            worksheetDataTable = null;
            try
            {
                // take into account that the user wants to select all and preview the entire workbook
                if (worksheetName == "<Select All>")
                {
                    List<string> names = reader.ReadWorksheetNames(this.ExcelFilePath);
                    string name = names.FirstOrDefault();
                    if (name != null)
                    {
                        worksheetDataTable = reader.ReadWorksheetAsDataTable(ExcelFilePath, name, headerRowCount, headerRowStartNumber, COLUMN_CHAR_LENGTH);
                    }
                    else
                    {
                        logger.WarnFormat("Could not read worksheet names from the workbook \"{0}\"", this.ExcelFilePath);
                    }
                }
                else
                {
                    worksheetDataTable = reader.ReadWorksheetAsDataTable(ExcelFilePath, worksheetName, headerRowCount, headerRowStartNumber, COLUMN_CHAR_LENGTH);
                }
                // The header list is rebuilt on every call, and the empty header at position 0
                // stands for "not mapped"; Mapping_PropertyChanged looks it up by its empty text.
                // Its ColumnIndex -1 matches no worksheet column, so un-mapping a field does not
                // clear the field mapped to the first column.
                // Mappings that already have a target still point at the previous header objects.
                worksheetColumnHeaders.Clear();
                worksheetColumnHeaders.Add(new ColumnHeader() { ColumnIndex = -1, HeaderText = string.Empty });

                if (worksheetDataTable != null)
                {
                    // ColumnIndex counts only visible columns, so it is not the DataTable ordinal.
                    // If the row index column comes first, DataTable column 1 gets ColumnIndex 0.
                    // Saved maps are restored by this index.
                    int mappingIndex = 0;
                    foreach (DataColumn column in worksheetDataTable.Columns)
                    {
                        // we dont want to show the worksheet row index column
                        if (column.Caption != "^^^ROWINDEX^^^")
                        {
                            string namePrefix;
                            string columnName;

                            ParsePrefixAndName(column.ColumnName, out namePrefix, out columnName);
                            worksheetColumnHeaders.Add(new ColumnHeader() { ColumnIndex = mappingIndex, HeaderPrefix = namePrefix, HeaderText = columnName});
                            mappingIndex++;
                        }
                    }
                }

                // Guessing waits until the view is shown, and it never replaces a target that is
                // already set.
                if (IsViewLoaded)
                {
                    TryMapColumnsAutomatic(worksheetColumnHeaders, mappingList);
                }
                
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error reading excel file.");
            }
            OnPropertyChanged("WorksheetDataTable");
            OnPropertyChanged("WorksheetColumnHeaders");
            OnPropertyChanged("MappingList");
        }

        /// <summary>
        /// Parses a column name into a prefix and column name for display in the GUI.
        /// If the column name has the delimiter marks (^^^) they separate the prefix from the name.
        /// </summary>
        /// <param name="columnName">The data table column name.</param>
        /// <param name="prefix">The parsed prefix.</param>
        /// <param name="name">The parsed name.</param>
        private void ParsePrefixAndName(string columnName, out string prefix, out string name)
        {
            prefix = string.Empty;
            name = columnName;
            // "Feeder^^^Size" gives prefix "Feeder" and name "Size", and "^^^Size" gives name
            // "Size". A header without the delimiter keeps its full text and an empty prefix.
            if (columnName.Contains(DELIMITER))
            {
                if (columnName.StartsWith(DELIMITER))
                {
                    // Replace removes every delimiter, so "^^^A^^^B" becomes the name "AB".
                    name = columnName.Replace(DELIMITER, "");
                }
                else if (columnName.EndsWith(DELIMITER))
                {
                    prefix = columnName.Replace(DELIMITER, "");
                }
                else
                {
                    // Only the first delimiter splits, and any later ones stay in the name. The
                    // position is always above 0 here because the text does not start with the
                    // delimiter.
                    int pos = columnName.IndexOf(DELIMITER);
                    if (pos > 0)
                    {
                        prefix = columnName.Substring(0, pos);
                        name = columnName.Substring(pos + 3); // 3 is the length of the delimiter
                    }
                }
            }
        }


        /// <summary>
        /// This method algorithmically tries to fulfill mapping target header values when the user opens the GUI.
        /// </summary>
        /// <param name="columnHeaders">Excel worksheet column header values.</param>
        /// <param name="mappingList">Enumerator labels are mappable to header values.</param>
        private void TryMapColumnsAutomatic(IEnumerable<ColumnHeader> columnHeaders, IEnumerable<Mapping> mappingList)
        {
            // After BuildDataTable this always holds at least the empty header, so the First()
            // calls on the distance dictionaries have an entry.
            if (columnHeaders.Any())
            {
                // lets find some easily identifiable ones
                TryMapColumnAlias(columnHeaders, mappingList, "Run ID", "Id");
                TryMapColumnAlias(columnHeaders, mappingList, "Equipment Origin", "From");
                TryMapColumnAlias(columnHeaders, mappingList, "Equipment Destination", "To");
                TryMapColumnAlias(columnHeaders, mappingList, "Panel Type", "MLO / MCB");
                TryMapColumnAlias(columnHeaders, mappingList, "Panel AIC Rating", "KAIC");
                 TryMapColumnAlias(columnHeaders, mappingList, "Panel Feed Location", "Top or Bottom Fed");
                TryMapColumnAlias(columnHeaders, mappingList, "Feeder Tag", "Feeder Size");
                TryMapColumnAlias(columnHeaders, mappingList, "Feeder Sets", "Sets");
                // This alias is only tried when "Sets" found nothing, because TryMapColumnAlias
                // skips mappings that already have a Target.
                TryMapColumnAlias(columnHeaders, mappingList, "Feeder Sets", "Parallel");
                TryMapColumnAlias(columnHeaders, mappingList, "Carrier Size", "Conduit Size");
                TryMapColumnAlias(columnHeaders, mappingList, "Wire Quantity", "Wire Qty");
                TryMapColumnAlias(columnHeaders, mappingList, "Installation Type", "Installation");

                // these ones may have nuanced headers in the worksheet; we will attempt a best guess mapping
                foreach (Mapping map in mappingList)
                {
                    string labelName = map.MappingLabel.ToUpper();
                    Dictionary<int, string> stringDistances = new Dictionary<int, string>();
                    foreach (ColumnHeader header in columnHeaders)
                    {
                        int distance = labelName.ToUpper().GetLevenshteinDistance(header.HeaderText.ToUpper());
                        // Distances are dictionary keys, so two headers at the same distance
                        // overwrite each other and the later header in the list wins. The empty
                        // placeholder header takes part too; its distance is the label length,
                        // e.g. 6 for "RUN ID".
                        stringDistances[distance] = header.HeaderText;
                    }
                    int minDistance = stringDistances.OrderBy(x => x.Key).First().Key;
                    // Fewer than five edits counts as a match, e.g. "PANEL TYPE" against a header
                    // "PANEL TYP" is 1. Only mappings still without a Target are filled, so alias
                    // matches and earlier user choices are kept.
                    if (minDistance < 5 && map.Target == null)
                    {
                        // This pass does not check whether the column is already taken. When
                        // Mapping reports the Target change, Mapping_PropertyChanged moves any
                        // other mapping on the same column to the empty header, unless its label
                        // contains Insulation or Wire Type.
                        map.Target = columnHeaders.FirstOrDefault(x => x.HeaderText == stringDistances[minDistance]);
                        MatchParameterNameToSelectedParameters(map);
                    }
                }
            }
        }

        /// <summary>
        /// When the Revit Model has user defined From, To, or RunId parameters; we need to match as close a mapping to all user defined 
        /// parameters to mapping parameter names
        /// </summary>
        /// <param name="mappingItem">The mapping item to try to assign a parameter name to</param>
        private void MatchParameterNameToSelectedParameters(Mapping mappingItem)
        {
            // Only these three labels get a parameter name; other mappings are left unchanged. The
            // matching Selected list must not be null.
            if (mappingItem.MappingLabel == "Run ID")
            {
                foreach (string selectedParameter in SelectedParametersRunId)
                {
                    // The first selected parameter that also appears in parameterNames wins. Later
                    // ones are skipped because ParameterName is no longer empty, and a
                    // ParameterName that is already set is never replaced.
                    if (parameterNames.Contains(selectedParameter))
                    {
                        if (string.IsNullOrEmpty(mappingItem.ParameterName))
                        {
                            mappingItem.ParameterName = selectedParameter;
                        }
                    }
                }
            }
            else if (mappingItem.MappingLabel == "Equipment Origin")
            {
                foreach (string selectedParameter in SelectedParametersFrom)
                {
                    if (parameterNames.Contains(selectedParameter))
                    {
                        if (string.IsNullOrEmpty(mappingItem.ParameterName))
                        {
                            mappingItem.ParameterName = selectedParameter;
                        }
                    }
                }
            }
            else if (mappingItem.MappingLabel == "Equipment Destination")
            {
                foreach (string selectedParameter in SelectedParametersTo)
                {
                    if (parameterNames.Contains(selectedParameter))
                    {
                        if (string.IsNullOrEmpty(mappingItem.ParameterName))
                        {
                            mappingItem.ParameterName = selectedParameter;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method attempts to find a quick match of aliased header text with mappings
        /// </summary>
        /// <param name="columnHeaders">Collection of excel worksheet header values</param>
        /// <param name="mappingList">Collection of mappings relating enumerator labels to column headers</param>
        /// <param name="mappingLabel">Enumerator label</param>
        /// <param name="columnAlias">Aliased header column text</param>
        private void TryMapColumnAlias(IEnumerable<ColumnHeader> columnHeaders, IEnumerable<Mapping> mappingList, string mappingLabel, string columnAlias)
        {
            columnAlias = columnAlias.ToUpper();
            Mapping map = mappingList.FirstOrDefault(x => x.MappingLabel == mappingLabel);

            if (map != null)
            {
                if (map.Target == null)
                {
                    Dictionary<int, string> stringDistances = new Dictionary<int, string>();
                    foreach (ColumnHeader header in columnHeaders)
                    {

                        int distance = columnAlias.GetLevenshteinDistance(header.HeaderText.ToUpper());
                        // Same rule as the fuzzy pass: equal distances share one key, and the
                        // later header replaces the earlier one.
                        stringDistances[distance] = header.HeaderText;
                    }
                    int minDistance = stringDistances.OrderBy(x => x.Key).First().Key;
                    // A distance under 2 allows at most one edit after upper-casing. Alias "KAIC"
                    // matches a header "KAIC " but not "AIC RATING".
                    if (minDistance < 2)
                    {
                        ColumnHeader toFind = columnHeaders.FirstOrDefault(x => x.HeaderText == stringDistances[minDistance]);

                        // make sure the header value isnt already mapped; we dont want to overwrite this
                        if (!mappingList.Any(x => x.Target == toFind))
                        {
                            map.Target = toFind;
                            MatchParameterNameToSelectedParameters(map);
                        }
                    }
                }
            }
        }
        
        #region INotifyPropertyChanged implementation
        // INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // Null or empty property names are dropped.
                if (!string.IsNullOrEmpty(propertyName))
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        #endregion // INotifyPropertyChanged

        /// <summary>
        /// Produces a flat worksheet map containing a mapping for each board enumeration; and additional
        /// configuration properties
        /// </summary>
        /// <returns>flat worksheet map object instance</returns>
        public WorksheetMap BuildWorksheetMap()
        {
            // The mappings placed here are the live local instances, not copies, so later edits in
            // the view also change this map.
            WorksheetMap worksheetMap = new WorksheetMap()
            {
                WorksheetName = CurrentWorksheetName,
                ColumnHeaderRowCount = NumberOfHeaderRows,
                ColumnHeaderStartRow = HeaderRowStartNumber,

                RunIDMapping = GetMapping("RunIDColumn"),
                EquipmentOriginMapping = GetMapping("EquipmentOriginColumn"),
                OriginLocationMapping = GetMapping("OriginLocationColumn"),
                EquipmentDestinationMapping = GetMapping("EquipmentDestinationColumn"),
                DestinationLocationMapping = GetMapping("DestinationLocationColumn"),
                EquipmentSizeMapping = GetMapping("EquipmentSizeColumn"),
                PanelTypeMapping = GetMapping("PanelTypeColumn"),
                VoltageMapping = GetMapping("VoltageColumn"),
                PanelAicRatingMapping = GetMapping("PanelAicRatingColumn"),
                PanelFeedLocationMapping = GetMapping("PanelFeedLocationColumn"),
                FeederTagMapping = GetMapping("FeederTagColumn"),
                FeederSetsMapping = GetMapping("FeederSetsColumn"),
                CarrierSizeMapping = GetMapping("CarrierSizeColumn"),
                CarrierTypeMapping = GetMapping("CarrierTypeColumn"),
                WireDatabaseMapping = GetMapping("WireDatabaseColumn"),
                WireQuantityMapping = GetMapping("WireQuantityColumn"),
                WireSizeMapping = GetMapping("WireSizeColumn"),
                WireTypeMapping = GetMapping("WireTypeColumn"),
                WireInsulationMapping = GetMapping("WireInsulationColumn"),
                PhaseWireQuantityMapping = GetMapping("PhaseWireQuantityColumn"),
                PhaseWireSizeMapping = GetMapping("PhaseWireSizeColumn"),
                PhaseWireTypeMapping = GetMapping("PhaseWireTypeColumn"),
                PhaseWireInsulationMapping = GetMapping("PhaseWireInsulationColumn"),
                NeutralWireQuantityMapping = GetMapping("NeutralWireQuantityColumn"),
                NeutralWireSizeMapping = GetMapping("NeutralWireSizeColumn"),
                NeutralWireTypeMapping = GetMapping("NeutralWireTypeColumn"),
                NeutralWireInsulationMapping = GetMapping("NeutralWireInsulationColumn"),
                GroundQuantityMapping = GetMapping("GroundQuantityColumn"),
                GroundSizeMapping = GetMapping("GroundSizeColumn"),
                GroundTypeMapping = GetMapping("GroundTypeColumn"),
                GroundInsulationMapping = GetMapping("GroundInsulationColumn"),
                InstallationTypeMapping = GetMapping("InstallationTypeColumn"),

                TotalConduitLengthMapping = GetMapping("TotalConduitLengthColumn"),
                TotalWireLengthMapping = GetMapping("TotalWireLengthColumn"),
                TotalConduitBendAnglesMapping = GetMapping("TotalConduitBendAnglesColumn"),

                StatusMapping = GetMapping("Status"),
                Custom1Mapping = GetMapping("Custom1"),
                Custom2Mapping = GetMapping("Custom2"),
                Custom3Mapping = GetMapping("Custom3"),
                Custom4Mapping = GetMapping("Custom4"),
                Custom5Mapping = GetMapping("Custom5"),
                Custom6Mapping = GetMapping("Custom6"),
                Custom7Mapping = GetMapping("Custom7"),
                Custom8Mapping = GetMapping("Custom8"),
                Custom9Mapping = GetMapping("Custom9")
            };
            return worksheetMap;
        }

        /// <summary>
        /// Finds the mapping associated with a worksheet map property name
        /// </summary>
        /// <param name="propertyName">The worksheet map property name</param>
        /// <returns>A board enumeration mapping</returns>
        private Mapping GetMapping(string propertyName)
        {
            // First throws InvalidOperationException when no mapping has this property name. Every
            // name used here and in SyncLocalMap must therefore exist in the ColumnHeaderMapper
            // defaults.
            return MappingList.First(x => x.MappingProperty == propertyName);
        }

        /// <summary>
        /// Loads a persisted worksheet map into the view model view properties
        /// </summary>
        /// <param name="worksheetMap">An empty or persisted worksheet map.</param>
        public void LoadWorksheetMap(WorksheetMap worksheetMap)
        {
            numberOfHeaderRows = worksheetMap.ColumnHeaderRowCount;
            headerRowStartNumber = worksheetMap.ColumnHeaderStartRow;
            currentWorksheetName = worksheetMap.WorksheetName;
            // Fields are set directly so the table is built once rather than once by each of three
            // setters. No change notification is raised for these three properties here.
            BuildDataTable(currentWorksheetName, numberOfHeaderRows, headerRowStartNumber);

            // Must follow BuildDataTable, because CopyMappingValues looks up targets in the
            // rebuilt WorksheetColumnHeaders. When IsViewLoaded is true the automatic mapping has
            // already run, and the saved targets replace its guesses.
            SyncLocalMap(worksheetMap);
        }

        /// <summary>
        /// The worksheet map is in flat mapping form; here we produce it into a collection to bind with the GUI
        /// </summary>
        /// <param name="worksheetMap">A flat worksheet map instance.</param>
        private void SyncLocalMap(WorksheetMap worksheetMap)
        {
            CopyMappingValues(worksheetMap.RunIDMapping, GetMapping("RunIDColumn"));
            CopyMappingValues(worksheetMap.EquipmentOriginMapping, GetMapping("EquipmentOriginColumn"));
            CopyMappingValues(worksheetMap.OriginLocationMapping, GetMapping("OriginLocationColumn"));
            CopyMappingValues(worksheetMap.EquipmentDestinationMapping, GetMapping("EquipmentDestinationColumn"));
            CopyMappingValues(worksheetMap.DestinationLocationMapping, GetMapping("DestinationLocationColumn"));
            CopyMappingValues(worksheetMap.EquipmentSizeMapping, GetMapping("EquipmentSizeColumn"));
            CopyMappingValues(worksheetMap.PanelTypeMapping, GetMapping("PanelTypeColumn"));
            CopyMappingValues(worksheetMap.VoltageMapping, GetMapping("VoltageColumn"));
            CopyMappingValues(worksheetMap.PanelAicRatingMapping, GetMapping("PanelAicRatingColumn"));
            CopyMappingValues(worksheetMap.PanelFeedLocationMapping, GetMapping("PanelFeedLocationColumn"));
            CopyMappingValues(worksheetMap.FeederTagMapping, GetMapping("FeederTagColumn"));
            CopyMappingValues(worksheetMap.FeederSetsMapping, GetMapping("FeederSetsColumn"));
            CopyMappingValues(worksheetMap.CarrierSizeMapping, GetMapping("CarrierSizeColumn"));
            CopyMappingValues(worksheetMap.CarrierTypeMapping, GetMapping("CarrierTypeColumn"));
            CopyMappingValues(worksheetMap.WireDatabaseMapping, GetMapping("WireDatabaseColumn"));
            CopyMappingValues(worksheetMap.WireQuantityMapping, GetMapping("WireQuantityColumn"));
            CopyMappingValues(worksheetMap.WireSizeMapping, GetMapping("WireSizeColumn"));
            CopyMappingValues(worksheetMap.WireTypeMapping, GetMapping("WireTypeColumn"));
            CopyMappingValues(worksheetMap.WireInsulationMapping, GetMapping("WireInsulationColumn"));
            CopyMappingValues(worksheetMap.PhaseWireQuantityMapping, GetMapping("PhaseWireQuantityColumn"));
            CopyMappingValues(worksheetMap.PhaseWireSizeMapping, GetMapping("PhaseWireSizeColumn"));
            CopyMappingValues(worksheetMap.PhaseWireTypeMapping, GetMapping("PhaseWireTypeColumn"));
            CopyMappingValues(worksheetMap.PhaseWireInsulationMapping, GetMapping("PhaseWireInsulationColumn"));
            CopyMappingValues(worksheetMap.NeutralWireQuantityMapping, GetMapping("NeutralWireQuantityColumn"));
            CopyMappingValues(worksheetMap.NeutralWireSizeMapping, GetMapping("NeutralWireSizeColumn"));
            CopyMappingValues(worksheetMap.NeutralWireTypeMapping, GetMapping("NeutralWireTypeColumn"));
            CopyMappingValues(worksheetMap.NeutralWireInsulationMapping, GetMapping("NeutralWireInsulationColumn"));
            CopyMappingValues(worksheetMap.GroundQuantityMapping, GetMapping("GroundQuantityColumn"));
            CopyMappingValues(worksheetMap.GroundSizeMapping, GetMapping("GroundSizeColumn"));
            CopyMappingValues(worksheetMap.GroundTypeMapping, GetMapping("GroundTypeColumn"));
            CopyMappingValues(worksheetMap.GroundInsulationMapping, GetMapping("GroundInsulationColumn"));
            CopyMappingValues(worksheetMap.InstallationTypeMapping, GetMapping("InstallationTypeColumn"));

            CopyMappingValues(worksheetMap.TotalConduitLengthMapping, GetMapping("TotalConduitLengthColumn"));
            CopyMappingValues(worksheetMap.TotalWireLengthMapping, GetMapping("TotalWireLengthColumn"));
            CopyMappingValues(worksheetMap.TotalConduitBendAnglesMapping, GetMapping("TotalConduitBendAnglesColumn"));

            CopyMappingValues(worksheetMap.StatusMapping, GetMapping("Status"));
            CopyMappingValues(worksheetMap.Custom1Mapping, GetMapping("Custom1"));
            CopyMappingValues(worksheetMap.Custom2Mapping, GetMapping("Custom2"));
            CopyMappingValues(worksheetMap.Custom3Mapping, GetMapping("Custom3"));
            CopyMappingValues(worksheetMap.Custom4Mapping, GetMapping("Custom4"));
            CopyMappingValues(worksheetMap.Custom5Mapping, GetMapping("Custom5"));
            CopyMappingValues(worksheetMap.Custom6Mapping, GetMapping("Custom6"));
            CopyMappingValues(worksheetMap.Custom7Mapping, GetMapping("Custom7"));
            CopyMappingValues(worksheetMap.Custom8Mapping, GetMapping("Custom8"));
            CopyMappingValues(worksheetMap.Custom9Mapping, GetMapping("Custom9"));
        }

        /// <summary>
        /// Copies a mapping from within the from argument to a mapping within the to argument.
        /// </summary>
        /// <param name="from">The persisted mapping to copy from.</param>
        /// <param name="to">The local mapping to copy to.</param>
        private void CopyMappingValues(Mapping from, Mapping to)
        {
            if (from != null && to != null)
            {
                to.ParameterName = from.ParameterName;
                to.SetParameterValue = from.SetParameterValue;

                if (from.Target != null)
                {
                    // Matched by ColumnIndex, not header text, so a saved map follows column
                    // position. If no header has that index, the Target becomes null. A null saved
                    // Target leaves the local Target as it was.
                    to.Target = WorksheetColumnHeaders.FirstOrDefault(x=> x.ColumnIndex == from.Target.ColumnIndex);
                }
            }
        }

    }
}
