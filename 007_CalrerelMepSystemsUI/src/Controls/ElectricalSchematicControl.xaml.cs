/*
 * Shows a list of electrical equipment nodes as a Syncfusion diagram and turns diagram interaction
 * into events about that equipment. Assigning RootEquipmentNodes clears the diagram and walks each
 * root's out-connectors recursively, creating one diagram node per visit and one connector per
 * link. If any equipment then has more than one incoming connector and the legacy appearance is
 * off, the diagram is rebuilt so each piece of equipment appears once. Those nodes are placed by
 * hand: they are split into trees, the trees go into a grid of rows and columns, and each grid
 * cell becomes a pixel offset. In every other case Syncfusion's directed tree layout places the
 * nodes. The control also handles selection, double-tap, find-and-center, image export, printing,
 * middle-button panning and wheel zoom.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Syncfusion.UI.Xaml.Diagram;
using Syncfusion.UI.Xaml.Diagram.Layout;
using Calrerel.MepSystems.Electrical.System;

namespace Calrerel.MepSystems.UI.Controls
{
    public partial class ElectricalSchematicControl : UserControl
    {
        #region - private members -
        /// <summary>
        /// True only while FindEquipmentNodeInSchematic or FindConnectorInSchematic sets IsSelected
        /// from code. The selection handlers return early while it is set, so selecting from code
        /// raises no selection event and leaves the Selected flag alone.
        /// </summary>
        private bool _bInFindRevitElementInSchematic;
        /// <summary>
        /// True from a middle-button press until its release. DiagramControl_MouseMove pans only
        /// while this is set, and _mousePoint holds the last pointer position, relative to this
        /// control, used to work out each pan step.
        /// </summary>
        private bool _bInPan;
        private Point _mousePoint;
        /// <summary>
        /// Pixels per row index inside a tree in LayoutSchematicForRedundantPower. A node in row 2
        /// of its tree lands 800 below the tree's base Y.
        /// </summary>
        private double rowOffSetDefault = 400;
        /// <summary>
        /// Base vertical gap between rows of trees. GetTreeRowSpacing scales it by the number of
        /// redundant nodes in the row.
        /// </summary>
        private double treeRowOffsetDefault = 400;
        /// <summary>
        /// Pixels per column index inside a tree. It is also the gap added after the right-most
        /// node of one tree before the next tree in the same row starts.
        /// </summary>
        private double columnOffsetDefault = 400;
        #endregion

        #region - dependency properties -
        /// <summary>
        /// Assigning a different list instance rebuilds the whole diagram through the change
        /// callback. Adding to or removing from the list already assigned does not, because the
        /// callback only runs when the property value itself changes.
        /// </summary>
        public List<EquipmentNode> RootEquipmentNodes
        {
            get => (List<EquipmentNode>)GetValue(RootEquipmentNodeProperty);
            set => SetValue(RootEquipmentNodeProperty, value);
        }

        /// <summary>
        /// Registered under the CLR property name RootEquipmentNodes, so XAML bindings to that name
        /// reach this property.
        /// </summary>
        public static readonly DependencyProperty RootEquipmentNodeProperty = DependencyProperty.Register
        (
            "RootEquipmentNodes",
            typeof(List<EquipmentNode>),
            typeof(ElectricalSchematicControl),
            new PropertyMetadata(null) { PropertyChangedCallback = (d, e) => (d as ElectricalSchematicControl).OnRootEquipmentNodePropertyChanged(e.OldValue as List<EquipmentNode>, e.NewValue as List<EquipmentNode>) }
        );

        /// <summary>
        /// Rebuilds only for a non-null list that is a different instance from the old one.
        /// Assigning null leaves the current diagram on screen. Zoom and scroll are changed only
        /// when PreserveZoomAndLocation is false.
        /// </summary>
        private void OnRootEquipmentNodePropertyChanged(List<EquipmentNode> oldValue, List<EquipmentNode> newValue)
        {
            if (newValue != null && newValue != oldValue)
            {
                this.BuildDiagram(newValue);

                // zoom in / out based on the size of the ViewPort, only if the same root equipment nodes arent being manipulated.
                // The user will want to keep the same zoom level as in Revit if they modify a connector in the schematic, since DiagramControl.Updated
                // will rebuild the diagram
                // However, fit to diagram should still be set on equipment node changes.
                if (!PreserveZoomAndLocation)
                {
                    // zoom in / out based on the size of the ViewPort, only if the same root equipment nodes arent being manipulated.
                    // The user will want to keep the same zoom level as in Revit if they modify a connector in the schematic, since DiagramControl.Updated
                    // will rebuild the diagram
                    var diagramInfo = this.DiagramControl.Info as IGraphInfo;

                    // With fitting on, the whole diagram is scaled into the viewport with a
                    // 10-unit margin. Otherwise the Reset command runs with Reset.Both, but only
                    // when the viewport has a size, which skips it before the control has been
                    // measured.
                    if (this.FitDiagramOnEquipmentNodeChange)
                    {
                        diagramInfo.Commands.FitToPage.Execute(new FitToPageParameter()
                        {
                            Margin = new Thickness(10),
                            FitToPage = FitToPage.Both
                        });
                    }
                    else if (!diagramInfo.Viewport.IsEmpty)
                    {
                        diagramInfo.Commands.Reset.Execute(new ResetParameter()
                        {
                            Reset = Reset.Both
                        });
                    }

                    // Forces a layout pass right away so the fit or reset shows up without waiting
                    // for the next render.
                    this.DiagramControl.UpdateLayout();
                }
            }
        }
        /// <summary>
        /// When true, rebuilding the diagram leaves the current zoom and scroll untouched. Both
        /// fitting and resetting are skipped.
        /// </summary>
        public static readonly DependencyProperty PreserveZoomAndLocationProperty = DependencyProperty.Register
        (
            "PreserveZoomAndLocation",
            typeof(bool),
            typeof(ElectricalSchematicControl),
            new PropertyMetadata(false)
        );

        public bool PreserveZoomAndLocation
        {
            get => (bool)GetValue(PreserveZoomAndLocationProperty);
            set => SetValue(PreserveZoomAndLocationProperty, value);
        }

        /// <summary>
        /// Read only while BuildDiagram runs, so changing it has no effect until RootEquipmentNodes
        /// is assigned again. When true, connectors are orthogonal instead of cubic curves and
        /// NodeDisplayCount is filled in. The redundant-power rebuild and its custom layout are
        /// skipped.
        /// </summary>
        public static readonly DependencyProperty UseLegacySchematicAppearanceProperty = DependencyProperty.Register
        (
            "UseLegacySchematicAppearance",
            typeof(bool),
            typeof(ElectricalSchematicControl),
            new PropertyMetadata(false)
        );

        public bool UseLegacySchematicAppearance
        {
            get => (bool)GetValue(UseLegacySchematicAppearanceProperty);
            set => SetValue(UseLegacySchematicAppearanceProperty, value);
        }

        public static readonly DependencyProperty ProjectPercentCompleteProperty = DependencyProperty.Register
        (
            "ProjectPercentComplete",
            typeof(double),
            typeof(ElectricalSchematicControl),
            new PropertyMetadata(0.0)
        );

        public double ProjectPercentComplete
        {
            get => (double)GetValue(ProjectPercentCompleteProperty);
            set => SetValue(ProjectPercentCompleteProperty, value);
        }

        /// <summary>
        /// Checked only in the RootEquipmentNodes callback, and only when PreserveZoomAndLocation
        /// is false. It chooses between fit-to-page and a view reset.
        /// </summary>
        public static readonly DependencyProperty FitDiagramOnEquipmentNodeChangeProperty = DependencyProperty.Register(
           "FitDiagramOnEquipmentNodeChange",
           typeof(bool),
           typeof(ElectricalSchematicControl),
           new PropertyMetadata(false)
        );

        public bool FitDiagramOnEquipmentNodeChange
        {
            get => (bool)GetValue(FitDiagramOnEquipmentNodeChangeProperty);
            set => SetValue(FitDiagramOnEquipmentNodeChangeProperty, value);
        }

        #endregion

        /// <summary>
        /// InitializeComponent must come first, because InitializeDiagramControl uses
        /// DiagramControl, which the XAML creates.
        /// </summary>
        public ElectricalSchematicControl()
        {
            this.InitializeComponent();
            this.InitializeDiagramControl();
        }

        /// <summary>
        /// Installs the tree layout and removes the PageBackground and Zoom flags from the
        /// diagram's constraints. Zooming is then driven by DiagramControl_MouseWheel, which issues
        /// Zoom commands itself.
        /// </summary>
        private void InitializeDiagramControl()
        {
            this.DiagramControl.LayoutManager = BuildLayoutManagerForDiagram();
            this.DiagramControl.Constraints = (this.DiagramControl.Constraints & ~GraphConstraints.PageBackground & ~GraphConstraints.Zoom);

            var diagramInfo = this.DiagramControl.Info as IGraphInfo;

            // These four subscriptions are the only route from diagram interaction to the public
            // events and to the Selected flag on EquipmentConnector.
            diagramInfo.ItemUnSelectedEvent += this.OnDiagramItemUnselected;
            diagramInfo.ItemSelectedEvent += this.OnDiagramItemSelected;
            diagramInfo.ItemDoubleTappedEvent += this.OnDiagramItemDoubleTappedEvent;
            diagramInfo.ConnectorTargetChangedEvent += this.OnConnectorTargetChangedEvent;
        }

        /// <summary>
        /// Builds a fresh directed tree layout that grows bottom to top, with 180 units between
        /// rows and 4 between siblings. BuildDiagram calls it again before each automatic layout,
        /// because a one-node build sets LayoutManager to null.
        /// </summary>
        private LayoutManager BuildLayoutManagerForDiagram()
        {
            var layoutManager = new LayoutManager();

            layoutManager.Layout = new DirectedTreeLayout
            {
                HorizotalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalSpacing = 4.0,
                VerticalSpacing = 180.0, //Vertical space between different rows
                SpaceBetweenSubTrees = 5.0,
                Margin = new Thickness(5, 5, 5, 5),
                Orientation = TreeOrientation.BottomToTop
            };

            return layoutManager;
        }

        /// <summary>
        /// Removes the first diagram node whose Content is this exact EquipmentNode instance.
        /// Matching is by reference, because Content is typed object. Nothing happens if there is
        /// no match or if Nodes is not an IList&lt;object&gt;. Connectors attached to the node are
        /// not touched here.
        /// </summary>
        public void DeleteEquipmentNode(EquipmentNode node)
        {
            var nodeControlsToDelete = this.DiagramControl.Nodes as IList<object>;

            if (nodeControlsToDelete != null)
            {
                for (int i = 0; i < nodeControlsToDelete.Count; i++)
                {
                    var nodeControl = nodeControlsToDelete[i] as Node;
                    if (nodeControl != null && nodeControl.Content == node)
                    {
                        nodeControlsToDelete.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first diagram connector whose Content is this exact EquipmentConnector
        /// instance. Matching is by reference, and a missing match or a Connectors collection that
        /// is not an IList&lt;object&gt; does nothing.
        /// </summary>
        public void DeleteEquipmentConnector(EquipmentConnector connector)
        {
            var nodeControlsToDelete = this.DiagramControl.Connectors as IList<object>;

            if (nodeControlsToDelete != null)
            {
                for (int i = 0; i < nodeControlsToDelete.Count; i++)
                {
                    var nodeControl = nodeControlsToDelete[i] as Connector;
                    if (nodeControl != null && nodeControl.Content == connector)
                    {
                        nodeControlsToDelete.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a file name, with PNG preselected as the fourth filter. It then fits the
        /// diagram into view and grows the page to cover both the control and all nodes. It exports
        /// through the encoder that matches the file extension and finally puts the original page
        /// size back. Cancelling the dialog changes nothing.
        /// </summary>
        public void ExportImage()
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "BMP Files (*.bmp)|*.bmp|GIF Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|PNG Files (*.png)|*.png";
            dialog.FilterIndex = 4;
            dialog.FileName = "Image.png";
            if (dialog.ShowDialog() == true)
            {
                ((this.DiagramControl.Info) as IGraphInfo).Commands.FitToPage.Execute(new FitToPageParameter()
                {
                    Margin = new Thickness(10),
                    FitToPage = FitToPage.Both
                });
                this.DiagramControl.UpdateLayout();

                // The page is sized to the larger of the control's size and the node extent. A
                // control 800 wide with nodes spanning 1200 gives a page 1200 wide, so no node is
                // cut off in the image.
                System.Windows.Rect rt = GetPageClip(this.DiagramControl.Nodes as IList<object>);
                double width = this.DiagramControl.PageSettings.PageWidth;
                double height = this.DiagramControl.PageSettings.PageHeight;
                this.DiagramControl.PageSettings.PageWidth = this.DiagramControl.ActualWidth > rt.Width ? this.DiagramControl.ActualWidth : rt.Width;
                this.DiagramControl.PageSettings.PageHeight = this.DiagramControl.ActualHeight > rt.Height ? this.DiagramControl.ActualHeight : rt.Height;

                BitmapEncoder encoder;
                // Takes the last three characters of the name in lower case, so "Plan.PNG" gives
                // "png". A name with any other ending, such as ".jpeg" giving "peg", hits the
                // default case and returns without exporting.
                string fileExtension = dialog.FileName.Substring(dialog.FileName.Length - 3).ToLower();
                switch (fileExtension)
                {
                    case "bmp":
                        encoder = new BmpBitmapEncoder();
                        break;
                    case "gif":
                        encoder = new GifBitmapEncoder();
                        break;
                    case "jpg":
                        encoder = new JpegBitmapEncoder();
                        break;
                    case "png":
                        encoder = new PngBitmapEncoder();
                        break;
                    default:
                        return;
                }
                // FitSize with Fill stretches the exported picture to the page size set just
                // above.
                this.DiagramControl.ExportSettings = new ExportSettings()
                {
                    FileName = dialog.FileName,
                    ExportMode = Syncfusion.UI.Xaml.Diagram.ExportMode.FitSize,
                    ImageStretch = System.Windows.Media.Stretch.Fill,
                    ExportBitmapEncoder = encoder,
                };
                this.DiagramControl.Export();
                // Restores the page size saved before the export, so the on-screen page keeps its
                // old size.
                this.DiagramControl.PageSettings.PageWidth = width;
                this.DiagramControl.PageSettings.PageHeight = height;
            }
        }

        /// <summary>
        /// Works out a rectangle from the smallest and largest node OffsetX and OffsetY, widened by
        /// the first node's unit size. Every node made by CreateNode is 250×45. With offsets X 0,
        /// 400 and 800, the width is 800 − 0 + 250 = 1050. Sizes are rounded half away from zero,
        /// so 1050.5 becomes 1051. An empty collection gives a 1×1 rectangle at the origin. The
        /// foreach casts each item to Node, so any other item type throws.
        /// </summary>
        private Rect GetPageClip(IList<object> nodes)
        {
            if (nodes.Any())
            {
                double minX = double.MaxValue;
                double minY = double.MaxValue;
                double maxX = double.MinValue;
                double maxY = double.MinValue;

                foreach (Node node in nodes)
                {
                    if (node.OffsetX > maxX)
                    {
                        maxX = node.OffsetX;
                    }
                    if (node.OffsetX < minX)
                    {
                        minX = node.OffsetX;
                    }
                    if (node.OffsetY > maxY)
                    {
                        maxY = node.OffsetY;
                    }
                    if (node.OffsetY < minY)
                    {
                        minY = node.OffsetY;
                    }
                }

                double unitWidth = (nodes.First() as Node).UnitWidth;
                double unitHeight = (nodes.First() as Node).UnitHeight;

                double widthOfDiagram = maxX - minX + unitWidth;
                double heightOfDiagram = maxY - minY + unitHeight;

                var widthOfDiagramAsInt = Math.Round(widthOfDiagram, 0, MidpointRounding.AwayFromZero);
                var heightOfDiagramAsInt = Math.Round(heightOfDiagram, 0, MidpointRounding.AwayFromZero);

                return new Rect(minX, minY, widthOfDiagramAsInt, heightOfDiagramAsInt);
            };

            return new Rect(0, 0, 1, 1);
        }

        /// <summary>
        /// Shows the print dialog, with the preview stretched to fill the page.
        /// </summary>
        public void PrintDiagram()
        {
            this.DiagramControl.PrintingService.PrintPreviewStretch = Stretch.Fill;
            this.DiagramControl.PrintingService.ShowDialog = true;
            this.DiagramControl.PrintingService.Print();
        }

        /// <summary>
        /// Each event carries the EquipmentNode or EquipmentConnector behind the diagram item that
        /// was touched. The sender passed on is the diagram's sender, not this control. The two
        /// Selected events are not raised while a Find method is selecting an item from code.
        /// </summary>
        public event EventHandler<EquipmentConnectorEventArgs> EquipmentConnectorDoubleTapped;
        public event EventHandler<EquipmentConnectorEventArgs> EquipmentConnectorSelected;
        public event EventHandler<EquipmentNodeEventArgs> EquipmentNodeDoubleTapped;
        public event EventHandler<EquipmentNodeEventArgs> EquipmentNodeSelected;

        /// <summary>
        /// Places the label of a connector whose source and target are both attached. It sets the
        /// Offset of the first annotation, which CreateAnnotations always creates, depending on
        /// which way the connector runs and whether the target is fed by more than one connector. A
        /// connector with an end still loose keeps its current label offset.
        /// </summary>
        private void OnConnectorTargetChangedEvent(object sender, ChangeEventArgs<object, ConnectorChangedEventArgs> args)
        {
            var connector = args.Item as IConnector;

            if (connector.TargetNode != null && connector.SourceNode != null)
            {
                var equipmentNode = (connector.TargetNode as Node).Content as EquipmentNode;
                var segments = connector.Segments as ObservableCollection<IConnectorSegment>;

                // The first branch needs the source to be both left of and above the target. For
                // example, source (100,500) and target (300,700) takes it. A connector running
                // straight down, up or to the left goes to the else branch.
                if (connector.SourcePoint.X < connector.TargetPoint.X && connector.SourcePoint.Y < connector.TargetPoint.Y)
                {
                    if (equipmentNode.InConnectors.Count > 1)
                    {
                        // The first segment is a CubicCurveSegment only when the connector was
                        // built with the legacy appearance off, as set in CreateConnector. Curved
                        // connectors into a multi-fed target get (0.33, 0.33). Everything else in
                        // this branch gets (1.0, 0.9).
                        if (segments.Count > 0 && segments[0].GetType() == typeof(CubicCurveSegment))
                        {
                            ((connector as IGroupable).Annotations as ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation>)[0].Offset = new Point(0.33, 0.33);
                        }
                        else
                        {
                            ((connector as IGroupable).Annotations as ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation>)[0].Offset = new Point(1.0, 0.9);
                        }
                    }
                    else
                    {
                        ((connector as IGroupable).Annotations as ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation>)[0].Offset = new Point(1.0, 0.9);
                    }
                }
                else
                {
                    // This is the mirror case for connectors that do not run right and down.
                    // Curved connectors into a multi-fed target get (0.67, 0.33), and the rest get
                    // (0.0, 0.9).
                    if (equipmentNode.InConnectors.Count > 1)
                    {
                        if (segments.Count > 0 && segments[0].GetType() == typeof(CubicCurveSegment))
                        {
                            ((connector as IGroupable).Annotations as ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation>)[0].Offset = new Point(0.67, 0.33);
                        }
                        else
                        {
                            ((connector as IGroupable).Annotations as ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation>)[0].Offset = new Point(0.0, 0.9);
                        }
                    }
                    else
                    {
                        ((connector as IGroupable).Annotations as ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation>)[0].Offset = new Point(0.0, 0.9);
                    }
                }
            }
        }

        /// <summary>
        /// For a node, raises EquipmentNodeDoubleTapped with its EquipmentNode. Any other item is
        /// treated as a possible connector. The EquipmentConnector is read from the Content of its
        /// first annotation, which CreateAnnotations set to the same object as the connector's
        /// Content. Items that fit neither pattern raise nothing.
        /// </summary>
        private void OnDiagramItemDoubleTappedEvent(object sender, DiagramEventArgs args)
        {
            var node = args.Item as Node;

            if (node != null)
            {
                if (node.Content is EquipmentNode)
                {
                    var equipmentNode = node.Content as EquipmentNode;

                    if (equipmentNode != null && this.EquipmentNodeDoubleTapped != null)
                    {
                        this.EquipmentNodeDoubleTapped(sender, new EquipmentNodeEventArgs
                        {
                            EquipmentNode = equipmentNode
                        });
                    }
                }
            }
            else
            {
                var connector = args.Item as Connector;

                if (connector != null && connector.Annotations != null)
                {
                    // Only the AnnotationEditorViewModel built by CreateAnnotations is recognised.
                    // A connector whose first annotation is of another type is ignored.
                    var annotations = connector.Annotations as ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation>;

                    if (annotations.Count > 0 && annotations[0] is AnnotationEditorViewModel)
                    {
                        var annotation = annotations[0] as AnnotationEditorViewModel;

                        if (annotation.Content != null)
                        {

                            var equipmentConnector = annotation.Content as EquipmentConnector;

                            if (equipmentConnector != null && this.EquipmentConnectorDoubleTapped != null)
                            {
                                this.EquipmentConnectorDoubleTapped(sender, new EquipmentConnectorEventArgs
                                {
                                    EquipmentConnector = equipmentConnector
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once during a Find call, so selection from code does not echo back as a user
        /// event. For a node it raises EquipmentNodeSelected. For a connector it sets the
        /// EquipmentConnector's Selected flag, calls NotifyPropertiesChanged on it and then raises
        /// EquipmentConnectorSelected.
        /// </summary>
        private void OnDiagramItemSelected(object sender, DiagramEventArgs args)
        {
            if (this._bInFindRevitElementInSchematic)
            {
                return;
            }

            var node = args.Item as Node;

            if (node != null)
            {
                if (node.Content is EquipmentNode)
                {
                    var equipmentNode = node.Content as EquipmentNode;

                    if (equipmentNode != null && this.EquipmentNodeSelected != null)
                    {
                        this.EquipmentNodeSelected(sender, new EquipmentNodeEventArgs
                        {
                            EquipmentNode = equipmentNode
                        });
                    }
                }
            }
            else
            {
                var connector = args.Item as Connector;

                if (connector != null && connector.Annotations != null)
                {
                    var annotations = connector.Annotations as ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation>;

                    if (annotations.Count > 0 && annotations[0] is AnnotationEditorViewModel)
                    {
                        var annotation = annotations[0] as AnnotationEditorViewModel;

                        if (annotation.Content != null)
                        {
                            var equipmentConnector = annotation.Content as EquipmentConnector;
                            // The model flag is set before the event is raised, so handlers of
                            // EquipmentConnectorSelected already see Selected as true.
                            // OnDiagramItemUnselected clears it again.
                            equipmentConnector.Selected = true;
                            equipmentConnector.NotifyPropertiesChanged();

                            if (equipmentConnector != null && this.EquipmentConnectorSelected != null)
                            {
                                this.EquipmentConnectorSelected(sender, new EquipmentConnectorEventArgs
                                {
                                    EquipmentConnector = equipmentConnector
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only connectors are handled here: the Selected flag set in OnDiagramItemSelected is
        /// cleared and the change is announced. Unselecting a node does nothing. Unselection done
        /// from code during a Find call is skipped as well.
        /// </summary>
        private void OnDiagramItemUnselected(object sender, DiagramEventArgs args)
        {
            if (this._bInFindRevitElementInSchematic)
            {
                return;
            }

            var connector = args.Item as Connector;

            if (connector != null && connector.Annotations != null)
            {
                var annotations = connector.Annotations as ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation>;

                if (annotations.Count > 0 && annotations[0] is AnnotationEditorViewModel)
                {
                    var annotation = annotations[0] as AnnotationEditorViewModel;

                    if (annotation.Content != null)
                    {
                        var equipmentConnector = annotation.Content as EquipmentConnector;
                        equipmentConnector.Selected = false;
                        equipmentConnector.NotifyPropertiesChanged();
                    }
                }
            }
        }

        /// <summary>
        /// The first pass copies each root's subtree, so equipment reached by several paths appears
        /// once per path, and nodesAdded counts the copies by Key. If any equipment is fed by more
        /// than one connector and the legacy appearance is off, everything is cleared and rebuilt
        /// so nodes are reused by Key. Laying out happens only when there is more than one node.
        /// </summary>
        private void BuildDiagram(List<EquipmentNode> equipmentNodes)
        {
            // Helper dictionary to track how many times each node gets re-added
            Dictionary<string, int> nodesAdded = new Dictionary<string, int>();

            // Both collections are cast to ICollection<object>, and every node and connector this
            // method adds goes straight into the diagram's own collections.
            var diagramNodes = this.DiagramControl.Nodes as ICollection<object>;
            var diagramConnectors = this.DiagramControl.Connectors as ICollection<object>;

            diagramNodes.Clear();
            diagramConnectors.Clear();

            if (equipmentNodes != null)
            {
                foreach (EquipmentNode service in equipmentNodes)
                {
                    Node parentNodeSf = CreateNode(service, diagramNodes, nodesAdded);
                    AddChildNodeVMs(nodesAdded, service, parentNodeSf, diagramNodes, diagramConnectors, true);

                    if (this.UseLegacySchematicAppearance)
                    {
                        // Runs after each root, so the counts written so far already include every
                        // root processed before. The call after the last root leaves each node
                        // with its final total.
                        ProcessNodesAddedMultipleTimes(diagramNodes, nodesAdded);
                    }
                }

                // A node counts as redundant when its equipment has more than one incoming
                // connector. This decides both the rebuild below and which layout path is taken.
                var hasRedundantNodes = diagramNodes.Where(x => ((x as Node).Content as EquipmentNode).InConnectors.Count > 1).Count() > 0;

                if (!this.UseLegacySchematicAppearance & hasRedundantNodes)
                {
                    // The counts must be reset along with the diagram, because the redundancy pass
                    // uses them as "already has a node" markers for reuse by Key.
                    nodesAdded.Clear();
                    diagramNodes.Clear();
                    diagramConnectors.Clear();

                    foreach (EquipmentNode service in equipmentNodes)
                    {
                        Node parentNodeSf = CreateNode(service, diagramNodes, nodesAdded);
                        AddChildNodeVMsWithRedundancy(nodesAdded, service, parentNodeSf, diagramNodes, diagramConnectors, this.UseLegacySchematicAppearance);
                    }
                }

                if (diagramNodes.Count > 1)
                {
                    try
                    {
                        if (!this.UseLegacySchematicAppearance & hasRedundantNodes)
                        {
                            // create schematic node trees
                            var schematicNodeTreeList = BuildSchematicTreesFromNodes(diagramNodes, diagramConnectors);
                            // Three steps run in order: group the nodes into trees with row and
                            // column cells inside each tree, place the trees on a grid, then turn
                            // grid positions into pixel offsets.
                            schematicNodeTreeList = LayoutSchematicNodeTreesIntoGrid(schematicNodeTreeList);
                            LayoutSchematicForRedundantPower(schematicNodeTreeList, diagramNodes);
                        }
                        else
                        {
                            // A new layout manager is installed because an earlier build with a
                            // single node may have set it to null.
                            this.DiagramControl.LayoutManager = BuildLayoutManagerForDiagram();
                            this.DiagramControl.LayoutManager.Layout.UpdateLayout();
                        }
                        // Runs after the positions above are assigned, so the shift is added on
                        // top of the laid-out positions.
                        ShiftNodesNotFoundInTheFeederSchedule(equipmentNodes);
                        GetUpsideDownConnectors(diagramConnectors, diagramNodes);
                    }
                    catch (Exception)
                    {
                        //Catching any unsuccessful layout of schematic tree to avoid crash on render
                    }
                }
                else
                {
                    // With zero or one node, the automatic layout is removed and the node stays
                    // where it was created.
                    this.DiagramControl.LayoutManager = null;
                }
            }
        }

        /// <summary>
        /// Collects connectors whose destination node sits at or above their source node by
        /// OffsetY. For example, a source at Y 800 and a destination at Y 400 is included. Both
        /// ends are found by DisplayName, taking the first node with that name.
        /// </summary>
        private List<Connector> GetUpsideDownConnectors(ICollection<object> connectors, ICollection<object> nodes)
        {
            List<Connector> upsideDownConnectors = new List<Connector>();
            foreach (var connector in connectors)
            {
                var connectorSf = (Connector)connector;
                var sourceNodeSf = nodes.FirstOrDefault(x => ((x as Node).Content as EquipmentNode).DisplayName == (connectorSf.Content as EquipmentConnector).Origin.DisplayName) as Node;
                var destinationNodeSf = nodes.FirstOrDefault(x => ((x as Node).Content as EquipmentNode).DisplayName == (connectorSf.Content as EquipmentConnector).Destination.DisplayName) as Node;
                if (destinationNodeSf.OffsetY <= sourceNodeSf.OffsetY)
                {
                    upsideDownConnectors.Add(connectorSf);
                }
            }
            return upsideDownConnectors;
        }

        /// <summary>
        /// Copies each equipment's copy count into NodeDisplayCount. Every node's Key is in the
        /// dictionary because CreateNode counts each node it makes. A panel reached by two paths
        /// has two nodes that share one EquipmentNode, and that node gets 2.
        /// </summary>
        private void ProcessNodesAddedMultipleTimes(ICollection<object> nodes, Dictionary<string, int> nodesAdded)
        {
            foreach (Node node in nodes)
            {
                var equipmentNode = (EquipmentNode)node.Content;
                equipmentNode.NodeDisplayCount = nodesAdded[equipmentNode.Key];
            }
        }

        /// <summary>
        /// Puts the tree's root, found by DisplayName, in cell (0,0). It then fills in rows by
        /// depth and works out columns from branch widths. Height is the deepest row, plus one when
        /// the tree has no redundant terminations. Width is the largest column plus one. A tree
        /// using rows 0 to 2 and columns 0 to 3 with no redundant terminations gets Height 3 and
        /// Width 4.
        /// </summary>
        private void SetSchematicNodeTreeLayoutData(ICollection<object> nodes, SchematicNodeTree schematicNodeTree)
        {
            var sfNode = nodes.FirstOrDefault(n => ((n as Node).Content as EquipmentNode).DisplayName == schematicNodeTree.RootNode.DisplayName) as Node;

            schematicNodeTree.LayoutDataDictionary.Add(sfNode, new Point(0, 0));

            this.AddRowDataRecursive(sfNode, nodes, schematicNodeTree);

            //Add column data for Syncfusion layout
            AddColumnData(nodes, schematicNodeTree);

            //Set the height and width of the tree to simplify laying out multiple trees
            schematicNodeTree.Height = schematicNodeTree.LayoutDataDictionary.OrderByDescending(x => x.Value.Y).First().Value.Y;
            if (schematicNodeTree.HasRedundantTerminations == false)
            {
                schematicNodeTree.Height += 1;
            }
            schematicNodeTree.Width = 1 + schematicNodeTree.LayoutDataDictionary.OrderByDescending(x => x.Value.X).First().Value.X;
        }

        /// <summary>
        /// The first pass works from the deepest row upward, so every child's BranchWidth is known
        /// before its parent adds them up. A leaf counts 1. A node fed by more than one connector
        /// also counts 1, unless it is this tree's root. Any other node takes the sum of its
        /// destinations' widths. Two leaves plus a child with two leaves gives 1 + 1 + 2 = 4.
        /// </summary>
        private void AddColumnData(ICollection<object> nodes, SchematicNodeTree schematicNodeTree)
        {
            // Add branch widths.
            foreach (var nodeLayoutDataGroup in schematicNodeTree.LayoutDataDictionary.GroupBy(x => x.Value.Y).OrderByDescending(x => x.Key))
            {
                foreach (var nodeLayoutData in nodeLayoutDataGroup)
                {
                    EquipmentNode equipmentNode = (nodeLayoutData.Key.Content as EquipmentNode);

                    // Set terminal branch widths
                    double branchWidth = 0;
                    // A multi-fed node that is not the root counts as one column, because its own
                    // children belong to the separate tree rooted at it.
                    if (equipmentNode.OutConnectors.Count == 0 || (equipmentNode.InConnectors.Count > 1 && equipmentNode != schematicNodeTree.RootNode))
                    {
                        branchWidth = 1;
                    }
                    // Set nested branch widths.
                    else
                    {
                        foreach (EquipmentConnector connector in equipmentNode.OutConnectors)
                        {
                            if (connector.Destination != null)
                            {
                                branchWidth += connector.Destination.BranchWidth;
                            }
                        }
                    }

                    equipmentNode.BranchWidth = branchWidth;
                }
            }

            // Set branch columns from the root node down to the last row.
            foreach (var nodeLayoutDataGroup in schematicNodeTree.LayoutDataDictionary.GroupBy(x => x.Value.Y).OrderBy(x => x.Key))
            {
                // The second pass works from the root row downward with a running column per row.
                // After each node is placed, the running column moves on by that node's branch
                // width, so siblings sit side by side without overlapping.
                int branchColumn = 0;
                for (int i = 0; i < nodeLayoutDataGroup.Count(); i++)
                {
                    var nodeLayoutData = nodeLayoutDataGroup.ElementAt(i);
                    EquipmentNode equipmentNode = nodeLayoutData.Key.Content as EquipmentNode;
                    double equipmentNodeBranchWidth = equipmentNode.BranchWidth;

                    // Nodes fed by more than one connector skip this block and take the running
                    // column as it stands.
                    if (equipmentNode.InConnectors.Count == 1)
                    {
                        EquipmentNode parentEquipmentNode = (nodeLayoutData.Key.Content as EquipmentNode).InConnectors.First().Origin;

                        if (parentEquipmentNode.OutConnectors.Count == 1)
                        {
                            // An only child sits directly in its parent's column.
                            branchColumn = Convert.ToInt32(schematicNodeTree.LayoutDataDictionary[nodes.FirstOrDefault(x => ((x as Node).Content as EquipmentNode).Key == parentEquipmentNode.Key) as Node].X);
                        }
                        else
                        {
                            // Otherwise the child's column is the parent's column plus the index
                            // of the connector in the parent's OutConnectors, minus half the
                            // parent's branch width. It is only used if it is further right than
                            // the running column. For a parent in column 4 with width 3 and
                            // connector index 0, this gives 4 + 0 − 1.5 = 2.5, and Convert.ToInt32
                            // rounds it to the even number 2.
                            int parentConnectorColumn = parentEquipmentNode.OutConnectors.IndexOf(parentEquipmentNode.OutConnectors.FirstOrDefault(x => x.Destination == equipmentNode));
                            int calculatedBranchColumn = Convert.ToInt32
                            (
                                schematicNodeTree.LayoutDataDictionary[nodes.FirstOrDefault(x => ((x as Node).Content as EquipmentNode).Key == parentEquipmentNode.Key) as Node].X +
                                parentConnectorColumn - parentEquipmentNode.BranchWidth / 2
                            );

                            if (branchColumn < calculatedBranchColumn)
                            {
                                branchColumn = calculatedBranchColumn;
                            }
                        }
                    }

                    nodeLayoutData = new KeyValuePair<Node, Point>
                    (
                        nodeLayoutData.Key,
                        new Point(branchColumn, nodeLayoutData.Value.Y)
                    );

                    // Only the values of existing keys are replaced. The groups were built from
                    // the dictionary before this loop started.
                    schematicNodeTree.LayoutDataDictionary[nodeLayoutData.Key] = nodeLayoutData.Value;
                    branchColumn += Convert.ToInt32(equipmentNodeBranchWidth);
                }
            }
        }

        /// <summary>
        /// Turns grid cells into pixel offsets. Tree rows go from top to bottom, and the trees in a
        /// row go by Column from left to right. A node's offset is its tree's base plus its cell
        /// times 400 (column, row). Each next tree starts 400 to the right of the right-most X
        /// placed by the tree before it. Each next tree row starts treeRowSpacing below the lowest
        /// Y placed so far.
        /// </summary>
        private void LayoutSchematicForRedundantPower(List<SchematicNodeTree> schematicNodeTreeList, ICollection<object> nodes)
        {
            double treeOffsetY = 0;
            foreach (var rowTree in schematicNodeTreeList.GroupBy(x => x.Row).OrderBy(x => x.Key))
            {
                double treeOffsetX = 0;
                double maxTreeRowOffset = 0;
                // Row spacing is worked out once per tree row, from the redundant nodes of every
                // tree in that row.
                double treeRowSpacing = GetTreeRowSpacing(rowTree);

                foreach (var schematicNodeTree in rowTree.OrderBy(x => x.Column))
                {
                    double maxRowOffset = 0;
                    double maxColumnOffset = 0;
                    var treeGroup = schematicNodeTree.LayoutDataDictionary
                                    .OrderBy(x => x.Value.Y)
                                    .OrderBy(x => x.Value.X)
                                    .GroupBy(x => x.Value.Y);

                    foreach (var row in treeGroup)
                    {
                        for (int i = 0; i < row.Count(); i++)
                        {
                            var nodeLayoutData = row.ElementAt(i);
                            // The dictionary keys come from the same nodes collection, so matching
                            // by ID finds the same diagram node that is being positioned.
                            Node nodeSf = nodes.FirstOrDefault(x => (x as Node).ID == nodeLayoutData.Key.ID) as Node;
                            // A tree's redundant nodes are skipped here. They are placed as the
                            // root of their own tree, which puts them with the equipment they
                            // feed.
                            if (!schematicNodeTree.RedundantNodes.Contains(nodeSf.Content as EquipmentNode))
                            {
                                double offsetX = treeOffsetX + nodeLayoutData.Value.X * columnOffsetDefault;
                                double offsetY = treeOffsetY + nodeLayoutData.Value.Y * rowOffSetDefault;
                                // A node still at 0,0 counts as unplaced. A node placed by an
                                // earlier tree moves only if both new offsets are at least as
                                // large, so a shared node never moves up or left.
                                if (nodeSf.OffsetX == 0 && nodeSf.OffsetY == 0)
                                {
                                    // set layout coordinates to the node.
                                    nodeSf.OffsetX = offsetX;
                                    nodeSf.OffsetY = offsetY;

                                    if (nodeSf.OffsetY > maxTreeRowOffset)
                                    {
                                        maxRowOffset = nodeSf.OffsetY;
                                    }
                                    if (nodeSf.OffsetX > maxColumnOffset)
                                    {
                                        maxColumnOffset = nodeSf.OffsetX;
                                    }
                                }
                                // stay or increase both offset values.
                                else if (nodeSf.OffsetX <= offsetX && nodeSf.OffsetY <= offsetY)
                                {
                                    // set layout coordinates to the node.
                                    nodeSf.OffsetX = offsetX;
                                    nodeSf.OffsetY = offsetY;

                                    if (nodeSf.OffsetY > maxTreeRowOffset)
                                    {
                                        maxRowOffset = nodeSf.OffsetY;
                                    }
                                    if (nodeSf.OffsetX > maxColumnOffset)
                                    {
                                        maxColumnOffset = nodeSf.OffsetX;
                                    }
                                }
                            }

                            if (maxRowOffset > maxTreeRowOffset)
                            {
                                maxTreeRowOffset = maxRowOffset;
                            }
                        }
                    }

                    // For example, a tree whose nodes reach X 800 makes the next tree in this row
                    // start at 1200.
                    treeOffsetX = maxColumnOffset + columnOffsetDefault;
                }

                treeOffsetY = maxTreeRowOffset + treeRowSpacing;
            }
        }

        /// <summary>
        /// Spacing grows with the number of redundant nodes in the row: 400 + 400 × (count / 4).
        /// Six redundant nodes across the row's trees give 400 + 400 × 1.5 = 1000. Summing over
        /// trees counts any node listed twice twice.
        /// </summary>
        private double GetTreeRowSpacing(IGrouping<int, SchematicNodeTree> rowTree)
        {
            double totalChildConnectors = 0;
            double totalRedundantNodes = 0;
            foreach (SchematicNodeTree treeGroup in rowTree)
            {
                totalRedundantNodes += treeGroup.RedundantNodes.Count;
                foreach (EquipmentNode redundantNode in treeGroup.RedundantNodes)
                {
                    totalChildConnectors += redundantNode.OutConnectors.Count;
                }
            }

            return treeRowOffsetDefault + (treeRowOffsetDefault * (totalRedundantNodes / 4));
        }

        /// <summary>
        /// Moves each root-list equipment that has no out-connectors 55 up and 260 × n to the
        /// right, where n counts such equipment in list order. The third one found moves 520 right.
        /// Equipment with out-connectors keeps its position and does not advance the count.
        /// </summary>
        private void ShiftNodesNotFoundInTheFeederSchedule(List<EquipmentNode> equipmentNodes)
        {
            int nodeCount = 0;
            foreach (EquipmentNode nodeAsEquipment in equipmentNodes)
            {
                if (nodeAsEquipment.OutConnectors.Count == 0)
                {
                    double xOffset = 260 * nodeCount;
                    double yOffset = -55;

                    ShiftSfNode(nodeAsEquipment, xOffset, yOffset);

                    nodeCount++;
                }
            }
        }

        /// <summary>
        /// Adds the offsets to the position of every diagram node that shows this equipment.
        /// </summary>
        private void ShiftSfNode(EquipmentNode equipmentNode, double xOffset, double yOffset)
        {
            // Equipment is matched by reference, so every duplicated copy of the same equipment is
            // moved by the same amount. Items that are not Node are skipped by OfType.
            foreach (Node nodeSf in (this.DiagramControl.Nodes as ICollection<object>).OfType<Node>())
            {
                if (nodeSf.Content as EquipmentNode == equipmentNode)
                {
                    nodeSf.OffsetX += xOffset;
                    nodeSf.OffsetY += yOffset;
                }
            }
        }

        /// <summary>
        /// This builds an list of grouped trees with a root node.
        /// RootNode - only one in connector
        /// RHS root nodes - more than one in connector and the root nodes have redundant terminations into a service
        /// LHS root nodes - more than one in connector it's node has redundant terminations into a service
        /// Terminations - A service which has no outputs connectors
        /// </summary>
        private List<SchematicNodeTree> BuildSchematicTreesFromNodes(ICollection<object> nodes, ICollection<object> connectors)
        {
            // Makes one tree for each node with no incoming connector and another for each node
            // with more than one. The downstream walk of a tree stops at any multi-fed node, which
            // is then recorded as one of that tree's redundant nodes and heads a tree of its own.
            // Once all trees exist, each gets its cell data.
            List<SchematicNodeTree> schematicNodeTreeList = new List<SchematicNodeTree>();
            // get root nodes.
            List<object> rootNodes = nodes.Where(x => ((x as Node).Content as EquipmentNode).InConnectors.Count == 0).ToList();
            List<object> redundantNodes = nodes.Where(x => ((x as Node).Content as EquipmentNode).InConnectors.Count > 1).ToList();

            foreach (var nodeSf in rootNodes)
            {
                // create trees from the root nodes.
                var rootNode = (nodeSf as Node).Content as EquipmentNode;
                SchematicNodeTree schematicNodeTree = new SchematicNodeTree();
                schematicNodeTree.HasRedundantTerminations = false;
                schematicNodeTree.HasRedundantRootNodes = false;

                schematicNodeTree.Nodes.Add(rootNode);
                schematicNodeTree.RootNode = rootNode;

                AssignNodesToTreeRecursive(rootNode, schematicNodeTree, schematicNodeTreeList, nodes, connectors);
                schematicNodeTreeList.Add(schematicNodeTree);
            }
            // get rhs root nodes (nodes that get redundant power from another service).
            foreach (var nodeSf in redundantNodes)
            {
                // create trees from the root nodes.
                var redundantNode = (nodeSf as Node).Content as EquipmentNode;
                SchematicNodeTree schematicNodeTree = new SchematicNodeTree();
                schematicNodeTree.HasRedundantTerminations = false;
                schematicNodeTree.HasRedundantRootNodes = true;
                schematicNodeTree.Nodes.Add(redundantNode);
                schematicNodeTree.RootNode = redundantNode;

                AssignNodesToTreeRecursive(redundantNode, schematicNodeTree, schematicNodeTreeList, nodes, connectors);
                schematicNodeTreeList.Add(schematicNodeTree);
            }
            // add data to schematic nodetrees.
            foreach (var schematicNodeTree in schematicNodeTreeList)
            {
                SetSchematicNodeTreeLayoutData(nodes, schematicNodeTree);
            }
            // The larger trees come first. LayoutSchematicNodeTreesIntoGrid works from this order
            // when it splits the list.
            schematicNodeTreeList = schematicNodeTreeList.OrderByDescending(x => x.Nodes.Count).ToList();
            return schematicNodeTreeList;
        }

        /// <summary>
        /// Follows the diagram connectors whose OriginName matches this equipment's Name, rather
        /// than the equipment's own OutConnectors. A multi-fed destination is added to the tree and
        /// marked redundant, and the walk stops there. A destination with no outputs is added as a
        /// termination. Any other destination is added and walked in turn. Nodes is only added to
        /// when the node is not already in it.
        /// </summary>
        private void AssignNodesToTreeRecursive(EquipmentNode equipmentNode, SchematicNodeTree schematicNodeTree, List<SchematicNodeTree> schematicNodeTreeList, ICollection<object> nodes, ICollection<object> connectors)
        {
            List<object> newConnectors = connectors.Where(x => ((x as Connector).Content as EquipmentConnector).OriginName == equipmentNode.Name).ToList();

            if (newConnectors.Count > 0)
            {
                foreach (var connector in newConnectors)
                {
                    EquipmentNode nextEquipmentNode = ((connector as Connector).Content as EquipmentConnector).Destination;

                    if (nextEquipmentNode.InConnectors.Count > 1)
                    {
                        if (!schematicNodeTree.Nodes.Contains(nextEquipmentNode))
                        {
                            schematicNodeTree.Nodes.Add(nextEquipmentNode);
                        }

                        // This list has no duplicate check, so a multi-fed node reached over two
                        // connectors of this tree is listed twice.
                        schematicNodeTree.RedundantNodes.Add(nextEquipmentNode);
                        schematicNodeTree.HasRedundantTerminations = true;
                    }
                    else if (nextEquipmentNode.OutConnectors.Count == 0)
                    {
                        if (!schematicNodeTree.Nodes.Contains(nextEquipmentNode))
                        {
                            schematicNodeTree.Nodes.Add(nextEquipmentNode);
                        }

                        schematicNodeTree.TerminationNodes.Add(nextEquipmentNode);
                    }
                    else
                    {
                        if (!schematicNodeTree.Nodes.Contains(nextEquipmentNode))
                        {
                            schematicNodeTree.Nodes.Add(nextEquipmentNode);
                        }

                        AssignNodesToTreeRecursive(nextEquipmentNode, schematicNodeTree, schematicNodeTreeList, nodes, connectors);
                    }
                }
            }
        }

        /// <summary>
        /// Gives each downstream node in this tree the row one below its parent. Its first column
        /// is the parent's column plus the index of the sibling. A root with three children puts
        /// them at (0,1), (1,1) and (2,1). AddColumnData later replaces the columns. Only
        /// destinations already listed in this tree's Nodes get a cell. Links that point back to
        /// the same Name are skipped.
        /// </summary>
        private void AddRowDataRecursive(Node node, ICollection<object> nodes, SchematicNodeTree schematicNodeTree)
        {
            var equipmentNode = node.Content as EquipmentNode;

            if (equipmentNode.OutConnectors.Count > 0)
            {
                double rowDepth = 0; double columnDepth = 0;
                if (schematicNodeTree.LayoutDataDictionary.ContainsKey(node))
                {
                    columnDepth = schematicNodeTree.LayoutDataDictionary[node].X;
                    rowDepth = schematicNodeTree.LayoutDataDictionary[node].Y;
                }

                foreach (var connector in equipmentNode.OutConnectors)
                {
                    var destinationEquipmentNode = connector.Destination;

                    if (destinationEquipmentNode != null && !destinationEquipmentNode.Name.Equals(equipmentNode.Name))
                    {
                        var nodeSf = nodes.FirstOrDefault(x => ((x as Node).Content as EquipmentNode).Key == destinationEquipmentNode.Key) as Node;

                        // Destinations outside this tree are left out, yet they still take up a
                        // sibling slot through the column increment below.
                        if (nodeSf != null && schematicNodeTree.Nodes.Contains(destinationEquipmentNode))
                        {
                            if (!schematicNodeTree.LayoutDataDictionary.ContainsKey(nodeSf))
                            {
                                schematicNodeTree.LayoutDataDictionary.Add(nodeSf, new Point(columnDepth, rowDepth + 1));
                            }
                            else if (schematicNodeTree.LayoutDataDictionary[nodeSf].Y < rowDepth + 1)
                            {
                                // A node reached again on a deeper path moves down to that row.
                                schematicNodeTree.LayoutDataDictionary[nodeSf] = new Point(columnDepth, rowDepth + 1);
                            }

                            AddRowDataRecursive(nodeSf, nodes, schematicNodeTree);
                        }

                        columnDepth++;
                    }
                }
            }
        }

        /// <summary>
        /// This method creates a grid out of the different schematic node tree objects.
        /// The method sets the rows and columns for each node tree
        /// </summary>
        private List<SchematicNodeTree> LayoutSchematicNodeTreesIntoGrid(List<SchematicNodeTree> schematicNodeTreeList)
        {
            List<SchematicNodeTree> rhsSchematicNodeTreeList = schematicNodeTreeList.Where(x => !x.HasRedundantRootNodes && x.HasRedundantTerminations).ToList();
            List<SchematicNodeTree> rhsSchematicNodeTreeListRedundant = schematicNodeTreeList.Where(x => x.HasRedundantRootNodes && x.HasRedundantTerminations).ToList();
            List<SchematicNodeTree> lhsSchematicNodeTreeList = schematicNodeTreeList.Where(x => !x.HasRedundantTerminations).ToList();


            for (int i = 0; i < lhsSchematicNodeTreeList.Count; i++)
            {
                int rowIndex = 0;
                var activeTree = lhsSchematicNodeTreeList[i];
                activeTree.Row = rowIndex;
                activeTree.Column = i;
                SetSchematicNodeRowsRecursive(rowIndex, activeTree, rhsSchematicNodeTreeListRedundant, rhsSchematicNodeTreeList);
            }

            // The deepest row is taken before the gap-closing step and is used as the pivot when
            // the rows are flipped.
            int maxRowDepth = schematicNodeTreeList.OrderByDescending(x => x.Row).First().Row;
            foreach (var schematicNodeTree in schematicNodeTreeList)
            {
                int previousMaxRow = 0;
                foreach (var redundantNode in schematicNodeTree.RedundantNodes)
                {
                    foreach (var parentTree in schematicNodeTreeList.Where(x => x.RootNode == redundantNode))
                    {
                        if (parentTree.Row > previousMaxRow)
                        {
                            previousMaxRow = parentTree.Row;
                        }
                    }
                }
                // A tree is pulled down to just above the highest row among the trees rooted at
                // its redundant nodes. A tree in row 4 whose redundant nodes head trees in rows 1
                // and 2 moves to row 3. Trees with no redundant nodes compare against 0.
                if (schematicNodeTree.Row - previousMaxRow > 1)
                {
                    schematicNodeTree.Row = previousMaxRow + 1;
                }
            }

            //Flip the feeders to divide the diagram
            schematicNodeTreeList = schematicNodeTreeList.OrderBy(x => x.Row).ToList();
            foreach (var schematicNodeTree in schematicNodeTreeList)
            {
                // Flipping with a deepest row of 2 turns rows 0, 1 and 2 into 2, 1 and 0. Row 0 is
                // placed at the top, so feeders sit above what they feed.
                schematicNodeTree.Row = maxRowDepth - schematicNodeTree.Row;
            }

            // Order the trees by row and column.
            schematicNodeTreeList = schematicNodeTreeList.OrderBy(x => x.Row).OrderBy(x => x.Column).ToList();

            // Set column data for the schematic node tree list.
            SetSchematicColumns(schematicNodeTreeList);

            return schematicNodeTreeList;
        }

        /// <summary>
        /// Goes through the rows from the highest number down. In each row, it finds the trees that
        /// feed each tree's root and hands them consecutive columns from a starting value, each
        /// feeder once per row. The start is −count/2 for an even number of trees and −count
        /// otherwise, so 4 trees start at −2 and 3 trees at −3. Columns only set the order within a
        /// row, because pixel X comes from the running offset in LayoutSchematicForRedundantPower.
        /// </summary>
        private void SetSchematicColumns(List<SchematicNodeTree> schematicNodeTreeList)
        {
            var treeGroup = from schematicNodeTree in schematicNodeTreeList
                            orderby schematicNodeTree.Row descending
                            group schematicNodeTree by schematicNodeTree.Row into groupedTree
                            select groupedTree;

            for (int i = 0; i < treeGroup.Count(); i++)
            {
                List<SchematicNodeTree> addedTrees = new List<SchematicNodeTree>();

                var treeGroupItem = treeGroup.ElementAt(i);
                int qyarterOffsetColumn;
                if (treeGroupItem.Count() % 2 == 0)
                {
                    qyarterOffsetColumn = (0 - (treeGroupItem.Count() / 2));
                }
                else
                {
                    qyarterOffsetColumn = (0 - (treeGroupItem.Count()));
                }

                foreach (SchematicNodeTree groupNodeTree in treeGroupItem)
                {
                    // Within one tree's feeders, those whose root has fewer incoming connectors
                    // are numbered first. A feeder met again in a later row group takes that
                    // group's column.
                    foreach (SchematicNodeTree schematicNodeTree in schematicNodeTreeList.Where(x => x.RedundantNodes.Contains(groupNodeTree.RootNode)).ToList().OrderBy(x => x.RootNode.InConnectors.Count))
                    {
                        if (!addedTrees.Contains(schematicNodeTree))
                        {
                            schematicNodeTree.Column = qyarterOffsetColumn;
                            addedTrees.Add(schematicNodeTree);
                            qyarterOffsetColumn++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method loops through the different trees and assigns their row and column based on their children
        /// </summary>
        private void SetSchematicNodeRowsRecursive(int rowIndex, SchematicNodeTree activeTree, List<SchematicNodeTree> redundantTreeNodes, List<SchematicNodeTree> rootTreeNodes)
        {
            int nextColumn = 0;
            var parentNodes = GetParentNodeTreeList(activeTree, redundantTreeNodes);
            if (parentNodes.Count > 0)
            {
                rowIndex = rowIndex + 1;
                foreach (var parentNode in parentNodes)
                {
                    if (parentNode.Row == 0 || parentNode.Row < rowIndex)
                    {
                        parentNode.Row = rowIndex;
                        parentNode.Column = nextColumn;
                        SetSchematicNodeRowsRecursive(rowIndex, parentNode, redundantTreeNodes, rootTreeNodes);
                    }

                    nextColumn++;
                }
            }

            parentNodes = GetParentNodeTreeList(activeTree, rootTreeNodes);
            if (parentNodes.Count > 0)
            {
                rowIndex = rowIndex + 1;
                foreach (var parentNode in parentNodes)
                {
                    if (parentNode.Row == 0 || parentNode.Row < rowIndex)
                    {
                        parentNode.Row = rowIndex;
                        parentNode.Column = nextColumn;
                    }

                    nextColumn++;
                }
            }
        }

        /// <summary>
        /// Returns each tree in sourceList that lists a node with the active root's Key among its
        /// redundant nodes, which means the tree feeds the active root. The break adds each tree
        /// only once, however many times it lists that node.
        /// </summary>
        private List<SchematicNodeTree> GetParentNodeTreeList(SchematicNodeTree activeSchematicNodeTree, List<SchematicNodeTree> sourceList)
        {
            List<SchematicNodeTree> parentNodeTrees = new List<SchematicNodeTree>();
            foreach (var schematicNodeTree in sourceList)
            {
                foreach (var redundantNode in schematicNodeTree.RedundantNodes)
                {
                    if (redundantNode.Key == activeSchematicNodeTree.RootNode.Key)
                    {
                        parentNodeTrees.Add(schematicNodeTree);
                        break;
                    }
                }
            }
            return parentNodeTrees;
        }

        /// <summary>
        /// Always makes a new 250×45 node with its own ID and the equipment as Content, adds it to
        /// the collection and counts it under the equipment's Key. Only the tooltip and selection
        /// flags are set, so the other node constraints are off. Callers that want to reuse a node
        /// must look it up first.
        /// </summary>
        private Node CreateNode(EquipmentNode equipmentNode, ICollection<object> nodes, Dictionary<string, int> nodesAdded)
        {
            Node parentNodeSf = new Node
            {
                ID = Guid.NewGuid(),
                UnitWidth = 250,
                UnitHeight = 45,
                Content = equipmentNode,
                Constraints = NodeConstraints.Tooltip | NodeConstraints.Selectable,
                ContentTemplate = this.Resources["NodeContentTemplate"] as DataTemplate
            };

            // RootNode nodes may be already added - in this case aggregate a 'revisit' count so double nodes dont overlap.
            nodes.Add(parentNodeSf);
            CountNodeInstances(nodesAdded, equipmentNode.Key);
            return parentNodeSf;
        }

        /// <summary>
        /// For each out-connector that has a destination and does not loop back upstream, it reuses
        /// the destination's node if its Key has been counted, or creates one. The connector is
        /// added only if an equal one is not already there. For a multi-fed destination, all of its
        /// feeders and their upstream chains are added. The walk then goes on below the
        /// destination.
        /// </summary>
        private void AddChildNodeVMsWithRedundancy(Dictionary<string, int> addedNodes, EquipmentNode parentEquipmentNode, Node parentNodeSf, ICollection<object> nodes, ICollection<object> connectors, bool useLegacySchematicAppearance)
        {
            foreach (var connector in parentEquipmentNode.OutConnectors.Where(x => x.Destination != null && !HasCircularParentConnection(x)))
            {
                Node childNodeSf;

                // Looked up by Key, the same key CountNodeInstances stores, so an existing node is
                // reused.
                if (addedNodes.ContainsKey(connector.Destination.Key))
                {
                    childNodeSf = this.GetNodeFromNodesCollection(nodes, connector.Destination.Key);
                    Connector conn = CreateConnector(parentNodeSf, childNodeSf, connector, useLegacySchematicAppearance);
                    if (!DoesConnectorAlreadyExist(connectors, conn))
                    {
                        connectors.Add(conn);
                    }
                }
                else
                {
                    childNodeSf = CreateNode(connector.Destination, nodes, addedNodes);
                    Connector conn = CreateConnector(parentNodeSf, childNodeSf, connector, useLegacySchematicAppearance);
                    if (!DoesConnectorAlreadyExist(connectors, conn))
                    {
                        connectors.Add(conn);
                    }
                }

                // Pulls in every other feeder of the destination, so a node fed from several
                // sources gets all its incoming connectors even when those sources lie outside the
                // current walk.
                if (connector.Destination.InConnectors.Count > 1)
                {
                    AddParentNodesToChild(connector, addedNodes, nodes, connectors, useLegacySchematicAppearance);
                }

                var destinationEquipmentNode = connector.Destination;
                if (destinationEquipmentNode != null && destinationEquipmentNode.OutConnectors.Count > 0)
                {
                    AddChildNodeVMsWithRedundancy(addedNodes, destinationEquipmentNode, childNodeSf, nodes, connectors, useLegacySchematicAppearance);
                }
            }

            if (useLegacySchematicAppearance)
            {
                AddMissingChildElementsToRedundantSystem(addedNodes, nodes, connectors, useLegacySchematicAppearance);
            }
        }

        /// <summary>
        /// Creates a new node for every visit, so the result is a pure tree. Equipment reached by
        /// two paths gets two nodes, and its count in addedNodes becomes 2.
        /// </summary>
        private void AddChildNodeVMs(Dictionary<string, int> addedNodes, EquipmentNode parentEquipmentNode, Node parentNodeSf, ICollection<object> nodes, ICollection<object> connectors, bool useLegacySchematicAppearance)
        {
            foreach (var connector in parentEquipmentNode.OutConnectors.Where(x => x.Destination != null && !HasCircularParentConnection(x)))
            {
                Node childNodeSf = CreateNode(connector.Destination, nodes, addedNodes);
                Connector conn = CreateConnector(parentNodeSf, childNodeSf, connector, useLegacySchematicAppearance);
                connectors.Add(conn);

                var destinationEquipmentNode = connector.Destination;
                if (destinationEquipmentNode != null && destinationEquipmentNode.OutConnectors.Count > 0)
                {
                    AddChildNodeVMs(addedNodes, destinationEquipmentNode, childNodeSf, nodes, connectors, useLegacySchematicAppearance);
                }
            }
        }

        /// <summary>
        /// Adds a node, a connector and the full subtree for every out-connector whose
        /// DestinationKey has no node yet. The nodes are copied to a list first, because nodes are
        /// added to the collection inside the loop.
        /// </summary>
        private void AddMissingChildElementsToRedundantSystem(Dictionary<string, int> addedNodes, ICollection<object> nodes, ICollection<object> connectors, bool useLegacySchematicAppearance)
        {
            var nodeList = nodes.ToList();
            foreach (Node sfNode in nodeList)
            {
                var equipment = sfNode.Content as EquipmentNode;
                foreach (var connector in equipment.OutConnectors)
                {
                    if (!(nodes.FirstOrDefault(x => ((x as Node).Content as EquipmentNode).Key == connector.DestinationKey) is Node) && connector.Destination != null)
                    {
                        Node childNodeSf = CreateNode(connector.Destination, nodes, addedNodes);
                        Connector conn = CreateConnector(sfNode, childNodeSf, connector, useLegacySchematicAppearance);
                        connectors.Add(conn);
                        AddChildNodeVMs(addedNodes, connector.Destination, childNodeSf, nodes, connectors, useLegacySchematicAppearance);
                    }
                }
            }
        }

        /// <summary>
        /// For each feeder of the connector's destination, it finds or creates nodes for the feeder
        /// and the destination by Key. The link between them is added if it is new. The method then
        /// calls itself with each of the feeder's incoming connectors, climbing to the top of every
        /// upstream chain. Feeders with the same Name as the destination are skipped.
        /// </summary>
        private void AddParentNodesToChild(EquipmentConnector childEquipmentConnector, Dictionary<string, int> addedNodes, ICollection<object> nodes, ICollection<object> connectors, bool UseLegacySchematicAppearance)
        {
            for (int i = 0; i < childEquipmentConnector.Destination.InConnectors.Count; i++)
            {
                EquipmentConnector connector = childEquipmentConnector.Destination.InConnectors[i];
                EquipmentNode parentEquipmentNode = connector.Origin;
                EquipmentNode childEquipmentNode = childEquipmentConnector.Destination;

                if (!parentEquipmentNode.Name.Equals(childEquipmentNode.Name))
                {
                    Node parentNodeSf;
                    if (addedNodes.ContainsKey(parentEquipmentNode.Key))
                    {
                        parentNodeSf = GetNodeFromNodesCollection(nodes, parentEquipmentNode.Key);
                    }
                    else
                    {
                        parentNodeSf = this.CreateNode(parentEquipmentNode, nodes, addedNodes);
                    }

                    Node childNodeSf;
                    if (addedNodes.ContainsKey(childEquipmentNode.Key))
                    {
                        childNodeSf = GetNodeFromNodesCollection(nodes, childEquipmentNode.Key);
                    }
                    else
                    {
                        childNodeSf = this.CreateNode(childEquipmentNode, nodes, addedNodes);
                    }

                    Connector connectorSf = CreateConnector(parentNodeSf, childNodeSf, connector, UseLegacySchematicAppearance);

                    if (!DoesConnectorAlreadyExist(connectors, connectorSf))
                    {
                        connectors.Add(connectorSf);
                    }

                    if (parentEquipmentNode.InConnectors.Count > 0)
                    {
                        for (int x = 0; x < parentEquipmentNode.InConnectors.Count; x++)
                        {
                            AddParentNodesToChild(parentEquipmentNode.InConnectors[x], addedNodes, nodes, connectors, UseLegacySchematicAppearance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first node whose equipment has the given Key, the key the nodes are counted
        /// by.
        /// </summary>
        private Node GetNodeFromNodesCollection(ICollection<object> nodes, string nodeName)
        {
            // The collection is copied to an array before the loop. A node without an
            // EquipmentNode gives a null Key through ?. and never matches. If no node matches, the
            // result is null.
            foreach (var node in nodes.ToArray<object>())
            {
                var nodeAsNode = node as Node;
                if ((nodeAsNode.Content as EquipmentNode)?.Key == nodeName)
                {
                    return nodeAsNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Two connectors count as the same when their ToString() texts are equal.
        /// </summary>
        private bool DoesConnectorAlreadyExist(ICollection<object> connectors, Connector connector)
        {
            foreach (var conn in connectors)
            {
                var connAsConnector = conn as Connector;
                if (connector.ToString().Equals(connAsConnector.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks upstream from the connector's origin, following only the first incoming connector
        /// of each node. It returns true if it meets the destination's Key. For A→B→C and a
        /// connector C→A, the walk from C visits C, B and A, finds A and returns true. Missing ends
        /// count as not circular.
        /// </summary>
        private bool HasCircularParentConnection(EquipmentConnector x)
        {
            if (x == null || x.Origin == null || x.Destination == null)
            {
                return false;
            }

            string childKey = x.Destination.Key;

            // Walk upstream from the origin, checking each ancestor key
            EquipmentNode current = x.Origin;
            while (current != null)
            {
                if (current.Key == childKey)
                    return true;

                // Move up to the parent node (if any)
                if (current.InConnectors != null && current.InConnectors.Count > 0)
                {
                    current = current.InConnectors[0].Origin;
                }
                else
                {
                    current = null;
                }
            }

            return false;
        }


        /// <summary>
        /// The first time a Key is seen its count becomes 1, and each later time adds 1.
        /// </summary>
        private static void CountNodeInstances(Dictionary<string, int> nodesAdded, string key)
        {
            if (!nodesAdded.ContainsKey(key))
            {
                nodesAdded[key] = 0;
            }
            nodesAdded[key]++;
        }

        /// <summary>
        /// Links two diagram nodes, with the EquipmentConnector as Content. Legacy appearance gives
        /// an orthogonal segment, otherwise a cubic curve; OnConnectorTargetChangedEvent checks for
        /// the cubic type when it places the label.
        /// </summary>
        private Connector CreateConnector(object source, object target, EquipmentConnector equipmentConnector, bool useLegacySchematicAppearance)
        {
            Connector connector = new Connector
            {
                SourceNode = source,
                TargetNode = target,
                Content = equipmentConnector,
                Segments = useLegacySchematicAppearance ? new ObservableCollection<IConnectorSegment> { new OrthogonalSegment() } : new ObservableCollection<IConnectorSegment> { new CubicCurveSegment() },
                TargetDecoratorStyle = this.Resources["TargetDecoratorStyle"] as Style,
                Constraints = (ConnectorConstraints.Default & ~ConnectorConstraints.Bridge), //This is required to stop dotted lines on oroginal target and source connection points.
                Annotations = CreateAnnotations(equipmentConnector)
            };

            // Binds the connector's Visibility to the Visibility property of its
            // EquipmentConnector, so the model can show or hide the line.
            connector.SetBinding(Connector.VisibilityProperty, new System.Windows.Data.Binding("Visibility") { Source = connector.Content });

            return connector;
        }

        /// <summary>
        /// Makes the one label annotation every connector has. Its Content is the
        /// EquipmentConnector, which the selection and double-tap handlers read back. The same
        /// template is used for viewing and editing, and the label starts in view mode at offset
        /// (0.0, 0.55).
        /// </summary>
        private ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation> CreateAnnotations(EquipmentConnector equipmentConnector)
        {
            return new ObservableCollection<Syncfusion.UI.Xaml.Diagram.Controls.IAnnotation>()
            {
                new AnnotationEditorViewModel()
                {
                    Offset = new Point(0.0, 0.55),
                    Content = equipmentConnector,
                    Mode = Syncfusion.UI.Xaml.Diagram.Controls.ContentEditorMode.View,
                    EditTemplate = this.Resources["AnnotationContentTemplate"] as DataTemplate,
                    ViewTemplate = this.Resources["AnnotationContentTemplate"] as DataTemplate
                }
            };
        }

        /// <summary>
        /// Rect.Empty is the "not found" marker used by both Find methods. In that case a message
        /// box is shown instead of scrolling.
        /// </summary>
        private void BringRectangleIntoView(Rect rect)
        {
            if (rect != Rect.Empty)
            {
                if (this.DiagramControl.Info is IGraphInfo diagramInfo)
                {
                    diagramInfo.ScrollInfo.BringIntoCenter(rect);
                }
            }
            else
            {
                MessageBox.Show("The selected element was not found in the schematic.", "Contoso Schematics");
            }
        }

        /// <summary>
        /// Unselects every node and selects the first node whose Content is this exact instance.
        /// The flag is set around that so no selection event is raised. The node's offset and size
        /// are then centered in view. A null argument does nothing, and a missing match shows the
        /// not-found message.
        /// </summary>
        public void FindEquipmentNodeInSchematic(EquipmentNode equipmentNode)
        {
            if (equipmentNode != null)
            {
                Rect rect = Rect.Empty;

                foreach (Node nodeSf in this.DiagramControl.Nodes as ICollection<object>)
                {
                    nodeSf.IsSelected = false;

                    if (rect == Rect.Empty && nodeSf.Content as EquipmentNode == equipmentNode)
                    {
                        // The flag must be cleared again straight away, or later selections by the
                        // user would be silently ignored.
                        _bInFindRevitElementInSchematic = true;
                        nodeSf.IsSelected = true;
                        _bInFindRevitElementInSchematic = false;
                        rect = new Rect(nodeSf.OffsetX, nodeSf.OffsetY, nodeSf.UnitWidth, nodeSf.UnitHeight);
                    }
                }

                BringRectangleIntoView(rect);
            }
        }

        /// <summary>
        /// Works like FindEquipmentNodeInSchematic for connectors. It centers the box spanned by
        /// the two end points, so a source at (100,300) and a target at (400,200) give the
        /// rectangle (100,200,300,100). A perfectly vertical or horizontal connector gives a box of
        /// zero width or height.
        /// </summary>
        public void FindConnectorInSchematic(EquipmentConnector findConnector)
        {
            if (findConnector != null)
            {
                Rect rect = Rect.Empty;

                foreach (Connector nodeSf in this.DiagramControl.Connectors as ICollection<object>)
                {
                    nodeSf.IsSelected = false;

                    if (rect == Rect.Empty && nodeSf.Content as EquipmentConnector == findConnector)
                    {
                        _bInFindRevitElementInSchematic = true;
                        nodeSf.IsSelected = true;
                        _bInFindRevitElementInSchematic = false;

                        Point sourcePointSf = nodeSf.SourcePoint;
                        Point targetPointSf = nodeSf.TargetPoint;

                        double minimumXSf = sourcePointSf.X < targetPointSf.X ? sourcePointSf.X : targetPointSf.X;
                        double minimumYSf = sourcePointSf.Y < targetPointSf.Y ? sourcePointSf.Y : targetPointSf.Y;
                        rect = new Rect(minimumXSf, minimumYSf, Math.Abs(targetPointSf.X - sourcePointSf.X), Math.Abs(targetPointSf.Y - sourcePointSf.Y));
                    }
                }

                BringRectangleIntoView(rect);
            }
        }

        /// <summary>
        /// A middle-button press starts panning. Capturing the mouse keeps the move and release
        /// events coming to the diagram even when the pointer leaves it.
        /// </summary>
        private void DiagramControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Middle)
            {
                _bInPan = true;
                _mousePoint = e.GetPosition(this);
                this.DiagramControl.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends panning and releases the capture taken on the middle-button press.
        /// </summary>
        private void DiagramControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Released && e.ChangedButton == MouseButton.Middle)
            {
                _bInPan = false;
                this.DiagramControl.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each move pans by the previous position minus the current one and then stores the
        /// current one. Dragging 20 to the right gives a pan of (−20, 0).
        /// </summary>
        private void DiagramControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (_bInPan)
            {
                if (this.DiagramControl.Info is IGraphInfo diagramInfo)
                {
                    Point newMousePoint = e.GetPosition(this);
                    Point changePoint = new Point(_mousePoint.X - newMousePoint.X, _mousePoint.Y - newMousePoint.Y);
                    _mousePoint = newMousePoint;

                    diagramInfo.ScrollInfo.Pan(changePoint);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// A positive wheel delta zooms in. Zero or negative zooms out. Each step is centered on
        /// the mouse position relative to the diagram page.
        /// </summary>
        private void DiagramControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.DiagramControl.Info is IGraphInfo myDiagramInfo)
            {
                var zoomCommand = ZoomCommand.In;
                if (e.Delta > 0)
                {
                    zoomCommand = ZoomCommand.In;
                }
                else
                {
                    zoomCommand = ZoomCommand.Out;
                }
                myDiagramInfo.Commands.Zoom.Execute(new ZoomPositionParamenter() { ZoomCommand = zoomCommand, FocusPoint = Mouse.GetPosition(this.DiagramControl.Page) });
                e.Handled = true;
            }
        }

        /// <summary>
        /// One group of equipment laid out as a unit: a root, everything below it down to leaves,
        /// and the multi-fed nodes where the walk stopped. Row and Column place it in the grid of
        /// trees. LayoutDataDictionary holds each diagram node's own cell inside the tree as
        /// (column, row).
        /// </summary>
        private class SchematicNodeTree
        {
            public EquipmentNode RootNode { get; set; }

            public bool HasRedundantRootNodes { get; set; }

            public bool HasRedundantTerminations { get; set; }

            public double Height { get; set; }

            public double Width { get; set; }

            public int Row { get; set; }

            public int Column { get; set; }

            /// <summary>
            /// Point.X is the column and Point.Y is the row inside the tree. Both are whole numbers
            /// until LayoutSchematicForRedundantPower multiplies them by the pixel spacing.
            /// </summary>
            public Dictionary<Node, Point> LayoutDataDictionary = new Dictionary<Node, Point>();

            public List<EquipmentNode> Nodes = new List<EquipmentNode>();

            /// <summary>
            /// The multi-fed nodes reached from this tree. Each of them heads its own tree, and
            /// GetParentNodeTreeList uses this list to find which trees feed which.
            /// </summary>
            public List<EquipmentNode> RedundantNodes = new List<EquipmentNode>();

            public List<EquipmentNode> TerminationNodes = new List<EquipmentNode>();
        }
    }
}
