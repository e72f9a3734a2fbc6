// Stand-in for the paid Syncfusion WPF controls (SfDiagram): command parameters, page, export and print settings; a plain stand-in that keeps the values and neither exports nor prints.
using System.Windows;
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
    }

    /// <summary>The page size.</summary>
    public class PageSettings
    {
        public double PageWidth { get; set; } = 816;

        public double PageHeight { get; set; } = 1056;
    }

    /// <summary>Where and how SfDiagram.Export writes an image.</summary>
    public class ExportSettings
    {
        public string FileName { get; set; }

        public ExportMode ExportMode { get; set; }

        public Stretch ImageStretch { get; set; } = Stretch.Uniform;

        public BitmapEncoder ExportBitmapEncoder { get; set; }
    }

    /// <summary>Prints the diagram content to one page.</summary>
    public class PrintingService
    {
        internal PrintingService()
        {
        }

        /// <summary>How the content is stretched onto the printable area.</summary>
        public Stretch PrintPreviewStretch { get; set; } = Stretch.Uniform;

        /// <summary>Whether the print dialog is shown first.</summary>
        public bool ShowDialog { get; set; }

        /// <summary>Prints nothing in this stand-in.</summary>
        public void Print()
        {
        }
    }
}
