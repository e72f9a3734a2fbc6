/*
 * Code-behind for a WPF window where the user sets up a device and can optionally enter circuiting
 * details. Checking the circuiting box enlarges the window and its second grid row by 150 and
 * fills the pole-count combo with 1 to 3. The chosen pole count then widens or collapses the phase
 * 2 and 3 panels, and unchecking the box reverses the size change. Saving only closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Calrerel.Electrical.Revit.InWallDevice
{
    /// <summary>
    /// Interaction logic for DeviceConfigurator.xaml
    /// </summary>
    public partial class DeviceConfigurator : Window
    {
        public DeviceConfigurator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both the window and row 1 grow by 150, so the other rows keep their size while the pole
        /// section opens. The unchecked handler subtracts the same amount, so checks and unchecks
        /// must alternate to return to the starting height.
        /// </summary>
        private void circuitingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            //Expand so we can see the other controls that let us let the user
            //enter additional pole info.
            this.Height += 150;
            this.mainGrid.RowDefinitions[1].Height = new GridLength(150);
            // Rebuilding the list on every check resets the selection to "1", which runs the
            // selection handler and collapses the phase 2 and 3 panels, so an earlier pole count
            // is not kept.
            buildPoleCountList();
        }

        private void circuitingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            //Shrink back down again.
            this.Height -= 150;
            this.mainGrid.RowDefinitions[1].Height = new GridLength(1);
        }

        private void poleCountComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox comboBox = sender as System.Windows.Controls.ComboBox;
            string val = comboBox.SelectedItem.ToString();

            // "2" shows only phase 2, "3" shows phases 2 and 3, and any other string matches no
            // case and leaves the panel widths unchanged.
            switch (val)
            {
                case "1":
                    {
                        hidePhase2Info();
                        hidePhase3Info();
                        break;
                    }
                case "2":
                    {
                        showPhase2Info();
                        hidePhase3Info();
                        break;
                    }
                case "3":
                    {
                        showPhase2Info();
                        showPhase3Info();
                        break;
                    }
            }
        }

        private List<double> GetApparentLoadList()
        {
            List<double> apparentLoads = new List<double>();

            if (!string.IsNullOrEmpty(this.phase1TextBox.Text))
            {
                try
                {
                    apparentLoads.Add(Convert.ToDouble(this.phase1TextBox.Text));
                }
                catch (Exception)
                { }
            }


            if (!string.IsNullOrEmpty(this.phase2TextBox.Text))
            {
                try
                {
                    apparentLoads.Add(Convert.ToDouble(this.phase2TextBox.Text));
                }
                catch (Exception)
                { }
            }

            if (!string.IsNullOrEmpty(this.phase3TextBox.Text))
            {
                try
                {
                    apparentLoads.Add(Convert.ToDouble(this.phase3TextBox.Text));
                }
                catch (Exception)
                { }
            }

            return apparentLoads;
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buildPoleCountList()
        {
            List<string> values = new List<string>() { "1","2","3"};
            this.poleCountComboBox.ItemsSource = values;
            this.poleCountComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Panels are shown or hidden by setting their width to 110 or 0, not by changing
        /// visibility.
        /// </summary>
        private void showPhase2Info()
        {
            this.phase2StackPanel.Width = 110;
        }

        private void showPhase3Info()
        {
            this.phase3StackPanel.Width = 110;
        }

        private void hidePhase2Info()
        {
            this.phase2StackPanel.Width = 0;
        }

        private void hidePhase3Info()
        {
            this.phase3StackPanel.Width = 0;
        }
    }
}
