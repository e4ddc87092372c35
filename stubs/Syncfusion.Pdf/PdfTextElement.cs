// Stands in for Syncfusion.Pdf.Graphics' PdfTextElement with its layout types: text drawn at a point
// or in a rectangle, wrapped at word boundaries, continued onto the next page when the space runs out.
using System;
using System.Collections.Generic;
using PdfSharpCore.Drawing;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    /// <summary>
    /// Only Left and Right here. Syncfusion's PdfTextAlignment also has Center and Justify.
    /// </summary>
    public enum PdfTextAlignment
    {
        Left,
        Right
    }

    public class PdfStringFormat
    {
        public PdfTextAlignment Alignment { get; set; }
    }

    /// <summary>
    /// Only FitPage here. Syncfusion also has FitElement and FitColumnsToPage.
    /// </summary>
    public enum PdfLayoutBreakType
    {
        FitPage
    }

    /// <summary>
    /// Only Paginate here. Syncfusion also has OnePage.
    /// </summary>
    public enum PdfLayoutType
    {
        Paginate
    }

    // FitPage and Paginate are the only layout the callers ask for, and what PdfTextElement.Draw does.
    public class PdfLayoutFormat
    {
        public PdfLayoutBreakType Break { get; set; }
        public PdfLayoutType Layout { get; set; }
    }

    public class PdfLayoutResult
    {
        internal PdfLayoutResult(PdfPage page, RectangleF bounds)
        {
            Page = page;
            Bounds = bounds;
        }

        // The page the text ended on, and where the text lies on that page.
        public PdfPage Page { get; }
        public RectangleF Bounds { get; }
    }

    public class PdfTextElement
    {
        public PdfTextElement(string text)
        {
            Text = text;
        }

        string Text { get; }
        public PdfBrush Brush { get; set; }
        public PdfFont Font { get; set; }
        public PdfStringFormat StringFormat { get; set; }

        bool RightAligned { get { return StringFormat != null && StringFormat.Alignment == PdfTextAlignment.Right; } }

        // Left aligned text starts at the point and may take the page's width to its right;
        // right aligned text ends at the point and may take the page's width to its left.
        public PdfLayoutResult Draw(PdfPage page, PointF location, PdfLayoutFormat format)
        {
            if (RightAligned)
            {
                return Draw(page, 0, location.Y, location.X, float.MaxValue, false);
            }
            return Draw(page, location.X, location.Y, page.Graphics.ClientSize.Width - location.X, float.MaxValue, false);
        }

        public PdfLayoutResult Draw(PdfPage page, RectangleF layoutRectangle, PdfLayoutFormat format)
        {
            return Draw(page, layoutRectangle.X, layoutRectangle.Y, layoutRectangle.Width, layoutRectangle.Height, true);
        }

        // Lines go into the given area as far down as its height and the page allow; the lines left over
        // go on at the top of the next page.
        PdfLayoutResult Draw(PdfPage page, float x, float y, float width, float height, bool boundsWidthIsArea)
        {
            List<string> lines = WrapLines(Text ?? string.Empty, width);
            float lineHeight = Font.MeasureString("X").Height;
            float bottom = Math.Min(y + height, page.Graphics.ClientSize.Height);
            float top = y;
            float lineY = y;
            float widest = 0;
            float left = x + width;
            bool continued = false;

            foreach (string line in lines)
            {
                // A page the text has just gone on to takes at least one line.
                if (lineY + lineHeight > bottom && !(continued && lineY == 0))
                {
                    page = page.NextPage();
                    continued = true;
                    top = 0;
                    lineY = 0;
                    widest = 0;
                    left = x + width;
                    bottom = page.Graphics.ClientSize.Height;
                }

                float lineWidth = Font.MeasureString(line).Width;
                float lineX = RightAligned ? x + width - lineWidth : x;
                page.Graphics.XGraphics.DrawString(line, Font.XFont, Brush.XBrush, new XPoint(lineX, lineY), XStringFormats.TopLeft);
                widest = Math.Max(widest, lineWidth);
                left = Math.Min(left, lineX);
                lineY += lineHeight;
            }

            if (boundsWidthIsArea)
            {
                return new PdfLayoutResult(page, new RectangleF(x, top, width, lineY - top));
            }
            return new PdfLayoutResult(page, new RectangleF(lines.Count == 0 ? x : left, top, widest, lineY - top));
        }

        // Splits the text into lines no wider than the width: at line feeds, between words, and inside
        // a word that is wider than a line by itself.
        List<string> WrapLines(string text, float width)
        {
            List<string> lines = new List<string>();
            if (text.Length == 0)
            {
                return lines;
            }
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                string line = null;
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line == null ? word : line + " " + word;
                    if (line != null && Font.MeasureString(candidate).Width > width)
                    {
                        lines.Add(line);
                        candidate = word;
                    }
                    line = BreakLongWord(candidate, width, lines);
                }
                lines.Add(line);
            }
            return lines;
        }

        // Moves whole lines off the front of a word too wide for one line, returns what is left of it.
        string BreakLongWord(string word, float width, List<string> lines)
        {
            while (word.Length > 1 && Font.MeasureString(word).Width > width)
            {
                int length = word.Length - 1;
                while (length > 1 && Font.MeasureString(word.Substring(0, length)).Width > width)
                {
                    length--;
                }
                lines.Add(word.Substring(0, length));
                word = word.Substring(length);
            }
            return word;
        }
    }
}
