/*
 * Plain json shapes for messages between the page and the app: a page to open, a Bluetooth status
 * change, system test updates, actuation values, secure gateway login, a pdf report, and live data
 * sample requests with their answers. Their lowercase and snake_case property names are written to
 * json exactly as they stand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VehicleDiagnostics;

namespace JalvoRix.JSCOM
{
    [JsonObject]
    public class JsonOpenUrl
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public bool IsModal { get; set; }
        public bool UseCache { get; set; }
    }

    [JsonObject]
    public class JsonBluetoothChanged
    {
        public bool BluetoothConnected { get; set; }
    }

    [JsonObject]
    public class JsonSystemTestUpdate
    {
        public string command { get; set; }
        public string message { get; set; }
        public string extra_info { get; set; }
    }

    [JsonObject]
    public class JsonActuationInfo
    {
        public ushort index { get; set; }
        public string value { get; set; }
    }

    [JsonObject]
    public class JsonSecureGatewayAccountInfo
    {
        public string auto_auth_username { get; set; }
        public string auto_auth_password { get; set; }
    }

    /**
     * A pdf report for the page: its file name and its bytes (sent as base64).
     */
    [JsonObject]
    public class JsonPDFData
    {
        public string fileName { get; set; }
        public byte[] fileData { get; set; }

        /// <summary>
        /// ToArray copies the stream's whole content whatever its Position, and Newtonsoft writes
        /// the byte array as one base64 string.
        /// </summary>
        public JsonPDFData(string _fileName, MemoryStream stream)
        {
            fileName = _fileName;
            fileData = stream.ToArray();
        }
    }

    [JsonObject]
    public class JsonLiveDataSamplesRequest
    {
        public string liveDataId { get; set; }
    }

    [JsonObject]
    public class JsonLiveDataSamplesResponse
    {
        public string liveDataId { get; set; }
        /// <summary>
        /// Newtonsoft writes the 16-bit dictionary keys as json strings, e.g. key 3 becomes "3".
        /// </summary>
        public Dictionary<UInt16, List<JsonLiveDataSample>> liveDataRecordingSamples { get; set; }
    }
}
