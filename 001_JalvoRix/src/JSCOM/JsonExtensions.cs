using Newtonsoft.Json;

namespace JalvoRix.JSCOM
{
    public static class JsonExtensions
    {
        /**
         * Settings for reading the page's json: a null or unknown member keeps the object's default.
         */
        public static readonly JsonSerializerSettings DeserializeSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        /// <summary>
        /// Uses Json.NET's default settings; DeserializeSettings applies only to reading, so null
        /// members are still written out.
        /// </summary>
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Gives the same text as ToJson.
        /// </summary>
        public static string ToJsonString(this object obj)
        {
            return obj.ToJson();
        }
    }
}
