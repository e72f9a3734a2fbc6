// Stand-in for the paid Syncfusion WPF controls (SfDataGrid): a row and column position.
namespace Syncfusion.UI.Xaml.ScrollAxis
{
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }
    }
}
