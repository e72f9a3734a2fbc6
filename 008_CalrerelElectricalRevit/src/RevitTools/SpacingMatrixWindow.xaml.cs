/*
 * Edits a conduit spacing matrix that all instances of this window share through a static
 * property, which is created on first use. The grid is bound to the shared matrix's data, Save
 * keeps it, and Cancel puts back the clone taken when the window opened.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrerel.Electrical.Revit.RevitTools
{
    /// <summary>
    /// Interaction logic for SpacingMatrixWindow.xaml
    /// </summary>
    public partial class SpacingMatrixWindow : Window
    {
        private static ConduitSpacingMatrix conduitSpacingMatrix { get; set; }

        public ConduitSpacingMatrix _conduitSpacingMatrix
        {
            get
            {
                if (conduitSpacingMatrix == null)
                {
                    conduitSpacingMatrix = new ConduitSpacingMatrix();
                }

                return conduitSpacingMatrix;
            }
        }

        private ConduitSpacingMatrix backupSpacingMatrix { get; set; }

        public SpacingMatrixWindow()
        {
            InitializeComponent();

            backupSpacingMatrix = _conduitSpacingMatrix.Clone();

            spacingMatrixDataGrid.ItemsSource = _conduitSpacingMatrix.ConduitSpacingData;
        }


        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            conduitSpacingMatrix = _conduitSpacingMatrix;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the shared matrix with the Clone taken in the constructor, so later windows
            // open on that object.
            conduitSpacingMatrix = backupSpacingMatrix;
            Close();
        }
    }
}
