/*
 * Implements the WPF dialog that builds an in-wall device configuration and hands it to an
 * InWallPrefabDevice, which creates and loads a family type into the Revit document. Choosing a
 * bracket fills the three box lists and reads the bracket's "Box Positions" property. That value
 * opens one to three 275-pixel position columns, and each open column gets a BracketPositionData
 * seeded with box "None". Choosing a box in a column reveals that column's device buttons and ring
 * checkboxes, and each handler gets the position number by stripping a fixed prefix from the
 * sending control's Name. The static Instance points at the most recently constructed dialog until
 * that dialog closes.
 */
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Calrerel.Electrical.Revit.InWallDevice
{
    /// <summary>
    /// This dialog controls the UI for the Custom In-Wall Device Family Creation Tool.
    /// </summary>
    public partial class InWallDeviceDialog : Window
    {

        /// <summary>
        /// Revit document received from the caller; it is used only when generateFamilyButton_Click
        /// asks the prefab device to create and load the family type.
        /// </summary>
        private Document document;
        /// <summary>
        /// Supplies the family name lists and the component lookup for the selected bracket, and is
        /// also the window's DataContext for bindings.
        /// </summary>
        private DeviceSettingsVM deviceSettingsVM;

        /// <summary>
        /// Collects every choice made in the dialog: bracket name, device name, and per-position
        /// box, rings and devices. It is assigned after the bracket list is filled, so no handler
        /// that uses it may run before the constructor reaches that line.
        /// </summary>
        private InWallPrefabDevice prefabDevice;
        public InWallPrefabDevice PrefabDevice { get { return prefabDevice; } }

        /// <summary>
        /// Set as the constructor's last step and reset to null by Clear when the window closes.
        /// Constructing a second dialog overwrites the reference to the first.
        /// </summary>
        private static InWallDeviceDialog _Instance;
        public static InWallDeviceDialog Instance { get { return _Instance; } }

        /// <summary>
        /// The order matters here: InitializeComponent must come first so the named controls exist,
        /// and the view model must exist before BuildBracketList reads from it. Hiding the
        /// per-position controls comes last, after the prefab device is created.
        /// </summary>
        public InWallDeviceDialog(Document document)
        {
            this.document = document;
            InitializeComponent();
            deviceSettingsVM = new DeviceSettingsVM();
            this.DataContext = deviceSettingsVM;
            BuildBracketList();
            prefabDevice = new InWallPrefabDevice();
            SetInitialVisibilityAndWindowSettings();
        
            _Instance = this;
        }

        /// <summary>
        /// Maps the bracket position strings "1", "2" and "3" to their column grids. Any other
        /// value, including null, falls to default and returns null.
        /// </summary>
        public System.Windows.Controls.Grid GetGridFromBracketPostion(string bracketPosition)
        {
            switch (bracketPosition)
            {
                case "1":
                    return positionGrid1;
                case "2":
                    return positionGrid2;
                case "3":
                    return positionGrid3;
                default:
                    return null;
            }
        } 

        /// <summary>
        /// The first argument picks the column and the second picks the upper or lower slot. The
        /// device position is the first digit in the control name and the bracket position is the
        /// trailing digit, so ("2", "1") returns boxPosition1TextBlock2. Any unknown value at
        /// either level returns null.
        /// </summary>
        public TextBlock GetTextBlockFromBracketAndDevicePosition(string bracketPosition, string devicePosition)
        {
            switch (bracketPosition)
            {
                case "1":
                    switch (devicePosition)
                    {
                        case "1":
                            return boxPosition1TextBlock1;
                        case "2":
                            return boxPosition2TextBlock1;
                        default:
                            return null;
                    }
                case "2":
                    switch (devicePosition)
                    {
                        case "1":
                            return boxPosition1TextBlock2;
                        case "2":
                            return boxPosition2TextBlock2;
                        default:
                            return null;
                    }
                case "3":
                    switch (devicePosition)
                    {
                        case "1":
                            return boxPosition1TextBlock3;
                        case "2":
                            return boxPosition2TextBlock3;
                        default:
                            return null;
                    }
                default:
                    return null;
            }
        }

        
        /// <summary>
        /// Fills the bracket drop-down with the family names the view model lists under the
        /// "Bracket" category.
        /// </summary>
        private void BuildBracketList()
        {
            bracketComboBox.ItemsSource = deviceSettingsVM.GetFamilyNameList("Bracket");
        }


        /// <summary>
        /// All three box lists share one name list instance, headed by "None" (an empty position).
        /// </summary>
        private void BuildBoxList(bool inheritPriorSettings)
        {
            // All three box drop-downs are given this same list object, so they always offer
            // identical choices.
            var boxNameList = deviceSettingsVM.GetFamilyNameList("Box");
            // "None" is put at index 0 so it stands for an empty position. clearPositionData
            // depends on this when it resets the drop-downs with SelectedIndex = 0.
            boxNameList.Insert(0, "None");
            boxComboBox1.ItemsSource = boxNameList;
            boxComboBox2.ItemsSource = boxNameList;
            boxComboBox3.ItemsSource = boxNameList;
        }


        /// <summary>
        /// With checkState true, it loads the extension ring names into the drop-down for the given
        /// position and shows it. With checkState false, it first blanks that position's extension
        /// ring in the prefab device and then hides the drop-down. A position other than "1" to "3"
        /// changes no control, though the unchecked branch still passes that position to
        /// UpdateExtensionRingData.
        /// </summary>
        private void BuildExtensionRingList(string position, bool checkState)
        {


            if (checkState) 
            {
                // The name list is fetched again on every check and assigned as a new ItemsSource,
                // so the drop-down always reflects the view model's current list.
                var nameList = deviceSettingsVM.GetFamilyNameList("ExtensionRing");

                switch (position)
                {
                    case "1":
                        extensionRingComboBox1.ItemsSource = nameList;
                        extensionRingComboBox1.Visibility = Visibility.Visible;
                        break;
                    case "2":
                        extensionRingComboBox2.ItemsSource = nameList;
                        extensionRingComboBox2.Visibility = Visibility.Visible;
                        break;
                    case "3":
                        extensionRingComboBox3.ItemsSource = nameList;
                        extensionRingComboBox3.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            } else
            {
                // The stored choice is blanked before the drop-down is hidden, so a hidden ring is
                // never carried into the generated family.
                prefabDevice.UpdateExtensionRingData( position, string.Empty);
                switch (position) 
                {
                    case "1":
                        extensionRingComboBox1.Visibility = Visibility.Hidden;
                        break;
                    case "2":
                        extensionRingComboBox2.Visibility = Visibility.Hidden;
                        break;
                    case "3":
                        extensionRingComboBox3.Visibility = Visibility.Hidden;
                        break;
                    default:
                        break;
                }        
            }
        }

        /// <summary>
        /// Works like BuildExtensionRingList for mud rings, with one difference when unchecked. The
        /// mud ring data is still blanked, but the mud ring drop-down stays visible while the same
        /// position's extension ring checkbox is checked.
        /// </summary>
        private void BuildMudRingList(string position, bool checkState)
        {

            if ( checkState )
            {
                var nameList = deviceSettingsVM.GetFamilyNameList("MudRing");

                switch (position)
                {
                    case "1":
                        mudRingComboBox1.ItemsSource = nameList;
                        mudRingComboBox1.Visibility = Visibility.Visible;
                        break;
                    case "2":
                        mudRingComboBox2.ItemsSource = nameList;
                        mudRingComboBox2.Visibility = Visibility.Visible;
                        break;
                    case "3":
                        mudRingComboBox3.ItemsSource = nameList;
                        mudRingComboBox3.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            } else 
            {
                // This runs before the extension ring check below, so the mud ring choice is
                // cleared even when the drop-down stays on screen.
                prefabDevice.UpdateMudRingData(position, string.Empty); 
                switch (position)
                {
                    case "1":
                        // Reading .Value on the nullable IsChecked requires the checkbox to be in
                        // a definite checked or unchecked state.
                        if (extensionRingCheckBox1.IsChecked.Value)
                        {
                            return;
                        }
                        mudRingComboBox1.Visibility = Visibility.Hidden;
                        break;
                    case "2":
                        if (extensionRingCheckBox2.IsChecked.Value)
                        {
                            return;
                        }
                        mudRingComboBox2.Visibility = Visibility.Hidden;
                        break;
                    case "3":
                        if (extensionRingCheckBox3.IsChecked.Value)
                        {
                            return;
                        }
                        mudRingComboBox3.Visibility = Visibility.Hidden;
                        break;
                    default:
                        break;
                }

            }
        }

        /// <summary>
        /// Sets the starting state: the window is at its minimum size, all three position columns
        /// have zero width, and the ring checkboxes and device buttons stay hidden until a bracket
        /// and a box are chosen.
        /// </summary>
        private void SetInitialVisibilityAndWindowSettings()
        {
            Width = MinWidth;
            Height = MinHeight;

            position1.Width = 0;
            position2.Width = 0;
            position3.Width = 0;

            mudRingCheckBox1.Visibility = Visibility.Hidden;
            mudRingCheckBox2.Visibility = Visibility.Hidden;
            mudRingCheckBox3.Visibility = Visibility.Hidden;

            extensionRingCheckBox1.Visibility = Visibility.Hidden;
            extensionRingCheckBox2.Visibility = Visibility.Hidden;
            extensionRingCheckBox3.Visibility = Visibility.Hidden;

            boxPosition1Button1.Visibility = Visibility.Hidden;
            boxPosition1Button2.Visibility = Visibility.Hidden;
            boxPosition1Button3.Visibility = Visibility.Hidden;
            boxPosition2Button1.Visibility = Visibility.Hidden;
            boxPosition2Button2.Visibility = Visibility.Hidden;
            boxPosition2Button3.Visibility = Visibility.Hidden;
        }

        /*Creates default settings for the position(s) - can be overriden by the user later*/
        private void CreateBracketPositions(int positionCount)
        {
            // Runs from 1 to positionCount inclusive, so the position numbers "1" to "3" match the
            // control name suffixes the handlers strip. A count of zero or less adds nothing.
            for ( int i = 1; i <= positionCount; i++ ) {
                var bracketPositionData = new BracketPositionData();
                bracketPositionData.positionNumber = i.ToString();
                // Seeds each position with "None", the same value that index 0 of the box lists
                // stands for.
                bracketPositionData.SetBoxType("None");
                prefabDevice.AddBracketPositionData(bracketPositionData);
            }
        }

        /// <summary>
        /// Opens one 275-pixel column per position and collapses the rest to zero width. The
        /// window's minimum and current width go to 375 for one position, 600 for two and 875 for
        /// three, and then one BracketPositionData is created per position. Any other count changes
        /// neither the layout nor the data.
        /// </summary>
        private void ShowPositions(int positionCount)
        {
            
            switch (positionCount)
            {
                case 1:
                    position1.Width = 275;
                    position2.Width = 0;
                    position3.Width = 0;
                    MinWidth = 375;
                    Width = 375;
                    CreateBracketPositions(1);
                    break;
                case 2:
                    position1.Width = 275;
                    position2.Width = 275;
                    position3.Width = 0;
                    MinWidth = 600;
                    Width = 600;
                    CreateBracketPositions(2);
                    break;
                case 3:
                    position1.Width = 275;
                    position2.Width = 275;
                    position3.Width = 275;
                    MinWidth = 875;
                    Width = 875;
                    CreateBracketPositions(3);
                    break;
                default:
                    break;
            }

            // The height is raised only while MinHeight is still below 420, so in practice this
            // happens the first time a position count is shown. After that the user's height is
            // kept. The star height of 250 is a proportional weight for row 1 of mainGrid.
            if (MinHeight < 420)
            {
                MinHeight = 420;
                Height = 420;
                mainGrid.RowDefinitions[1].Height = new GridLength(250, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Sets every box drop-down back to index 0, which is "None". Each drop-down whose
        /// selection actually changes raises boxComboBox_SelectionChanged, and that handler hides
        /// the position's controls and blanks its device data.
        /// </summary>
        private void clearPositionData()
        {
            boxComboBox1.SelectedIndex = 0;
            boxComboBox2.SelectedIndex = 0;
            boxComboBox3.SelectedIndex = 0;
        }

        /// <summary>
        /// Drops the static reference so Instance no longer returns a closed window.
        /// </summary>
        private void Clear()
        {
            _Instance = null;
        }
        /// <summary>
        /// Handles a change of bracket. If no positions are stored yet, it only refills the box
        /// lists. Otherwise it asks whether to reset: Yes empties the position dictionary, refills
        /// the lists and resets the drop-downs to "None", while No refills the lists and keeps the
        /// stored positions. It then shows columns for the new bracket and records the bracket's
        /// name.
        /// </summary>
        private void bracketComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ( prefabDevice.bracketPositionDictionaryIsEmpty() )
            {
                BuildBoxList(false);
                
            }
            else if (MessageBox.Show("Reset Bracket Positions?", "Bracket Changed", MessageBoxButton.YesNo)==MessageBoxResult.Yes)
            {
                 prefabDevice.ClearBracketPositionDictionary();
                BuildBoxList(true);
                clearPositionData();
            }
            else
            {
                BuildBoxList(false);
            }

            // The cast assumes the event came from a ComboBox with a selected item. The selected
            // name is then used to look up the bracket's component in the view model.
            ComboBox comboBox = sender as ComboBox;
            var selectedBracket = comboBox.SelectedItem.ToString();
            var bracketComponent = deviceSettingsVM.GetDeviceComponent(selectedBracket);

            // The "Box Positions" property is compared as a string. A value other than "1", "2" or
            // "3" leaves both the layout and the position data unchanged.
            switch (bracketComponent.Properties["Box Positions"])
            {
                case "1":
                    ShowPositions(1);
                    break;
                case "2":
                    ShowPositions(2);
                    break;
                case "3":
                    ShowPositions(3);
                    break;
                default:
                    break;
            }

            PrefabDevice.UpdateBracketName((string)bracketComboBox.SelectedItem);
        }

        /// <summary>
        /// Both device buttons in a column end with that column's bracket position. For example,
        /// "boxPosition2Button3" becomes "3" once both prefixes are removed.
        /// </summary>
        private void boxPositionButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var position = button.Name.Replace("boxPosition1Button", "")
                                        .Replace("boxPosition2Button", "");
            // The button's current caption is passed along with the position. ShowDialog blocks
            // until the selector closes.
            var catalogDialog = new DeviceSelector(position, button.Content.ToString());
            WindowOwnerHelper.SetOwnerToApplicationWindow(catalogDialog);
            catalogDialog.ShowDialog();

            // Device data is stored only when the selector comes back with a non-empty DeviceID.
            // Closing the selector without a choice leaves the position as it was.
            if (!(String.IsNullOrEmpty(catalogDialog.DeviceID)))
            {
                prefabDevice.AddDevicePositionData(position, catalogDialog.positionData);
            }
        }

        /// <summary>
        /// The family is generated only when both a bracket and a device name are present, and the
        /// window then closes. If either is missing, Yes closes without generating anything and No
        /// leaves the dialog open so the missing value can be filled in.
        /// </summary>
        private void generateFamilyButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(String.IsNullOrEmpty((string)bracketComboBox.SelectedItem)) && !(String.IsNullOrEmpty(deviceNameTextBox.Text)))
            {
                prefabDevice.CreateAndLoadFamilyType(document);
                Close();

            }
            else
            {
                if ( MessageBox.Show("Configuration is missing Device Name or Bracket.\nClose without saving?", "Missing Data Error", MessageBoxButton.YesNo)==MessageBoxResult.Yes)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Passes the checkbox's actual IsChecked value instead of assuming true, so
        /// BuildMudRingList takes its clear-and-hide branch whenever this runs while the box is
        /// unchecked.
        /// </summary>
        private void mudRingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            var position = checkbox.Name.Replace("mudRingCheckBox", "");
            BuildMudRingList(position, checkbox.IsChecked.Value);
        }

        /// <summary>
        /// Works the same way as the mud ring handler, with the position taken from the trailing
        /// digit of "extensionRingCheckBoxN".
        /// </summary>
        private void extensionRingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            var position = checkbox.Name.Replace("extensionRingCheckBox", "");
            BuildExtensionRingList(position, checkbox.IsChecked.Value);
        }

        /// <summary>
        /// Pushes the name to the prefab device on every text change, so the name stored there
        /// always matches the text box.
        /// </summary>
        private void deviceNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            var deviceName = textbox.Text;
            prefabDevice.UpdatePrefabeDeviceName(deviceName);
        }

        /// <summary>
        /// Choosing "None" records "None" as the box, blanks that position's device data, and hides
        /// both device buttons and both ring checkboxes. Any other box is recorded and those four
        /// controls are shown. The ring drop-downs and the stored ring choices are not changed
        /// here.
        /// </summary>
        private void boxComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var position = comboBox.Name.Replace("boxComboBox", "");
            
            // The comparison is against the same "None" text that BuildBoxList inserts at index 0,
            // so the two must stay identical.
            if (comboBox.SelectedItem.ToString() == "None")
            {
                switch (position)
                {
                    case "1":
                        prefabDevice.UpdateBoxData("1", comboBox.SelectedItem.ToString());
                        prefabDevice.SetDevicePositionDataToBlank("1");
                        boxPosition1Button1.Visibility = Visibility.Hidden;
                        boxPosition2Button1.Visibility = Visibility.Hidden;
                        mudRingCheckBox1.Visibility = Visibility.Hidden;
                        extensionRingCheckBox1.Visibility = Visibility.Hidden;
                        break;
                    case "2":
                        prefabDevice.UpdateBoxData("2", comboBox.SelectedItem.ToString());
                        prefabDevice.SetDevicePositionDataToBlank("2");
                        boxPosition1Button2.Visibility = Visibility.Hidden;
                        boxPosition2Button2.Visibility = Visibility.Hidden;
                        mudRingCheckBox2.Visibility = Visibility.Hidden;
                        extensionRingCheckBox2.Visibility = Visibility.Hidden;
                        break;
                    case "3":
                        prefabDevice.UpdateBoxData("3", comboBox.SelectedItem.ToString());
                        prefabDevice.SetDevicePositionDataToBlank("3");
                        boxPosition1Button3.Visibility = Visibility.Hidden;
                        boxPosition2Button3.Visibility = Visibility.Hidden;
                        mudRingCheckBox3.Visibility = Visibility.Hidden;
                        extensionRingCheckBox3.Visibility = Visibility.Hidden;
                        break;
                    default:
                        break;
                }
            }
            else
            {

                switch (position)
                {
                    case "1":
                        prefabDevice.UpdateBoxData("1", comboBox.SelectedItem.ToString());
                        boxPosition1Button1.Visibility = Visibility.Visible;
                        boxPosition2Button1.Visibility = Visibility.Visible;
                        mudRingCheckBox1.Visibility = Visibility.Visible;
                        extensionRingCheckBox1.Visibility = Visibility.Visible;
                        break;
                    case "2":
                        prefabDevice.UpdateBoxData("2", comboBox.SelectedItem.ToString());
                        boxPosition1Button2.Visibility = Visibility.Visible;
                        boxPosition2Button2.Visibility = Visibility.Visible;
                        mudRingCheckBox2.Visibility = Visibility.Visible;
                        extensionRingCheckBox2.Visibility = Visibility.Visible;
                        break;
                    case "3":
                        prefabDevice.UpdateBoxData("3", comboBox.SelectedItem.ToString());
                        boxPosition1Button3.Visibility = Visibility.Visible;
                        boxPosition2Button3.Visibility = Visibility.Visible;
                        mudRingCheckBox3.Visibility = Visibility.Visible;
                        extensionRingCheckBox3.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Records the chosen mud ring name for the position given by the trailing digit of the
        /// drop-down's name.
        /// </summary>
        private void mudRingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var position = comboBox.Name.Replace("mudRingComboBox", "");
            prefabDevice.UpdateMudRingData(position, comboBox.SelectedItem.ToString());
        }

        /// <summary>
        /// Records the chosen extension ring name for the position given by the trailing digit of
        /// the drop-down's name.
        /// </summary>
        private void extensionRingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var position = comboBox.Name.Replace("extensionRingComboBox", "");
            prefabDevice.UpdateExtensionRingData(position, comboBox.SelectedItem.ToString());
        }

        /// <summary>
        /// Runs after the window has closed and clears the static Instance.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Opens the catalog dialog modally, owned by the application window. Nothing is read back
        /// from it afterwards.
        /// </summary>
        private void catalogsButton_Click(object sender, RoutedEventArgs e)
        {
            var catalogDialog = new CatalogDialog();
            WindowOwnerHelper.SetOwnerToApplicationWindow(catalogDialog);
            catalogDialog.ShowDialog();
        }
    }

    /// <summary>
    /// Holds the state of one bracket position: box, mud ring and extension ring names plus the
    /// devices keyed by ID. The names can be written only through the Set methods and read only
    /// through the read-only getters.
    /// </summary>
    public class BracketPositionData
    {
        string boxName { get; set; }
        string boxParameter { get; set; }
        string mudRingName { get; set; }
        string mudRingParameter { get; set; }
        string extensionRingName { get; set; }
        string extensionRingParameter { get; set; }
        /// <summary>
        /// Takes the values "1" to "3" from CreateBracketPositions, matching the suffixes on the
        /// dialog's control names.
        /// </summary>
        public string positionNumber { get; set; }
        public string MudRingName { get { return mudRingName; } }
        public string ExtensionRingName { get { return extensionRingName; } }
        /// <summary>
        /// Devices are keyed by their DeviceId, so a position holds at most one entry per ID.
        /// </summary>
        Dictionary<string, DevicePositionData> deviceData = new System.Collections.Generic.Dictionary<string, DevicePositionData>();
        public Dictionary<string, DevicePositionData> DeviceData { get { return deviceData; } }
        public string BoxName { get { return boxName; } }

        /// <summary>
        /// Adds the device or replaces an existing one: a second device with the same DeviceId
        /// overwrites the first instead of throwing. Dictionary rejects null keys, so DeviceId must
        /// not be null.
        /// </summary>
        public void AddDevicePositionData(DevicePositionData dpd)
        {
            if (deviceData.ContainsKey(dpd.DeviceId))
            {
                deviceData[dpd.DeviceId] = dpd;
            } else
            {
                deviceData.Add(dpd.DeviceId, dpd);
            }
        }
        
        

        /// <summary>
        /// CreateBracketPositions calls this with "None" to mark a position that has no box yet.
        /// </summary>
        public void SetBoxType(string BoxName)
        {
            boxName = BoxName;
        }

        public void SetMudRingtype(string MudRingName)
        {
            mudRingName = MudRingName;
        }

        public void SetExtensionRingType(string ExtensionRingType)
        {
            extensionRingName = ExtensionRingType;
        }

        /// <summary>
        /// Removes only the devices. The box, mud ring and extension ring names are left as they
        /// were.
        /// </summary>
        public void ClearDevicePositionData()
        {
            deviceData.Clear();
        }
    }
}
