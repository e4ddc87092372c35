/*
 * Settings shapes the page reads and writes: the shop account, the user profile and the diagnostic
 * settings. GetDefaultDiagnosticSettings builds a fresh default each call: no default device, demo
 * devices shown, English units, manual scan off, and empty issUsername and issPassword.
 */
using Newtonsoft.Json;
using VehicleDiagnostics;

namespace JalvoRix.JSCOM
{
    [JsonObject]
    public class JsonAccountInfo
    {
        public string shopName { get; set; }
        public string userId { get; set; }
        public string siteId { get; set; }
    }

    [JsonObject]
    public class JsonUserProfile
    {
        public JsonUserSite userSiteDetails { get; set; }
    }

    [JsonObject]
    public class JsonDiagnosticSettings
    {
        public JsonObdDevice defaultDevice { get; set; }
        public bool showDemoDevices { get; set; }
        public string parameterUnits { get; set; }
        public bool isManualScanEnabled { get; set; }
        public string issUsername { get; set; }
        public string issPassword { get; set; }

        public static JsonDiagnosticSettings GetDefaultDiagnosticSettings()
        {
            return new JsonDiagnosticSettings()
            {
                defaultDevice = null,
                showDemoDevices = true,
                parameterUnits = ParameterUnits.ENGLISH,
                isManualScanEnabled = false,
                issUsername = string.Empty,
                issPassword = string.Empty
            };
        }
    }
}
