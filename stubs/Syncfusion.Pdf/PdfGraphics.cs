// Stands in for Syncfusion.Pdf.Graphics' PdfGraphics, PdfBrush and PdfBrushes, drawing with PdfSharpCore.
using PdfSharpCore.Drawing;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfGraphics
    {
        internal readonly XGraphics XGraphics;

        internal PdfGraphics(PdfSharpCore.Pdf.PdfPage page, float margin)
        {
            XGraphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            XGraphics.TranslateTransform(margin, margin);
            ClientSize = new SizeF((float)page.Width.Point - 2 * margin, (float)page.Height.Point - 2 * margin);
        }

        // The size of the page inside its margins.
        public SizeF ClientSize { get; }

        public void DrawRectangle(PdfBrush brush, RectangleF rectangle)
        {
            XGraphics.DrawRectangle(brush.XBrush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        internal void Close()
        {
            XGraphics.Dispose();
        }
    }

    public class PdfBrush
    {
        internal readonly XBrush XBrush;

        internal PdfBrush(XBrush brush)
        {
            XBrush = brush;
        }
    }

    /// <summary>
    /// Only two brushes here. Syncfusion's PdfBrushes has one for each named color.
    /// </summary>
    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new PdfBrush(XBrushes.Black);
        public static PdfBrush LightGray { get; } = new PdfBrush(XBrushes.LightGray);
    }
}
