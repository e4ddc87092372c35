using System.ComponentModel;
using System.IO;

namespace JalvoRix.Views
{
    // The PdfViewer page's binding context: the stream of the PDF document it shows.
    public class PdfViewerViewModel : INotifyPropertyChanged
    {
        private Stream pdfStream;

        public event PropertyChangedEventHandler PropertyChanged;

        public Stream PdfStream
        {
            get { return pdfStream; }
            // PropertyChanged is raised on every set, even when the same stream is set again.
            set
            {
                pdfStream = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PdfStream)));
            }
        }
    }
}
