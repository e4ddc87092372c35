using Newtonsoft.Json;

namespace JalvoRix.JSCOM
{
    /**
     * The event the page hands to notifyCS(json).
     */
    [JsonObject]
    public class EventObject
    {
        /// <summary>
        /// EventType picks the handler group in JavaScriptHandle.HandleEvent; EventName picks the
        /// case inside that group.
        /// </summary>
        public string EventType { get; set; }
        public string EventName { get; set; }
        public string Data { get; set; }
    }
}
