using System.Threading.Tasks;

namespace JalvoRix.JSCOM
{
    /**
     * Implemented by the native head: hands an event and its json to the page (notifyJS).
     */
    public interface IJavaScriptInterface
    {
        /// <summary>
        /// json is passed on as text; JavaScriptHandle serializes every response before calling
        /// this.
        /// </summary>
        Task CallJavaScriptEvent(string eventName, string json);
    }
}
