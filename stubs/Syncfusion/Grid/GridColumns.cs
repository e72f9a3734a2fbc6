// Stand-in for the paid Syncfusion WPF controls (SfDataGrid): grid columns and the details view definition; a plain stand-in that keeps the values.
using System.Windows;

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>A column showing the record property named by MappingName as text.</summary>
    public class GridTextColumn
    {
        public string HeaderText { get; set; }

        public string MappingName { get; set; }
    }

    /// <summary>A column showing each record through CellTemplate.</summary>
    public class GridTemplateColumn
    {
        public string HeaderText { get; set; }

        public string MappingName { get; set; }

        /// <summary>Width in pixels; NaN sizes the column to its content.</summary>
        public double Width { get; set; } = double.NaN;

        public DataTemplate CellTemplate { get; set; }
    }

    /// <summary>Shows the record's RelationalColumn collection in DataGrid under the expanded record.</summary>
    public class GridViewDefinition
    {
        public string RelationalColumn { get; set; }

        public SfDataGrid DataGrid { get; set; }
    }
}
