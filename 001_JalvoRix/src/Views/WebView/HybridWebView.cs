using System;
using Xamarin.Forms;

namespace JalvoRix.Views.WebView
{
    /**
     * A web view whose page talks to the app through the JavaScript bridge; the platform renderer
     * registers how it goes back and loads a page.
     */
    public class HybridWebView : View
    {
        private string uri;
        private object nativeControl;
        private Action goBackAction;
        private Action<string> loadUriAction;

        public string Uri
        {
            get { return uri; }
            // Before a renderer registers, the value is only stored. The renderer loads the stored
            // Uri when it attaches.
            set
            {
                uri = value;
                loadUriAction?.Invoke(uri);
            }
        }

        // Setting it to null drops what the native web view holds: the page is loaded afresh.
        public object NativeControl
        {
            get { return nativeControl; }
            set
            {
                nativeControl = value;
                if (nativeControl == null)
                {
                    loadUriAction?.Invoke(uri);
                }
            }
        }

        public void RegisterActionGoBack(Action callback)
        {
            goBackAction = callback;
        }

        public void RegisterActionLoadUri(Action<string> callback)
        {
            loadUriAction = callback;
        }

        public void GoBack()
        {
            goBackAction?.Invoke();
        }

        /// <summary>
        /// After this, Uri changes and GoBack do nothing until a renderer registers again.
        /// </summary>
        public void CleanUp()
        {
            goBackAction = null;
            loadUriAction = null;
        }
    }
}
