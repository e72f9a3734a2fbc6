// Stand-in for the paid Syncfusion WPF controls (SfDataGrid): grid columns and the details view definition.
using System.Windows;

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>A column showing the record property named by MappingName.</summary>
    public abstract class GridColumn : DependencyObject
    {
        public string HeaderText { get; set; }

        public string MappingName { get; set; }

        /// <summary>Width in pixels; NaN sizes the column to its content.</summary>
        public double Width { get; set; } = double.NaN;
    }

    /// <summary>A column showing the property as text.</summary>
    public class GridTextColumn : GridColumn
    {
    }

    /// <summary>A column showing each record through CellTemplate.</summary>
    public class GridTemplateColumn : GridColumn
    {
        public DataTemplate CellTemplate { get; set; }
    }

    /// <summary>A child view shown under an expanded record.</summary>
    public abstract class ViewDefinition : DependencyObject
    {
    }

    /// <summary>Shows the record's RelationalColumn collection in DataGrid under the expanded record.</summary>
    public class GridViewDefinition : ViewDefinition
    {
        public string RelationalColumn { get; set; }

        public SfDataGrid DataGrid { get; set; }
    }

    public enum GridSelectionMode
    {
        None,
        Single,
        Multiple,
        Extended
    }
}
