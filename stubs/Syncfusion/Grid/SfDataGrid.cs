// Stand-in for the paid Syncfusion WPF controls (SfDataGrid): a data grid over the WPF DataGrid, with one expandable details view.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>
    /// Shows ItemsSource in the given Columns. The first GridViewDefinition of DetailsViewDefinition is shown under
    /// the record expanded with ExpandDetailsViewAt, with the record's RelationalColumn collection as its items.
    /// </summary>
    public class SfDataGrid : Border
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(SfDataGrid), new PropertyMetadata(null, (d, e) => ((SfDataGrid)d).grid.ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(SfDataGrid), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfDataGrid)d).grid.SelectedItem = e.NewValue));

        private readonly DataGrid grid;
        private GridSelectionMode selectionMode = GridSelectionMode.Single;

        public SfDataGrid()
        {
            grid = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                IsReadOnly = true,
                SelectionUnit = DataGridSelectionUnit.FullRow,
                RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed,
                RowDetailsTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(ContentControl)) }
            };
            grid.SelectionChanged += (s, e) => SetCurrentValue(SelectedItemProperty, grid.SelectedItem);
            grid.LoadingRowDetails += Grid_LoadingRowDetails;
            Child = grid;

            Columns = new ObservableCollection<GridColumn>();
            Columns.CollectionChanged += Columns_CollectionChanged;
            DetailsViewDefinition = new ObservableCollection<ViewDefinition>();
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public ObservableCollection<GridColumn> Columns { get; }

        public ObservableCollection<ViewDefinition> DetailsViewDefinition { get; }

        /// <summary>Columns are always the ones given in Columns.</summary>
        public bool AutoGenerateColumns { get; set; }

        /// <summary>Relations are always the ones given in DetailsViewDefinition.</summary>
        public bool AutoGenerateRelations { get; set; }

        public GridSelectionMode SelectionMode
        {
            get { return selectionMode; }
            set
            {
                selectionMode = value;
                grid.SelectionMode = value == GridSelectionMode.Single ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
                grid.IsHitTestVisible = value != GridSelectionMode.None;
            }
        }

        /// <summary>Closes every record's details view.</summary>
        public void CollapseAllDetailsView()
        {
            for (int i = 0; i < grid.Items.Count; i++)
            {
                if (grid.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row)
                {
                    row.DetailsVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>Opens the details view of the record at the index.</summary>
        public void ExpandDetailsViewAt(int recordIndex)
        {
            if (recordIndex < 0 || recordIndex >= grid.Items.Count)
            {
                return;
            }
            grid.ScrollIntoView(grid.Items[recordIndex]);
            grid.UpdateLayout();
            if (grid.ItemContainerGenerator.ContainerFromIndex(recordIndex) is DataGridRow row)
            {
                row.DetailsVisibility = Visibility.Visible;
            }
        }

        /// <summary>Scrolls the record at the row index into view.</summary>
        public void ScrollInView(RowColumnIndex rowColumnIndex)
        {
            if (rowColumnIndex.RowIndex >= 0 && rowColumnIndex.RowIndex < grid.Items.Count)
            {
                grid.ScrollIntoView(grid.Items[rowColumnIndex.RowIndex]);
            }
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            grid.Columns.Clear();
            foreach (GridColumn column in Columns)
            {
                DataGridColumn shown;
                if (column is GridTemplateColumn template)
                {
                    shown = new DataGridTemplateColumn { CellTemplate = template.CellTemplate };
                }
                else
                {
                    shown = new DataGridTextColumn { Binding = new Binding(column.MappingName) };
                }
                shown.Header = column.HeaderText;
                shown.SortMemberPath = column.MappingName;
                shown.Width = double.IsNaN(column.Width) ? DataGridLength.Auto : new DataGridLength(column.Width);
                grid.Columns.Add(shown);
            }
        }

        /// <summary>Moves the one child grid under the record being expanded and gives it that record's collection.</summary>
        private void Grid_LoadingRowDetails(object sender, DataGridRowDetailsEventArgs e)
        {
            GridViewDefinition definition = null;
            foreach (ViewDefinition item in DetailsViewDefinition)
            {
                definition = item as GridViewDefinition;
                if (definition != null)
                {
                    break;
                }
            }
            ContentControl host = e.DetailsElement as ContentControl;
            if (definition == null || definition.DataGrid == null || host == null)
            {
                return;
            }
            if (definition.DataGrid.Parent is ContentControl previous)
            {
                previous.Content = null;
            }
            object related = string.IsNullOrEmpty(definition.RelationalColumn) ? null
                : e.Row.Item?.GetType().GetProperty(definition.RelationalColumn)?.GetValue(e.Row.Item);
            definition.DataGrid.ItemsSource = related as IEnumerable;
            host.Content = definition.DataGrid;
        }
    }
}
