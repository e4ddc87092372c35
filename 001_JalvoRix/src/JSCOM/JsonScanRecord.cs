/*
 * Scan records for the page: the base gives each record a random id, the current time as its event
 * time, and empty fields. Read-codes records add the systems with their trouble codes, clear-codes
 * records add the scan type, and report data adds the title, vehicle description, notes and showFF
 * flag. Each subclass constructor runs the base constructor before setting its own event name, so
 * a record read from json gets these defaults first and then the members the json holds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using VehicleDiagnostics;

namespace JalvoRix.JSCOM
{
    /**
     * A stored scan (read codes or clear codes), kept by DataMngr until the page has taken it.
     */
    [JsonObject]
    public class JsonScanRecord
    {
        public uint scanId { get; set; }
        public string eventName { get; set; }
        public string eventTime { get; set; }
        public string vin { get; set; }
        public string scanType { get; set; }
        public JsonMilInformation milValues { get; set; }

        public JsonScanRecord()
        {
            // The 32-bit hash of a new Guid is cast to uint, so ids are random rather than
            // sequential; a negative hash wraps, e.g. -1 becomes 4294967295.
            scanId = (uint)Guid.NewGuid().GetHashCode();
            eventName = string.Empty;
            // Local time, day first, 24-hour clock: 2:07:09 pm reads 14:07:09; the invariant
            // culture keeps '/' and ':' whatever the phone's locale.
            eventTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            vin = string.Empty;
            scanType = string.Empty;
            milValues = new JsonMilInformation();
        }
    }

    [JsonObject]
    public class JsonTroubleCodeScanRecord : JsonScanRecord
    {
        public List<JsonSystemTroubleCodes> systems { get; set; }

        public JsonTroubleCodeScanRecord()
        {
            eventName = "read codes";
            systems = new List<JsonSystemTroubleCodes>();
        }

        /// <summary>
        /// The caller's list replaces the empty one from the parameterless constructor as it is
        /// given.
        /// </summary>
        public JsonTroubleCodeScanRecord(List<JsonSystemTroubleCodes> _systems, string _vin) : this()
        {
            systems = _systems;
            vin = _vin;
        }
    }

    [JsonObject]
    public class JsonClearCodesScanRecord : JsonScanRecord
    {
        public JsonClearCodesScanRecord()
        {
            eventName = "clear codes";
        }

        public JsonClearCodesScanRecord(string _scanType, string _vin) : this()
        {
            scanType = _scanType;
            vin = _vin;
        }
    }

    /**
     * A scan as the page sends it for a pdf report.
     */
    [JsonObject]
    public class JsonScanReportData : JsonTroubleCodeScanRecord
    {
        public string title { get; set; }
        public string vehicleDescription { get; set; }
        public string notes { get; set; }
        public bool showFF { get; set; }

        public JsonScanReportData()
        {
            title = string.Empty;
            vehicleDescription = string.Empty;
            notes = string.Empty;
        }
    }
}
