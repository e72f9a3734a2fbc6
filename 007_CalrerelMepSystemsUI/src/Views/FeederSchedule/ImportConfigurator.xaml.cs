/*
 * Code-behind for the feeder schedule import configurator window, which drives an
 * ImportConfiguratorVM taken from its DataContext. Loading the window marks the model as loaded.
 * The file button stores a chosen workbook path in the model, and the close button accepts the
 * dialog only when the model allows saving. When a mapping target combo box changes selection, the
 * Run ID, Equipment Origin or Equipment Destination row preselects the first name from the model's
 * matching list that also appears in ParameterNames, but only if nothing is selected yet.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calrerel.MepSystems.UI.ViewModels.FeederSchedule;

namespace Calrerel.MepSystems.UI.Views.FeederSchedule
{
    public partial class ImportConfigurator : Window
    {
        private Calrerel.MepSystems.UI.ViewModels.FeederSchedule.ImportConfiguratorVM model;

        /// <summary>
        /// Casts DataContext on first read and caches a non-null result, so later DataContext
        /// changes are not picked up. A DataContext of another type gives null, and the cast is
        /// retried on the next read.
        /// </summary>
        private Calrerel.MepSystems.UI.ViewModels.FeederSchedule.ImportConfiguratorVM Model
        {
            get
            {
                if (this.model == null)
                {
                    this.model = this.DataContext as Calrerel.MepSystems.UI.ViewModels.FeederSchedule.ImportConfiguratorVM;
                }
                return this.model;
            }
        }

        public ImportConfigurator()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Reading Model here also fills the cached field that
            // MappingTargetComboBox_SelectionChanged depends on.
            this.Model.IsViewLoaded = true;
        }

        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // When saving is not enabled the click does nothing and the window stays open. Setting
            // DialogResult on a window shown with ShowDialog closes it and returns true to the
            // caller.
            if (this.Model.IsSaveEnabled)
            {
                base.DialogResult = new bool?(true);
            }
        }

        private void ChooseFileButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select Feeder Schedule Workbook",
                Filter = "Excel Worksheets|*.xlsx|All Files|*.*",
                FilterIndex = 0
            };
            bool? flag = openFileDialog.ShowDialog();
            // True only when the dialog returned true; cancelling or closing it leaves the stored
            // path unchanged.
            if (flag.GetValueOrDefault() & flag.HasValue)
            {
                try
                {
                    // Exceptions from the setter, including any thrown by PropertyChanged
                    // handlers, are shown in a message box titled with this window's title instead
                    // of propagating; focus moves to the name box only on success.
                    this.Model.ExcelFilePath = openFileDialog.FileName;
                    this.ConfigurationNameTextBox.Focus();
                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show(string.Format("Error reading file {0}: {1}", openFileDialog.FileName, ex.Message), base.Title);
                }
            }
        }

        private void MappingTargetComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Uses the cached field rather than Model, so it does nothing until Model has been
            // read once, as Window_Loaded does.
            Calrerel.MepSystems.UI.ViewModels.FeederSchedule.ImportConfiguratorVM importConfiguratorVM = this.model;
            if (importConfiguratorVM != null)
            {
                // Relies on the row layout: the sender sits in a StackPanel whose first child is
                // the label TextBlock and whose third child is the target ComboBox. Any other
                // layout makes these casts yield null.
                System.Windows.Controls.StackPanel stackPanel = ((System.Windows.Controls.ComboBox)sender).Parent as System.Windows.Controls.StackPanel;
                System.Windows.Controls.TextBlock textBlock = stackPanel.Children[0] as System.Windows.Controls.TextBlock;
                System.Windows.Controls.ComboBox comboBox = stackPanel.Children[2] as System.Windows.Controls.ComboBox;
                // These labels must match the MappingLabel of the mapping rows exactly, or no
                // row is ever preselected.
                if (textBlock.Text == "Run ID")
                {
                    // Only the first listed name that is also found in ParameterNames is
                    // considered. If the combo box lacks it or already shows a non-empty
                    // selection, the loop stops; otherwise that name is selected. Example: list
                    // [A, B], ParameterNames holds only B, and the combo has B with no selection,
                    // so B is selected.
                    if (this.model.SelectedParametersRunId.Count > 0)
                    {
                        using (System.Collections.Generic.List<string>.Enumerator enumerator = this.model.SelectedParametersRunId.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                string setupParameter = enumerator.Current;
                                string parameterName = this.model.ParameterNames.FirstOrDefault(x => x == setupParameter);
                                if (!string.IsNullOrEmpty(parameterName))
                                {
                                    if (!comboBox.Items.Contains(parameterName)
                                        || (comboBox.SelectedItem != null && !string.IsNullOrEmpty(comboBox.SelectedItem.ToString())))
                                    {
                                        break;
                                    }
                                    // Setting SelectedItem raises SelectionChanged again; that
                                    // call sees the non-empty selection and stops, and a user's
                                    // later non-empty choice is not overwritten.
                                    comboBox.SelectedItem = parameterName;
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (textBlock.Text == "Equipment Origin")
                    {
                        // Same rule as the Run ID row, using the model's list for the equipment
                        // origin.
                        if (this.model.SelectedParametersFrom.Count > 0)
                        {
                            using (System.Collections.Generic.List<string>.Enumerator enumerator = this.model.SelectedParametersFrom.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    string setupParameter = enumerator.Current;
                                    string parameterName = this.model.ParameterNames.FirstOrDefault(x => x == setupParameter);
                                    if (!string.IsNullOrEmpty(parameterName))
                                    {
                                        if (!comboBox.Items.Contains(parameterName) || (comboBox.SelectedItem != null && !string.IsNullOrEmpty(comboBox.SelectedItem.ToString())))
                                        {
                                            break;
                                        }
                                        comboBox.SelectedItem = parameterName;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else if (textBlock.Text == "Equipment Destination" && this.model.SelectedParametersTo.Count > 0)
                    {
                        // Same rule again for the destination row; here the count check is folded
                        // into the label condition above, with the same effect.
                        using (System.Collections.Generic.List<string>.Enumerator enumerator = this.model.SelectedParametersTo.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                string setupParameter = enumerator.Current;
                                string parameterName = this.model.ParameterNames.FirstOrDefault(x => x == setupParameter);
                                if (!string.IsNullOrEmpty(parameterName))
                                {
                                    if (!comboBox.Items.Contains(parameterName) || (comboBox.SelectedItem != null && !string.IsNullOrEmpty(comboBox.SelectedItem.ToString())))
                                    {
                                        break;
                                    }
                                    comboBox.SelectedItem = parameterName;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
