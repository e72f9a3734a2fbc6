/*
 * Shows a modal prompt for one line of text, using the caller's title and message and a mode
 * string that decides what OK does with the input. Only the "sheetpath" mode acts on the value:
 * the box is prefilled from LFTSettings.lftSettings.sheetMapPath, and OK stores and saves the text
 * only after ConduitTools.ParameterExists accepts it against ApplicationSettings.rvtDoc. Cancel
 * sets DialogResult false; a successful OK sets it true and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Calrerel.ConduitStudio.Revit.Helpers;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;

namespace Calrerel.ConduitStudio.Revit.Views
{
    /// <summary>
    /// Interaction logic for frmStringValue.xaml
    /// </summary>
    public partial class frmStringValue : Window, IDisposable
    {
        #region Private Fields

        private bool disposedValue = false;
        private string _mode;

        #endregion Private Fields

        #region Public Constructors

        public frmStringValue(string title, string message, string mode)
        {
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.Title = title;
            strMessage.Text = message;
            _mode = mode;

            // Mode matching is exact and case-sensitive; any other mode string leaves the box
            // empty.
            if (_mode == "sheetpath")
            {
                txtInput.Text = LFTSettings.lftSettings.sheetMapPath;
            }
        }

        #endregion Public Constructors


        #region Private Methods

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// For a mode other than "sheetpath" no check or storage runs and the dialog simply closes
        /// with a true result.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string value = txtInput.Text;

            try
            {
                if (_mode == "sheetpath")
                {
                    // The typed text must name an existing project parameter in the active
                    // document before anything is stored.
                    if (!Tools.ConduitTools.ParameterExists(ApplicationSettings.rvtDoc, value))
                    {
                        TaskDialog.Show(LFTRibbon.applicationName, "There is no project parameter with the name " + value);
                        // Returning here leaves the dialog open with the text intact so the user
                        // can correct it.
                        return;
                    }

                    // The in-memory setting is changed first, then SaveSettings writes it out.
                    LFTSettings.lftSettings.sheetMapPath = txtInput.Text;
                    LFTSettings.SaveSettings();


                }
            }
            catch
            {
                // Any exception from the check or the save lands here and keeps the dialog open.
                TaskDialog.Show("Settings", "Value is Invalid.");
                return;
            }

            this.DialogResult = true;
            this.Close();
        }


        /// <summary>
        /// Only records that disposal ran; a second call finds the flag set and does nothing.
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

    }
}
