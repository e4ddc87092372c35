/*
 * Tests navigation, VIN scanning, the orientation lock and the PDF viewer by sending events
 * through AppFixture and dispatching "#back" to the host. Results are checked against the host's
 * printed lines and the Xamarin.Forms navigation and modal stacks. The Navigation property reads
 * the current main page's navigation each time it is used. The scanner is driven either by an
 * environment variable that points CameraPreview at a generated barcode image, or by raising a
 * scan result on the open ScanPage.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content.PM;
using JalvoRix.Views;
using JalvoRix.Views.CameraView;
using JalvoRix.Views.WebView;
using Newtonsoft.Json.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms.Android;

namespace JalvoRix.Tests
{
    // Navigation, the VIN barcode scanner, the orientation lock and the PdfViewer page, through the host as the page and
    // the user make them. Each test leaves the main page on screen.
    [Collection("App")]
    public class NavigationAndScanTests
    {
        /// <summary>
        /// A 17-character VIN.
        /// </summary>
        private const string Vin = "1HYJH91714C339785";

        private readonly AppFixture app;

        public NavigationAndScanTests(AppFixture app)
        {
            this.app = app;
        }

        private static INavigation Navigation
        {
            get { return Xamarin.Forms.Application.Current.MainPage.Navigation; }
        }

        [Fact]
        public async Task OpenProduct_PushesItsWebViewAndReopensItFromTheCacheUntilClosed()
        {
            await OpenProduct("reports/a.html");
            // The host prints a "page" line and a "url" line for each page it shows.
            Assert.Equal(new[] { "page JalvoRix.Views.WebView.WebViewPage Reports", "url file:///android_asset/reports/a.html" }, app.Lines.TakeLast(2));
            Assert.NotNull(Navigation.NavigationStack.OfType<WebViewPage>().Single().WebView);

            await app.Host.Dispatch("#back");
            Assert.Equal("page JalvoRix.Views.MainPage", app.Lines.Last());

            await OpenProduct("reports/b.html");
            // While the product is open in the cache, asking for b.html shows a.html again.
            Assert.Equal("url file:///android_asset/reports/a.html", app.Lines.Last());

            // Closing the product named Reports drops the cached page, so the next open loads
            // b.html.
            await app.Send("app_navigation", "navigation_close_product", "Reports");
            Assert.Equal("page JalvoRix.Views.MainPage", app.Lines.Last());
            await OpenProduct("reports/b.html");
            Assert.Equal("url file:///android_asset/reports/b.html", app.Lines.Last());
            await app.Send("app_navigation", "navigation_close_product", "Reports");
            await app.Call("settings", "mod_get_app_version", string.Empty, timeout: TimeSpan.FromSeconds(5));
        }

        [Fact]
        public async Task OpenUrl_PushesThePageModallyOrNot()
        {
            await app.Send("app_navigation", "navigation_open_url", "{\"Title\":\"Help\",\"Url\":\"https://example.com/help\",\"IsModal\":true}");
            Assert.Equal("url https://example.com/help", app.Lines.Last());
            // With IsModal true, the page goes on the modal stack.
            Assert.IsType<WebViewPage>(Navigation.ModalStack.Single());
            await app.Host.Dispatch("#back");
            await app.Call("settings", "mod_get_app_version", string.Empty, timeout: TimeSpan.FromSeconds(5));

            await app.Send("app_navigation", "navigation_open_url", "{\"Title\":\"Help\",\"Url\":\"https://example.com/help\",\"IsModal\":false}");
            // With IsModal false, the page is pushed on the navigation stack instead.
            Assert.Empty(Navigation.ModalStack);
            Assert.IsType<WebViewPage>(Navigation.NavigationStack.Last());
            await app.Host.Dispatch("#back");
            Assert.Equal("page JalvoRix.Views.MainPage", app.Lines.Last());
        }

        [Fact]
        public async Task OpenUrlInDefaultBrowser_HandsTheLinkToTheSystem()
        {
            // The event name is used with the spelling shown here.
            await app.Send("app_navigation", "navigation_open_url_default_browswer", "https://example.com/manual");

            Assert.Equal("link https://example.com/manual", app.Lines.Last());
        }

        [Fact]
        public async Task ScanVin_ReadsTheBarcodeTheCameraSeesAndClosesTheScanner()
        {
            string image = Path.Combine(Path.GetTempPath(), "vin-" + Guid.NewGuid().ToString("N") + ".png");
            // CODE_39, rendered at 600 by 120 pixels.
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.CODE_39, Options = new EncodingOptions { Width = 600, Height = 120 } };
            // The barcode holds "I" before the VIN, and the answer must be the VIN without it.
            var barcode = writer.Write("I" + Vin);
            using (Image<Bgra32> picture = Image.LoadPixelData<Bgra32>(barcode.Pixels, barcode.Width, barcode.Height))
            {
                picture.SaveAsPng(image);
            }
            // Points the camera preview at the generated image; it is cleared and the file is
            // deleted in finally.
            Environment.SetEnvironmentVariable(CameraPreview.ImageSetting, image);
            try
            {
                JObject answer = JObject.Parse(await app.Call("device_and_connection", "mod_scan_vin", ""));

                Assert.Equal(Vin, (string)answer["Data"]);
                Assert.Contains("page JalvoRix.Views.CameraView.ScanPage", app.Lines);
                Assert.Empty(Navigation.ModalStack);
                // The camera permission must end up granted.
                Assert.Equal(Permission.Granted, app.Host.Activity.PackageManager.CheckPermission(Manifest.Permission.Camera, app.Host.Activity.PackageName));
            }
            finally
            {
                Environment.SetEnvironmentVariable(CameraPreview.ImageSetting, null);
                File.Delete(image);
            }
        }

        [Fact]
        public async Task ScanVin_ClosedWithoutAVin_AnswersTrue()
        {
            await app.Send("device_and_connection", "mod_scan_vin", "");
            // Closing the scanner with back still answers Result true, with null Data.
            await app.Host.Dispatch("#back");

            JObject answer = JObject.Parse(await app.WaitFor("mod_scan_vin"));
            Assert.True((bool)answer["Result"]);
            Assert.Null((string)answer["Data"]);
            Assert.Empty(Navigation.ModalStack);
        }

        [Theory]
        [InlineData("1HYJH91714C339785", "1HYJH91714C339785")]
        [InlineData("1HYJH91714C3397859", "1HYJH91714C339785")]
        [InlineData("1HGCM82633A00435", null)]
        [InlineData("12345678901234.67", null)]
        public async Task ScanVin_TakesOnlyVins(string barcode, string vin)
        {
            await app.Send("device_and_connection", "mod_scan_vin", "");
            // The scanner is the current page of the NavigationPage on the modal stack.
            ScanPage scanner = (ScanPage)((NavigationPage)Navigation.ModalStack.Single()).CurrentPage;

            scanner.Preview.RaiseScanResult(new Result(barcode, null, null, BarcodeFormat.CODE_39));

            if (vin == null)
            {
                // A rejected barcode leaves the scanner open, so back closes it.
                Assert.Single(Navigation.ModalStack);
                await app.Host.Dispatch("#back");
            }
            else
            {
                Assert.Equal(vin, (string)JObject.Parse(await app.WaitFor("mod_scan_vin"))["Data"]);
            }
            Assert.Empty(Navigation.ModalStack);
        }

        [Fact]
        public void Start_LocksThePhoneToPortrait()
        {
            Assert.Equal(ScreenOrientation.SensorPortrait, app.Host.Activity.RequestedOrientation);
        }

        [Fact]
        public void PdfViewer_ShowsTheStreamOfItsViewModel()
        {
            var page = new PdfViewer();
            var stream = new MemoryStream();

            ((PdfViewerViewModel)page.BindingContext).PdfStream = stream;

            // Setting PdfStream on the view model gives the same stream object to the control
            // named pdfViewerControl.
            Assert.Same(stream, page.FindByName<SfPdfViewer>("pdfViewerControl").InputFileStream);
        }

        private Task OpenProduct(string url)
        {
            // The title Reports is the name that navigation_close_product uses to close the
            // product.
            return app.Send("app_navigation", "navigation_open_product", "{\"Title\":\"Reports\",\"Url\":\"" + url + "\",\"UseCache\":true}");
        }
    }
}
