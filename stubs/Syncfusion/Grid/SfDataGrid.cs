// Stand-in for the paid Syncfusion WPF controls (SfDataGrid): a data grid with one expandable details view; a plain stand-in that keeps its items, columns and settings and shows nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>
    /// Holds ItemsSource and the Columns (GridTextColumn, GridTemplateColumn) to show it in; the first
    /// GridViewDefinition of DetailsViewDefinition is the view under an expanded record.
    /// </summary>
    public class SfDataGrid : Control
    {
        private static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(SfDataGrid), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem { get; set; }

        public ObservableCollection<object> Columns { get; } = new ObservableCollection<object>();

        public ObservableCollection<GridViewDefinition> DetailsViewDefinition { get; } = new ObservableCollection<GridViewDefinition>();

        /// <summary>Columns are always the ones given in Columns.</summary>
        public bool AutoGenerateColumns { get; set; }

        /// <summary>Relations are always the ones given in DetailsViewDefinition.</summary>
        public bool AutoGenerateRelations { get; set; }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        /// <summary>Closes every record's details view (nothing is shown in this stand-in).</summary>
        public void CollapseAllDetailsView()
        {
        }

        /// <summary>Opens the details view of the record at the index (nothing is shown in this stand-in).</summary>
        public void ExpandDetailsViewAt(int recordIndex)
        {
        }

        /// <summary>Scrolls the record at the row index into view (nothing is shown in this stand-in).</summary>
        public void ScrollInView(RowColumnIndex rowColumnIndex)
        {
        }
    }
}
