/*
 * Carries the fields for starting a session: OEM ID, ECU PKI UUID and serial, policy type, VIN,
 * and tool manufacturer, model and serial.
 */
using Newtonsoft.Json;
using JalvoRix.Shared;

namespace JalvoRix.Model
{
    [JsonObject]
    public class JsonInitRequest
    {
        public string oemID;
        public string ecuPKIUUID;
        public string ecuSN;
        public string policyType;
        public string vin;
        public string toolMfgUUID;
        public string toolModelUUID;
        public string toolSerial;
    }
}
