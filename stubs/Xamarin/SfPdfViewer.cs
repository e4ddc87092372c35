// Stands in for Syncfusion's Xamarin.Forms PDF viewer control (SfPdfViewer): the view keeps the settings it
// is given and the stream of the PDF document it shows.
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public enum ViewMode
    {
        Continuous
    }

    public class SfPdfViewer : View
    {
        public bool ShowPageNumber { get; set; }

        public ViewMode ViewMode { get; set; }

        public bool BookmarkNavigationEnabled { get; set; }

        public Stream InputFileStream { get; set; }
    }
}
