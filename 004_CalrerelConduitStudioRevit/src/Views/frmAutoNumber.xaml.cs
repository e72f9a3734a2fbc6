/*
 * Shows and edits the auto-numbering options kept in the shared Helpers.LFTSettings.lftSettings
 * object. The constructor first fills the target-parameter list from the stored data parameters,
 * then loads the stored prefix, starting number, target parameter and run flag into the controls.
 * OK checks the prefix for file-name characters, writes all four values back to the shared
 * settings, calls SaveSettings and closes with DialogResult true. Cancel closes with DialogResult
 * false and writes nothing.
 */
using NLog.Layouts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Calrerel.ConduitStudio.Revit.Views
{
    public partial class frmAutoNumber : Window, IDisposable
    {
        private bool disposedValue;

        /// <summary>
        /// The order matters: PopulateParameters selects a default item, then PopulateSettings
        /// replaces it with the stored target parameter. The run checkbox is visible only when
        /// fromRibbon is true.
        /// </summary>
        public frmAutoNumber(bool fromRibbon)
        {
            this.InitializeComponent();
            this.PopulateParameters();
            this.PopulateSettings();
            if (!fromRibbon)
            {
                this.chkAutoNumberRun.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.chkAutoNumberRun.Visibility = Visibility.Visible;
            }
            // The window height follows its content, so collapsing the checkbox also shrinks the
            // window.
            this.SizeToContent = SizeToContent.Height;
        }

        /// <summary>
        /// Keeps the previous selection when it is still in the rebuilt list and otherwise selects
        /// the first item. For example, with "Mark" selected and a new list of ["Comments","Mark"],
        /// "Mark" stays selected; if "Mark" is gone, "Comments" is chosen. An empty list leaves
        /// nothing selected.
        /// </summary>
        private void PopulateParameters()
        {
            string selectedParameter = string.Empty;
            
            if (this.cmbTargetParameter != null)
            {
                if (this.cmbTargetParameter.SelectedItem != null)
                {
                    selectedParameter = this.cmbTargetParameter.SelectedItem.ToString();
                }
            }
            List<string> sortedList = new List<string>();
            
            foreach (Models.DataParameter dataParam in Helpers.LFTSettings.lftSettings.dataParameters)
            {
                sortedList.Add(dataParam.dataParameter);
            }
            // Sorts with the default string comparer, so the names appear in alphabetical order.
            sortedList.Sort();
            this.cmbTargetParameter.ItemsSource = sortedList;

            if (sortedList.Any())
            {
                if (!string.IsNullOrEmpty(selectedParameter))
                {
                    if (sortedList.Contains(selectedParameter))
                    {
                        this.cmbTargetParameter.Text = selectedParameter;
                    }
                    else
                    {
                        this.cmbTargetParameter.SelectedIndex = 0;
                    }
                }
                else
                {
                    this.cmbTargetParameter.SelectedIndex = 0;
                }
            }
        }

        private void PopulateSettings()
        {
            this.txtPrefix.Text = Helpers.LFTSettings.lftSettings.autoNumberOptions.prefix;
            this.txtStartingNumber.Text = Helpers.LFTSettings.lftSettings.autoNumberOptions.startingNumber;
            this.cmbTargetParameter.Text = Helpers.LFTSettings.lftSettings.autoNumberOptions.targetParameter;
            this.chkAutoNumberRun.IsChecked = Helpers.LFTSettings.lftSettings.autoNumberOptions.autoNumberRun;
            if (string.IsNullOrEmpty(Helpers.LFTSettings.lftSettings.autoNumberOptions.prefix))
            {
                this.txtPrefix.Text = "";
            }
            // An empty stored starting number is shown as "001". An empty prefix is shown as an
            // empty box.
            if (string.IsNullOrEmpty(Helpers.LFTSettings.lftSettings.autoNumberOptions.startingNumber))
            {
                this.txtStartingNumber.Text = "001";
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string prefixText = this.txtPrefix.Text;
            // The character class matches \ / : * ? " < > |. Removing those characters and
            // comparing the result with the original detects any of them. For example, "A:1"
            // becomes "A1", so the error label is shown, nothing is saved and the dialog stays
            // open.
            string regexSearch = "[\\\\/:*?\"<>|]";
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(regexSearch);
            string newprefix = regex.Replace(prefixText, "");
            if (prefixText != newprefix)
            {
                this.lblPrefix.Content = "Contains Invalid Characters.  Do not use \\ / : * ? \" < > |";
                this.lblPrefix.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                this.lblPrefix.Content = "";
                this.lblPrefix.Visibility = Visibility.Collapsed;
            }
            // Only the prefix is checked. The starting number and target text are stored as typed,
            // and SaveSettings runs only after all four fields are set.
            Helpers.LFTSettings.lftSettings.autoNumberOptions.prefix = this.txtPrefix.Text;
            Helpers.LFTSettings.lftSettings.autoNumberOptions.startingNumber = this.txtStartingNumber.Text;
            Helpers.LFTSettings.lftSettings.autoNumberOptions.targetParameter = this.cmbTargetParameter.Text;
            Helpers.LFTSettings.lftSettings.autoNumberOptions.autoNumberRun = this.chkAutoNumberRun.IsChecked.Value;
            Helpers.LFTSettings.SaveSettings();
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Leaves the shared settings exactly as they were when the dialog opened.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
