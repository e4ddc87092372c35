using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using Java.Interop;
using JalvoRix.JSCOM;
using JalvoRix.Model.LiveData;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace JalvoRix.Droid
{
    /// <summary>
    /// The bridge between the page and the app: the page calls NativeInterface.notifyCS(json) and gets
    /// the answers through notifyJS(eventName, json), evaluated in its web view.
    /// </summary>
    public class JavaScriptInterface : Java.Lang.Object, IJavaScriptInterface
    {
        #region Private Variables

        private readonly WebView _webView;
        private readonly JavaScriptHandle _javaScriptHandle;
        private readonly LiveDataManager _liveDataManager;

        #endregion Private Variables

        public JavaScriptInterface(Context context, WebView webView)
        {
            _webView = webView;
            _javaScriptHandle = DependencyService.Get<JavaScriptHandle>();
            _liveDataManager = DependencyService.Get<LiveDataManager>();
        }

        /// <summary>
        /// Called by the page (on the JavaBridge thread) with the json of an EventObject.
        /// </summary>
        [Export(NativeEvents.NOTIFY_CS)]
        [JavascriptInterface]
        public async void NotifyCS(string json)
        {
            // the page that calls gets the answers and the pushed events
            _javaScriptHandle.JavaScriptInterface = this;
            _liveDataManager.JavaScriptInterface = this;
            await _javaScriptHandle.HandleEvent(json);
        }

        /// <summary>
        /// Hands the event and its json to the page, on the main thread.
        /// </summary>
        public Task CallJavaScriptEvent(string eventName, string json)
        {
            // JsonConvert.ToString quotes and escapes the name as a string literal. json is
            // inserted unchanged, so it has to be a valid expression, e.g.
            // notifyJS("mod_scan_vin", true);
            string script = $"notifyJS({JsonConvert.ToString(eventName)}, {json});";
            // EvaluateJavascript has to run on the web view's thread, hence Post. The returned
            // task is complete before the script runs.
            _webView.Post(() => _webView.EvaluateJavascript(script, null));
            return Task.CompletedTask;
        }
    }
}
