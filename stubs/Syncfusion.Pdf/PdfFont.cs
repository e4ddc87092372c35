// Stands in for Syncfusion.Pdf.Graphics' PdfFont and PdfStandardFont: Helvetica is drawn with a
// sans-serif TrueType font of this machine, found by PdfSharpCore's font resolver.
using System.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Utils;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily
    {
        Helvetica
    }

    public enum PdfFontStyle
    {
        Regular,
        Bold
    }

    public abstract class PdfFont
    {
        static readonly XGraphics measureContext = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);

        internal XFont XFont { get; set; }

        // Width of the text on one line, and the height of a line.
        public SizeF MeasureString(string text)
        {
            lock (measureContext)
            {
                XSize size = measureContext.MeasureString(text, XFont);
                return new SizeF((float)size.Width, (float)size.Height);
            }
        }
    }

    public class PdfStandardFont : PdfFont
    {
        // Helvetica's metric twins first, then the common Linux sans-serif.
        static readonly string helveticaFamily = new[] { "Liberation Sans", "Arial", "DejaVu Sans" }
            .FirstOrDefault(name => new FontResolver { NullIfFontNotFound = true }.ResolveTypeface(name, false, false) != null) ?? "DejaVu Sans";

        public PdfStandardFont(PdfFontFamily fontFamily, float size)
            : this(fontFamily, size, PdfFontStyle.Regular)
        {
        }

        public PdfStandardFont(PdfFontFamily fontFamily, float size, PdfFontStyle style)
        {
            XFont = new XFont(helveticaFamily, size, style == PdfFontStyle.Bold ? XFontStyle.Bold : XFontStyle.Regular);
        }
    }
}
