/*
 * Lets the user pick a device family and a cover for one slot of a bracket, shows the chosen
 * device's electrical values, and on save builds a DevicePositionData exposed in the public
 * positionData field. The constructor records the bracket and slot, then fills both combo boxes
 * from DeviceSettingsVM. Choosing a device writes its voltage, pole count and per-phase loads into
 * text boxes with unit suffixes. Saving strips the " VA" suffix again, builds the ID and
 * description, writes the description into the shared InWallDeviceDialog's text block for that
 * slot, and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Calrerel.Electrical.Revit.Helpers;


namespace Calrerel.Electrical.Revit.InWallDevice
{
    /// <summary>
    /// Interaction logic for DeviceSelector.xaml
    /// </summary>
    public partial class DeviceSelector : Window
    {
        /// <summary>
        /// Supplies the family name lists and device properties; it is created in the constructor
        /// before either combo box is filled.
        /// </summary>
        private DeviceSettingsVM deviceSettingsVM;
        /// <summary>
        /// Stays null unless a save passes validation.
        /// </summary>
        public DevicePositionData positionData;
        /// <summary>
        /// Assigned only in saveButton_Click, so it is null until a successful save.
        /// </summary>
        private string deviceID { get; set; }
        private string bracketPosition { get; set; }
        private string devicePosition { get; set; }
        /// <summary>
        /// Set by deviceComboBox_SelectionChanged. The local of the same name in saveButton_Click
        /// shadows it and does not write to it.
        /// </summary>
        private string deviceName { get; set; }
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
        }
        public string DeviceID
        {
            get
            {
                return deviceID;
            }
        }
        /// <summary>
        /// BracketPosition must be numeric text that fits an Int16, because saving converts it.
        /// PositionName is shown in the label and, without its "Device " prefix, names the slot.
        /// </summary>
        public DeviceSelector(string BracketPosition, string PositionName)
        {
            InitializeComponent();
            bracketPosition = BracketPosition;
            boxPositionLabel.Content = PositionName;
            devicePosition = PositionName;
            deviceSettingsVM = new DeviceSettingsVM();                          
            buildDeviceList();
            buildCoverList();
        }


        private void buildDeviceList()
        {
            deviceComboBox.ItemsSource = deviceSettingsVM.GetFamilyNameList("Device");
        }

        private void buildCoverList()
        {
            coverComboBox.ItemsSource = deviceSettingsVM.GetFamilyNameList("Cover");
        }

        /// <summary>
        /// Width 0 hides a phase panel, and 110 shows it again. A hidden panel's text box is still
        /// read by GetApparentLoadList.
        /// </summary>
        private void showPhase2Info()
        {
            phase2StackPanel.Width = 110;
        }

        private void showPhase3Info()
        {
            phase3StackPanel.Width = 110;
        }

        private void hidePhase2Info()
        {
            phase2StackPanel.Width = 0;
        }

        private void hidePhase3Info()
        {
            phase3StackPanel.Width = 0;
        }

        /// <summary>
        /// Does nothing unless both positions are set. Otherwise it enlarges the shared dialog to
        /// 600 and gives row 3 of the bracket's grid star height so the description row appears,
        /// then writes the text.
        /// </summary>
        private void UpdateDeviceDescription(string deviceDescription)
        {
            if(!string.IsNullOrEmpty(bracketPosition) && !string.IsNullOrEmpty(devicePosition))
            {
                InWallDeviceDialog inWallDeviceDialog = InWallDeviceDialog.Instance;
                inWallDeviceDialog.Height = 600;
                inWallDeviceDialog.MinHeight = 600;
                TextBlock deviceDescriptionBox = inWallDeviceDialog.GetTextBlockFromBracketAndDevicePosition(bracketPosition, devicePosition.Replace("Device ", ""));
                inWallDeviceDialog.GetGridFromBracketPostion(bracketPosition).RowDefinitions[3].Height = new GridLength(100, GridUnitType.Star);

                deviceDescriptionBox.Text = deviceDescription;
            }         

        }

        /// <summary>
        /// Each non-empty phase box is parsed with the current culture after " VA" is removed. Text
        /// that fails to parse is skipped silently, so the list can hold fewer than three values
        /// and later phases move forward. For example, "abc VA", "5 VA" and an empty box give [5].
        /// </summary>
        private List<double> GetApparentLoadList()
        {
            List<double> ApparentLoadList = new List<double>();
           

            if (!string.IsNullOrEmpty(phase1TextBox.Text))
            {
                try
                {
                    ApparentLoadList.Add(Convert.ToDouble(phase1TextBox.Text.Replace(" VA", "")));
                }
                catch (Exception) { }
            }

            if (!string.IsNullOrEmpty(phase2TextBox.Text))
            {
                try
                {
                    ApparentLoadList.Add(Convert.ToDouble(phase2TextBox.Text.Replace(" VA", "")));
                }
                catch (Exception) { }
            }

            if (!string.IsNullOrEmpty(phase3TextBox.Text))
            {
                try
                {
                    ApparentLoadList.Add(Convert.ToDouble(phase3TextBox.Text.Replace(" VA", "")));
                }
                catch (Exception) { }
            }

            return ApparentLoadList;
        }

        /// <summary>
        /// Paired with the Unchecked handler: each adds or removes the same 150 units of window
        /// height, so they must stay in step.
        /// </summary>
        private void circuitingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.Height += 150;
            mainGrid.RowDefinitions[1].Height = new GridLength(150);

        }

        private void circuitingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Height -= 150;
            mainGrid.RowDefinitions[1].Height = new GridLength(1);
        }

        /// <summary>
        /// Only "1", "2" and "3" change the panels. Any other value leaves them as they are.
        /// </summary>
        private void poleCountComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = (sender as ComboBox).SelectedItem.ToString();
            switch (selectedItem)
            {
                case "1":
                    hidePhase2Info();
                    hidePhase3Info();
                    break;
                case "2":
                    showPhase2Info();
                    hidePhase3Info();
                    break;
                case "3":
                    showPhase2Info();
                    showPhase3Info();
                    break;
            }


        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            // Both a device and a cover must be chosen before anything is built or stored.
            if (!string.IsNullOrEmpty((string)deviceComboBox.SelectedItem) && !string.IsNullOrEmpty((string)coverComboBox.SelectedItem))
            {
                
                var coverName = coverComboBox.SelectedItem.ToString();
                var deviceName = deviceComboBox.SelectedItem.ToString();
                int poleCount;
                // An empty box means 0 poles. Other text must parse as a short, so "2.5" or
                // "70000" shows the error and keeps the window open.
                if(string.IsNullOrEmpty(poleCountTextBox.Text))
                {
                    poleCount = 0;
                }
                else
                {
                    short parsedPoleCount;
                    if (!short.TryParse(poleCountTextBox.Text, out parsedPoleCount))
                    {
                        MessageBox.Show("Make sure the pole count is a whole number", "Device Configuration Error", MessageBoxButton.OK);
                        return;
                    }
                    poleCount = parsedPoleCount;
                }

                // The voltage text is kept as shown, including the " V" suffix added on device
                // selection, such as "120 V".
                string voltage;
                if (string.IsNullOrEmpty(voltageTextBox.Text))
                {
                    voltage = "";
                }
                else
                {
                    voltage = voltageTextBox.Text;
                }

                var apparentLoadList = GetApparentLoadList();

                // The ID is the bracket position, a dash, and the slot button's text without its
                // "Device " prefix. For example, bracket "2" and "Device 1" give "2-1". The same
                // stripping in UpdateDeviceDescription finds the parent's text block, so the two
                // must stay in step.
                deviceID = (bracketPosition + "-" + devicePosition.Replace("Device ", ""));

                positionData = new DevicePositionData(deviceName, coverName, Convert.ToInt16(bracketPosition), this.DeviceID, circuitingCheckBox.IsChecked.Value, poleCount, voltage, apparentLoadList);

                // The slot description is written into the shared dialog before the window closes.
                UpdateDeviceDescription(positionData.DeviceDescription);

                Close();
            }
            else
            {
                MessageBox.Show("Make sure both device and cover are selected", "Device Configuration Error", MessageBoxButton.OK);
            }
            
                        
        }

        private void customizeButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceConfigurator deviceConfigurator = new DeviceConfigurator();
            WindowOwnerHelper.SetOwnerToApplicationWindow(deviceConfigurator);
            // Shown modally, so this handler blocks until the configurator closes.
            deviceConfigurator.ShowDialog();
        }

        private void deviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           

            if(!string.IsNullOrEmpty((string)deviceComboBox.SelectedItem))
            {
                var deviceComponent = deviceSettingsVM.GetDeviceComponent(deviceComboBox.SelectedItem.ToString());

                // Each property is read by key and given a unit suffix. The " VA" suffix must
                // match what GetApparentLoadList removes.
                voltageTextBox.Text = deviceComponent.Properties["Voltage"] + " V";
                poleCountTextBox.Text = deviceComponent.Properties["Number of Poles"];

                phase1TextBox.Text = deviceComponent.Properties["Apparent Load Phase 1"] + " VA";
                phase2TextBox.Text = deviceComponent.Properties["Apparent Load Phase 2"] + " VA";
                phase3TextBox.Text = deviceComponent.Properties["Apparent Load Phase 3"] + " VA";

                deviceName = (string)deviceComboBox.SelectedItem;
            }
        }
    }
}
