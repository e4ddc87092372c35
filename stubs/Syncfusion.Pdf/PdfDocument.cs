// Stands in for Syncfusion.Pdf's PdfDocument and PdfPage (pages with margins, saving to a stream),
// writing a real PDF with PdfSharpCore.
using System.Collections.Generic;
using System.IO;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        internal readonly PdfSharpCore.Pdf.PdfDocument Document = new PdfSharpCore.Pdf.PdfDocument();

        public PdfDocument()
        {
            PageSettings = new PdfPageSettings();
            Pages = new PdfPageCollection(this);
        }

        public PdfPageSettings PageSettings { get; }
        public PdfPageCollection Pages { get; }
        public int PageCount { get { return Pages.List.Count; } }

        public void Save(Stream stream)
        {
            // The drawing of each page is written out when its graphics are closed.
            foreach (PdfPage page in Pages.List)
            {
                page.CloseGraphics();
            }
            Document.Save(stream, false);
        }

        public void Close(bool dispose)
        {
            Document.Close();
            if (dispose)
            {
                Document.Dispose();
            }
        }
    }

    public class PdfPageSettings
    {
        public PdfMargins Margins { get; } = new PdfMargins();
    }

    public class PdfMargins
    {
        // The same margin on all four sides, in points.
        public float All { get; set; }
    }

    public class PdfPageCollection
    {
        readonly PdfDocument document;
        internal readonly List<PdfPage> List = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public PdfPage this[int index] { get { return List[index]; } }

        public PdfPage Add()
        {
            PdfPage page = new PdfPage(document, document.Document.AddPage(), document.PageSettings.Margins.All);
            List.Add(page);
            return page;
        }
    }

    public class PdfPage
    {
        readonly PdfSharpCore.Pdf.PdfPage pdfPage;
        readonly float margin;
        PdfGraphics graphics;

        internal PdfPage(PdfDocument document, PdfSharpCore.Pdf.PdfPage pdfPage, float margin)
        {
            Document = document;
            this.pdfPage = pdfPage;
            this.margin = margin;
        }

        internal PdfDocument Document { get; }

        // Drawing coordinates start at the top left corner inside the margins.
        public PdfGraphics Graphics
        {
            get
            {
                if (graphics == null)
                {
                    graphics = new PdfGraphics(pdfPage, margin);
                }
                return graphics;
            }
        }

        // The page that follows this one, added when this is the last.
        internal PdfPage NextPage()
        {
            int index = Document.Pages.List.IndexOf(this);
            return index + 1 < Document.PageCount ? Document.Pages[index + 1] : Document.Pages.Add();
        }

        internal void CloseGraphics()
        {
            if (graphics != null)
            {
                graphics.Close();
                graphics = null;
            }
        }
    }
}
