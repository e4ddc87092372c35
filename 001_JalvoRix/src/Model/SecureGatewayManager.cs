/*
 * Keeps a signed-in session with a remote authorization web service: it logs in with stored or
 * supplied credentials, keeps the identity token alive, and posts diagnostic authorization
 * requests. GetClient is the hub. Every request passes through it, and it logs in on demand when
 * no login response is held, then returns an HttpClient carrying the token. The login response,
 * session id and lease times are shared state, and a one-shot timer plus a check before each
 * diagnostic request refresh tokens when the lease runs low. AutoAuthDiagInitiateAuth must run
 * before AutoAuthDiagRequestAuth, which reuses the session id the first one stores.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Net;
using Xamarin.Essentials;
using System.Net.Http;
using System.Collections.Concurrent;
using System.Threading;
using JalvoRix.Shared;
using JalvoRix.Util;
using Timer = System.Timers.Timer;
[assembly: Dependency(typeof(JalvoRix.Model.SecureGatewayManager))]
namespace JalvoRix.Model
{
    /// <summary>
    /// The assembly attribute above registers this class with the Xamarin.Forms DependencyService,
    /// so DependencyService.Get hands out one shared instance whose login state every caller sees.
    /// </summary>
    public class SecureGatewayManager
    {
        /// <summary>
        /// Url reads this preference on every access, so a changed setting takes effect on the next
        /// request.
        /// </summary>
        public const string URL_KEY = "autoauth_url";
        static string Url => Preferences.Get(URL_KEY, "https://api.autoauth.com");
        /// <summary>
        /// Its presence alone is what IsLoggedIn reports; clearing it makes the next GetClient call
        /// log in again.
        /// </summary>
        JsonLoginResponse _jsonLoginResponse;
        private Timer refreshTokenTimerEvent;
        /// <summary>
        /// Guards the refresh timer, which is replaced both from request paths and from its own
        /// thread-pool callback.
        /// </summary>
        private object refreshTokenTimerLock = new object();
        private DataMngr _dataMngr;
        private ILogger _logger;
        private Connection _connection;
        private string _sessionID = String.Empty;
        /// <summary>
        /// Refresh-check interval in seconds; login sets it to a tenth of the token lifetime, and a
        /// token refresh leaves it unchanged.
        /// </summary>
        int _checkForTokenRefreshTimer = 300;
        public DateTime LoginTime { get; set; } = DateTime.MinValue;
        public DateTime LeaseExpiringTime { get; set; }
        /// <summary>
        /// Measured against local time and negative once the lease has passed. Example: a 3600 s
        /// lease read 3000 s after login gives 600.
        /// </summary>
        public double RemainingLeaseTimeSeconds
        {
            get
            {
                if (IsLoggedIn)
                    return (LeaseExpiringTime - DateTime.Now).TotalSeconds;
                return 0;
            }
        }
        public string SessionId
        {
            get => _sessionID;
        }
        /// <summary>
        /// True whenever a login response is held, even if its lease has expired.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                if (_jsonLoginResponse != null)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Only the username is checked; the password may still be null or empty.
        /// </summary>
        public bool IsUserInfoPresent
        {
            get
            {
                if (_dataMngr.DiagnosticSettings.issUsername != null && _dataMngr.DiagnosticSettings.issUsername != string.Empty)
                    return true;
                else
                    return false;
            }
        }
        
        public SecureGatewayManager()
        {
            _logger = DependencyService.Get<ILogger>();
            _dataMngr = DependencyService.Get<DataMngr>();
            _connection = DependencyService.Get<Connection>();
        }

        /// <summary>
        /// Callers treat code 200 as ready and must dispose the returned client, which can be
        /// non-null even on failure, for example after a rejected login. Supplied credentials are
        /// used only when no login response is held; otherwise the held token is reused.
        /// </summary>
        private async Task<(JsonAutoAuthErrorResp errResult, HttpClient addAuthClient)> GetClient(string _username = null, string _password = null)
        {
            var returnResult = new JsonAutoAuthErrorResp { errorCode = 0, errorDesc = "An unspecified error condition has happened!" };
            HttpClient client = null;

            // Without internet access no client is created, and the caller gets null with code
            // 102.
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                returnResult = new JsonAutoAuthErrorResp(102);
                return (returnResult, client);
            }
            // Stored settings are used only when no username is passed in.
            if (_username == null)
            {
                if (!IsUserInfoPresent)
                {
                    returnResult = new JsonAutoAuthErrorResp(101);
                    return (returnResult, client);
                }
                _username = _dataMngr.DiagnosticSettings.issUsername ?? string.Empty;
                _password = _dataMngr.DiagnosticSettings.issPassword ?? string.Empty;
            }
            client = new HttpClient();
            // The login is sent on this same client, so on success the client already carries the
            // Authorization header when it is handed to the caller.
            if (_jsonLoginResponse == null)
            {
                var loginReq = new JsonLoginRequest()
                {
                    username = _username,
                    password = _password
                };
                try
                {
                    var httpResponse = await client.PostAsync($"{Url}/autoauth/login", new StringContent(JsonConvert.SerializeObject(loginReq)));
                    var responseContent = await httpResponse.Content.ReadAsStringAsync();
                    // Any non-OK answer other than the two handled below is reported with its
                    // mapped code, and no token is stored.
                    var errorCode = JsonAutoAuthErrorResp.GetStatusCodeValueFromEnum(httpResponse.StatusCode);

                    returnResult = new JsonAutoAuthErrorResp(errorCode);
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        _jsonLoginResponse = JsonConvert.DeserializeObject<JsonLoginResponse>(responseContent);
                        _logger?.Log($"Iss Login response: { httpResponse.StatusCode}", LogType.System);
                        // For ExpiresIn 3600 the timer fires after 360 s, and CheckForTokenRefresh
                        // refreshes once fewer than 720 s remain.
                        _checkForTokenRefreshTimer = _jsonLoginResponse.ExpiresIn / 10;
                        StartRefreshTokenTimer(_checkForTokenRefreshTimer);
                        LoginTime = DateTime.Now;
                        LeaseExpiringTime = LoginTime.AddSeconds(_jsonLoginResponse.ExpiresIn);

                        client.DefaultRequestHeaders.Add("Authorization", _jsonLoginResponse.IdToken);
                    }
                    else if (errorCode == 503 || errorCode == 450)           // 503 - Service Unavailable, 450 - no user
                    {
                        _logger?.Log($"Iss Login response: { httpResponse.StatusCode} content: {responseContent}", LogType.Error);
                        returnResult = JsonConvert.DeserializeObject<JsonAutoAuthErrorResp>(responseContent);
                    }
                }
                catch (Exception e)
                {
                    // Network and parsing failures collapse to code 0; the message is only logged.
                    returnResult = new JsonAutoAuthErrorResp(0);

                    _logger?.Log("ISS Login Exception: Message " + e.Message);
                }
            }
            else
            {
                // When already logged in, no request is made and success is reported with the
                // stored token attached.
                returnResult = new JsonAutoAuthErrorResp(200);
                client.DefaultRequestHeaders.Add("Authorization", _jsonLoginResponse.IdToken);
            }

            return (returnResult, client);
        }

        /// <summary>
        /// Calls GetClient only to trigger the login, then discards the client; the returned record
        /// carries the outcome.
        /// </summary>
        public async Task<JsonAutoAuthErrorResp> AutoAuthLogin(string _username = null, string _password = null)
        {
            (JsonAutoAuthErrorResp errResult, HttpClient clientRes) = await GetClient(_username, _password);
            clientRes?.Dispose();

            var status = errResult.errorCode;

            return errResult;
        }

        /// <summary>
        /// On code 200 it keeps the returned session id for AutoAuthDiagRequestAuth; on failure the
        /// returned string is empty.
        /// </summary>
        public async Task<(JsonAutoAuthErrorResp errResult, string jsonResponse)> AutoAuthDiagInitiateAuth(string jsonData)
        {
            string jsonInitResponseString = string.Empty;

            await CheckForTokenRefresh();
            var postResp = await AutoAuthPostWithJsonResultAsync<JsonInitResponse>("/autoauth/ADinitiate", jsonData, "ADInitiateAuth");

            if (postResp.errResult.errorCode == 200)
            {
                _sessionID = postResp.jsonResponse.sessionID;
                jsonInitResponseString = postResp.jsonString;
            }

            return (postResp.errResult, jsonInitResponseString);
        }

        /// <summary>
        /// Rewrites the caller's JSON to carry the session id from the last successful initiation,
        /// which is empty after logout. The raw response body is returned whatever the status.
        /// </summary>
        public async Task<(JsonAutoAuthErrorResp errResult, string jsonResponse)> AutoAuthDiagRequestAuth(string jsonData)
        {
            await CheckForTokenRefresh();
            var jsonReq = JsonConvert.DeserializeObject<JsonChallengeRequest>(jsonData);
            jsonReq.sessionID = SessionId;
            jsonData = JsonConvert.SerializeObject(jsonReq);

            var postResp = await AutoAuthPostWithJsonResultAsync<JsonChallengeResponse>("/autoauth/ADrequest", jsonData, "ADRequest");

            var errorCode = postResp.errResult.errorCode;

            return (postResp.errResult, postResp.jsonString);
        }

        /// <summary>
        /// Local login state, session id and timer are cleared in every case, so the app ends up
        /// logged out even if the server call fails. Returns 200 when there was no session to end.
        /// </summary>
        public async Task<JsonAutoAuthErrorResp> AutoAuthLogout()
        {
            var retValue = new JsonAutoAuthErrorResp(200);
            if (IsLoggedIn)
            {
                (JsonAutoAuthErrorResp errResult, HttpClient client) = await GetClient();
                retValue = errResult;
                if (retValue.errorCode == 200)
                {
                    try
                    {
                        var httpResponse = await client.GetAsync($"{Url}/autoauth/logout");

                        var errorCode = JsonAutoAuthErrorResp.GetStatusCodeValueFromEnum(httpResponse.StatusCode);
                        _logger?.Log($"AutoAuth logout: {httpResponse.StatusCode}", LogType.System);
                        retValue = new JsonAutoAuthErrorResp(errorCode);
                        if (errorCode == 503 || errorCode == 450)      // 503 - Service Unavailable, 450 - no user
                        {
                            var responseContent = await httpResponse.Content.ReadAsStringAsync();
                            retValue = JsonConvert.DeserializeObject<JsonAutoAuthErrorResp>(responseContent);
                        }
                    }
                    catch (Exception)
                    {
                        retValue = new JsonAutoAuthErrorResp(0);
                    }
                }
                client?.Dispose();
            }

            _jsonLoginResponse = null;
            _sessionID = string.Empty;
            StopRefreshTokenTimer();
            return retValue;
        }

        /// <summary>
        /// A failed refresh drops the login response, so the next request logs in from scratch.
        /// When not logged in, a full login with stored credentials runs instead.
        /// </summary>
        public async Task<JsonAutoAuthErrorResp> AutoAuthRefresh()
        {
            var retValue = new JsonAutoAuthErrorResp(0);
            if (IsLoggedIn)
            {
                var refreshToken = new JsonRefreshToken() { RefreshToken = _jsonLoginResponse.RefreshToken };
                string refreshTokenString = JsonConvert.SerializeObject(refreshToken);
                // The post goes through GetClient, so it is authorized with the current identity
                // token.
                var postResp = await AutoAuthPostWithJsonResultAsync<JsonLoginResponse>("/autoauth/refresh", refreshTokenString, "ADRefresh");
                retValue = postResp.errResult;
                if (postResp.errResult.errorCode == 200)
                {
                    _jsonLoginResponse = postResp.jsonResponse;
                    LoginTime = DateTime.Now;
                    LeaseExpiringTime = LoginTime.AddSeconds(_jsonLoginResponse.ExpiresIn);
                }
                else
                {
                    _jsonLoginResponse = null;
                }
            }
            else
            {
                retValue = await AutoAuthLogin();
            }

            return retValue;
        }

        /// <summary>
        /// T is deserialized only on code 200 with a non-empty body; otherwise jsonResponse is
        /// default(T). The raw body is returned alongside it for callers that pass it on.
        /// </summary>
        private async Task<(JsonAutoAuthErrorResp errResult, T jsonResponse, string jsonString)> AutoAuthPostWithJsonResultAsync<T>(string url, string jsonData, string actionName = "post response")
        {
            var retValue = new JsonAutoAuthErrorResp(0);
            T jsonResponse = default(T);
            string responseContent = string.Empty;

            (retValue, responseContent) = await AutoAuthPostAsync(url, jsonData, actionName);

            if (retValue.errorCode == 200)
            {
                if (!string.IsNullOrEmpty(responseContent))
                    jsonResponse = JsonConvert.DeserializeObject<T>(responseContent);
            }

            return (retValue, jsonResponse, responseContent);
        }

        /// <summary>
        /// Gets an authorized client from GetClient, which may log in first, and reads the body for
        /// every status. For 503 or 450 the result becomes the server's own error record, and
        /// exceptions give code 0.
        /// </summary>
        private async Task<(JsonAutoAuthErrorResp errResult, string jsonResponse)>  AutoAuthPostAsync(string url, string jsonData, string actionName = "post response")
        {
            var retValue = new JsonAutoAuthErrorResp(0);
            string responseContent = string.Empty;
            (retValue, HttpClient client) = await GetClient();
            if (retValue.errorCode == 200)
            {
                try
                {
                    var httpResponse = await client.PostAsync($"{Url}{url}", new StringContent(jsonData));
                    var errorCode = JsonAutoAuthErrorResp.GetStatusCodeValueFromEnum(httpResponse.StatusCode);
                    retValue = new JsonAutoAuthErrorResp(errorCode);
                    responseContent = await httpResponse.Content.ReadAsStringAsync();
                    _logger?.Log($"AutoAuth {actionName}: {httpResponse.StatusCode}", LogType.System);

                    if (errorCode == 503 || errorCode == 450)   // 503 - Service Unavailable, 450 - no user
                    {
                        retValue = JsonConvert.DeserializeObject<JsonAutoAuthErrorResp>(responseContent);
                    }
                }
                catch (Exception)
                {
                    retValue = new JsonAutoAuthErrorResp(0);
                }
            }
            client?.Dispose();

            return (retValue, responseContent);
        }

        /// <summary>
        /// 360 seconds becomes a 360000 ms one-shot timer; with AutoReset false, each firing must
        /// reschedule itself. Calling StopRefreshTokenTimer inside the lock works because Monitor
        /// locks are re-entrant on the same thread.
        /// </summary>
        void StartRefreshTokenTimer(int refreshTimeSeconds)
        {
            lock (refreshTokenTimerLock)
            {
                StopRefreshTokenTimer();
                refreshTokenTimerEvent = new Timer(refreshTimeSeconds * 1000);
                refreshTokenTimerEvent.Elapsed += OnRefreshTokenTimerEvent;
                refreshTokenTimerEvent.AutoReset = false;
                refreshTokenTimerEvent.Enabled = true;
            }
        }

        /// <summary>
        /// The timer is stopped and disposed only while enabled; the field keeps its reference
        /// either way.
        /// </summary>
        void StopRefreshTokenTimer()
        {
            lock (refreshTokenTimerLock)
            {
                if(refreshTokenTimerEvent != null && refreshTokenTimerEvent.Enabled)
                {
                    refreshTokenTimerEvent.Stop();
                    refreshTokenTimerEvent.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs before each diagnostic request and on each timer tick. It refreshes when less than
        /// twice the interval remains, then reschedules so the checks continue.
        /// </summary>
        async Task CheckForTokenRefresh()
        {
            if(IsLoggedIn)
            {
                if (RemainingLeaseTimeSeconds < 2 * _checkForTokenRefreshTimer)
                {
                    await AutoAuthRefresh();
                }
                StartRefreshTokenTimer(_checkForTokenRefreshTimer);
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread because no synchronizing object is set. Once logged out
        /// it does nothing, which ends the chain of timer firings.
        /// </summary>
        private async void OnRefreshTokenTimerEvent(Object sender, System.Timers.ElapsedEventArgs e)
        {
            if (IsLoggedIn)
            {
                await CheckForTokenRefresh();
                StartRefreshTokenTimer(_checkForTokenRefreshTimer);
            }
        }
    }
}
