// Stand-in for the paid Syncfusion WPF controls (SfDiagram): command parameters, page, export and print settings.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>Parameter of the FitToPage command.</summary>
    public class FitToPageParameter
    {
        public Thickness Margin { get; set; }

        public FitToPage FitToPage { get; set; } = FitToPage.Both;
    }

    /// <summary>Parameter of the Reset command.</summary>
    public class ResetParameter
    {
        public Reset Reset { get; set; } = Reset.Both;
    }

    /// <summary>Parameter of the Zoom command: the direction and the page point that stays under the cursor.</summary>
    public class ZoomPositionParamenter
    {
        public ZoomCommand ZoomCommand { get; set; }

        public Point FocusPoint { get; set; }

        /// <summary>Relative change of scale per step.</summary>
        public double ZoomFactor { get; set; } = 0.2;
    }

    /// <summary>The page size used by export and alignment.</summary>
    public class PageSettings
    {
        public double PageWidth { get; set; } = 816;

        public double PageHeight { get; set; } = 1056;
    }

    /// <summary>Where and how SfDiagram.Export writes an image.</summary>
    public class ExportSettings
    {
        public string FileName { get; set; }

        public ExportMode ExportMode { get; set; } = ExportMode.PageSettings;

        public Stretch ImageStretch { get; set; } = Stretch.Uniform;

        public BitmapEncoder ExportBitmapEncoder { get; set; }
    }

    /// <summary>Prints the diagram content to one page.</summary>
    public class PrintingService
    {
        private readonly SfDiagram diagram;

        internal PrintingService(SfDiagram diagram)
        {
            this.diagram = diagram;
        }

        /// <summary>How the content is stretched onto the printable area.</summary>
        public Stretch PrintPreviewStretch { get; set; } = Stretch.Uniform;

        /// <summary>Whether the print dialog is shown first; cancelling it prints nothing.</summary>
        public bool ShowDialog { get; set; }

        public void Print()
        {
            PrintDialog dialog = new PrintDialog();
            if (ShowDialog && dialog.ShowDialog() != true)
            {
                return;
            }
            Rect bounds = diagram.GetContentBounds();
            if (bounds.IsEmpty)
            {
                return;
            }
            diagram.WithPageView(() =>
            {
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext dc = visual.RenderOpen())
                {
                    VisualBrush brush = new VisualBrush(diagram.Page)
                    {
                        Stretch = PrintPreviewStretch,
                        Viewbox = bounds,
                        ViewboxUnits = BrushMappingMode.Absolute
                    };
                    dc.DrawRectangle(brush, null, new Rect(0, 0, dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
                }
                dialog.PrintVisual(visual, "Diagram");
            });
        }
    }

    internal static class DiagramImageWriter
    {
        /// <summary>Renders the area of the page that the settings choose and saves it with their encoder.</summary>
        internal static void Write(SfDiagram diagram, ExportSettings settings)
        {
            if (settings == null || string.IsNullOrEmpty(settings.FileName) || settings.ExportBitmapEncoder == null)
            {
                return;
            }
            Rect content = diagram.GetContentBounds();
            Rect source;
            Size size;
            switch (settings.ExportMode)
            {
                case ExportMode.Content:
                    source = content.IsEmpty ? new Rect(0, 0, 1, 1) : content;
                    size = source.Size;
                    break;
                case ExportMode.FitSize:
                    source = content.IsEmpty ? new Rect(0, 0, diagram.PageSettings.PageWidth, diagram.PageSettings.PageHeight) : content;
                    size = new Size(diagram.PageSettings.PageWidth, diagram.PageSettings.PageHeight);
                    break;
                default:
                    source = new Rect(0, 0, diagram.PageSettings.PageWidth, diagram.PageSettings.PageHeight);
                    size = source.Size;
                    break;
            }
            int width = (int)System.Math.Max(1, System.Math.Ceiling(size.Width));
            int height = (int)System.Math.Max(1, System.Math.Ceiling(size.Height));

            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                VisualBrush brush = new VisualBrush(diagram.Page)
                {
                    Stretch = settings.ImageStretch,
                    Viewbox = source,
                    ViewboxUnits = BrushMappingMode.Absolute
                };
                dc.DrawRectangle(brush, null, new Rect(0, 0, width, height));
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            BitmapEncoder encoder = settings.ExportBitmapEncoder;
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(settings.FileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
