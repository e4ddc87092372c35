using JalvoRix.Views.WebView;
using Xamarin.Forms;

namespace JalvoRix.Views
{
    public class MainPage : ContentPage
    {
        // The web app's start page, among the app's Android assets.
        private const string StartPageUri = "file:///android_asset/index.html";

        public MainPage()
        {
            Content = new HybridWebView { Uri = StartPageUri };
            // The view model navigates with this page's Navigation and starts listening to bridge
            // and network events.
            BindingContext = new MainPageViewModel(Navigation);
        }
    }
}
