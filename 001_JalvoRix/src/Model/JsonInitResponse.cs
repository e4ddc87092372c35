/*
 * Holds an init reply: the OEM buffer string and session ID.
 */
using Newtonsoft.Json;
using JalvoRix.Shared;

namespace JalvoRix.Model
{
    [JsonObject]
    public class JsonInitResponse
    {
        public string oemBuffer { get; set; }
        public string sessionID { get; set; }
    }
}
