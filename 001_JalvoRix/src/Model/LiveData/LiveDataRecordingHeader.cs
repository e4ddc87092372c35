/*
 * Describes saved live-data recordings for JSON storage: a header with vehicle, sensor and timing
 * details that sorts by UTC start time, a viewed-flag record keyed by recording id, and
 * per-parameter user minimum and maximum values.
 */
using System;
using System.Collections.Generic;
using JalvoRix.Model;
using Newtonsoft.Json;
using VehicleDiagnostics;
namespace JalvoRix.Model.LiveData
{
    [JsonObject]
    public class LiveDataRecordingHeader : IComparable
    {
        public string VIN { get; set; }
        public string SystemName { get; set; }
        public string VehicleDescription { get; set; }
        public List<JsonSensorDefinition> SensorDefinitions { get; set; }
        public string Units { get; set; }
        public string LiveDataId { get; set; }
        public string StartTime { get; set; }
        public double Duration { get; set; }
        public int NumFrames { get; set; }
        public int NumParameters { get; set; }
        public bool HasBeenViewed { get; set; }
        public string UtcStartTime { get; set; }

        /// <summary>
        /// Excluded from JSON, so only the string is stored; it is parsed on every read and throws
        /// unless the text matches the exact format under invariant culture.
        /// </summary>
        [JsonIgnore]
        public DateTime UtcDateTime
        {
            get => DateTime.ParseExact(UtcStartTime, "yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Orders headers by parsed UTC start, so an ascending sort puts the oldest first; a null
        /// argument compares as smaller.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj == null) return 1;
            LiveDataRecordingHeader otherHeader = obj as LiveDataRecordingHeader;
            return UtcDateTime.CompareTo(otherHeader.UtcDateTime);
        }
    }

    public class LiveDataRecordingViewedStatus
    {
        public string liveDataId { get; set; }
        public bool hasBeenViewed { get; set; }
    }

    [JsonObject]
    public class JsonUserDefinedParameterValues
    {
        public UInt16 paramId;
        public double user_defined_min;
        public double user_defined_max;
    }
}
