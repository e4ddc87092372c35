/*
 * Wraps the ZXing scanner view so OnBarcodeRead subscribers receive only the text of each scanned
 * barcode.
 */
using ZXing.Net.Mobile.Forms;

namespace JalvoRix.Views.CameraView
{
    // The camera preview that reads barcodes.
    public class CameraViewZx : ZXingScannerView
    {
        public delegate void BarcodeReadHandler(string text);

        public event BarcodeReadHandler OnBarcodeRead;

        public CameraViewZx()
        {
            OnScanResult += (result) => OnBarcodeRead?.Invoke(result.Text);
        }
    }
}
