/*
 * Holds a deserialized challenge reply: the gateway challenge response string and its session ID.
 */
using Newtonsoft.Json;
using JalvoRix.Shared;

namespace JalvoRix.Model
{
    [JsonObject]
    public class JsonChallengeResponse
    {
        public string sgwChallengeResponse { get; set; }
        public string sessionID { get; set; }
    }
}
