// Stands in for the phone's camera and for ZXing.Net.Mobile's Android renderer of the Forms scanner view
// (ZXingScannerViewRenderer, registered for ZXingScannerView when the head inits Forms). While a scanner view is on
// screen, its preview first gets the camera permission (PermissionsHandler: the system asks the user and the
// activity's OnRequestPermissionsResult hands the answer back), then takes a frame every FrameInterval. What is in
// front of the lens is the image file named by the host's environment variable CAMERA_IMAGE (none: the frame shows
// nothing). Each frame is read as 8-bit luminance (ImageSharp) and decoded with ZXing.Net while the view scans and
// analyses; what it reads is handed to the view (RaiseScanResult), on the camera's thread.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;
using ZXing.Net.Mobile.Android;
using ZXing.Net.Mobile.Forms.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ZXingScannerView), typeof(ZXingScannerViewRenderer))]

namespace ZXing.Net.Mobile.Forms.Android
{
    public class ZXingScannerViewRenderer : ViewRenderer<ZXingScannerView, CameraPreview>
    {
        public ZXingScannerViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ZXingScannerView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new CameraPreview(Context, e.NewElement));
            }
        }
    }

    /// <summary>
    /// Draws nothing, so no camera picture appears on screen, unlike ZXing.Net.Mobile, whose
    /// preview shows what the lens sees.
    /// </summary>
    public class CameraPreview : global::Android.Views.View
    {
        public const string ImageSetting = "CAMERA_IMAGE";

        private static readonly TimeSpan FrameInterval = TimeSpan.FromMilliseconds(100);

        private readonly CancellationTokenSource closed = new CancellationTokenSource();

        public CameraPreview(global::Android.Content.Context context, ZXingScannerView scannerView) : base(context)
        {
            Task<bool> granted = PermissionsHandler.RequestPermissionsAsync((global::Android.App.Activity)context);
            new Thread(() => Preview(granted, scannerView)) { IsBackground = true, Name = "Camera" }.Start();
        }

        private void Preview(Task<bool> granted, ZXingScannerView scannerView)
        {
            try
            {
                if (!granted.Wait(Timeout.Infinite, closed.Token) || !granted.Result)
                {
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }

            var reader = new BarcodeReaderGeneric();
            while (!closed.Token.WaitHandle.WaitOne(FrameInterval))
            {
                if (scannerView.IsScanning && scannerView.IsAnalyzing)
                {
                    Result result = Decode(reader);
                    if (result != null)
                    {
                        scannerView.RaiseScanResult(result);
                    }
                }
            }
        }

        private static Result Decode(BarcodeReaderGeneric reader)
        {
            string path = Environment.GetEnvironmentVariable(ImageSetting);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            using (Image<L8> frame = Image.Load<L8>(path))
            {
                byte[] luminance = new byte[frame.Width * frame.Height];
                frame.CopyPixelDataTo(luminance);
                return reader.Decode(new RGBLuminanceSource(luminance, frame.Width, frame.Height, RGBLuminanceSource.BitmapFormat.Gray8));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                closed.Cancel();
            }
            base.Dispose(disposing);
        }
    }
}
