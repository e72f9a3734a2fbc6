// Stand-in for the paid Syncfusion WPF controls (SfDataGrid): a row and column position; a plain stand-in.
namespace Syncfusion.UI.Xaml.ScrollAxis
{
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
        }
    }
}
