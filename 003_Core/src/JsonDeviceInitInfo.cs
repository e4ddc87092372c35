/*
 * Builds the device initialization record sent as JSON from a device information response. It
 * copies the identity fields and fixes the licensing flags to defaults, while the parameterless
 * constructor serves deserialization.
 */
using System;
using VehicleDiagnostics.BelroVio;
using Newtonsoft.Json;

namespace VehicleDiagnostics
{
    [JsonObject]
    public class JsonDeviceInitInfo
    {
        public string Key;
        public bool IsAuthenticationRequired;
        public bool IsAssigned;
        public bool IsDeveloperBuild;
        public int NumOfflineUsesRemaining;
        public string SerialNumber;
        public string ProtocolVersion;

        public JsonDeviceInitInfo(DeviceInformationResponse deviceInfoResponse)
        {
            Key = deviceInfoResponse.key;
            // Only the exact lowercase string "true" marks the device assigned.
            IsAssigned = deviceInfoResponse.result.Equals("true");
            SerialNumber = deviceInfoResponse.serial_number;
            ProtocolVersion = deviceInfoResponse.protocol_version;
            NumOfflineUsesRemaining = 0;
            IsAuthenticationRequired = true;
            IsDeveloperBuild = false;
        }

        public JsonDeviceInitInfo() { }
    }
}
