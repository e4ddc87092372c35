// Stands in for Android.Webkit's WebView with its settings, client, cookie manager and JavaScript bridge. There is no
// browser engine: the page is played by the host. Seams for the host:
//  - WebView.UrlLoaded: every URL a web view loads (LoadUrl, GoBack);
//  - WebView.ScriptEvaluated: every script the app evaluates in a page (EvaluateJavascript), when JavaScript is on
//    and the web view is not disposed (a destroyed Android WebView evaluates nothing);
//  - WebView.Alive: the web views made and not disposed yet, oldest first;
//  - WebView.CallFromPage: the page calls window.<interface>.<method>(args) on an object the app gave to
//    AddJavascriptInterface; only its methods marked [JavascriptInterface] and exported under that name ([Export])
//    can be called, on the caller's thread (Android calls them on its JavaBridge thread).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Java.Interop;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IWebResourceRequest : IJavaObject
    {
    }

    public interface IValueCallback : IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        public bool DomStorageEnabled { get; set; }

        public bool JavaScriptEnabled { get; set; }

        public bool AllowUniversalAccessFromFileURLs { get; set; }

        public bool AllowFileAccessFromFileURLs { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return false;
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        private readonly HashSet<WebView> thirdPartyCookies = new HashSet<WebView>();

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetAcceptThirdPartyCookies(WebView webview, bool accept)
        {
            lock (thirdPartyCookies)
            {
                if (accept)
                {
                    thirdPartyCookies.Add(webview);
                }
                else
                {
                    thirdPartyCookies.Remove(webview);
                }
            }
        }
    }

    public class WebView : ViewGroup
    {
        private static readonly List<WebView> alive = new List<WebView>();

        private readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
        private readonly List<string> history = new List<string>();
        private bool disposed;

        public static event Action<WebView, string> UrlLoaded;
        public static event Action<WebView, string> ScriptEvaluated;

        public WebView(Context context) : base(context)
        {
            lock (alive)
            {
                alive.Add(this);
            }
        }

        public static IReadOnlyList<WebView> Alive
        {
            get { lock (alive) { return alive.ToList(); } }
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient { get; private set; }

        // Lets a desktop browser's developer tools inspect the pages: there are none on this machine.
        public static void SetWebContentsDebuggingEnabled(bool enabled)
        {
        }

        public void SetWebViewClient(WebViewClient client)
        {
            WebViewClient = client;
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string name)
        {
            lock (javascriptInterfaces)
            {
                javascriptInterfaces[name] = obj;
            }
        }

        public void LoadUrl(string url)
        {
            lock (history)
            {
                history.Add(url);
            }
            UrlLoaded?.Invoke(this, url);
        }

        public bool CanGoBack()
        {
            lock (history)
            {
                return history.Count > 1;
            }
        }

        public void GoBack()
        {
            string url;
            lock (history)
            {
                if (history.Count < 2)
                {
                    return;
                }
                history.RemoveAt(history.Count - 1);
                url = history[history.Count - 1];
            }
            UrlLoaded?.Invoke(this, url);
        }

        // The script runs in the page, which is the host's: no result comes back to the callback.
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            if (Settings.JavaScriptEnabled && !disposed)
            {
                ScriptEvaluated?.Invoke(this, script);
            }
        }

        public void CallFromPage(string interfaceName, string methodName, params object[] args)
        {
            if (!Settings.JavaScriptEnabled)
            {
                throw new InvalidOperationException("JavaScript is off in this web view");
            }
            Java.Lang.Object target;
            lock (javascriptInterfaces)
            {
                if (!javascriptInterfaces.TryGetValue(interfaceName, out target))
                {
                    throw new InvalidOperationException("ReferenceError: " + interfaceName + " is not defined");
                }
            }
            MethodInfo method = target.GetType().GetMethods()
                .FirstOrDefault(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null && m.GetCustomAttribute<ExportAttribute>()?.Name == methodName);
            if (method == null)
            {
                throw new InvalidOperationException("TypeError: " + interfaceName + "." + methodName + " is not a function");
            }
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        protected override void Dispose(bool disposing)
        {
            disposed = true;
            lock (alive)
            {
                alive.Remove(this);
            }
            base.Dispose(disposing);
        }
    }
}
