/*
 * Shows the options for one conduit routing command and returns the user's choices through public
 * properties. The constructor chooses which fields are visible, fills the direction, bend angle
 * and conduit type lists, pre-fills any values passed in, and then checks the dimension radio
 * buttons the caller asked for. While the window is open, checking a radio button or editing a
 * dimension engages that dimension in EngagedDimensions, which holds at most two names and drops
 * the oldest first. OK runs ValidateData, which copies the visible, engaged inputs into the
 * properties, and sets approved to true only when every check passes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Electrical.Revit.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calrerel.Electrical.Revit.RevitTools
{
    /// <summary>
    /// Interaction logic for RoutingOptionsWindow.xaml
    /// </summary>
    public partial class RoutingOptionsWindow : Window
    {
        /// <summary>
        /// The text and selection handlers set this to true while they check a radio button
        /// themselves. The radio button Checked handlers then skip their own bookkeeping, so the
        /// same dimension is not added to EngagedDimensions a second time.
        /// </summary>
        private bool IsValueChangeEvent { get; set; }

        /// <summary>
        /// The caller reads this after the window closes. It is true only when OK was pressed and
        /// ValidateData passed; Cancel and failed validation both leave it false.
        /// </summary>
        public bool approved = false;

        private Autodesk.Revit.DB.Document _document;

        /// <summary>
        /// Kept for ValidateData, which requires a length for PlaceVerticalStub even though the
        /// length radio button is hidden for that command.
        /// </summary>
        private RoutingCommand _routingCommand;

        // return values
        public string ConduitTypeName { get; set; }
        /// <summary>
        /// Never pre-filled. ValidateData sets it only when the run ID text box is Visible, so
        /// otherwise it stays null.
        /// </summary>
        public string ConduitRunId { get; set; }
        /// <summary>
        /// Angle, Length, Rise, Run and Elevation are assigned by the constructor only for non-NaN
        /// arguments. A NaN argument leaves the property at 0 until ValidateData overwrites it.
        /// </summary>
        public double Angle { get; set; }
        public double Length { get; set; }
        public double Rise { get; set; }
        public double Run { get; set; }
        public double Elevation { get; set; }
        public string Direction { get; set; }
        /// <summary>
        /// Names of the dimensions the user has engaged, oldest first. Each handler that adds a
        /// name first unchecks and removes entry 0 when two are already held, which keeps the list
        /// at two or fewer. For example, [Angle, Rise] plus Run becomes [Rise, Run], and the Angle
        /// radio button is cleared.
        /// </summary>
        public List<string> EngagedDimensions { get; set; }

        /// <summary>
        /// Double arguments use NaN, and string arguments null or empty, to mean that no value is
        /// pre-filled. The drawBy flags choose which dimension radio buttons start checked.
        /// </summary>
        public RoutingOptionsWindow(RoutingCommand routingCommand, Autodesk.Revit.DB.Document doc, Autodesk.Revit.UI.UIDocument uiDocument, string direction,
            bool drawByAngle, bool drawByRise, bool drawByRun, bool drawByLength, double rise,
            double run, double angle, double length, double elevation, string conduitTypeName = "")
        {
            _document = doc;

            _routingCommand = routingCommand;

            // Must run before the helpers below, because they all touch controls that
            // InitializeComponent creates.
            InitializeComponent();

            SetVisibility(routingCommand);

            BuildDirectionList(routingCommand);

            SetWindowTitle(routingCommand);

            BuildAngleList();

            BuildConduitTypeList();

            EngagedDimensions = new List<string>();

            // The selection only takes effect when the name equals one of the names
            // BuildConduitTypeList just loaded. ConduitTypeName holds the passed name either way.
            if (!String.IsNullOrEmpty(conduitTypeName))
            {
                ConduitTypeName = conduitTypeName;
                conduitTypeComboBox.SelectedItem = ConduitTypeName;
            }

            if (!String.IsNullOrEmpty(direction))
            {
                Direction = direction;
                directionComboBox.SelectedItem = direction;
            }

            // NaN marks a length that was not supplied, and the text box is then left as it is.
            if (!Double.IsNaN(length))
            {
                Length = length;
                lengthTextBox.Text = length.ToString();
            }

            if (!Double.IsNaN(angle))
            {
                Angle = angle;
                // The angle is matched as text against the BendAngleString items from
                // BuildAngleList. It is found only when its ToString form is identical to one of
                // them.
                angleComboBox.SelectedItem = angle.ToString();
            }

            if (!Double.IsNaN(rise))
            {
                Rise = rise;
                riseTextBox.Text = rise.ToString();
            }

            if (!Double.IsNaN(run))
            {
                Run = run;
                runTextBox.Text = run.ToString();
            }

            if (!Double.IsNaN(elevation))
            {
                Elevation = elevation;
                elevationTextBox.Text = elevation.ToString();
            }

            // Pre-filling the text boxes and the angle selection above can run the change
            // handlers, which engage those dimensions. Clearing here lets only the drawBy flags
            // below decide the starting set.
            EngagedDimensions.Clear();

            // With the flag false, the Checked handlers raised below add their dimension to
            // EngagedDimensions.
            IsValueChangeEvent = false;
            // Unchecking every radio button first turns each true assignment below into a real
            // unchecked-to-checked change. Its Checked handler then runs even if a pre-fill
            // handler had already checked the button.
            angleRadioButton.IsChecked = false;
            riseRadioButton.IsChecked = false;
            runRadioButton.IsChecked = false;
            lengthRadioButton.IsChecked = false;

            // Flags are applied in the order angle, rise, run, length, and the two-entry cap
            // releases the earliest ones. With all four true, the trace is [Angle], [Angle, Rise],
            // [Rise, Run], [Run, Length], so only Run and Length stay checked.
            angleRadioButton.IsChecked = drawByAngle;
            riseRadioButton.IsChecked = drawByRise;
            runRadioButton.IsChecked = drawByRun;
            lengthRadioButton.IsChecked = drawByLength;

            // Making Revit's main window the owner keeps this window in front of Revit and
            // minimizes it together with Revit.
            var interopHelper = new System.Windows.Interop.WindowInteropHelper(this);
            interopHelper.Owner = uiDocument.Application.MainWindowHandle;
        }

        /// <summary>
        /// The strings set here are the exact values later returned in Direction. ConnectOffset
        /// gets no list, which matches its hidden direction box, and an unlisted command leaves
        /// ItemsSource unchanged.
        /// </summary>
        private void BuildDirectionList(RoutingCommand routingCommand)
        {
            switch (routingCommand)
            {
                case RoutingCommand.ConnectOffset:
                    directionComboBox.ItemsSource = null;
                    break;
                case RoutingCommand.ConnectKick:
                    directionComboBox.ItemsSource = new List<string> { "Vertical", "Horizontal"};
                    break;
                case RoutingCommand.DrawOffset:
                    directionComboBox.ItemsSource = new List<string> { "Up", "Down", "Left", "Right" };
                    break;
                case RoutingCommand.DrawKick:
                    directionComboBox.ItemsSource = new List<string> { "Up - Left", "Up - Right", "Down - Left", "Down - Right", "Left - Up", "Left - Down", "Right - Up", "Right - Down" };
                    break;
                case RoutingCommand.PlaceVerticalStub:
                    directionComboBox.ItemsSource = new List<string> { "Up", "Down"  };
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// An unlisted command leaves Title unchanged.
        /// </summary>
        private void SetWindowTitle(RoutingCommand routingCommand)
        {
            switch (routingCommand)
            {
                case RoutingCommand.ConnectOffset:
                    Title = "Connect Offset";
                    break;
                case RoutingCommand.ConnectKick:
                    Title = "Connect Kick";
                    break;
                case RoutingCommand.DrawKick:
                    Title = "Draw Kick";
                    break;
                case RoutingCommand.DrawOffset:
                    Title = "Draw Offset";
                    break;
                case RoutingCommand.PlaceVerticalStub:
                    Title = "Draw Vertical Stub";
                    break;
                default:
                    break;
            }
        }

        private void BuildAngleList()
        {
            angleComboBox.ItemsSource = Setup.Instance.StandardOffsetAndKickAngles.Select(x => x.BendAngleString);
        }

        private void BuildConduitTypeList()
        {
            // Collects the conduit type elements of the document. Their names, in collector order,
            // are the choices and the value returned in ConduitTypeName.
            var conduitTypes = new FilteredElementCollector(_document).OfCategory(BuiltInCategory.OST_Conduit).OfClass(typeof(ConduitType));
            var conduitTypesNamesList = new List<string>();

            foreach (var type in conduitTypes)
            {
                conduitTypesNamesList.Add(type.Name);
            }

            conduitTypeComboBox.ItemsSource = conduitTypesNamesList;
        }

        /// <summary>
        /// Maps a dimension name from EngagedDimensions to its radio button, and ignores an unknown
        /// name. Setting IsChecked to true on an unchecked button can raise that button's Checked
        /// handler.
        /// </summary>
        private void SetRadioButton(string radioButtonName, bool state)
        {
            switch (radioButtonName)
            {
                case "Run":
                    runRadioButton.IsChecked = state;
                    break;
                case "Rise":
                    riseRadioButton.IsChecked = state;
                    break;
                case "Length":
                    lengthRadioButton.IsChecked = state;
                    break;
                case "Angle":
                    angleRadioButton.IsChecked = state;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ValidateData reads a field only when it is Visible, so this switch also decides which
        /// return properties get filled. An unlisted command leaves every visibility unchanged.
        /// </summary>
        private void SetVisibility(RoutingCommand routingCommand)
        {
            switch (routingCommand)
            {
                case RoutingCommand.DrawKick:
                case RoutingCommand.DrawOffset:

                    conduitTypeLabel.Visibility = Visibility.Hidden;
                    conduitTypeComboBox.Visibility = Visibility.Hidden;

                    conduitRunIdLabel.Visibility = Visibility.Hidden;
                    conduitRunIdTextBox.Visibility = Visibility.Hidden;

                    directionLabel.Visibility = Visibility.Visible;
                    directionComboBox.Visibility = Visibility.Visible;

                    // angleRadioButton's visibility is not set for DrawKick, DrawOffset or
                    // ConnectKick, so it keeps its earlier state for those commands.
                    angleLabel.Visibility = Visibility.Visible;
                    angleComboBox.Visibility = Visibility.Visible;

                    riseLabel.Visibility = Visibility.Visible;
                    riseRadioButton.Visibility = Visibility.Visible;
                    riseTextBox.Visibility = Visibility.Visible;

                    runLabel.Visibility = Visibility.Visible;
                    runRadioButton.Visibility = Visibility.Visible;
                    runTextBox.Visibility = Visibility.Visible;

                    lengthLabel.Visibility = Visibility.Visible;
                    lengthRadioButton.Visibility = Visibility.Visible;
                    lengthTextBox.Visibility = Visibility.Visible;

                    elevationLabel.Visibility = Visibility.Hidden;
                    elevationTextBox.Visibility = Visibility.Hidden;
                    break;

                case RoutingCommand.ConnectKick:

                    conduitTypeLabel.Visibility = Visibility.Hidden;
                    conduitTypeComboBox.Visibility = Visibility.Hidden;

                    conduitRunIdLabel.Visibility = Visibility.Hidden;
                    conduitRunIdTextBox.Visibility = Visibility.Hidden;

                    directionLabel.Visibility = Visibility.Visible;
                    directionComboBox.Visibility = Visibility.Visible;

                    angleLabel.Visibility = Visibility.Visible;
                    angleComboBox.Visibility = Visibility.Visible;

                    riseLabel.Visibility = Visibility.Visible;
                    riseRadioButton.Visibility = Visibility.Visible;
                    riseTextBox.Visibility = Visibility.Visible;

                    runLabel.Visibility = Visibility.Visible;
                    runRadioButton.Visibility = Visibility.Visible;
                    runTextBox.Visibility = Visibility.Visible;

                    lengthLabel.Visibility = Visibility.Hidden;
                    lengthRadioButton.Visibility = Visibility.Hidden;
                    lengthTextBox.Visibility = Visibility.Hidden;

                    elevationLabel.Visibility = Visibility.Hidden;
                    elevationTextBox.Visibility = Visibility.Hidden;
                    break;

                case RoutingCommand.ConnectOffset:

                    conduitTypeLabel.Visibility = Visibility.Hidden;
                    conduitTypeComboBox.Visibility = Visibility.Hidden;

                    conduitRunIdLabel.Visibility = Visibility.Hidden;
                    conduitRunIdTextBox.Visibility = Visibility.Hidden;

                    directionLabel.Visibility = Visibility.Hidden;
                    directionComboBox.Visibility = Visibility.Hidden;

                    angleLabel.Visibility = Visibility.Visible;
                    angleComboBox.Visibility = Visibility.Visible;
                    angleRadioButton.Visibility = Visibility.Visible;

                    riseLabel.Visibility = Visibility.Hidden;
                    riseRadioButton.Visibility = Visibility.Hidden;
                    riseTextBox.Visibility = Visibility.Hidden;

                    runLabel.Visibility = Visibility.Hidden;
                    runRadioButton.Visibility = Visibility.Hidden;
                    runTextBox.Visibility = Visibility.Hidden;

                    lengthLabel.Visibility = Visibility.Hidden;
                    lengthRadioButton.Visibility = Visibility.Hidden;
                    lengthTextBox.Visibility = Visibility.Hidden;

                    elevationLabel.Visibility = Visibility.Hidden;
                    elevationTextBox.Visibility = Visibility.Hidden;
                    break;

                case RoutingCommand.PlaceVerticalStub:
                    
                    conduitTypeLabel.Visibility = Visibility.Visible;
                    conduitTypeComboBox.Visibility = Visibility.Visible;

                    // The run ID field appears only when Setup has run ID parameters selected.
                    // Collapsed, unlike Hidden, also frees the field's layout space, and
                    // ValidateData skips the field because it is not Visible.
                    conduitRunIdLabel.Visibility = Setup.Instance.SelectedParametersRunId.Any() ? Visibility.Visible : Visibility.Collapsed;
                    conduitRunIdTextBox.Visibility = Setup.Instance.SelectedParametersRunId.Any() ? Visibility.Visible : Visibility.Collapsed;

                    directionLabel.Visibility = Visibility.Visible;
                    directionComboBox.Visibility = Visibility.Visible;

                    angleLabel.Visibility = Visibility.Hidden;
                    angleComboBox.Visibility = Visibility.Hidden;
                    angleRadioButton.Visibility = Visibility.Hidden;

                    riseLabel.Visibility = Visibility.Hidden;
                    riseRadioButton.Visibility = Visibility.Hidden;
                    riseTextBox.Visibility = Visibility.Hidden;

                    runLabel.Visibility = Visibility.Hidden;
                    runRadioButton.Visibility = Visibility.Hidden;
                    runTextBox.Visibility = Visibility.Hidden;

                    lengthLabel.Visibility = Visibility.Visible;
                    // The length radio button is hidden here, yet ValidateData still requires a
                    // non-zero length for this command by testing _routingCommand directly.
                    lengthRadioButton.Visibility = Visibility.Hidden;
                    lengthTextBox.Visibility = Visibility.Visible;

                    elevationLabel.Visibility = Visibility.Visible;
                    elevationTextBox.Visibility = Visibility.Visible;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Copies inputs into the return properties from top to bottom. It returns false at the
        /// first missing selection, unparseable number or zero dimension, and properties assigned
        /// before that failure keep their new values. Angle, rise, run and length are read only
        /// when their radio button is checked, so dimensions that are not engaged keep their
        /// pre-filled values.
        /// </summary>
        private bool ValidateData()
        {
            // STEP 1: Update instance data with input data
            if (conduitTypeComboBox.Visibility == Visibility.Visible)
            {
                if (conduitTypeComboBox.SelectedIndex == -1)
                {
                    return false;
                }

                ConduitTypeName = conduitTypeComboBox.SelectedItem.ToString();
            }

            if (conduitRunIdTextBox.Visibility == Visibility.Visible)
            {
                ConduitRunId = conduitRunIdTextBox.Text;
            }

            if (directionComboBox.Visibility == Visibility.Visible)
            {
                if (directionComboBox.SelectedIndex == -1)
                {
                    return false;
                }

                Direction = directionComboBox.SelectedItem.ToString();
            }

            // The angle is read only when it is engaged; otherwise the selection shown in the box
            // is ignored.
            if (angleComboBox.Visibility == Visibility.Visible && angleRadioButton.IsChecked == true)
            {
                if (angleComboBox.SelectedIndex == -1)
                {
                    return false;
                }

                Angle = Convert.ToDouble(angleComboBox.SelectedItem.ToString());
            }

            if (_routingCommand == RoutingCommand.PlaceVerticalStub ||
                (lengthRadioButton.Visibility == Visibility.Visible && lengthRadioButton.IsChecked == true))
            {
                double length;
                if (!String.IsNullOrEmpty(lengthTextBox.Text) && double.TryParse(lengthTextBox.Text, out length))
                {
                    // Zero is rejected in the same way as empty or unparseable text, while
                    // negative values pass.
                    if (length == 0)
                    {
                        return false;
                    }

                    Length = length;
                }
                else
                {
                    return false;
                }
            }

            if (riseRadioButton.Visibility == Visibility.Visible && riseRadioButton.IsChecked == true)
            {
                // Same rule as for length: empty, unparseable or zero text fails.
                double rise;
                if (!String.IsNullOrEmpty(riseTextBox.Text) && double.TryParse(riseTextBox.Text, out rise))
                {
                    if (rise == 0)
                    {
                        return false;
                    }

                    Rise = rise;
                }
                else
                {
                    return false;
                }
            }

            // This test uses the run text box's visibility instead of the radio button's. Every
            // listed command shows or hides the two together.
            if (runTextBox.Visibility == Visibility.Visible && runRadioButton.IsChecked == true)
            {
                double run;
                if (!String.IsNullOrEmpty(runTextBox.Text) && double.TryParse(runTextBox.Text, out run))
                {
                    if (run == 0)
                    {
                        return false;
                    }

                    Run = run;
                }
                else
                {
                    return false;
                }
            }

            if (elevationTextBox.Visibility == Visibility.Visible)
            {
                if (!String.IsNullOrEmpty(elevationTextBox.Text))
                {
                    try
                    {
                        Elevation = Convert.ToDouble(elevationTextBox.Text);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs when the user checks Length, or when the constructor applies drawByLength. Unless a
        /// text handler is already engaging Length, the oldest of two engaged dimensions is
        /// released and Length is added as the newest.
        /// </summary>
        private void LengthRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsValueChangeEvent)
            {
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                SetRadioButton("Length", true);
                EngagedDimensions.Add("Length");
            }
        }

        /// <summary>
        /// Same queue step as LengthRadioButton_Checked, for Run.
        /// </summary>
        private void RunRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsValueChangeEvent)
            {
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                SetRadioButton("Run", true);
                EngagedDimensions.Add("Run");
            }
        }

        /// <summary>
        /// Same queue step as LengthRadioButton_Checked, for Rise.
        /// </summary>
        private void RiseRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsValueChangeEvent)
            {
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                SetRadioButton("Rise", true);
                EngagedDimensions.Add("Rise");
            }
        }

        /// <summary>
        /// Unlike the Length, Run and Rise handlers, this one raises IsValueChangeEvent around its
        /// own update. It also adds the name before checking the button, the same order the text
        /// handlers use.
        /// </summary>
        private void AngleRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsValueChangeEvent)
            {
                IsValueChangeEvent = true;

                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                EngagedDimensions.Add("Angle");
                SetRadioButton("Angle", true);

                IsValueChangeEvent = false;
            }
        }

        /// <summary>
        /// Typing in a box engages that dimension without a click. If Run is not yet engaged, the
        /// oldest of two entries is released, Run is added and its radio button is checked, and
        /// IsValueChangeEvent stops RunRadioButton_Checked from adding Run again. Later edits while
        /// Run is engaged change nothing, so [Angle, Rise] becomes [Rise, Run] once.
        /// </summary>
        private void RunTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EngagedDimensions.IndexOf("Run") == -1)
            {
                IsValueChangeEvent = true;

                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                EngagedDimensions.Add("Run");
                SetRadioButton("Run", true);

                IsValueChangeEvent = false;
            }
        }

        /// <summary>
        /// Same engagement step as RunTextBox_TextChanged, for Rise.
        /// </summary>
        private void RiseTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EngagedDimensions.IndexOf("Rise") == -1)
            {
                IsValueChangeEvent = true;

                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                EngagedDimensions.Add("Rise");
                SetRadioButton("Rise", true);

                IsValueChangeEvent = false;
            }
        }

        /// <summary>
        /// Same engagement step as RunTextBox_TextChanged, for Length.
        /// </summary>
        private void LengthTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EngagedDimensions.IndexOf("Length") == -1)
            {
                IsValueChangeEvent = true;

                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                EngagedDimensions.Add("Length");
                SetRadioButton("Length", true);

                IsValueChangeEvent = false;
            }
        }

        /// <summary>
        /// Choosing an angle engages Angle in the same way a text edit engages its dimension. This
        /// can also run when the constructor pre-selects an angle, before the Clear there.
        /// </summary>
        private void AngleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EngagedDimensions.IndexOf("Angle") == -1)
            {
                IsValueChangeEvent = true;

                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                EngagedDimensions.Add("Angle");
                SetRadioButton("Angle", true);

                IsValueChangeEvent = false;
            }
        }

        /// <summary>
        /// When validation fails, the message is shown and the window still closes with approved
        /// false. The caller therefore sees the same result as Cancel.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateData())
            {
                approved = true;
                Close();
            }
            else
            {
                MessageBox.Show("One of the values input was not able to be converted", "Invalid Input", MessageBoxButton.OK);

                approved = false;
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            approved = false;
            Close();
        }
    }
}
