// Stand-in for Excel's COM automation (Microsoft.Office.Interop.Excel): only the values part 004 passes.

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform
    {
        xlMacintosh = 1,
        xlWindows = 2,
        xlMSDOS = 3
    }

    public enum XlFileFormat
    {
        xlCSV = 6,
        xlWorkbookDefault = 51,
        xlCSVWindows = 23
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared = 2,
        xlExclusive = 3
    }
}
