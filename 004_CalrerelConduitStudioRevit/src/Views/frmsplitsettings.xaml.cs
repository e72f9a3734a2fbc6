/*
 * Lets the user edit split settings held in the shared LFTSettings.lftSettings object: minimum,
 * maximum and round lengths, maximum bends, the unit system and auto-numbering. Lengths are kept
 * in feet; each has a feet-and-inches box and a millimetre box, and the two radio buttons show one
 * set while converting the other set's text into it. On OK the boxes for the checked unit are
 * parsed into the settings, range-checked, copied to the matching controls on
 * LFTRibbon.m_MyDockableWindow and saved; any rejection or exception restores the earlier values
 * and keeps the dialog open. TextChanged and LostFocus handlers filter and normalize what is typed
 * into each box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calrerel.ConduitStudio.Revit.Helpers;
using NLog;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using System.Diagnostics;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;

namespace Calrerel.ConduitStudio.Revit.Views
{
    /// <summary>
    /// Interaction logic for frmSplitSettings.xaml
    /// </summary>
    public partial class frmSplitSettings : Window, IDisposable
    {
        #region Private Fields

        private bool disposedValue = false;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="frmSplitSettings"/> class.
        /// </summary>
        public frmSplitSettings()
        {
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;


            // The Checked handlers are attached before PopulateSettings, so when it sets IsChecked
            // the matching mode method runs and rebuilds the visible boxes from the other unit's
            // boxes filled just before.
            opt_btn1.Checked += opt_btn1_Checked;
            opt_btn2.Checked += opt_btn2_Checked;
            PopulateSettings();
            SessionHelper.Verify();
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Fills both unit sets from the stored feet values, then picks the radio button and
        /// auto-number check box.
        /// </summary>
        private void PopulateSettings()
        {
            // Feet become whole inches with an inch mark for FormatFeetInches to lay out; a
            // minLength of 2.5 becomes 30 and is passed as "30\"".
            txtMinLength_ft.Text = Tools.ConduitTools.FormatFeetInches(String.Concat(Math.Round(LFTSettings.lftSettings.minLength * 12, 0), "\""));
            txtMaxLength_ft.Text = Tools.ConduitTools.FormatFeetInches(String.Concat(Math.Round(LFTSettings.lftSettings.maxLength * 12, 0), "\""));
            // Feet times 12 times 25.4 gives millimetres; only the first run of digits is kept, so
            // a minLength of 0.5 gives 152.4 and shows "152mm".
            txtMinLength_mm.Text = Regex.Match(Math.Round(LFTSettings.lftSettings.minLength * 12 * 25.4, 2).ToString(), @"\d+").Value + "mm";
            txtMaxLength_mm.Text = Regex.Match(Math.Round(LFTSettings.lftSettings.maxLength * 12 * 25.4, 2).ToString(), @"\d+").Value + "mm";
            txtRoundLength_ft.Text = Tools.ConduitTools.FormatFeetInches(String.Concat(Math.Round(LFTSettings.lftSettings.roundLengths * 12, 0), "\""));
            txtRoundLength_mm.Text  = Regex.Match(Math.Round(LFTSettings.lftSettings.roundLengths * 12 * 25.4, 2).ToString(), @"\d+").Value + "mm";

            // Shown as plain digits; OK converts this text back with Convert.ToInt32.
            txtMaxBends.Text = LFTSettings.lftSettings.maxBends.ToString();

            if(LFTSettings.lftSettings.isImperial)
            {
                opt_btn1.IsChecked = true;
            }
            else
            {
                opt_btn2.IsChecked = true;
            }

            if (LFTSettings.lftSettings.autoNumber)
            {
                chkAutoNumber.IsChecked = true;
            }
            else
            {
                chkAutoNumber.IsChecked = false;
            }
        }

        /// <summary>
        /// Applies the same formatting as PopulateSettings to the dockable window's matching
        /// controls, so the panel shows the values just accepted without being reopened.
        /// </summary>
        private void UpdateDockSettings()
        {
            LFTRibbon.m_MyDockableWindow.txtMinLength_ft.Text = Tools.ConduitTools.FormatFeetInches(String.Concat(Math.Round(LFTSettings.lftSettings.minLength * 12, 0), "\""));
            LFTRibbon.m_MyDockableWindow.txtMaxLength_ft.Text = Tools.ConduitTools.FormatFeetInches(String.Concat(Math.Round(LFTSettings.lftSettings.maxLength * 12, 0), "\""));
            LFTRibbon.m_MyDockableWindow.txtMinLength_mm.Text = Regex.Match(Math.Round(LFTSettings.lftSettings.minLength * 12 * 25.4, 2).ToString(), @"\d+").Value + "mm";
            LFTRibbon.m_MyDockableWindow.txtMaxLength_mm.Text = Regex.Match(Math.Round(LFTSettings.lftSettings.maxLength * 12 * 25.4, 2).ToString(), @"\d+").Value + "mm";
            LFTRibbon.m_MyDockableWindow.txtRoundLength_ft.Text = Tools.ConduitTools.FormatFeetInches(String.Concat(Math.Round(LFTSettings.lftSettings.roundLengths * 12, 0), "\""));
            LFTRibbon.m_MyDockableWindow.txtRoundLength_mm.Text = Regex.Match(Math.Round(LFTSettings.lftSettings.roundLengths * 12 * 25.4, 2).ToString(), @"\d+").Value + "mm";
            // Radio buttons and the check box on the panel are set just as in PopulateSettings, so
            // both views agree on unit system and auto-numbering.
            LFTRibbon.m_MyDockableWindow.txtMaxBends.Text = LFTSettings.lftSettings.maxBends.ToString();

            if (LFTSettings.lftSettings.isImperial)
            {
                LFTRibbon.m_MyDockableWindow.opt_btn1.IsChecked = true;
            }
            else
            {
                LFTRibbon.m_MyDockableWindow.opt_btn2.IsChecked = true;
            }

            if (LFTSettings.lftSettings.autoNumber)
            {
                LFTRibbon.m_MyDockableWindow.chkAutoNumber.IsChecked = true;
            }
            else
            {
                LFTRibbon.m_MyDockableWindow.chkAutoNumber.IsChecked = false;
            }
        }

        

        private void opt_btn1_Checked(object sender, RoutedEventArgs e)
        {
            ModeSplitImperial();
        }


        private void opt_btn2_Checked(object sender, RoutedEventArgs e)
        {
            ModeSplitMetric();
        }

        /// <summary>
        /// Makes the feet-and-inches boxes visible and refills them from the millimetre boxes:
        /// MillimetersToFeet gives feet, times 12 and rounded gives whole inches, so a result of 10
        /// feet is written as FormatFeetInches("120\"").
        /// </summary>
        private void ModeSplitImperial()
        {
            txtMinLength_ft.Visibility = Visibility.Visible;
            txtMaxLength_ft.Visibility = Visibility.Visible;
            txtRoundLength_ft.Visibility = Visibility.Visible;
            txtMinLength_mm.Visibility = Visibility.Hidden;
            txtMaxLength_mm.Visibility = Visibility.Hidden;
            txtRoundLength_mm.Visibility = Visibility.Hidden;
            // An empty millimetre box is read as "0mm" rather than passed on empty.
            double val1 = Tools.ConduitTools.MillimetersToFeet(Nz(txtMinLength_mm.Text, "0mm"));
            double val2 = Tools.ConduitTools.MillimetersToFeet(Nz(txtMaxLength_mm.Text, "0mm"));
            double val3 = Tools.ConduitTools.MillimetersToFeet(Nz(txtRoundLength_mm.Text, "0mm"));

            txtMinLength_ft.Text = Tools.ConduitTools.FormatFeetInches(Math.Round(val1 * 12, 0) + "\"");
            txtMaxLength_ft.Text = Tools.ConduitTools.FormatFeetInches(Math.Round(val2 * 12, 0) + "\"");

            txtRoundLength_ft.Text = Tools.ConduitTools.FormatFeetInches(Math.Round(val3 * 12, 0) + "\"");
        }

        /// <summary>
        /// Makes the millimetre boxes visible and refills them from the feet-and-inches boxes, the
        /// reverse of ModeSplitImperial.
        /// </summary>
        private void ModeSplitMetric()
        {
            txtMinLength_ft.Visibility = Visibility.Hidden;
            txtMaxLength_ft.Visibility = Visibility.Hidden;
            txtRoundLength_ft.Visibility = Visibility.Hidden;
            txtMinLength_mm.Visibility = Visibility.Visible;
            txtMaxLength_mm.Visibility = Visibility.Visible;
            txtRoundLength_mm.Visibility = Visibility.Visible;
            // An empty feet box is read as "0' 0\"" before parsing.
            double val1 = Tools.ConduitTools.ParseFeetInches(Nz(txtMinLength_ft.Text, "0' 0\""));
            double val2 = Tools.ConduitTools.ParseFeetInches(Nz(txtMaxLength_ft.Text, "0' 0\""));
            double val3 = Tools.ConduitTools.ParseFeetInches(Nz(txtRoundLength_ft.Text, "0' 0\""));
            // 1.5 feet gives 1.5 × 12 × 25.4 = 457.2, and keeping the first digit run shows
            // "457mm"; fractions of a millimetre are dropped, so switching units back and forth
            // can shift a value.
            string minLengthMetric = Regex.Match(Math.Round(val1 * 12 * 25.4, 2).ToString(), @"\d+").Value;
            txtMinLength_mm.Text = minLengthMetric + "mm";

            string maxLengthMetric = Regex.Match(Math.Round(val2 * 12 * 25.4, 2).ToString(), @"\d+").Value;
            txtMaxLength_mm.Text = maxLengthMetric + "mm";

            string roundLengthMetric = Regex.Match(Math.Round(val3 * 12 * 25.4, 2).ToString(), @"\d+").Value;
            txtRoundLength_mm.Text = roundLengthMetric + "mm";

        }

        /// <summary>
        /// Returns the fallback text when the input is null or empty and the input itself
        /// otherwise; it never parses anything.
        /// </summary>
        string Nz(string dbl, string nullValue)
        {
            if (string.IsNullOrEmpty(dbl) == true)
            {
                return nullValue;
            }
            return dbl;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Copies the form into LFTSettings.lftSettings, validates, updates the dockable window and
        /// saves; on a rejected range or an exception the earlier values are put back and the
        /// dialog stays open.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var oldMinLength = LFTSettings.lftSettings.minLength;
            var oldMaxLength = LFTSettings.lftSettings.maxLength;
            var oldRoundLengths = LFTSettings.lftSettings.roundLengths;
            var oldIsImperial = LFTSettings.lftSettings.isImperial;
            var oldAutoNumber = LFTSettings.lftSettings.autoNumber;
            var oldMaxBends = LFTSettings.lftSettings.maxBends;
            // Snapshot of all six edited settings so every exit that rejects the input can undo
            // the partial writes made below.
            Action restore = () =>
            {
                LFTSettings.lftSettings.minLength = oldMinLength;
                LFTSettings.lftSettings.maxLength = oldMaxLength;
                LFTSettings.lftSettings.roundLengths = oldRoundLengths;
                LFTSettings.lftSettings.isImperial = oldIsImperial;
                LFTSettings.lftSettings.autoNumber = oldAutoNumber;
                LFTSettings.lftSettings.maxBends = oldMaxBends;
            };
            try
            {
                // Only the checked unit's boxes are read; if neither button is checked the three
                // stored lengths keep their previous values.
                if (opt_btn1.IsChecked == true)
                {
                    LFTSettings.lftSettings.minLength = Tools.ConduitTools.ParseFeetInches(Nz(txtMinLength_ft.Text, "0' 0\""));
                    LFTSettings.lftSettings.maxLength = Tools.ConduitTools.ParseFeetInches(Nz(txtMaxLength_ft.Text, "0' 0\""));
                    LFTSettings.lftSettings.roundLengths = Tools.ConduitTools.ParseFeetInches(Nz(txtRoundLength_ft.Text, "0' 0\""));
                }

                if (opt_btn2.IsChecked == true)
                {
                    LFTSettings.lftSettings.minLength = Tools.ConduitTools.MillimetersToFeet(Nz(txtMinLength_mm.Text, "0mm"));
                    LFTSettings.lftSettings.maxLength = Tools.ConduitTools.MillimetersToFeet(Nz(txtMaxLength_mm.Text, "0mm"));
                    LFTSettings.lftSettings.roundLengths = Tools.ConduitTools.MillimetersToFeet(Nz(txtRoundLength_mm.Text, "0mm"));
                }

                // Casting a null IsChecked throws, which is caught below and restores the
                // snapshot.
                LFTSettings.lftSettings.isImperial = (bool)opt_btn1.IsChecked;
                LFTSettings.lftSettings.autoNumber = (bool)chkAutoNumber.IsChecked;

                // Empty, non-numeric or out-of-range text throws here and goes to the catch.
                LFTSettings.lftSettings.maxBends = Convert.ToInt32(txtMaxBends.Text);

                // Compared in feet rounded to three places, so equal values fail: a minimum of
                // 10.0004 and a maximum of 10.0001 both round to 10.000 and are rejected.
                if(Math.Round(LFTSettings.lftSettings.minLength,3) >= Math.Round(LFTSettings.lftSettings.maxLength, 3))
                {
                    TaskDialog.Show("Settings", "Minimum Length must be less than Maximum Length.");
                    restore();
                    return;
                }

                // Round length is checked only against the maximum, not against the minimum.
                if(Math.Round(LFTSettings.lftSettings.roundLengths,3) >= Math.Round(LFTSettings.lftSettings.maxLength, 3))
                {
                    TaskDialog.Show("Settings", "Round Length must be less than Maximum Length.");
                    restore();
                    return;
                }

                // Runs after the range checks, so the panel only shows values that are saved.
                UpdateDockSettings();

                LFTSettings.SaveSettings();
            }
            catch
            {
                // Settings are restored before the message is shown, so nothing reads half-applied
                // values while it is open.
                restore();
                TaskDialog.Show("Settings", "Conduit Length Values are Invalid.");
                return;
            }

            // Reached only when every check passed and the settings were saved.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Reformats whatever was typed into the feet-and-inches layout once the box loses focus.
        /// </summary>
        private void txtMaxLength_ft_LostFocus(object sender, RoutedEventArgs e)
        {
            txtMaxLength_ft.Text = Tools.ConduitTools.FormatFeetInches(txtMaxLength_ft.Text);
        }

        /// <summary>
        /// Every edit is passed through the feet-and-inches input filter; the round and maximum
        /// boxes use the same one.
        /// </summary>
        private void txtMinLength_ft_TextChanged(object sender, TextChangedEventArgs e)
        {
            Tools.ConduitTools.FilterFeetInchesInput(sender as TextBox);
        }

        private void txtMaxLength_ft_TextChanged(object sender, TextChangedEventArgs e)
        {
            Tools.ConduitTools.FilterFeetInchesInput(sender as TextBox);
        }

        private void txtMinLength_ft_LostFocus(object sender, RoutedEventArgs e)
        {
            txtMinLength_ft.Text = Tools.ConduitTools.FormatFeetInches(txtMinLength_ft.Text);
        }

        /// <summary>
        /// Keeps only the first run of digits and appends "mm", so "12.7mm" becomes "12mm" and text
        /// with no digits becomes just "mm".
        /// </summary>
        private void txtMinLength_mm_LostFocus(object sender, RoutedEventArgs e)
        {
            string minLengthMetric = Regex.Match(txtMinLength_mm.Text, @"\d+").Value;
            txtMinLength_mm.Text = minLengthMetric + "mm";
        }

        /// <summary>
        /// Every edit of a millimetre box passes through the millimetre input filter.
        /// </summary>
        private void txtMinLength_mm_TextChanged(object sender, TextChangedEventArgs e)
        {
            Tools.ConduitTools.FilterMillimeterInput(sender as TextBox);

        }

        private void txtMaxLength_mm_LostFocus(object sender, RoutedEventArgs e)
        {
            string maxLengthMetric = Regex.Match(txtMaxLength_mm.Text, @"\d+").Value;
            txtMaxLength_mm.Text = maxLengthMetric + "mm";
        }

        private void txtMaxLength_mm_TextChanged(object sender, TextChangedEventArgs e)
        {
            Tools.ConduitTools.FilterMillimeterInput(sender as TextBox);
        }

        private void txtRoundLength_ft_LostFocus(object sender, RoutedEventArgs e)
        {
            txtRoundLength_ft.Text = Tools.ConduitTools.FormatFeetInches(txtRoundLength_ft.Text);
        }

        private void txtRoundLength_ft_TextChanged(object sender, TextChangedEventArgs e)
        {
            Tools.ConduitTools.FilterFeetInchesInput(sender as TextBox);
        }

        private void txtRoundLength_mm_LostFocus(object sender, RoutedEventArgs e)
        {
            string minLengthMetric = Regex.Match(txtRoundLength_mm.Text, @"\d+").Value;
            txtRoundLength_mm.Text = minLengthMetric + "mm";
        }

        private void txtRoundLength_mm_TextChanged(object sender, TextChangedEventArgs e)
        {
            Tools.ConduitTools.FilterMillimeterInput(sender as TextBox);
        }


        /// <summary>
        /// Only records that disposal ran; a repeated call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion Private Methods

        /// <summary>
        /// Opens the auto-number settings dialog modally; the using block disposes it once
        /// ShowDialog returns.
        /// </summary>
        private void btnAutoNumberSettings_Click(object sender, RoutedEventArgs e)
        {
            using (frmAutoNumber frm = new frmAutoNumber(false))
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(frm);
                // The main window of the current process becomes the dialog's owner, so it stays
                // in front of the host application window.
                windowInteropHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Keeps only the first digit run, so "8 bends" becomes "8"; text with no digits becomes
        /// empty, which OK then rejects through Convert.ToInt32.
        /// </summary>
        private void txtMaxBends_LostFocus(object sender, RoutedEventArgs e)
        {
            string maxBends = Regex.Match(txtMaxBends.Text, @"\d+").Value;
            txtMaxBends.Text = maxBends;
        }
    }
}
