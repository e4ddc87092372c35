// Stands in for ZXing.Net.Mobile's Xamarin.Forms scanner view (ZXingScannerView). Seam: the camera stand-in
// hands each barcode it decodes from a camera frame to RaiseScanResult; the view raises OnScanResult with
// it while it is scanning and analysing.
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; } = true;

        public void RaiseScanResult(Result result)
        {
            if (IsScanning && IsAnalyzing)
            {
                OnScanResult?.Invoke(result);
            }
        }
    }
}
