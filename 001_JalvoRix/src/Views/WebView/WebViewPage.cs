/*
 * Shows one page of the web app, titled and addressed by the JsonOpenUrl it is opened with.
 */
using System;
using JalvoRix.JSCOM;
using Xamarin.Forms;

namespace JalvoRix.Views.WebView
{
    public class WebViewPage : ContentPage
    {
        public event EventHandler<string> OnCloseWebViewEvent;
        public event EventHandler OnLeavingWebViewEvent;

        public HybridWebView WebView { get; }

        public WebViewPage(JsonOpenUrl openUrl)
        {
            Title = openUrl.Title;
            WebView = new HybridWebView { Uri = openUrl.Url };
            Content = WebView;
        }

        // The user leaves the page with the back button.
        protected override bool OnBackButtonPressed()
        {
            OnLeavingWebViewEvent?.Invoke(this, EventArgs.Empty);
            // Back is consumed only while a handler listens to OnLeavingWebViewEvent; with none,
            // false lets the default back navigation run.
            return OnLeavingWebViewEvent != null;
        }
    }
}
