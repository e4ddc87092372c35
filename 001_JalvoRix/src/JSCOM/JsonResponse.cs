using Newtonsoft.Json;
using VehicleDiagnostics.Defines;

namespace JalvoRix.JSCOM
{
    /**
     * The answer to the page: Data is a string, sent on as json when it holds json (see JavaScriptHandle.GetResponseString).
     */
    [JsonObject]
    public class JsonResponse
    {
        public bool Result { get; set; }
        public string ErrorMessage { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Result and ErrorMessage come from the ResponseStatus built for the code; Data stays
        /// null.
        /// </summary>
        public JsonResponse(int code) : this(new ResponseStatus(code))
        {
        }

        /// <summary>
        /// ErrorMessage is empty rather than null; Data stays null.
        /// </summary>
        public JsonResponse(bool result)
        {
            Result = result;
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Any data given here is reported as a completed request.
        /// </summary>
        public JsonResponse(string data) : this(RETURN_CODE.REQUEST_COMPLETED)
        {
            Data = data;
        }

        public JsonResponse(ResponseStatus status)
        {
            Result = status.Result;
            ErrorMessage = status.Message;
        }
    }

    /**
     * The answer to the page with any object as its data.
     */
    [JsonObject]
    public class Response
    {
        public bool Result { get; set; }
        public string ErrorMessage { get; set; }
        public object Data { get; set; }

        public Response()
        {
        }

        public Response(JsonResponse response, object data)
        {
            Result = response.Result;
            ErrorMessage = response.ErrorMessage;
            Data = data;
        }
    }

    public enum RESPONSE
    {
        GOOD = 0,
        INTERNALERROR = -1
    }

    /// <summary>
    /// Same values as RESPONSE: 0 for success, -1 for failure.
    /// </summary>
    public static class RETURN_CODE
    {
        public const int REQUEST_COMPLETED = 0;
        public const int FAIL = -1;
    }
}
