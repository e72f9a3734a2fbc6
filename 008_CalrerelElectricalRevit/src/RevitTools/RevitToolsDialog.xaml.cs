/*
 * Dockable WPF pane whose buttons queue conduit-tool requests for Revit. Each click stores a
 * request id in the handler's DockablePaneRequest and raises the ExternalEvent; Revit later calls
 * the handler's Execute in a valid API context, which posts the matching command. The click
 * handlers themselves do not touch the document. A static spacing matrix and offset angle are
 * shared by every instance of the pane.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Revit;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Calrerel.Electrical.Revit.RevitTools
{
    /// <summary>
    /// Interaction logic for RevitTools.xaml
    /// </summary>
    public partial class RevitToolsDialog : System.Windows.Controls.UserControl, IDockablePaneProvider
    {
        private DockablePaneRequestHandler _DockablePaneRequestHandler;
        private ExternalEvent _ExternalEvent;
        private SelectionChangedWatcher _SelectionChangedWatcher;
        
        public static readonly Guid DockableRevitToolsDialogGuid = new Guid("17C74273-9738-4C15-8501-F1C1A878DF07");
        /// <summary>
        /// Static, so one matrix is shared by all instances; it stays null until assigned, and
        /// LoadConduitSpacingMatrix replaces it with a fresh default table.
        /// </summary>
        public static ConduitSpacingMatrix _ConduitSpacingMatrix;

        public static double OffsetAngle;

        /// <summary>
        /// The event, handler and watcher come from the caller; the event must be the one created
        /// for this same handler, or raised requests would be read from a different Request object.
        /// </summary>
        public RevitToolsDialog(ExternalEvent _ExternalEvent, DockablePaneRequestHandler _DockablePaneRequestHandler, SelectionChangedWatcher _SelectionChangedWatcher)
        {
            this._ExternalEvent = _ExternalEvent;
            this._DockablePaneRequestHandler = _DockablePaneRequestHandler;
            this._SelectionChangedWatcher = _SelectionChangedWatcher;
            InitializeComponent();
        }

        private void LoadConduitSpacingMatrix()
        {
            _ConduitSpacingMatrix = new ConduitSpacingMatrix();
        }

        /// <summary>
        /// Revit calls this when the pane is registered; the pane shows this control and starts
        /// docked on the left.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;

            data.InitialState = new DockablePaneState
            {
                DockPosition = DockPosition.Left
            };
        }

        /// <summary>
        /// Make must come before Raise so that Execute's Take finds this id; if another button is
        /// clicked before Revit runs Execute, the later id replaces this one and only it runs.
        /// </summary>
        private void multiTrimToCorner_Click(object sender, RoutedEventArgs e)
        {
            _DockablePaneRequestHandler.Request.Make(DockablePaneRequestId.MultiTrimConduitsToCorner);
            _ExternalEvent.Raise();
        }

        private void spaceParalleConduitsButton_Click(object sender, RoutedEventArgs e)
        {
            _DockablePaneRequestHandler.Request.Make(DockablePaneRequestId.SpaceParallelConduits);
            _ExternalEvent.Raise();
        }

        private void drawParallelConduitsButton_Click(object sender, RoutedEventArgs e)
        {
            _DockablePaneRequestHandler.Request.Make(DockablePaneRequestId.DrawParallelConduits);
            _ExternalEvent.Raise();
        }

        private void placeVerticalConduitButton_Click(object sender, RoutedEventArgs e)
        {
            _DockablePaneRequestHandler.Request.Make(DockablePaneRequestId.PlaceVerticalConduit);
            _ExternalEvent.Raise();
        }

        private void connectKickButton_Click(object sender, RoutedEventArgs e)
        {
            _DockablePaneRequestHandler.Request.Make(DockablePaneRequestId.ConnectKick);
            _ExternalEvent.Raise();
        }

        private void connectOffsetButton_Click(object sender, RoutedEventArgs e)
        {
            _DockablePaneRequestHandler.Request.Make(DockablePaneRequestId.ConnectOffset);
            _ExternalEvent.Raise();
        }

        private void drawKicksButton_Click(object sender, RoutedEventArgs e)
        {
            _DockablePaneRequestHandler.Request.Make(DockablePaneRequestId.DrawKicks);
            _ExternalEvent.Raise();
        }

        private void drawOffsetsButton_Click(object sender, RoutedEventArgs e)
        {
            _DockablePaneRequestHandler.Request.Make(DockablePaneRequestId.DrawOffsets);
            _ExternalEvent.Raise();
        }
    }
}
