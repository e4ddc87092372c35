/*
 * Two small JSON bodies: one wraps a refresh token, the other carries username and password.
 */
using Newtonsoft.Json;

namespace JalvoRix.Model
{
    [JsonObject]
    public class JsonRefreshToken
    {
        public string RefreshToken { get; set; }
    }

    [JsonObject]
    public class JsonLoginRequest
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
