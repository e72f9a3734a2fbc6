/*
 * Shows a window for editing the wires on a set of conduit elements. A Wire built from those
 * elements serves as the data context, and its Wires collection holds the rows that the add and
 * remove buttons change. OK checks every row, applies the result to the elements, and saves the
 * first row's settings as static defaults. Cancel closes without applying anything.
 */
#region Namespaces
using Autodesk.Revit.DB;
using Calrerel.MepSystems.Model;
using Calrerel.Revit.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
#endregion

namespace Calrerel.Electrical.Revit.WirePull
{
    /// <summary>
    /// Wire dialog.
    /// </summary>
    public partial class WireDialog : Window
    {
        #region Public properties
        /// <summary>
        /// Wire data shown in control grid.
        /// </summary>
        Wire WireData { get; set; }
        #endregion

        #region Construction
        /// <summary>
        /// Construct a new control dialog.
        /// </summary>
        /// <param name="document">Active Document.</param>
        /// <param name="conduitElements">Elements where changes will be applied.</param>
        /// <param name="workSharingFailuresPreprocessor">Work sharing failures preprocessor.</param>
        public WireDialog(Document document, List<Element> conduitElements, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // The document, elements and preprocessor are kept here because ButtonOKClick needs
            // all three to apply the edited wires.
            _Document = document;
            _ConduitElements = conduitElements;
            _WorkSharingFailuresPreprocessor = workSharingFailuresPreprocessor;

            // The data context is set before InitializeComponent, so XAML bindings resolve against
            // WireData as soon as the controls are created.
            WireData = new Wire(_ConduitElements, workSharingFailuresPreprocessor);
            this.DataContext = WireData;

            this.InitializeComponent();
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Event handler for AddClick on Dialog.
        /// Add a new control row.
        /// </summary>
        void ButtonAddClick(object sender, RoutedEventArgs e)
        {
            // An empty list takes the static defaults saved by an earlier OK. Otherwise the new
            // row copies the row above it.
            if (WireData.Wires.Count == 0)
            {
                // The new row gets null elements and a quantity of "1". It is not tied to any
                // conduit; only WireData, which was built with the elements, is applied to them.
                WireData.Wires.Add(new Wire(null, _WorkSharingFailuresPreprocessor) { QuantityString = "1" });
                WireData.Wires[WireData.Wires.Count - 1].Database = Wire.DefaultDatabase;
                WireData.Wires[WireData.Wires.Count - 1].Material = Wire.DefaultMaterial;
                WireData.Wires[WireData.Wires.Count - 1].Gauge = Wire.DefaultGauge;
                WireData.Wires[WireData.Wires.Count - 1].Insulation = Wire.DefaultInsulation;
                (WireData.Wires[WireData.Wires.Count - 1] as Wire).ReelTensionString = Wire.DefaultReelTension;
            }
            else
            {
                WireData.Wires.Add(new Wire(null, _WorkSharingFailuresPreprocessor) { QuantityString = "1" });
                // After the Add, Count - 1 is the new row and Count - 2 is the row before it. For
                // example, with 3 rows the Add makes Count 4, so row 3 copies from row 2.
                WireData.Wires[WireData.Wires.Count - 1].Database = WireData.Wires[WireData.Wires.Count - 2].Database;
                WireData.Wires[WireData.Wires.Count - 1].Material = WireData.Wires[WireData.Wires.Count - 2].Material;
                WireData.Wires[WireData.Wires.Count - 1].Gauge = WireData.Wires[WireData.Wires.Count - 2].Gauge;
                WireData.Wires[WireData.Wires.Count - 1].Insulation = WireData.Wires[WireData.Wires.Count - 2].Insulation;
                (WireData.Wires[WireData.Wires.Count - 1] as Wire).ReelTensionString = (WireData.Wires[WireData.Wires.Count - 2] as Wire).ReelTensionString;
            }
        }

        /// <summary>
        /// Event handler for RemoveClick on Dialog.
        /// Remove a control row.
        /// </summary>
        void ButtonRemoveClick(object sender, RoutedEventArgs e)
        {
            int selected = DataGridWires.SelectedIndex;

            // SelectedIndex is -1 when nothing is selected. This bounds check keeps RemoveAt from
            // throwing, so the click does nothing in that case.
            if (-1 < selected && selected < WireData.Wires.Count)
            {
                WireData.Wires.RemoveAt(selected);
            }
        }

        /// <summary>
        /// Event handler for OKClick on Dialog.
        /// Validate and submit data.
        /// </summary>
        private void ButtonOKClick(object sender, RoutedEventArgs e)
        {
            // Validation stops at the first row that fails, shows a message and returns. The
            // dialog stays open and nothing is applied to the elements.
            foreach (Wire wire in WireData.Wires)
            {
                if (string.IsNullOrEmpty(wire.Database))
                {
                    MessageBox.Show("A Wire Database must be specified.", "VALRELIO WireWorks");
                    return;
                }
                if (string.IsNullOrEmpty(wire.Material))
                {
                    MessageBox.Show("A Wire Material must be specified.", "VALRELIO WireWorks");
                    return;
                }
                if (string.IsNullOrEmpty(wire.Gauge))
                {
                    MessageBox.Show("A Wire Gauge must be specified.", "VALRELIO WireWorks");
                    return;
                }
                if (string.IsNullOrEmpty(wire.Insulation))
                {
                    MessageBox.Show("A Wire Insulation must be specified.", "VALRELIO WireWorks");
                    return;
                }
                if (string.IsNullOrEmpty(wire.ID))
                {
                    MessageBox.Show("A Wire ID must be specified.", "VALRELIO WireWorks");
                    return;
                }
                int quantity = 0;
                // The quantity must parse as an integer and then fall in the inclusive range 0 to
                // 100. For example, "2.5" fails to parse, while "150" parses but fails the range
                // check below.
                if (string.IsNullOrEmpty(wire.QuantityString) || !int.TryParse(wire.QuantityString, out quantity))
                {
                    MessageBox.Show("The Wire Quantity must be an integer between 0 and 100.", "VALRELIO WireWorks");
                    return;
                }
                if (quantity < 0 || 100 < quantity)
                {
                    MessageBox.Show("The Wire Quantity must be an integer between 0 and 100.", "VALRELIO WireWorks");
                    return;
                }
                double reelTension = 0;
                // Reel tension is only checked for being numeric. The parsed value is not
                // range-checked, and the parse uses the current culture's number format.
                if (string.IsNullOrEmpty(wire.ReelTensionString) || !double.TryParse(wire.ReelTensionString, out reelTension))
                {
                    MessageBox.Show("The Wire Reel Tension must be a numeric value.", "VALRELIO WireWorks");
                    return;
                }
            }

            // This runs only when every row has passed the checks above. An empty list skips the
            // loop, so it is still applied.
            WireData.ApplyToElements(_Document, _ConduitElements, bPreserveReelTensions: false, _WorkSharingFailuresPreprocessor);

            // Remember the last settings attributed to a wire
            if (WireData.Wires.Count > 0)
            {
                // These defaults are static, so they carry over to the next dialog. There,
                // ButtonAddClick uses them to fill the first row added to an empty list. When no
                // rows exist, the previous defaults stay unchanged.
                Wire.DefaultDatabase = WireData.Wires[0].Database;
                Wire.DefaultMaterial = WireData.Wires[0].Material;
                Wire.DefaultGauge = WireData.Wires[0].Gauge;
                Wire.DefaultInsulation = WireData.Wires[0].Insulation;
                Wire.DefaultReelTension = (WireData.Wires[0] as Wire).ReelTensionString;
            }

            // A true DialogResult tells the code that opened the window that changes were applied.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Event handler for CancelClick on Dialog.
        /// Don't apply data.
        /// </summary>
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the elements and the static defaults untouched. However, row edits
            // were made directly on WireData's objects and are not rolled back here.
            this.DialogResult = false;
            this.Close();
        }
        #endregion

        #region Private fields
        Document _Document;
        List<Element> _ConduitElements;
        WorkSharingFailuresPreprocessor _WorkSharingFailuresPreprocessor;
        #endregion
    }
}
