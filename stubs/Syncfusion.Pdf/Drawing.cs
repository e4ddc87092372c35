// Stands in for Syncfusion.Drawing (PointF, SizeF, RectangleF): the members PdfScanReport uses.
namespace Syncfusion.Drawing
{
    public struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// X and Y are internal and read-only here; Syncfusion's PointF makes them public and
        /// settable.
        /// </summary>
        internal float X { get; }
        internal float Y { get; }
    }

    public struct SizeF
    {
        internal SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }
        public float Height { get; }
    }

    public struct RectangleF
    {
        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        internal float X { get; }
        internal float Y { get; }
        internal float Width { get; }
        public float Height { get; }
        public float Bottom { get { return Y + Height; } }
    }
}
