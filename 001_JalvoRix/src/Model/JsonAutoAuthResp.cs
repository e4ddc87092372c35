/*
 * Models the AutoAuth service reply as a command string plus an error object that holds a numeric
 * code and its description. The error type keeps one static table of code-to-message pairs, and
 * its int constructor fills the description from that table. GetStatusCodeValueFromEnum turns an
 * HttpStatusCode into a plain int that can then be looked up in the same table.
 */
using System.Net;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace JalvoRix.Model
{
    [JsonObject]
    public class JsonAutoAuthResp
    {
        public JsonAutoAuthErrorResp jsonAutoAuthErrorResp {get; set;}
        public string command {get; set;}
    }

    [JsonObject]
    public class JsonAutoAuthErrorResp
    {
        public int errorCode {get; set;}
        public string errorDesc {get; set;}

        /// <summary>
        /// Static and mutable, so all instances share this one table. Keys mix HTTP statuses (200,
        /// 4xx, 5xx) with small internal codes (0–12, 101, 102, 1000). Code 0 is also the fallback
        /// message used by the int constructor.
        /// </summary>
        public static Dictionary<int,string> AutoAuthServiceErrorDict = new Dictionary<int,string>() {
          {200, "OK"},
          {400, "Error 400. The request was malformed (missing or invalid parameters)."},
          {401, "Error 401. Unauthorized. The JWT token is invalid or expired"},
          {403, "Error 403. Access Denied. An invalid JWT was used to access a protected API call."},
          {502, "Error 502. Service time out. This may be a temporary service disruption. Trying the request again may return successful results."},
          {503, "Error 503. OEM specific service error response"},
          {504, "Error 504. Endpoint request timeout. This may be a temporary service disruption. Trying the request again may return successful results."},
          {450, "Error 450. AutoAuth specific service error response"},

          // The following codes are used internally. Will most likely not receive these from web service.
          {101, "Secure Gateway Module credentals not found"},
          {102, "Network connection unavailable. Internet connection is required to access AutoAuth server."},
          
          {0, "An unspecified error condition has happened!"},
          {1, "Expected API parameters were missing!"},
          {2, "User authentication failed!"},
          {3, "Refresh of user authentication token failed!"},
          {4, "The provided OEM ID is invalid!"},
          {5, "User has exceeded their API calling threshold!"},
          {6, "A record for this user was not found!"},
          {7, "This user is not permitted to use this tool!"},
          {8, "The provided role or ECU UUID is invalid!"},
          {9, "The provided session ID is invalid!"},
          {10, "The provided VIN is invalid!"},
          {11, "The challenge parameter is invalid!"},
          {12, "Password attempts exceeded!"},
          {1000, "OEM service reported failure!"},
        };

        /// <summary>
        /// Leaves errorCode at 0 and errorDesc null; the deserializer can build the object through
        /// this constructor and then fill the properties from the JSON.
        /// </summary>
        public JsonAutoAuthErrorResp()
        {
        }

        /// <summary>
        /// Any code not in the table gets the code 0 message. For example, 404 is not a key, so
        /// errorDesc becomes "An unspecified error condition has happened!".
        /// </summary>
        public JsonAutoAuthErrorResp(int _errorCode)
        {
          this.errorCode = _errorCode;
          string errorDesc;
          this.errorDesc = JsonAutoAuthErrorResp.AutoAuthServiceErrorDict.TryGetValue(this.errorCode, out errorDesc)
            ? errorDesc
            : JsonAutoAuthErrorResp.AutoAuthServiceErrorDict[0];
        }

      /// <summary>
      /// Returns the integer equivalant of the JSON status code returned
      /// for the HTTPResponse made to the AutoAuth service API.
      /// </summary>
      /// <param name="_statusCode">JSON status code returned for the API call.</param>
      public static int GetStatusCodeValueFromEnum(HttpStatusCode _statusCode)
      {
        // Parse the HTTP Status code retirved from API request
        int statusCode = 0;
        // Each listed case returns the enum's own numeric value, and the default casts any other
        // member the same way. For example, HttpStatusCode.TooManyRequests falls to the default
        // and yields 429. 404 and 405 are returned here even though the error table has no entry
        // for them.
        switch(_statusCode) {
          case HttpStatusCode.OK :
            statusCode = 200;
            break;
          case HttpStatusCode.BadGateway :
            statusCode = 502;
            break;
          case HttpStatusCode.BadRequest :
            statusCode = 400;
            break;
          case HttpStatusCode.Forbidden :
            statusCode = 403;
            break;
          case HttpStatusCode.GatewayTimeout :
            statusCode = 504;
            break;
          case HttpStatusCode.MethodNotAllowed :
            statusCode = 405;
            break;
          case HttpStatusCode.NotFound :
            statusCode = 404;
            break;
          case HttpStatusCode.ServiceUnavailable :
            statusCode = 503;
            break;
          case HttpStatusCode.Unauthorized :
            statusCode = 401;
            break;
          default:
            statusCode = (int)_statusCode;
            break;
        }
        return statusCode;
      }
    }
}
