/*
 * Holds one system's trouble codes for JSON. It can be built empty, from a copy of a record list,
 * or from a DtcSystemResponse, where each ResponseDtc becomes a JsonTroubleCodeRecord. The object
 * can be enumerated directly and yields the records in troubleCodes in order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using VehicleDiagnostics.BelroVio;


namespace VehicleDiagnostics
{
    [JsonObject]
    public class JsonSystemTroubleCodes : IEnumerable<JsonTroubleCodeRecord>
    {
        public bool result { get; set; }
        public string status { get; set; }
        public string systemName { get; set; }
        public List<JsonTroubleCodeRecord> troubleCodes { get; set; }

        public JsonSystemTroubleCodes()
        {
            troubleCodes = new List<JsonTroubleCodeRecord>();
        }

        /// <summary>
        /// This runs only when an argument is given, because a call with none binds to the
        /// parameterless constructor. It marks the read as failed and sets a default status.
        /// </summary>
        public JsonSystemTroubleCodes(string systemName = "")
        {
            this.systemName = systemName;
            troubleCodes = new List<JsonTroubleCodeRecord>();
            result = false;
            status = "Could not read DTCs from the system";
        }

        public JsonSystemTroubleCodes(List<JsonTroubleCodeRecord> _dtcs) : this()
        {
            troubleCodes = new List<JsonTroubleCodeRecord>(_dtcs);
        }

        public JsonSystemTroubleCodes(DtcSystemResponse source)
        {
            systemName = source.system_name;
            status = source.system_status;
            // result is false only for this exact status text in any letter case, so an empty or
            // different status still counts as success.
            result = (!source.system_status.Equals("No response from module", StringComparison.InvariantCultureIgnoreCase));
            troubleCodes = new List<JsonTroubleCodeRecord>();
            foreach (ResponseDtc dtc in source.dtc_list)
            {
                troubleCodes.Add(new JsonTroubleCodeRecord(dtc));
            }
        }
        public IEnumerator<JsonTroubleCodeRecord> GetEnumerator()
        {
            foreach (JsonTroubleCodeRecord dtc in troubleCodes)
            {
                yield return dtc;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
