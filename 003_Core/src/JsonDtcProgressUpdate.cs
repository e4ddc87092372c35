/*
 * Carries DTC scan progress in JSON form: one constructor copies Current, MaxIndex and System from
 * a DtcProgressUpdateResponse, and the parameterless one gives zeros and an empty system name.
 */
using Newtonsoft.Json;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics
{
    [JsonObject]
    public class JsonDtcProgressUpdate
    {
        public JsonDtcProgressUpdate(DtcProgressUpdateResponse dtcProgressUpdateResponse)
        {
            this.Current = dtcProgressUpdateResponse.Current;
            this.MaxIndex = dtcProgressUpdateResponse.MaxIndex;
            this.System = dtcProgressUpdateResponse.System;
        }

        public JsonDtcProgressUpdate()
        {
            this.Current = 0;
            this.MaxIndex = 0;
            this.System = string.Empty;
        }

        public int Current { get; set; }
        public int MaxIndex { get; set; }
        public string System { get; set; }
    }
}
