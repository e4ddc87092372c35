/*
 * Carries one VIN string for JSON output, settable directly or through the constructor.
 */
using Newtonsoft.Json;

namespace VehicleDiagnostics
{
    [JsonObject]
    public class JsonVinResult
    {
        public string Vin { get; set; }

        public JsonVinResult() { }

        public JsonVinResult(string _vin)
        {
            Vin = _vin;
        }
    }
}
