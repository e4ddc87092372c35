/*
 * Connects events from the JavaScript handle and the network connection to app navigation. The
 * handlers open the barcode scanner, a web view page, the system browser or a cached product page,
 * or they report back to JavaScript. Scanner reads are reduced to a 17-character VIN before being
 * sent to JavaScript as "mod_scan_vin". Product pages are kept by title, so reopening a product
 * pushes the same page until closing it removes the entry.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using static JalvoRix.Views.CameraView.CameraViewZx;
using static JalvoRix.Views.WebView.WebViewPage;
using JalvoRix.JSCOM;
using JalvoRix.Shared;
using JalvoRix.Util;
using JalvoRix.Views.CameraView;
using JalvoRix.Views.WebView;

namespace JalvoRix.Views
{
    public class MainPageViewModel
    {
        private readonly INavigation navigation;
        private readonly JavaScriptHandle javaScriptHandle;
        private readonly Connection connection;

        /// <summary>
        /// Holds product pages keyed by args.Title; an entry stays until CloseWebView removes it,
        /// so a repeated OpenProduct with the same title reuses the existing page.
        /// </summary>
        private readonly Dictionary<string, Page> pageCache = new Dictionary<string, Page>();
        /// <summary>
        /// Both services come from DependencyService, and every handler below runs when those
        /// services raise the matching event.
        /// </summary>
        public MainPageViewModel(INavigation navigation)
        {
            javaScriptHandle = DependencyService.Get<JavaScriptHandle>();
            connection = DependencyService.Get<Connection>();
            this.navigation = navigation;
            connection.OnNetworkChanged += OnNetworkChanged;
            javaScriptHandle.OpenScannerEvent += OpenScanner;
            javaScriptHandle.OpenUrlEvent += OpenUrl;
            javaScriptHandle.OpenUrlInDefaultBrowserEvent += OpenUrlInDefaultBrowser;
            javaScriptHandle.OpenProductEvent += OpenProduct;
            javaScriptHandle.CloseProductEvent += CloseWebView;
        }

        /// <summary>
        /// Forwards each connectivity change to JavaScript as the JSON produced by args.ToJson().
        /// </summary>
        public async void OnNetworkChanged(object sender, InternetChangedArgs args)
        {
           await javaScriptHandle.CallJavaScriptEvent("mod_on_network_connectivity_changed_event", new JsonResponse(args.ToJson())).ConfigureAwait(false);
        }

        public void OpenScanner(object source, EventArgs e)
        {
            App.Instance.SharedLog?.Log("Opening Barcode Scanner");
            // The ScanPage callback closes the scanner and sends true to "mod_scan_vin", unlike a
            // successful scan, which sends the VIN string.
            ScanPage scanPage = new ScanPage(() =>
            {
                navigation.PopModalAsync(); javaScriptHandle.CallJavaScriptEvent("mod_scan_vin", new JsonResponse(true)).ConfigureAwait(false);
            });
            scanPage.Preview.OnBarcodeRead += delegate (string text)
            {
                App.Instance.SharedLog?.Log("Scanned Barcode with Text - " + text);
                String vin = "";
                // An 18-character read starting with "I" drops that first character, and any other
                // 18-character read keeps its first 17. A 17-character read is used as is unless
                // it contains '.' or ','. Every other length, including 19 or more, leaves vin
                // empty.
                if (text.Length > 17)
                {
                    if (text.Substring(0, 1) == "I" && text.Length == 18)
                    {
                        vin = text.Substring(1);
                    }
                    else if (text.Length == 18)
                    {
                        vin = text.Substring(0, 17);
                    }
                }
                else if (text.Length == 17 && (!text.Contains(".") && !text.Contains(",")))
                {
                    vin = text;
                }
                // Only a non-empty VIN closes the scanner, so unrecognised reads are logged and
                // scanning goes on.
                if (!string.IsNullOrWhiteSpace(vin))
                {
                    App.Instance.SharedLog?.Log("Scanned VIN - " + vin);
                    navigation.PopModalAsync();
                    javaScriptHandle.CallJavaScriptEvent("mod_scan_vin", new JsonResponse(vin)).ConfigureAwait(false);
                }
            };
            PushModelNavigationPageOnMainThread(new NavigationPage(scanPage));
        }

        public void GoToHomePage()
        {
            navigation.PopToRootAsync();
        }

        public void OpenUrl(object sender, JsonOpenUrl args)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                WebViewPage webViewPage = new WebViewPage(args);

                // IsModal chooses between the modal stack and the navigation stack; pages opened
                // here are not cached.
                if (args.IsModal)
                {
                    await navigation.PushModalAsync(webViewPage);
                }
                else
                {
                    await navigation.PushAsync(webViewPage);
                }
            });
        }

        public void OpenUrlInDefaultBrowser(object sender, String url)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await Launcher.CanOpenAsync(url))
                {
                    await Launcher.OpenAsync(url);
                }
            });
        }

        public void OpenProduct(object sender, JsonOpenUrl args)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A new page is wired so that closing it drops its cache entry and leaving it
                // returns to the root.
                if (!pageCache.ContainsKey(args.Title))
                {
                    WebViewPage webViewPage = new WebViewPage(args);
                    webViewPage.OnCloseWebViewEvent += CloseWebView;
                    webViewPage.OnLeavingWebViewEvent += PopNavigationPage;
                    pageCache.Add(args.Title, webViewPage);
                }
                else if (!args.UseCache && args.Title != "Diagnostics")
                {
                    (pageCache[args.Title] as WebViewPage).WebView.NativeControl = null;
                }

                // For an existing entry with UseCache false, the WebView's NativeControl is
                // cleared before this push, except for the "Diagnostics" title.
                await navigation.PushAsync(pageCache[args.Title]);
            });
        }

        public void OpenDeviceSelection()
        {
        }

        /// <summary>
        /// Pops to the root and then forgets the page, so the next OpenProduct for that title
        /// builds a fresh one.
        /// </summary>
        private void CloseWebView(object sender, string productTitle)
        {
            PopNavigationPage(this, new EventArgs());
            pageCache.Remove(productTitle);
        }

        /// <summary>
        /// Leaving a product page returns to the root rather than one level back, and the page
        /// stays cached.
        /// </summary>
        private void PopNavigationPage(object sender, EventArgs args)
        {
            navigation.PopToRootAsync();
        }

        /// <summary>
        /// Moves the modal push onto the main thread, because OpenScanner runs from a JavaScript
        /// handle event.
        /// </summary>
        private void PushModelNavigationPageOnMainThread(Page page)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
              await  navigation.PushModalAsync(page);
            });
        }
    }
}
