/*
 * Runs the settings window for the electrical tools. The constructor builds a Setup from the Revit
 * document and binds its collections to the window's grids and combo boxes, and every handler
 * afterwards edits that same Setup object in place. The parameter lists are edited through shared
 * add, remove and move helpers; each picks a source grid, a destination collection and a duplicate
 * rule from a collection key string. Feeder and panel schedule configurations are edited in
 * separate configurator windows whose view models are filled from the Setup, and the results are
 * written back only when those windows return true. OK validates the numeric text fields, copies
 * the combo box choices into the Setup, saves it, makes it the shared instance and updates the
 * project configurations, in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Electrical;
using Calrerel.Electrical.Revit.DocumentManager;
using Calrerel.MepSystems.UI.ViewModels.FeederSchedule;
using Calrerel.MepSystems.UI.ViewModels;
using Calrerel.Electrical.Revit.Helpers;
using Microsoft.Win32;
using Calrerel.Revit.Common;

namespace Calrerel.Electrical.Revit.Settings
{
	public partial class SetupDialog : Window
	{
		/// <summary>
		/// Revit document the dialog was opened for. It is kept so the conduit type refresh can
		/// query the document's conduit types, size settings and standard elements.
		/// </summary>
		private Autodesk.Revit.DB.Document _document;
		/// <summary>
		/// Settings object that every grid, combo box and handler reads and writes. The constructor
		/// creates it and only the OK handler saves it.
		/// </summary>
		private Setup _SetupData;
		/// <summary>
		/// Set only near the end of a successful OK, after all validation and the save, so callers
		/// can tell a saved close from Cancel or any other close.
		/// </summary>
		private bool _bClickedOK;
		/// <summary>
		/// Set whenever a feeder configurator window closes with true. OK checks it to decide
		/// whether to show the reimport notice.
		/// </summary>
		private bool bModifiedFeederConfiguration;

		/// <summary>
		/// Replacing the Setup after construction does not rebind anything: the grids and combo
		/// boxes keep the collections they were given in the constructor.
		/// </summary>
		public Setup SetupData
		{
			get { return _SetupData; }
			set { _SetupData = value; }
		}

		/// <summary>
		/// True only once OK has passed every range check and the settings were saved.
		/// </summary>
		public bool ClickedOK
		{
			get { return _bClickedOK; }
		}

		#region Constructors and Methods
		/// <summary>
		/// Builds a fresh Setup for the document and binds each grid and combo box to its
		/// collections. The window and each grid share that one Setup as DataContext, so bindings
		/// and code-behind writes touch the same object.
		/// </summary>
		public SetupDialog(Autodesk.Revit.DB.Document document)
		{
			// InitializeComponent has to run first so that the named controls exist before the
			// bindings below.
			InitializeComponent();
			SetupData = new Setup(document);
			_document = document;
			DataContext = _SetupData;
			
			DataGridAvailableParameters.DataContext = _SetupData;
			DataGridAvailableParameters.ItemsSource = _SetupData.AvailableParameters;

			DataGridSelectedParameters.DataContext = _SetupData;
			// The cleanup grid is bound to a LINQ query sorted by name, not to the collection
			// itself. It therefore gets no change notices, which is why handlers that change this
			// list assign ItemsSource again.
			DataGridSelectedParameters.ItemsSource = _SetupData.SelectedParameters.OrderBy(x => x.Name);

			DataGridAvailableParametersSchematic.DataContext = _SetupData;
			DataGridAvailableParametersSchematic.ItemsSource = _SetupData.AvailableParametersSchematic;
			DataGridSelectedParametersPanel.DataContext = _SetupData;
			DataGridSelectedParametersPanel.ItemsSource = _SetupData.SelectedParametersPanel;
			DataGridSelectedParametersFrom.DataContext = _SetupData;
			DataGridSelectedParametersFrom.ItemsSource = _SetupData.SelectedParametersFrom;
			DataGridSelectedParametersTo.DataContext = _SetupData;
			DataGridSelectedParametersTo.ItemsSource = _SetupData.SelectedParametersTo;
			DataGridSelectedParametersRunId.DataContext = _SetupData;
			DataGridSelectedParametersRunId.ItemsSource = _SetupData.SelectedParametersRunId;


			DataGridPanelInserts.DataContext = _SetupData;
			DataGridPanelInserts.ItemsSource = _SetupData.PanelInserts;

			DataGridPanelSchedules.DataContext = _SetupData;
			DataGridPanelSchedules.ItemsSource = _SetupData.PanelSchedules;

			DataGridSwitchboardSchedules.DataContext = _SetupData;
			DataGridSwitchboardSchedules.ItemsSource = _SetupData.SwitchboardSchedules;

			// Feeder configurations
			ConfigurationCombobox.ItemsSource = _SetupData.FeederConfigurations;
			// Items show their Name, and the selection starts at the configuration the Setup
			// reports as its default.
			ConfigurationCombobox.DisplayMemberPath = "Name";
			ConfigurationCombobox.SelectedItem = _SetupData.GetDefaultFeederConfiguration();

			// Panel Schedule configurations
			PanelScheduleConfigurationCombobox.ItemsSource = _SetupData.PanelConfigurations;
			PanelScheduleConfigurationCombobox.DisplayMemberPath = "Name";
			// Panel schedule configurations get the same Name display and default selection as the
			// feeder box.
			PanelScheduleConfigurationCombobox.SelectedItem = _SetupData.GetDefaultPanelScheduleConfiguration();

			// Bend kick settings
			DataGridStandardOffsetAndKickAngles.DataContext = _SetupData;
			DataGridStandardOffsetAndKickAngles.ItemsSource = _SetupData.StandardOffsetAndKickAngles;
			// The default offset angle box lists the BendAngleString of each standard angle. The
			// stored DefaultOffsetAngle is selected only if it equals one of those strings
			// exactly.
			this.DefaultOffsetAngleComboBox.ItemsSource = _SetupData.StandardOffsetAndKickAngles.Select(x => x.BendAngleString);
			this.DefaultOffsetAngleComboBox.SelectedItem = _SetupData.DefaultOffsetAngle;

			// Fixed choices for how offset values are formatted. The stored OffsetValueFormatting
			// is shown only if it equals one of these three strings exactly.
			this.ValueFormattingComboBox.ItemsSource = new List<string>
			{
				"Decimal Feet",
				"Decimal Inches",
				"Feet-Inches Fraction"
			};
			this.ValueFormattingComboBox.SelectedItem = _SetupData.OffsetValueFormatting;

			// Fixed choices for vertical orientation. No SelectedItem is set for this box in code.
			this.VerticalOrientationComboBox.ItemsSource = new List<string>
			{
				"Top",
				"Bottom",
				"Auto"
			};

			// Pre-selected parameters
			foreach (ComboBox parameterComboBox in new[] { OffsetParameterComboBox, RiseParameterComboBox, RunParameterComboBox, LengthParameterComboBox, RotationAngleParameterComboBox, BendSummaryParameterComboBox, JunctionNameParameterComboBox })
			{
				// Only the junction name box lists the schematic parameters. The other six boxes
				// list the general available parameters.
				parameterComboBox.ItemsSource = parameterComboBox == JunctionNameParameterComboBox ? _SetupData.AvailableParametersSchematic : _SetupData.AvailableParameters;
				parameterComboBox.DisplayMemberPath = "Name";
			}
			// A selection takes effect only if the stored parameter equals an item of the box's
			// list. Otherwise the box starts empty and OK leaves the stored value unchanged.
			this.OffsetParameterComboBox.SelectedItem = _SetupData.OffsetIdParameter;
			this.RiseParameterComboBox.SelectedItem = _SetupData.OffsetRiseParameter;
			this.RunParameterComboBox.SelectedItem = _SetupData.OffsetRunParameter;
			this.LengthParameterComboBox.SelectedItem = _SetupData.OffsetLengthParameter;
			this.RotationAngleParameterComboBox.SelectedItem = _SetupData.OffsetRotationalAngleParameter;
			this.BendSummaryParameterComboBox.SelectedItem = _SetupData.OffsetBendSummaryParameter;

			// Junction Name Parameter
			this.JunctionNameParameterComboBox.SelectedItem = _SetupData.JunctionNameParameter;

			//Conduit Spacing
			ConduitTypeComboBox.DataContext = _SetupData; 
			// Without spacing settings the conduit type box gets no items and no selection.
			if (_SetupData.SpacingSettings != null)
			{
				// The names offered as conduit types are the keys of the spacing dictionary.
				this.ConduitTypeComboBox.ItemsSource = _SetupData.SpacingSettings.Keys;
				// When one matrix applies to all types, the stored default type is shown.
				// Otherwise the first type in the list is shown, if there is one.
				if (_SetupData.ApplyConuitTypeSpacingToAllTypes)
				{
					this.ConduitTypeComboBox.SelectedItem = _SetupData.DefaultSpacingConuitType;
				}
				else
				{
					this.ConduitTypeComboBox.SelectedItem = this.ConduitTypeComboBox.Items.Count > 0 ? this.ConduitTypeComboBox.Items[0] : null;
				}
			}
		}

		#region File
		/// <summary>
		/// Lets the user pick a .setup file and loads it into the same Setup object with
		/// isGlobalLoad false. Cancelling the dialog changes nothing.
		/// </summary>
		private void ButtonFileClick(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
			dialog.CheckPathExists = true;
			// CheckFileExists is off, so the user can type the name of a file that does not exist
			// yet and it is passed to Load.
			dialog.CheckFileExists = false;
			dialog.Filter = "Setup Files (*.setup)|*.setup";
			dialog.FilterIndex = 1;
			// The folder is everything before the last backslash. Math.Max keeps the length at 0
			// when there is no backslash, so Substring never gets -1 as a length.
			dialog.InitialDirectory = _SetupData.DataSetupFilename.Substring(0, Math.Max(0, _SetupData.DataSetupFilename.LastIndexOf('\\')));
			// With no backslash in the path, LastIndexOf returns -1: the folder is empty and the
			// whole string is used as the file name.
			dialog.FileName = _SetupData.DataSetupFilename.Substring(_SetupData.DataSetupFilename.LastIndexOf('\\') + 1);
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				_SetupData.DataSetupFilename = dialog.FileName;
				// After the load only two things are refreshed: the feeder combo box selection and
				// the sorted cleanup grid. Other controls keep the sources set in the constructor.
				_SetupData.Load(isGlobalLoad: false);

				// Feeder Configurations
				this.ConfigurationCombobox.SelectedItem = _SetupData.GetDefaultFeederConfiguration();

				this.DataGridSelectedParameters.ItemsSource = _SetupData.SelectedParameters.OrderBy(x => x.Name);
			}
		}
		#endregion


		#region Parameter Add/Remove
		/// <summary>
		/// Copies the rows selected in a source grid into one of five selected-parameter
		/// collections, chosen by key. Cleanup draws from the general available parameters and the
		/// other four from the schematic ones. An unknown key returns without change.
		/// </summary>
		private void ButtonAddSelectedParameterToCollection(string sCollectionName)
		{
			System.Windows.Controls.DataGrid dataGridSource = null;
			System.Collections.ObjectModel.ObservableCollection<SetupParameter> parametersDestination = null;
			System.Windows.Controls.DataGrid dataGridDestination = null;
			// When true, a parameter is skipped if an entry with a matching name already exists.
			// When false, Setup's general contains check decides. Neither path adds an entry its
			// check finds.
			bool bAddDuplicates = false;

			switch (sCollectionName)
			{
				case "Cleanup":
					dataGridSource = this.DataGridAvailableParameters;
					parametersDestination = _SetupData.SelectedParameters;
					dataGridDestination = this.DataGridSelectedParameters;
					bAddDuplicates = false;
					break;
				case "Panel":
					dataGridSource = this.DataGridAvailableParametersSchematic;
					parametersDestination = _SetupData.SelectedParametersPanel;
					dataGridDestination = this.DataGridSelectedParametersPanel;
					bAddDuplicates = true;
					break;
				case "From":
					dataGridSource = this.DataGridAvailableParametersSchematic;
					parametersDestination = _SetupData.SelectedParametersFrom;
					dataGridDestination = this.DataGridSelectedParametersFrom;
					bAddDuplicates = true;
					break;
				case "To":
					dataGridSource = this.DataGridAvailableParametersSchematic;
					parametersDestination = _SetupData.SelectedParametersTo;
					dataGridDestination = this.DataGridSelectedParametersTo;
					bAddDuplicates = true;
					break;
				case "RunId":
					dataGridSource = this.DataGridAvailableParametersSchematic;
					parametersDestination = _SetupData.SelectedParametersRunId;
					dataGridDestination = this.DataGridSelectedParametersRunId;
					bAddDuplicates = true;
					break;
				default:
					return;
			}


			List<SetupParameter> selectedItems = new List<SetupParameter>();
			foreach (SetupParameter parameter in dataGridSource.SelectedItems)
			{
				selectedItems.Add(parameter);
			}


			// Add to the selected parameters collection
			foreach (SetupParameter parameter in selectedItems)
			{
				if (bAddDuplicates)
				{
					// Example: adding a schematic parameter named Voltage to the From list adds
					// nothing if From already holds an entry named Voltage.
					if (!Setup.SetupParameterCollectionContainsNameMatching(parametersDestination, parameter))
					{
						parametersDestination.Add(parameter);
					}
				}
				else
				{
					if (!Setup.SetupParameterCollectionContains(parametersDestination, parameter))
					{
						parametersDestination.Add(parameter);
					}
				}
			}
			dataGridDestination.DataContext = _SetupData;
			switch (sCollectionName)
			{
				case "Cleanup":
					// Cleanup entries are sorted by name into a new collection that replaces
					// SelectedParameters. Example: adding Voltage and Amps to a list holding Panel
					// Name gives Amps, Panel Name, Voltage. The other four lists keep insertion
					// order, which the Up and Down buttons control.
					_SetupData.SelectedParameters = new ObservableCollection<SetupParameter>(parametersDestination.OrderBy(x => x.Name));
					dataGridDestination.ItemsSource = _SetupData.SelectedParameters;
					break;
				case "Panel":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersPanel;
					break;
				case "From":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersFrom;
					break;
				case "To":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersTo;
					break;
				case "RunId":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersRunId;
					break;
			}
		}

		/// <summary>
		/// Removes the rows selected in one selected-parameter grid from its own collection, using
		/// the same key table as the add method. An unknown key returns without change.
		/// </summary>
		private void ButtonRemoveSelectedParameterFromCollection(string sCollectionName)
		{
			System.Collections.ObjectModel.ObservableCollection<SetupParameter> parametersSource = null;
			System.Windows.Controls.DataGrid dataGridSource = null;
			bool bAddDuplicates = false;

			switch (sCollectionName)
			{
				case "Cleanup":
					parametersSource = _SetupData.SelectedParameters;
					dataGridSource = this.DataGridSelectedParameters;
					bAddDuplicates = false;
					break;
				case "Panel":
					parametersSource = _SetupData.SelectedParametersPanel;
					dataGridSource = this.DataGridSelectedParametersPanel;
					bAddDuplicates = true;
					break;
				case "From":
					parametersSource = _SetupData.SelectedParametersFrom;
					dataGridSource = this.DataGridSelectedParametersFrom;
					bAddDuplicates = true;
					break;
				case "To":
					parametersSource = _SetupData.SelectedParametersTo;
					dataGridSource = this.DataGridSelectedParametersTo;
					bAddDuplicates = true;
					break;
				case "RunId":
					parametersSource = _SetupData.SelectedParametersRunId;
					dataGridSource = this.DataGridSelectedParametersRunId;
					bAddDuplicates = true;
					break;
				default:
					return;
			}

			// The selection is copied to a list first because removing from the bound collection
			// changes the grid's SelectedItems while it would still be enumerated.
			List<SetupParameter> selectedItems = new List<SetupParameter>();
			foreach (SetupParameter parameter in dataGridSource.SelectedItems)
			{
				selectedItems.Add(parameter);
			}


			// Remove from the selected parameters collection
			foreach (SetupParameter parameter in selectedItems)
			{
				if (bAddDuplicates)
				{
					if (Setup.SetupParameterCollectionContainsNameMatching(parametersSource, parameter))
					{
						// For the four schematic lists, removal goes through Setup's name-matching
						// remove helper instead of Remove on the selected object.
						Setup.SetupParameterCollectionRemoveNameMatching(parametersSource, parameter);
					}
				}
				else
				{
					if (Setup.SetupParameterCollectionContains(parametersSource, parameter))
					{
						// Cleanup removal uses the collection's own Remove on the selected object.
						parametersSource.Remove(parameter);
					}
				}
			}
			dataGridSource.DataContext = _SetupData;
			// The grid is bound to the collection itself. For Cleanup this replaces the sorted
			// view the constructor used.
			dataGridSource.ItemsSource = parametersSource;
		}

		//cleanup
		private void ButtonAddClick(object sender, RoutedEventArgs e)
		{
			ButtonAddSelectedParameterToCollection("Cleanup");
		}

		private void ButtonRemoveClick(object sender, RoutedEventArgs e)
		{
			ButtonRemoveSelectedParameterFromCollection("Cleanup");
		}

		// panel
		private void ButtonAddClickPanel(object sender, RoutedEventArgs e)
		{
			ButtonAddSelectedParameterToCollection("Panel");

		}

		private void ButtonRemoveClickPanel(object sender, RoutedEventArgs e)
		{
			ButtonRemoveSelectedParameterFromCollection("Panel");
		}

		// from
		private void ButtonAddClickFrom(object sender, RoutedEventArgs e)
		{
			ButtonAddSelectedParameterToCollection("From");

		}

		private void ButtonRemoveClickFrom(object sender, RoutedEventArgs e)
		{
			ButtonRemoveSelectedParameterFromCollection("From");
		}

		// to
		private void ButtonAddClickTo(object sender, RoutedEventArgs e)
		{
			ButtonAddSelectedParameterToCollection("To");

		}

		private void ButtonRemoveClickTo(object sender, RoutedEventArgs e)
		{
			ButtonRemoveSelectedParameterFromCollection("To");
		}

		// runId
		private void ButtonRemoveClickRunId(object sender, RoutedEventArgs e)
		{
			ButtonRemoveSelectedParameterFromCollection("RunId");
		}

		private void ButtonAddClickRunId(object sender, RoutedEventArgs e)
		{
			ButtonAddSelectedParameterToCollection("RunId");
		}

		#endregion


		#region Parameter Up/Down

		/// <summary>
		/// Moves the single selected row of one of the four schematic lists up one place by
		/// swapping it with its neighbour. Cleanup has no case because its list is kept sorted.
		/// With zero or several rows selected, nothing moves.
		/// </summary>
		private void ButtonMoveSelectedParameterUpInCollection(string sCollectionName)
		{
			System.Windows.Controls.DataGrid dataGridDestination = null;
			System.Collections.ObjectModel.ObservableCollection<SetupParameter> parametersDestination = null;

			switch (sCollectionName)
			{
				case "Panel":
					parametersDestination = _SetupData.SelectedParametersPanel;
					dataGridDestination = this.DataGridSelectedParametersPanel;
					break;
				case "From":
					parametersDestination = _SetupData.SelectedParametersFrom;
					dataGridDestination = this.DataGridSelectedParametersFrom;
					break;
				case "To":
					parametersDestination = _SetupData.SelectedParametersTo;
					dataGridDestination = this.DataGridSelectedParametersTo;
					break;
				case "RunId":
					parametersDestination = _SetupData.SelectedParametersRunId;
					dataGridDestination = this.DataGridSelectedParametersRunId;
					break;
				default:
					return;
			}

			List<SetupParameter> selectedItems = new List<SetupParameter>();
			foreach (SetupParameter parameter in dataGridDestination.SelectedItems)
			{
				selectedItems.Add(parameter);
			}


			int iSelectedIndex = -1;
			if (selectedItems.Count == 1)
			{
				int iCurrentIndex = -1;
				for (int i = 0; i < parametersDestination.Count; ++i)
				{
					// The row is found by name, so when two entries share a name the first of them
					// is the one moved.
					if (parametersDestination[i].Name == selectedItems[0].Name)
					{
						iCurrentIndex = i;
						iSelectedIndex = i;
						break;
					}
				}
				// Index 0 is already at the top and -1 means not found; both skip the swap.
				// Example: in A, B, C with C selected, index 2 swaps with B to give A, C, B, and
				// index 1 is selected.
				if (iCurrentIndex > 0)
				{
					SetupParameter tempParameter = parametersDestination[iCurrentIndex - 1];
					parametersDestination[iCurrentIndex - 1] = selectedItems[0];
					parametersDestination[iCurrentIndex] = tempParameter;
					--iSelectedIndex;
				}
			}



			// Assigning the same collection again refreshes the grid. Selecting the row afterwards
			// keeps the moved row highlighted, so repeated clicks keep moving it.
			dataGridDestination.DataContext = _SetupData;
			switch (sCollectionName)
			{
				case "Panel":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersPanel;
					break;
				case "From":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersFrom;
					break;
				case "To":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersTo;
					break;
				case "RunId":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersRunId;
					break;
			}

			// -1 means no single row was selected or found, so the grid's selection is left as the
			// rebind leaves it.
			if (iSelectedIndex > -1)
			{
				dataGridDestination.SelectedIndex = iSelectedIndex;
			}
		}

		/// <summary>
		/// Mirror of the up move: swaps the single selected row with the row below it.
		/// </summary>
		private void ButtonMoveSelectedParameterDownInCollection(string sCollectionName)
		{
			System.Windows.Controls.DataGrid dataGridDestination = null;
			System.Collections.ObjectModel.ObservableCollection<SetupParameter> parametersDestination = null;

			switch (sCollectionName)
			{
				case "Panel":
					parametersDestination = _SetupData.SelectedParametersPanel;
					dataGridDestination = this.DataGridSelectedParametersPanel;
					break;
				case "From":
					parametersDestination = _SetupData.SelectedParametersFrom;
					dataGridDestination = this.DataGridSelectedParametersFrom;
					break;
				case "To":
					parametersDestination = _SetupData.SelectedParametersTo;
					dataGridDestination = this.DataGridSelectedParametersTo;
					break;
				case "RunId":
					parametersDestination = _SetupData.SelectedParametersRunId;
					dataGridDestination = this.DataGridSelectedParametersRunId;
					break;
				default:
					return;
			}

			List<SetupParameter> selectedItems = new List<SetupParameter>();
			foreach (SetupParameter parameter in dataGridDestination.SelectedItems)
			{
				selectedItems.Add(parameter);
			}


			int iSelectedIndex = -1;
			if (selectedItems.Count == 1)
			{
				int iCurrentIndex = -1;
				for (int i = 0; i < parametersDestination.Count; ++i)
				{
					if (parametersDestination[i].Name == selectedItems[0].Name)
					{
						iCurrentIndex = i;
						iSelectedIndex = i;
						break;
					}
				}
				// The last row cannot move down. Example: in A, B, C, moving A gives B, A, C and
				// selects index 1; moving C changes nothing and selects index 2 again.
				if (iCurrentIndex > -1 && iCurrentIndex < parametersDestination.Count - 1)
				{
					SetupParameter tempParameter = parametersDestination[iCurrentIndex + 1];
					parametersDestination[iCurrentIndex + 1] = selectedItems[0];
					parametersDestination[iCurrentIndex] = tempParameter;
					++iSelectedIndex;
				}
			}



			dataGridDestination.DataContext = _SetupData;
			switch (sCollectionName)
			{
				case "Panel":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersPanel;
					break;
				case "From":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersFrom;
					break;
				case "To":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersTo;
					break;
				case "RunId":
					dataGridDestination.ItemsSource = _SetupData.SelectedParametersRunId;
					break;
			}

			if (iSelectedIndex > -1)
			{
				dataGridDestination.SelectedIndex = iSelectedIndex;
			}
		}

		// panel
		private void ButtonClickPanelUp(object sender, RoutedEventArgs e)
		{
			ButtonMoveSelectedParameterUpInCollection("Panel");
		}

		private void ButtonClickPanelDown(object sender, RoutedEventArgs e)
		{
			ButtonMoveSelectedParameterDownInCollection("Panel");
		}

		// from
		private void ButtonClickFromUp(object sender, RoutedEventArgs e)
		{
			ButtonMoveSelectedParameterUpInCollection("From");
		}

		private void ButtonClickFromDown(object sender, RoutedEventArgs e)
		{
			ButtonMoveSelectedParameterDownInCollection("From");
		}

		// to
		private void ButtonClickToUp(object sender, RoutedEventArgs e)
		{
			ButtonMoveSelectedParameterUpInCollection("To");
		}

		private void ButtonClickToDown(object sender, RoutedEventArgs e)
		{
			ButtonMoveSelectedParameterDownInCollection("To");
		}

		// runId
		private void ButtonClickRunIdUp(object sender, RoutedEventArgs e)
		{
			ButtonMoveSelectedParameterUpInCollection("RunId");
		}

		private void ButtonClickRunIdDown(object sender, RoutedEventArgs e)
		{
			ButtonMoveSelectedParameterDownInCollection("RunId");
		}

		#endregion


		#region Save and Cancel
		/// <summary>
		/// Makes sure the current wire database folder exists, then lets the user pick a folder. If
		/// creating it fails, a warning is shown and the folder browser still opens.
		/// </summary>
		private void ButtonClickWireDatabasePath(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!Directory.Exists(_SetupData.WireDatabasePath))
				{
					Directory.CreateDirectory(_SetupData.WireDatabasePath);
				}
			}
			catch (Exception ex)
			{
				// The full exception text is shown, including its stack trace.
				MessageBox.Show("There was a problem creating the wire database folder " + _SetupData.WireDatabasePath + "\n\n" + ex.ToString()
					, "VALRELIO WireWorks", MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			folderBrowserDialog.SelectedPath = _SetupData.WireDatabasePath;
			folderBrowserDialog.Description = "Select a folder for wire database spreadsheet files.";
			if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Only the path is stored. Nothing is created in a newly picked folder here.
				_SetupData.WireDatabasePath = folderBrowserDialog.SelectedPath;
			}
		}

		/// <summary>
		/// Creates a new wire database workbook at a path the user picks, starting in the current
		/// wire database folder.
		/// </summary>
		private void ButtonClickNewWireDatabaseFile(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!Directory.Exists(_SetupData.WireDatabasePath))
				{
					Directory.CreateDirectory(_SetupData.WireDatabasePath);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("There was a problem creating the wire database folder " + _SetupData.WireDatabasePath + "\n\n" + ex.ToString()
					, "VALRELIO WireWorks", MessageBoxButton.OK, MessageBoxImage.Warning);
			}


			System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			saveFileDialog.Filter = "Excel Files (*.xlsx)|*.xlsx";
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.Title = "Specify a name for the new wire database.";
			saveFileDialog.FileName = "Wire Database.xlsx";
			saveFileDialog.InitialDirectory = _SetupData.WireDatabasePath;
			if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					// An existing file at the chosen path is first copied to a .BACKUP file,
					// replacing any older backup, and then deleted before the new database is
					// created. If any step throws, the later steps do not run and an error is
					// shown. Once the delete has run, the old content survives only in the backup.
					if (File.Exists(saveFileDialog.FileName))
					{
						if (File.Exists(saveFileDialog.FileName + ".BACKUP"))
						{
							File.Delete(saveFileDialog.FileName + ".BACKUP");
						}
						File.Copy(saveFileDialog.FileName, saveFileDialog.FileName + ".BACKUP");
						File.Delete(saveFileDialog.FileName);
					}

					WireDatabase.CreateNewWireDatabaseFile(saveFileDialog.FileName);
				}
				catch (Exception ex)
				{
					MessageBox.Show("There was a problem writing to the wire database file " + saveFileDialog.FileName + "\n\n" + ex.ToString(),
						"VALRELIO WireWorks", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Checks each numeric text setting in turn and returns on the first failure with the
		/// dialog still open. Nothing is copied from the combo boxes or saved unless every check
		/// passes.
		/// </summary>
		private void ButtonOKClick(object sender, RoutedEventArgs e)
		{
			double fExtendValue = 0;
			// Empty text, unparsable text and an out-of-range value all give the same message.
			// Double.TryParse uses the current culture's number format.
			if (string.IsNullOrEmpty(_SetupData.ConduitExtendToPanelTolerance) ||
				!Double.TryParse(_SetupData.ConduitExtendToPanelTolerance, out fExtendValue))
			{
				MessageBox.Show("The Electrical Schematic Conduit Extend To Panel Tolerance must be between 0 and 100.", "VALRELIO WireWorks");
				return;
			}
			// The bounds are inclusive: 0 and 100 pass, 100.5 fails.
			if (fExtendValue < 0 || 100 < fExtendValue)
			{
				MessageBox.Show("The Electrical Schematic Conduit Extend To Panel Tolerance must be between 0 and 100.", "VALRELIO WireWorks");
				return;
			}

			double fRadiusValue = 0;
			if (string.IsNullOrEmpty(_SetupData.ConduitRadiusToPanelTolerance) ||
				!Double.TryParse(_SetupData.ConduitRadiusToPanelTolerance, out fRadiusValue))
			{
				MessageBox.Show("The Electrical Schematic Conduit Radius To Panel Tolerance must be between 0 and 100.", "VALRELIO WireWorks");
				return;
			}
			if (fRadiusValue < 0 || 100 < fRadiusValue)
			{
				MessageBox.Show("The Electrical Schematic Conduit Radius To Panel Tolerance must be between 0 and 100.", "VALRELIO WireWorks");
				return;
			}


			// The room tolerances allow values up to 1000, not 100.
			double fExtendRoomValue = 0;
			if (string.IsNullOrEmpty(_SetupData.ConduitExtendToRoomTolerance) ||
				!Double.TryParse(_SetupData.ConduitExtendToRoomTolerance, out fExtendRoomValue))
			{
				MessageBox.Show("The Electrical Schematic Conduit Extend To Room Tolerance must be between 0 and 1000.", "VALRELIO WireWorks");
				return;
			}
			if (fExtendRoomValue < 0 || 1000 < fExtendRoomValue)
			{
				MessageBox.Show("The Electrical Schematic Conduit Extend To Room Tolerance must be between 0 and 1000.", "VALRELIO WireWorks");
				return;
			}

			double fRadiusRoomValue = 0;
			if (string.IsNullOrEmpty(_SetupData.ConduitRadiusToRoomTolerance) ||
				!Double.TryParse(_SetupData.ConduitRadiusToRoomTolerance, out fRadiusRoomValue))
			{
				MessageBox.Show("The Electrical Schematic Conduit Radius To Room Tolerance must be between 0 and 1000.", "VALRELIO WireWorks");
				return;
			}
			if (fRadiusRoomValue < 0 || 1000 < fRadiusRoomValue)
			{
				MessageBox.Show("The Electrical Schematic Conduit Radius To Room Tolerance must be between 0 and 1000.", "VALRELIO WireWorks");
				return;
			}

			double fSafetyFactor = 0;
			if (string.IsNullOrEmpty(_SetupData.SafetyFactor) ||
				!Double.TryParse(_SetupData.SafetyFactor, out fSafetyFactor))
			{
				MessageBox.Show("The Pull Calculator Safety Factor must be between 1 and 100.", "VALRELIO WireWorks");
				return;
			}
			// The safety factor starts at 1, not 0.
			if (fSafetyFactor < 1 || 100 < fSafetyFactor)
			{
				MessageBox.Show("The Pull Calculator Safety Factor must be between 1 and 100.", "VALRELIO WireWorks");
				return;
			}

			// The allowable fill also runs from 1 to 100, inclusive.
			double fAllowableFill = 0;
			if (string.IsNullOrEmpty(_SetupData.AllowableFill) ||
				!Double.TryParse(_SetupData.AllowableFill, out fAllowableFill))
			{
				MessageBox.Show("The Pull Calculator Allowable Fill must be between 1 and 100.", "VALRELIO WireWorks");
				return;
			}
			if (fAllowableFill < 1 || 100 < fAllowableFill)
			{
				MessageBox.Show("The Pull Calculator Allowable Fill must be between 1 and 100.", "VALRELIO WireWorks");
				return;
			}

			double fJamRatioLow = 0;
			double fJamRatioHigh = 0;
			// Both jam ratios are parsed in one condition, so one message covers either of them
			// failing to parse.
			if (string.IsNullOrEmpty(_SetupData.JamRatioLow) ||
				!Double.TryParse(_SetupData.JamRatioLow, out fJamRatioLow) ||
				string.IsNullOrEmpty(_SetupData.JamRatioHigh) ||
				!Double.TryParse(_SetupData.JamRatioHigh, out fJamRatioHigh))
			{
				MessageBox.Show("The Pull Calculator Jam Ratios must be between 1 and 5.", "VALRELIO WireWorks");
				return;
			}
			// Each ratio must lie between 1 and 5, and the low ratio may equal the high one but
			// not exceed it. Example: low 3 with high 2.5 fails; low 2.5 with high 2.5 passes.
			if (fJamRatioLow < 1 || 5 < fJamRatioLow || fJamRatioHigh < 1 || 5 < fJamRatioHigh || (fJamRatioLow > fJamRatioHigh))
			{
				MessageBox.Show("The Pull Calculator Jam Ratios must be between 1 and 5 and the Jam Ratio Low cannot be greater than the Jam Ratio High.", "VALRELIO WireWorks");
				return;
			}

			double fCoefficientOfFriction = 0;
			if (string.IsNullOrEmpty(_SetupData.CoefficientOfFriction) ||
				!Double.TryParse(_SetupData.CoefficientOfFriction, out fCoefficientOfFriction))
			{
				MessageBox.Show("The Pull Calculator Coefficient of Friction must be between 0 and 1.", "VALRELIO WireWorks");
				return;
			}
			// The coefficient of friction is a fraction from 0.0 to 1.0 inclusive.
			if (fCoefficientOfFriction < 0.0 || 1.0 < fCoefficientOfFriction)
			{
				MessageBox.Show("The Pull Calculator Coefficient of Friction must be between 0 and 1.", "VALRELIO WireWorks");
				return;
			}

			double fReelResistanceMultiplier = 0;
			if (string.IsNullOrEmpty(_SetupData.ReelResistanceMultiplier) ||
				!Double.TryParse(_SetupData.ReelResistanceMultiplier, out fReelResistanceMultiplier))
			{
				MessageBox.Show("The Pull Calculator Reel Resistance Multiplier must be between 0 and 100.", "VALRELIO WireWorks");
				return;
			}
			if (fReelResistanceMultiplier < 0 || 100 < fReelResistanceMultiplier)
			{
				MessageBox.Show("The Pull Calculator Reel Resistance Multiplier must be between 0 and 100.", "VALRELIO WireWorks");
				return;
			}

			double fMaximumTotalBendAngle = 0;
			if (string.IsNullOrEmpty(_SetupData.MaximumTotalBendAngle) ||
				!Double.TryParse(_SetupData.MaximumTotalBendAngle, out fMaximumTotalBendAngle))
			{
				MessageBox.Show("The Pull Calculator Maximum Total Bend Angle must be between 1 and 720.", "VALRELIO WireWorks");
				return;
			}
			// The total bend angle runs from 1 to 720 inclusive; 0.5 and 721 both fail.
			if (fMaximumTotalBendAngle < 1.0 || 720.0 < fMaximumTotalBendAngle)
			{
				MessageBox.Show("The Pull Calculator Maximum Total Bend Angle must be between 1 and 720.", "VALRELIO WireWorks");
				return;
			}


			// Default Feeder Configuration
			_SetupData.SetDefaultFeederConfiguration(this.ConfigurationCombobox.SelectedItem as ExcelImportConfiguration);

			// Bend kick settings
			if (DefaultOffsetAngleComboBox.SelectedItem != null)
			{
				// A combo box with no selection leaves the stored value unchanged. The same holds
				// for every box below.
				_SetupData.DefaultOffsetAngle = DefaultOffsetAngleComboBox.SelectedItem.ToString();
			}

			if (ValueFormattingComboBox.SelectedItem != null)
			{
				_SetupData.OffsetValueFormatting = ValueFormattingComboBox.SelectedItem.ToString();
			}

			// Pre-selected parameters
			if (this.OffsetParameterComboBox.SelectedItem != null)
			{
				_SetupData.OffsetIdParameter = this.OffsetParameterComboBox.SelectedItem as SetupParameter;
			}
			if (this.RiseParameterComboBox.SelectedItem != null)
			{
				_SetupData.OffsetRiseParameter = this.RiseParameterComboBox.SelectedItem as SetupParameter;
			}
			if (this.RunParameterComboBox.SelectedItem != null)
			{
				_SetupData.OffsetRunParameter = this.RunParameterComboBox.SelectedItem as SetupParameter;
			}
			if (this.LengthParameterComboBox.SelectedItem != null)
			{
				_SetupData.OffsetLengthParameter = this.LengthParameterComboBox.SelectedItem as SetupParameter;
			}
			if (this.RotationAngleParameterComboBox.SelectedItem != null)
			{
				_SetupData.OffsetRotationalAngleParameter = this.RotationAngleParameterComboBox.SelectedItem as SetupParameter;
			}
			if (this.BendSummaryParameterComboBox.SelectedItem != null)
			{
				_SetupData.OffsetBendSummaryParameter = this.BendSummaryParameterComboBox.SelectedItem as SetupParameter;
			}

			// Junction Name Parameter
			if (this.JunctionNameParameterComboBox.SelectedItem != null)
			{
				_SetupData.JunctionNameParameter = this.JunctionNameParameterComboBox.SelectedItem as SetupParameter;
			}

			// Save runs only after every combo box choice has been copied into the Setup.
			_SetupData.Save();

			// Set after Save, so if Save throws, ClickedOK stays false and the dialog stays open.
			_bClickedOK = true;

			// The order is: save, mark OK, make this Setup the shared instance, then update the
			// project configurations from the setup.
			Setup.Instance = _SetupData;

			DocumentDataManager.Instance.UpdateProjectConfigurationsFromSetup();

			if (bModifiedFeederConfiguration)
			{
				// The flag is set whenever a feeder configurator closes with true, so this notice
				// appears even if no field changed.
				System.Windows.MessageBox.Show("If the feeder schedule configuration was modified, you must reimport the feeder schedule spreadsheet.", "VALRELIO WireWorks", MessageBoxButton.OK, MessageBoxImage.Information);
			}

			this.Close();
		}

		/// <summary>
		/// Closes without saving. Edits already made to this dialog's Setup stay in that object,
		/// but this handler neither saves it nor makes it the shared instance.
		/// </summary>
		private void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		#endregion

		private void ButtonHelpClick(object sender, RoutedEventArgs e)
		{
			Help.Help.OpenHelpInBrowser();
		}

		/// <summary>
		/// Opens the feeder import configurator for the selected configuration, or for a new one
		/// when the placeholder entry is selected. The view model gets the unique available
		/// parameter names and the names in the From, To and RunId lists.
		/// </summary>
		private void EditFeederConfigurationButton_Click(object sender, RoutedEventArgs e)
		{
			const string defaultConfigurationName = "Default Configuration";

			var selectedConfiguration = this.ConfigurationCombobox.SelectedItem as ExcelImportConfiguration;
			if (selectedConfiguration == null)
			{
				return;
			}

			// Names are deduplicated and null parameters are skipped, in first-seen order.
			var availableParameters = new List<string>();
			foreach (var p in _SetupData.AvailableParameters)
			{
				AddUniqueParameter(availableParameters, p);
			}

			var model = new ImportConfiguratorVM(availableParameters,
												 ConvertSelectedParametersToStringLists(_SetupData.SelectedParametersFrom),
												 ConvertSelectedParametersToStringLists(_SetupData.SelectedParametersTo),
												 ConvertSelectedParametersToStringLists(_SetupData.SelectedParametersRunId),
												 LogManager.Logger);

			// The placeholder entry is recognised only by its exact name <New Configuration>.
			if (selectedConfiguration.Name == "<New Configuration>")
			{
				// Picks the first free name: Default Configuration, then Default Configuration(1),
				// (2) and so on. Example: if the first two are taken, the result is Default
				// Configuration(2).
				int ndefaultIndex = 1;
				model.ConfigurationName = defaultConfigurationName;
				while (_SetupData.FeederConfigurations.Any(x => x.Name == model.ConfigurationName))
				{
					model.ConfigurationName = string.Format("{0}({1})", defaultConfigurationName, ndefaultIndex);
					++ndefaultIndex;
				}
			}
			else
			{
				model.ConfigurationName = selectedConfiguration.Name;

				// A missing template lets the user browse for it, and answering No abandons the
				// edit. A picked path is stored on the configuration before the configurator
				// opens, so it stays even if the configurator is cancelled. Cancelling the file
				// dialog goes on with the missing path.
				if (!File.Exists(selectedConfiguration.ExcelTemplateFilePath))
				{
					if (MessageBox.Show("The Excel template file specified in the configuration cannot be found.  Would you like to try and locate the template?",
						"VALRELIO WireWorks", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						var dlg = new OpenFileDialog
						{
							Title = "Select Feeder Schedule Workbook",
							Filter = "Excel Worksheets|*.xlsx|All Files|*.*",
							FilterIndex = 0,
							FileName = selectedConfiguration.ExcelTemplateFilePath
						};

						if (dlg.ShowDialog() == true)
						{
							try
							{
								selectedConfiguration.ExcelTemplateFilePath = dlg.FileName;
							}
							catch (Exception ex)
							{
								LogManager.Logger.ErrorFormat(ex, "Error reading file {0}", dlg.FileName);
								MessageBox.Show(string.Format("Error reading file {0}: {1}", dlg.FileName, ex.Message), this.Title);
							}
						}
					}
					else
					{
						return;
					}
				}

				try
				{
					// Setting the path and loading the worksheet map can throw. The error is
					// logged and shown, but the configurator still opens.
					model.ExcelFilePath = selectedConfiguration.ExcelTemplateFilePath;
					model.LoadWorksheetMap(selectedConfiguration.WorksheetMap);
				}
				catch (Exception ex)
				{
					LogManager.Logger.Error(ex, "Error loading configuration");
					MessageBox.Show("Error loading configuration" + selectedConfiguration.Name + Environment.NewLine + ex.Message);
				}
			}

			// Every configuration name except the one being edited is passed on. For a new
			// configuration this includes the placeholder's name.
			model.OtherConfigurationNames = _SetupData.FeederConfigurations
													  .Where(x => x.Name != model.ConfigurationName)
													  .Select(x => x.Name)
													  .ToArray();

			var win = new Calrerel.MepSystems.UI.Views.FeederSchedule.ImportConfigurator()
			{
				DataContext = model
			};

			WorksheetMap worksheetMap = null;
			// Owned by this dialog, so WPF keeps it in front of this window.
			win.Owner = this;

			if (win.ShowDialog() == true)
			{
				bModifiedFeederConfiguration = true;
				// An existing configuration is updated in place and keeps its place in the list.
				// For the placeholder, or for an object no longer in the list, a new configuration
				// is appended and selected, and the placeholder stays as it was.
				if (_SetupData.FeederConfigurations.Contains(selectedConfiguration) && selectedConfiguration.Name != "<New Configuration>")
				{
					selectedConfiguration.Name = model.ConfigurationName;
					selectedConfiguration.ExcelTemplateFilePath = model.ExcelFilePath;
					worksheetMap = model.BuildWorksheetMap();
					selectedConfiguration.WorksheetMap = worksheetMap;
				}
				else
				{
					worksheetMap = model.BuildWorksheetMap();
					selectedConfiguration = new ExcelImportConfiguration
					{
						Name = model.ConfigurationName,
						ExcelTemplateFilePath = model.ExcelFilePath,
						WorksheetMap = worksheetMap
					};
					_SetupData.FeederConfigurations.Add(selectedConfiguration);
					this.ConfigurationCombobox.SelectedItem = selectedConfiguration;
				}
				// Every parameter the resulting worksheet map uses is then added to the cleanup
				// list.
				AddMappedParametersToSelectedParameters(_SetupData, worksheetMap);
			}
		}

		/// <summary>
		/// Adds each mapped parameter name that exists among the available parameters and is not
		/// yet in the cleanup list, matching by name. Names with no available parameter are
		/// skipped.
		/// </summary>
		private void AddMappedParametersToSelectedParameters(Setup setupData, WorksheetMap worksheetMap)
		{
			foreach (var parameterName in worksheetMap.GetAllMappedParameterNames())
			{
				var availableParameter = setupData.AvailableParameters.FirstOrDefault(x => x.Name == parameterName);
				var selectedParameter = setupData.SelectedParameters.FirstOrDefault(x => x.Name == parameterName);
				if (availableParameter != null && selectedParameter == null)
				{
					setupData.SelectedParameters.Add(availableParameter);
				}
			}
			// A new sorted view is assigned because the grid is bound to a sorted query that gets
			// no change notices.
			this.DataGridSelectedParameters.ItemsSource = setupData.SelectedParameters.OrderBy(x => x.Name);
		}

		/// <summary>
		/// Same flow as the feeder editor, but for panel schedule export configurations. The view
		/// model gets the circuit and panel parameters and the selected configuration's mappings,
		/// even for the placeholder.
		/// </summary>
		private void EditPanelConfigurationButton_Click(object sender, RoutedEventArgs e)
		{
			const string defaultConfigurationName = "Default Configuration";

			var selectedConfiguration = this.PanelScheduleConfigurationCombobox.SelectedItem as Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration;
			if (selectedConfiguration == null)
			{
				return;
			}

			var model = new Calrerel.MepSystems.UI.ViewModels.PanelSchedule.ExportConfiguratorVM(_SetupData.CircuitParameters,
																							 _SetupData.PanelParameters,
																							 selectedConfiguration.CircuitMappings,
																							 selectedConfiguration.PanelMappings,
																							 LogManager.Logger);

			if (selectedConfiguration.Name == "<New Configuration>")
			{
				// Same free-name search as for feeder configurations, here checked against the
				// panel configurations.
				int ndefaultIndex = 1;
				model.ConfigurationName = defaultConfigurationName;
				while (_SetupData.PanelConfigurations.Any(x => x.Name == model.ConfigurationName))
				{
					model.ConfigurationName = string.Format("{0}({1})", defaultConfigurationName, ndefaultIndex);
					++ndefaultIndex;
				}
			}
			else
			{
				model.ConfigurationName = selectedConfiguration.Name;

				if (!File.Exists(selectedConfiguration.ExcelTemplateFilePath))
				{
					if (MessageBox.Show("The Excel template file specified in the configuration cannot be found.  Would you like to try and locate the template?",
						"VALRELIO WireWorks", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						var dlg = new OpenFileDialog
						{
							Title = "Select Panel Schedule Workbook",
							Filter = "Excel Worksheets|*.xlsx|All Files|*.*",
							FilterIndex = 0,
							FileName = selectedConfiguration.ExcelTemplateFilePath
						};

						if (dlg.ShowDialog() == true)
						{
							try
							{
								selectedConfiguration.ExcelTemplateFilePath = dlg.FileName;
							}
							catch (Exception ex)
							{
								LogManager.Logger.ErrorFormat(ex, "Error reading file {0}", dlg.FileName);
								MessageBox.Show(string.Format("Error reading file {0}: {1}", dlg.FileName, ex.Message), this.Title);
							}
						}
					}
					else
					{
						return;
					}
				}

				try
				{
					// Unlike the feeder editor, no worksheet map is loaded; the mappings were
					// already passed to the view model's constructor.
					model.ExcelFilePath = selectedConfiguration.ExcelTemplateFilePath;
				}
				catch (Exception ex)
				{
					LogManager.Logger.Error(ex, "Error loading configuration");
					MessageBox.Show("Error loading configuration" + selectedConfiguration.Name + Environment.NewLine + ex.Message);
				}
			}

			model.OtherConfigurationNames = _SetupData.PanelConfigurations
													  .Where(x => x.Name != model.ConfigurationName)
													  .Select(x => x.Name)
													  .ToArray();

			var win = new Calrerel.MepSystems.UI.Views.PanelSchedule.ExportConfigurator()
			{
				DataContext = model,
				Owner = this
			};

			if (win.ShowDialog() == true)
			{
				// Same update-or-append rule as for feeders. No reimport flag is set here and no
				// parameters are added to the cleanup list.
				if (_SetupData.PanelConfigurations.Contains(selectedConfiguration) && selectedConfiguration.Name != "<New Configuration>")
				{
					selectedConfiguration.Name = model.ConfigurationName;
					selectedConfiguration.ExcelTemplateFilePath = model.ExcelFilePath;
					selectedConfiguration.CircuitMappings = model.CircuitMappings;
					selectedConfiguration.PanelMappings = model.PanelMappings;
				}
				else
				{
					selectedConfiguration = new Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration
					{
						Name = model.ConfigurationName,
						ExcelTemplateFilePath = model.ExcelFilePath,
						CircuitMappings = model.CircuitMappings,
						PanelMappings = model.PanelMappings
					};
					_SetupData.PanelConfigurations.Add(selectedConfiguration);
					this.PanelScheduleConfigurationCombobox.SelectedItem = selectedConfiguration;
				}
			}
		}

		/// <summary>
		/// Adds the name only when the parameter is not null and the name is not already present.
		/// The comparison is exact and case-sensitive.
		/// </summary>
		private static void AddUniqueParameter(List<string> parameterNames, SetupParameter p)
		{
			if (p != null && !parameterNames.Contains(p.Name))
			{
				parameterNames.Add(p.Name);
			}
		}

		/// <summary>
		/// Removes the selected configuration unless it is the placeholder, then selects a
		/// replacement. The order is: the first one flagged default; else the first non-placeholder
		/// one, which is also flagged default; else the first entry left. With an empty list the
		/// box stays empty.
		/// </summary>
		private void DeleteFeederConfigurationButton_Click(object sender, RoutedEventArgs e)
		{
			var selectedConfiguration = this.ConfigurationCombobox.SelectedItem as ExcelImportConfiguration;
			if (selectedConfiguration != null && selectedConfiguration.Name != "<New Configuration>")
			{
				// The selection is cleared before the search, so the null check below can tell
				// that no default was found.
				this.ConfigurationCombobox.SelectedItem = null;
				_SetupData.FeederConfigurations.Remove(selectedConfiguration);
				foreach (var c in _SetupData.FeederConfigurations)
				{
					if (c.IsDefault)
					{
						this.ConfigurationCombobox.SelectedItem = c;
						break;
					}
				}
				if (this.ConfigurationCombobox.SelectedItem == null)
				{
					foreach (var c in _SetupData.FeederConfigurations)
					{
						if (c.Name != "<New Configuration>")
						{
							c.IsDefault = true;
							this.ConfigurationCombobox.SelectedItem = c;
							break;
						}
					}
					// Reached only when every remaining entry is the placeholder. It is selected
					// but not flagged default.
					if (this.ConfigurationCombobox.SelectedItem == null && _SetupData.FeederConfigurations.Count > 0)
					{
						this.ConfigurationCombobox.SelectedItem = _SetupData.FeederConfigurations[0];
					}
				}
			}
		}

		/// <summary>
		/// Panel schedule counterpart of the feeder delete, with the same replacement order.
		/// </summary>
		private void DeletePanelConfigurationButton_Click(object sender, RoutedEventArgs e)
		{
			var selectedConfiguration = this.PanelScheduleConfigurationCombobox.SelectedItem as Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration;
			if (selectedConfiguration != null && selectedConfiguration.Name != "<New Configuration>")
			{
				this.PanelScheduleConfigurationCombobox.SelectedItem = null;
				_SetupData.PanelConfigurations.Remove(selectedConfiguration);
				foreach (Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration c in _SetupData.PanelConfigurations)
				{
					if (c.IsDefault)
					{
						this.PanelScheduleConfigurationCombobox.SelectedItem = c;
						break;
					}
				}
				if (this.PanelScheduleConfigurationCombobox.SelectedItem == null)
				{
					foreach (Calrerel.MepSystems.PanelSchedule.ExcelExportConfiguration c in _SetupData.PanelConfigurations)
					{
						if (c.Name != "<New Configuration>")
						{
							c.IsDefault = true;
							this.PanelScheduleConfigurationCombobox.SelectedItem = c;
							break;
						}
					}
					if (this.PanelScheduleConfigurationCombobox.SelectedItem == null && _SetupData.PanelConfigurations.Count > 0)
					{
						this.PanelScheduleConfigurationCombobox.SelectedItem = _SetupData.PanelConfigurations[0];
					}
				}
			}
		}

		/// <summary>
		/// Asks for confirmation, then deactivates. Success closes the dialog without saving;
		/// failure shows the returned message and keeps the dialog open.
		/// </summary>
		private void ButtonDeactivateLicenseClick(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to deactivate the software license on this computer?", "VALRELIO WireWorks",
				MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				if (ElectricalApplication.DeactivateLicense(out string message))
				{
					MessageBox.Show("The license was successfully deactivated.", "VALRELIO WireWorks", MessageBoxButton.OK, MessageBoxImage.Information);
					this.Close();
				}
				else
				{
					MessageBox.Show("There was a problem deactivating the license.  Please make sure you have an internet connection and try again.  If the issue persists, contact VALRELIO for assistance."
						+ "\nError: " + message, "VALRELIO WireWorks", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Turns a parameter collection into its names in list order, keeping duplicates. An empty
		/// collection gives an empty list.
		/// </summary>
		private List<string> ConvertSelectedParametersToStringLists(System.Collections.ObjectModel.ObservableCollection<SetupParameter> collection)
		{
			List<string> parameterStrings = new List<string>();
			for (int iParameter = 0; iParameter < collection.Count; ++iParameter)
			{
				SetupParameter parameter = collection[iParameter];
				parameterStrings.Add(parameter.Name);
			}

			return parameterStrings;
		}

		/// <summary>
		/// Keeps the two cleanup scope radio buttons opposite each other: when this one reports
		/// checked the other is cleared, otherwise the other is checked.
		/// </summary>
		private void CleanupByViewRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			if ((sender as RadioButton).IsChecked.Value)
			{
				this.cleanupByProjectRadioButton.IsChecked = false;
			}
			else
			{
				this.cleanupByProjectRadioButton.IsChecked = true;
			}
		}

		private void CleanupByProjectRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			if ((sender as RadioButton).IsChecked.Value)
			{
				this.cleanupByViewRadioButton.IsChecked = false;
			}
			else
			{
				this.cleanupByViewRadioButton.IsChecked = true;
			}
		}

		#region Conduit spacing
		/// <summary>
		/// Picks a spacing matrix file and loads it into SpacingSettings. The file name is stored
		/// before loading, so a load failure leaves the new name paired with the old settings. The
		/// conduit type box is not rebound here.
		/// </summary>
		private void BrowseMatrixFileButton_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new OpenFileDialog
			{
				Title = "Select Spacing Matrix File",
				FileName = _SetupData.SpacingMatrixFileName,
				Filter = "Spacing Matrix Files (*.spacing)|*.spacing"
			};

			if (dlg.ShowDialog() == true)
			{
				try
				{
					_SetupData.SpacingMatrixFileName = dlg.FileName;
					_SetupData.SpacingSettings = ConduitSpacingHelper.LoadSpacingSettingsVM(dlg.FileName);
				}
				catch (Exception ex)
				{
					LogManager.Logger.ErrorFormat(ex, "Error reading file {0}", dlg.FileName);
					MessageBox.Show(string.Format("Error reading file {0}: {1}", dlg.FileName, ex.Message), this.Title);
				}
			}
		}

		/// <summary>
		/// Copies the current spacing matrix file to a new path. File.Copy does not overwrite, so
		/// an existing target raises an error that is logged and shown. The Setup keeps pointing at
		/// the original file.
		/// </summary>
		private void CloneMatrixFileButton_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new SaveFileDialog
			{
				Title = "Select Spacing Matrix Cloned File Location",
				FileName = _SetupData.SpacingMatrixFileName,
				Filter = "Spacing Matrix Files (*.spacing)|*.spacing"
			};

			if (dlg.ShowDialog() == true)
			{
				try
				{
					File.Copy(_SetupData.SpacingMatrixFileName, dlg.FileName);

				}
				catch (Exception ex)
				{
					LogManager.Logger.ErrorFormat(ex, "Error reading file {0}", dlg.FileName);
					MessageBox.Show(string.Format("Error reading file {0}: {1}", dlg.FileName, ex.Message), this.Title);
				}
			}
		}

		private void DeleteStandardOffsetAngle_Click(object sender, RoutedEventArgs e)
		{
			// With no row selected the index is -1 and nothing is removed.
			var selectedRow = DataGridStandardOffsetAndKickAngles.SelectedIndex;
			if (selectedRow != -1)
			{
				_SetupData.StandardOffsetAndKickAngles.RemoveAt(selectedRow);
			}
		}

		/// <summary>
		/// Builds or extends the spacing matrices for the document's conduit types whose family
		/// name is exactly Conduit without Fittings. Each type's Standard parameter holds an
		/// element id, and that element's name picks a size list from the conduit size settings.
		/// </summary>
		private void RefreshConduitTypes_Click(object sender, RoutedEventArgs e)
		{
			var conduitTypes = _document.GetElements(typeof(Autodesk.Revit.DB.Electrical.ConduitType)).Where(x => ((Autodesk.Revit.DB.ElementType)x as Autodesk.Revit.DB.Electrical.ConduitType).FamilyName == "Conduit without Fittings").ToList();
			var conduitSizeSettings = ConduitSizeSettings.GetConduitSizeSettings(_document);

			foreach (ConduitType conduitType in conduitTypes)
			{
				ParameterHelper.LookupParameterValue(conduitType, "Standard", out string value);
				// The Standard value is read as text and converted to an integer element id.
				var standard = _document.GetElement(new ElementId(Convert.ToInt32(value)));

				// A type with no matrix gets a new one holding every size of its standard. If the
				// standard has no size list, no matrix is added.
				if (_SetupData.SpacingSettings.ContainsKey(conduitType.Name) == false)
				{
					var spacingMatrix = new SpacingMatrixVM();
					spacingMatrix.ConduitType = conduitType.Name;

					// FirstOrDefault over key-value pairs gives a default pair whose Value is null
					// when no key matches the standard's name.
					var conduitSzName = conduitSizeSettings.FirstOrDefault(x => x.Key == standard.Name);
					if (conduitSzName.Value != null)
					{
						foreach (var size in conduitSzName.Value)
						{
							var data = new SpacingDataVM();
							data.DiameterDouble = size.NominalDiameter;
							// Defaults: the horizontal spacing is the nominal diameter times 12
							// and the vertical spacing is 12. Example: a nominal diameter of 0.5
							// gives a horizontal spacing of 6.
							data.MinimumHorizontalSpacing = size.NominalDiameter * 12;
							data.MinimumVerticalSpacing = 12;
							spacingMatrix.SpacingData.Add(data);
						}
						_SetupData.SpacingSettings.Add(conduitType.Name, spacingMatrix);
					}
				}
				else
				{
					// Update any missing sizes, lets assume if a size get's removed, it doesn't need to be included
					var spacingMatrix = SetupData.SpacingSettings[conduitType.Name];
					var conduitSizeName = conduitSizeSettings.FirstOrDefault(x => x.Key == standard.Name);
					// A standard with no sizes adds none, as for a type without a matrix.
					foreach (var updateSize in conduitSizeName.Value ?? Enumerable.Empty<ConduitSize>())
					{
						// Sizes are matched on diameters rounded to 7 decimal places, so tiny
						// floating differences do not add duplicate rows. Example: 0.04166666667
						// and 0.041666666 both round to 0.0416667. Existing rows are never removed
						// or changed.
						var foundUpdateSize = spacingMatrix.SpacingData.FirstOrDefault(x => Math.Round(x.DiameterDouble, 7) == Math.Round(updateSize.NominalDiameter, 7));

						if (foundUpdateSize == null)
						{
							var data = new SpacingDataVM();
							data.DiameterDouble = updateSize.NominalDiameter;
							data.MinimumHorizontalSpacing = updateSize.NominalDiameter * 12;
							data.MinimumVerticalSpacing = 12;
							spacingMatrix.SpacingData.Add(data);
						}
					}
				}
			}

			// Refresh makes the combo box read the dictionary keys again, so newly added conduit
			// types appear.
			this.ConduitTypeComboBox.Items.Refresh();
		}

		/// <summary>
		/// Shows the chosen type's matrix in the spacing grid. While one matrix applies to all
		/// types, the chosen type also becomes the stored default type.
		/// </summary>
		private void ConduitTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var selectedType = this.ConduitTypeComboBox.SelectedValue.ToString();
			var spacingSettings = _SetupData.SpacingSettings;
			if (_SetupData.SpacingSettings.ContainsKey(selectedType) && spacingSettings != null)
			{
				if (_SetupData.ApplyConuitTypeSpacingToAllTypes)
				{
					_SetupData.DefaultSpacingConuitType = selectedType;
				}
				this.SpacingMatrixDataGrid.ItemsSource = spacingSettings[selectedType].SpacingData;
			}
		}

		#endregion
		#endregion
	}
}
