// Stand-in for AutoAuth, the secure-gateway sign-in service SecureGatewayManager calls (routes under /autoauth).
// It signs in the one account it was started with and hands out an ID token (checked in the Authorization header)
// and a refresh token; the ID token expires after ExpiresIn seconds. ADinitiate opens a session for a secure
// gateway module and gives the buffer to pass on to it (random; the stand-in does not encrypt it for the module);
// ADrequest answers the module's challenge with HMAC-SHA256 of the challenge keyed by that buffer. Errors come as
// AutoAuth gives them: 401 without a valid token, 450 with {errorCode, errorDesc} for its own errors, 503 with the
// same for a failure of the OEM service (a challenge it cannot sign).
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class AutoAuthServer : StandInServer
    {
        private readonly string _username;
        private readonly string _password;
        private readonly ConcurrentDictionary<string, DateTime> _idTokens = new ConcurrentDictionary<string, DateTime>();
        private readonly ConcurrentDictionary<string, bool> _refreshTokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();

        public AutoAuthServer(string username, string password)
        {
            _username = username;
            _password = password;
        }

        /// <summary>Lifetime in seconds of the ID tokens handed out from now on.</summary>
        public int ExpiresIn { get; set; } = 3600;

        protected override (int status, object reply) Handle(string method, string path, string authorization, string body)
        {
            JObject request = null;
            try
            {
                request = JObject.Parse(body);
            }
            catch (JsonException)
            {
            }
            string Field(string name) => (string)request?[name];

            switch (method + " " + path)
            {
                case "POST /autoauth/login":
                    if (string.IsNullOrEmpty(Field("username")) || Field("password") == null)
                    {
                        return Error(450, 1, "Username and password are required.");
                    }
                    if (Field("username") != _username || Field("password") != _password)
                    {
                        return Error(450, 2, "Incorrect username or password.");
                    }
                    return (200, NewTokens(Token()));
                case "POST /autoauth/refresh":
                    if (authorization == null || !_idTokens.ContainsKey(authorization))
                    {
                        return Unauthorized();
                    }
                    if (Field("RefreshToken") == null || !_refreshTokens.ContainsKey(Field("RefreshToken")))
                    {
                        return Error(450, 3, "The refresh token is invalid or was revoked.");
                    }
                    _idTokens.TryRemove(authorization, out _);
                    return (200, NewTokens(Field("RefreshToken")));
                case "GET /autoauth/logout":
                    if (!Valid(authorization))
                    {
                        return Unauthorized();
                    }
                    _idTokens.TryRemove(authorization, out _);
                    _refreshTokens.Clear();
                    return (200, null);
                case "POST /autoauth/ADinitiate":
                    if (!Valid(authorization))
                    {
                        return Unauthorized();
                    }
                    if (string.IsNullOrEmpty(Field("oemID")) || string.IsNullOrEmpty(Field("ecuSN")))
                    {
                        return Error(450, 1, "oemID and ecuSN are required.");
                    }
                    string sessionID = Token();
                    string oemBuffer = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                    _sessions[sessionID] = oemBuffer;
                    return (200, new { oemBuffer, sessionID });
                case "POST /autoauth/ADrequest":
                    if (!Valid(authorization))
                    {
                        return Unauthorized();
                    }
                    if (Field("sessionID") == null || !_sessions.TryGetValue(Field("sessionID"), out string buffer))
                    {
                        return Error(450, 9, "No diagnostic session " + Field("sessionID") + ".");
                    }
                    byte[] challenge;
                    try
                    {
                        challenge = Convert.FromHexString(Field("ecuChallenge") ?? string.Empty);
                    }
                    catch (FormatException)
                    {
                        return Error(503, 1000, "The OEM service could not sign the challenge.");
                    }
                    if (challenge.Length == 0)
                    {
                        return Error(450, 11, "ecuChallenge is required.");
                    }
                    return (200, new
                    {
                        sgwChallengeResponse = Convert.ToHexString(HMACSHA256.HashData(Convert.FromHexString(buffer), challenge)),
                        sessionID = Field("sessionID")
                    });
                default:
                    return (404, new { message = "Not found" });
            }
        }

        private bool Valid(string idToken) =>
            idToken != null && _idTokens.TryGetValue(idToken, out DateTime expires) && expires > DateTime.UtcNow;

        private object NewTokens(string refreshToken)
        {
            string idToken = Token();
            _idTokens[idToken] = DateTime.UtcNow.AddSeconds(ExpiresIn);
            _refreshTokens[refreshToken] = true;
            return new { IdToken = idToken, ExpiresIn, RefreshToken = refreshToken };
        }

        private static string Token() => Guid.NewGuid().ToString("N");

        private static (int, object) Error(int status, int errorCode, string errorDesc) => (status, new { errorCode, errorDesc });

        private static (int, object) Unauthorized() => (401, new { message = "Unauthorized" });
    }
}
