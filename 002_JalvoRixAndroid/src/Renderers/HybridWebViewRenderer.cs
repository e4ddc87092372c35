using System;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using JalvoRix.Droid.Renderers;
using JalvoRix.JSCOM;
using JalvoRix.Model;
using JalvoRix.Model.LiveData;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using JalvoRix.Views.WebView;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]

namespace JalvoRix.Droid.Renderers
{
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, Android.Webkit.WebView>
    {
        protected JavaScriptInterface _jsInterface = null;
        private JavaScriptHandle _javaScriptHandle = null;
        private LiveDataManager _liveDataManager = null;

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                e.OldElement.CleanUp();
                _jsInterface = null;
            }

            if (e.NewElement != null)
            {
#if DEBUG
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
                }
#endif

                if (Control == null)
                {
                    var webView = new Android.Webkit.WebView(Android.App.Application.Context);

                    webView.Settings.DomStorageEnabled = true;
                    webView.Settings.JavaScriptEnabled = true;
                    webView.Settings.AllowUniversalAccessFromFileURLs = true;
                    webView.Settings.AllowFileAccessFromFileURLs = true;

                    if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                    {
                        webView.SetLayerType(LayerType.Hardware, null);
                    }
                    webView.SetWebViewClient(new CustomClient());

                    _jsInterface = new JavaScriptInterface(Android.App.Application.Context, webView);
                    _javaScriptHandle.JavaScriptInterface = _jsInterface;
                    _liveDataManager.JavaScriptInterface = _jsInterface;

                    webView.AddJavascriptInterface(_jsInterface, "NativeInterface");

                    webView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

                    if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        Android.Webkit.CookieManager cookieManager = Android.Webkit.CookieManager.Instance;
                        cookieManager.SetAcceptThirdPartyCookies(webView, true);
                    }

                    SetNativeControl(webView);
                }

                LoadUri(e.NewElement.Uri);
                this.Element.RegisterActionGoBack(GoBack);
                this.Element.RegisterActionLoadUri(LoadUri);
            }
        }

        public HybridWebViewRenderer(Android.Content.Context context) : base(context)
        {
            _javaScriptHandle = DependencyService.Get<JavaScriptHandle>();
            _liveDataManager = DependencyService.Get<LiveDataManager>();
        }

        protected void GoBack()
        {
            if (Control != null && Control.CanGoBack())
            {
                Control.GoBack();
            }
        }

        protected void LoadUri(string uri)
        {
            if (Control != null && uri != null)
            {
                if (!System.Uri.CheckSchemeName(uri) && !uri.StartsWith("file:///android_asset/") && !uri.StartsWith("http"))
                {
                    uri = "file:///android_asset/" + uri;
                }
                Control.LoadUrl(uri);
            }
        }

        private class CustomClient : WebViewClient
        {
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
            {
                return true;
            }

        }
    }
}
