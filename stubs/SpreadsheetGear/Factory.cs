// Stand-in for the commercial SpreadsheetGear library: Factory, the entry point that makes workbook sets.
namespace SpreadsheetGear
{
    /// <summary>
    /// Makes a new, empty workbook set.
    /// </summary>
    public static class Factory
    {
        public static IWorkbookSet GetWorkbookSet()
        {
            return new WorkbookSet();
        }
    }
}
