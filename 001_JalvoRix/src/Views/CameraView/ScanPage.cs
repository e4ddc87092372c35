using System;
using Xamarin.Forms;

namespace JalvoRix.Views.CameraView
{
    // The barcode scanner page: scans while shown; onClose is called when the user closes it (back button).
    public class ScanPage : ContentPage
    {
        private readonly Action onClose;

        public CameraViewZx Preview { get; }

        public ScanPage(Action onClose)
        {
            this.onClose = onClose;
            Preview = new CameraViewZx();
            Content = Preview;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The camera scans only while the page is shown, so covering or popping the page stops
            // it.
            Preview.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            Preview.IsScanning = false;
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            onClose?.Invoke();
            // True swallows the back press. The page does not close itself, so onClose has to pop
            // it.
            return true;
        }
    }
}
