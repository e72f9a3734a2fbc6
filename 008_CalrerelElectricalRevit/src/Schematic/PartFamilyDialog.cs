/*
 * Lets the user choose a part family and symbol from a Revit document. The constructor builds a
 * PartFamilyVM from the document and binds it as DataContext. Search narrows the view model's
 * AvailablePartFamilies into FilteredPartFamilies, and OK copies SelectedPartFamily into
 * PartFamilyDataToPlace with DialogResult true.
 */
using Autodesk.Revit.UI;
using System;
using System.Windows;
using Autodesk.Revit.DB;
using MessageBox = System.Windows.MessageBox;
using Syncfusion.Data.Extensions;
using System.Linq;

namespace Calrerel.Electrical.Revit.Schematic
{
    public class PartFamilyData
    {
        public string FamilyName { get; set; }
        public string SymbolName { get; set; }
    }
    public partial class PartFamilyDialog : System.Windows.Window
    {
        private PartFamilyVM _partFamilyVM;

        private Document _doc;

        public PartFamilyDialog(Document doc)

        {
            this.InitializeComponent();
            _doc = doc;

            _partFamilyVM = new PartFamilyVM(doc);

            DataContext = _partFamilyVM;
        }

        public PartFamilyData PartFamilyDataToPlace { get; set; }

        private void ButtonOKClick(object sender, RoutedEventArgs e)
        {
            PartFamilyDataToPlace = _partFamilyVM.SelectedPartFamily;

            DialogResult = true;
            Close();
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            // Null here means the caller has nothing to place.
            PartFamilyDataToPlace = null;
            DialogResult = false;
            Close();
        }

        private void searchButton_Click(object sender, RoutedEventArgs e)
        {
            // Both sides are lowercased, so the match ignores case; for example, "PAN" matches a
            // family named "Panelboard".
            var searchText = searchTextBox.Text.ToLower();

            if (!String.IsNullOrEmpty(searchText))
            {
                // Keeps entries whose family or symbol name contains the text, sorted by family
                // name.
                var possibleValues = _partFamilyVM.AvailablePartFamilies
                    .Where(x => x.FamilyName.ToLower().Contains(searchText)
                        || x.SymbolName.ToLower().Contains(searchText))
                    .OrderBy(x => x.FamilyName).ToObservableCollection();

                _partFamilyVM.FilteredPartFamilies = possibleValues;
            }
            else
            {
                // Empty text restores the full, unfiltered collection.
                _partFamilyVM.FilteredPartFamilies = _partFamilyVM.AvailablePartFamilies;
            }
        }
    }
}
