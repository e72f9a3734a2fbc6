using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.Data.Extensions;
using Calrerel.MepSystems.Strings;

namespace Calrerel.Electrical.Revit.Schematic
{
    /// <summary>
    /// Interaction logic for EquipmentSearchDialog.xaml
    /// </summary>
    public partial class EquipmentSearchDialog : System.Windows.Window
    {
        /// <summary>
        /// Keys are the names matched against the search text; the exact or chosen key is used to
        /// look up the node, so it must exist here.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, EquipmentNode> allEquipmentNodes;

        private ElectricalSchematicControl electricalSchematicControl;

        /// <summary>
        /// This is the equipment node for the selected Equipment, populated when the search is completed on close of this form.
        /// </summary>
        public EquipmentNode SelectedEquipmentNode;

        public EquipmentSearchDialog(System.Collections.Generic.Dictionary<string, EquipmentNode> allEquipmentNodes)
        {
            this.InitializeComponent();

            this.allEquipmentNodes = allEquipmentNodes;
            // Assigns the field to itself, so it stays null; nothing in this class reads it.
            this.electricalSchematicControl = electricalSchematicControl;

            this.searchTextBox.Focus();
        }
         
        // Handle search button click
        private void searchButton_Click(object sender, RoutedEventArgs e)
        {
            // Get the search text from the text box
            Dictionary<string, int> allResults = new Dictionary<string, int>();
            string exactMatch = string.Empty;
            string normalCaseSensitiveText = this.searchTextBox.Text;

            // Search through the list of names and find ones that are close to the search text
            foreach (string name in this.allEquipmentNodes.Keys)
            {
                // Both sides are upper-cased, so matching ignores case: "pnl-a" against "PNL-A"
                // gives distance 0.
                int levDistance = normalCaseSensitiveText.ToUpper().GetLevenshteinDistance(name.ToUpper());

                // max allowable lev distance is 3
                if (levDistance < 4)
                {
                    allResults.Add(name, levDistance);
                }

                // Checked after the add, so an exact match is also in the results, but the loop
                // stops and the list is never shown.
                if (levDistance == 0)
                {
                    exactMatch = name;
                    break;
                }
            }

            if (string.IsNullOrEmpty(exactMatch))
            {
                if (allResults.Count == 0)
                {
                    // Placeholder row; the list box handlers skip this exact text so it is never
                    // looked up as a key.
                    allResults.Add("No Matches Found", 0);
                }

                // Set the items source of the list box to the list of matching names
                this.possibilitiesListBox.ItemsSource
                    = allResults
                        .OrderBy(x => x.Value)
                        .ToDictionary(key => key.Key, valuePair => valuePair.Value)
                        .Keys
                            .Take(10);
            }
            else
            {
                // The node is set after Close, so a Closed handler would still see it as null.
                this.Close();
                this.SelectedEquipmentNode = allEquipmentNodes[exactMatch];
                return;
            }
        }



        // Handle mouse double click on list box item
        private void possibilitiesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click selects the highlighted name; the placeholder and empty selections are
            // ignored.
            if (!string.IsNullOrEmpty(this.possibilitiesListBox.SelectedItem as string) && (this.possibilitiesListBox.SelectedItem as string) != "No Matches Found")
            {
                this.Close();
                this.SelectedEquipmentNode = this.allEquipmentNodes[this.possibilitiesListBox.SelectedItem as string];
                return;
            }
        }

        // Handle selection changed event on list box
        private void possibilitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the highlighted name into the box so Search or Return then finds it as an
            // exact match.
            if (!string.IsNullOrEmpty(this.possibilitiesListBox.SelectedItem as string) && (this.possibilitiesListBox.SelectedItem as string) != "No Matches Found")
            {
                // Set text box text to selected item in list box
                this.searchTextBox.Text = this.possibilitiesListBox.SelectedItem as string;
            }
        }

        // Handle key down on window
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Return runs the same search as the button.
            if (e.Key == Key.Return)
            {
                searchButton_Click(this, new RoutedEventArgs());
            }
        }
    }
}
