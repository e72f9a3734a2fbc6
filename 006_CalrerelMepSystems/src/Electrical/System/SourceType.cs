namespace Calrerel.MepSystems.Electrical.System
{
    /// <summary>
    /// Where a piece of source information came from. ExcelImport is another name for Excel.
    /// </summary>
    public enum SourceType
    {
        Excel,
        Revit,
        SchematicEditor,
        ExcelImport = Excel
    }
}
