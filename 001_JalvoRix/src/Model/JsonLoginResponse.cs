/*
 * Holds a login reply: ID token, its expiry value and a refresh token.
 */
using Newtonsoft.Json;

namespace JalvoRix.Model
{
    [JsonObject]
    public class JsonLoginResponse
    {
        public string IdToken { get; set; }
        public int ExpiresIn { get; set; }
        public string RefreshToken { get; set; }
    }

}
