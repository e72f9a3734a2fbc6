namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Symbols, unit marks, extensions and log texts used by the conduit tools.
    /// END_OF_MESSAGE also serves as the decimal separator of length text.
    /// </summary>
    internal static class UnicodeSymbols
    {
        internal const string END_OF_MESSAGE = ".";
        internal const string GT_COMMA = ",";
        internal const string NULLVALUE = "";
        internal const string ZERO = "0";
        internal const string NEGATIVE = "-";
        internal const string GT_SPACE = " ";
        internal const string GT_DOUBLE_QUOTE = "\"";
        internal const string GT_SINGLE_QUOTE = "'";
        internal const string GT_APOSTROPHE = "'";

        /// <summary>
        /// Millimetre mark stripped from metric length text before it is parsed.
        /// </summary>
        internal const string GT_QUOTE = "mm";

        /// <summary>
        /// Appended to a whole number of feet.
        /// </summary>
        internal const string FEET_SUFFIX = "'0\"";

        internal const string GT_FEET = "feet";
        internal const string GT_INCHES = "inches";

        internal const string GT_XLS = ".xls";
        internal const string GT_XLSX = ".xlsx";
        internal const string GT_CSV = ".csv";

        /// <summary>
        /// The two values of LFTRibbon.cd.
        /// </summary>
        internal const string UNIT_FEET = "Feet";
        internal const string UNIT_INCHES = "Millimeters";

        /// <summary>
        /// Parts of a display unit system's name that mark imperial units.
        /// </summary>
        internal const string DUFFIX2 = "IMPERIAL";
        internal const string DUFIXE = "Imperial";

        /// <summary>
        /// Bend angle parameter of conduit fittings.
        /// </summary>
        internal const string BND_TOTAL = "Bend Angle";

        internal const string START_OF_MESSAGE = "Bend direction: ";
        internal const string START_OF_MESSAGE_CHECKER = ", plane normal: ";
        internal const string START_OF_MESSAGE_CHECKING = ", connector direction: ";

        internal const string UNCORRUPT = "Error reading the display units: ";
        internal const string ERROR_OCCURRED = "An error occurred";
        internal const string ERROR_RELEASING_OJECT = "Error releasing object: ";
        internal const string GT_ERROR = "Error: ";
        internal const string GT_ERROR_ADJACENT_RUN = "Error getting the adjacent run: ";
        internal const string GT_ERROR_ANGLE = "Error getting the bend angle: ";
        internal const string GT_ERROR_BEND_OFFSET = "Error getting the bend offset: ";
        internal const string GT_ERROR_CONVERSION = "Error converting feet and inches: ";
        internal const string GT_ERROR_DIRECTION = "Error getting the connector direction: ";
        internal const string GT_ERROR_FRACTION = "Error converting to a fraction: ";
        internal const string GT_ERROR_GETTING = "Error getting the parameter text: ";
        internal const string GT_ERROR_GETTING_BEND_LENGTH = "Error getting the bend length parameter: ";
        internal const string GT_ERROR_GETTING_CATEGORY = "Error getting the category: ";
        internal const string GT_ERROR_GETTING_FAMILY_TYPE = "Error getting the part type: ";
        internal const string GT_ERROR_GETTING_LENGTH = "Error getting the bend length: ";
        internal const string GT_ERROR_GETTING_NUMBER = "Error getting the parameter number: ";
        internal const string GT_ERROR_GETTING_VALUE = "Error getting the parameter value: ";
        internal const string GT_ERROR_MIN_LENGTH = "Error getting the minimum length: ";
        internal const string GT_ERROR_ORDERING = "Error ordering the run ends: ";
        internal const string GT_ERROR_PLANE = "Error getting the bend plane: ";
        internal const string GT_ERROR_RUN = "Error getting the run elements: ";
        internal const string GT_ERROR_SAVING = "Error saving the file: ";
        internal const string GT_ERROR_SAVING_WORKBOOK = "Error saving the workbook: ";
    }
}
