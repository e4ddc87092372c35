/*
 * Defines the JSON data shapes for diagnostic results and converts response objects into them.
 * Most constructors that take a response copy its fields and read flag strings as true only when
 * they equal "true". They split "name: value" strings at the first colon and group entries into
 * named lists: O2 sensor banks, module info sections, continuous and non-continuous monitors, and
 * trouble codes with their freeze frames. Parameterless constructors let the JSON deserializer
 * create instances, and several of them fill lists or default values so later code can add to them
 * without null checks.
 */
using System;
using System.Collections.Generic;
using VehicleDiagnostics.BelroVio;
using Newtonsoft.Json;

namespace VehicleDiagnostics
{
    /// <summary>
    /// Plain name and value pair; the freeze frame and DTC info classes below reuse it under their
    /// own type names.
    /// </summary>
    [JsonObject]
    public class JsonInformation
    {
        public string name { get; set; }
        public string value { get; set; }

        public JsonInformation() { }
    }

    [JsonObject]
    public class JsonPleaseWait
    {
        public JsonPleaseWait() {}
        public JsonPleaseWait(AE_PleaseWaitResponse pleaseWaitResp)
        {
            message = pleaseWaitResp.msg;
            // display is true only for the exact string "true"; "True" or "1" give false.
            display = pleaseWaitResp.display.Equals("true") ? true : false;
        }

        public bool display { get; set; }
        public string message { get; set; }
    }

    [JsonObject]
    public class JsonFreezeFrameParam : JsonInformation
    {
        public JsonFreezeFrameParam() { }
    }

    [JsonObject]
    public class JsonDtcInfoParam : JsonInformation
    {
        public JsonDtcInfoParam() { }
    }

    [JsonObject]
    public class JsonNVUInformation
    {
        public string name { get; set; }
        public string value { get; set; }
        /// <summary>
        /// Serialized under the key "units" even though the property is named unit.
        /// </summary>
        [JsonProperty("units")]
        public string unit { get; set; }
        public JsonNVUInformation() { }
    }

    [JsonObject]
    public class JsonNVInformation
    {
        public JsonNVInformation() { }
        public JsonNVInformation(string _name, string _value)
        {
            name = _name;
            value = _value;
        }
        public string name { get; set; }
        public string value { get; set; }
    }

    [JsonObject]
    public class JsonNVListInformation
    {
        public JsonNVListInformation()
        {
            // Starts empty so values can be appended right after construction.
            values = new List<string>();
        }
        public string name { get; set; }
        public List<string> values { get; set; }
    }

    /// <summary>
    /// A named list of name and value pairs holding one O2 sensor's test results.
    /// </summary>
    public class JsonO2TestResults : List<JsonNVInformation>
    {
        public JsonO2TestResults() { }
        /// <summary>
        /// The base List constructor copies the given items into this list, so later changes to the
        /// source list do not show here.
        /// </summary>
        public JsonO2TestResults(List<JsonNVInformation> values) : base(values) { }

        public string name { get; set; }

        /// <summary>
        /// Adds one entry for each bank and sensor slot whose list is non-null and non-empty. The
        /// order is fixed: Bank 1 Sensors 1 to 4, then Bank 2 Sensors 1 to 4, so the result holds
        /// zero to eight entries. For example, if only B1S2 and B2S1 have data, the result is two
        /// lists named "Bank 1 Sensor 2" and "Bank 2 Sensor 1".
        /// </summary>
        public static List<JsonO2TestResults> GetO2TestResultsFromAeResponse(O2TestResultsResponse aeO2TestResults)
        {
            List<JsonO2TestResults> list = new List<JsonO2TestResults>();

            if (aeO2TestResults.B1S1 != null && aeO2TestResults.B1S1.Count > 0)
                list.Add(new JsonO2TestResults(aeO2TestResults.B1S1) { name = "Bank 1 Sensor 1" });
            if (aeO2TestResults.B1S2 != null && aeO2TestResults.B1S2.Count > 0)
                list.Add(new JsonO2TestResults(aeO2TestResults.B1S2) { name = "Bank 1 Sensor 2" });
            if (aeO2TestResults.B1S3 != null && aeO2TestResults.B1S3.Count > 0)
                list.Add(new JsonO2TestResults(aeO2TestResults.B1S3) { name = "Bank 1 Sensor 3" });
            if (aeO2TestResults.B1S4 != null && aeO2TestResults.B1S4.Count > 0)
                list.Add(new JsonO2TestResults(aeO2TestResults.B1S4) { name = "Bank 1 Sensor 4" });
            if (aeO2TestResults.B2S1 != null && aeO2TestResults.B2S1.Count > 0)
                list.Add(new JsonO2TestResults(aeO2TestResults.B2S1) { name = "Bank 2 Sensor 1" });
            if (aeO2TestResults.B2S2 != null && aeO2TestResults.B2S2.Count > 0)
                list.Add(new JsonO2TestResults(aeO2TestResults.B2S2) { name = "Bank 2 Sensor 2" });
            if (aeO2TestResults.B2S3 != null && aeO2TestResults.B2S3.Count > 0)
                list.Add(new JsonO2TestResults(aeO2TestResults.B2S3) { name = "Bank 2 Sensor 3" });
            if (aeO2TestResults.B2S4 != null && aeO2TestResults.B2S4.Count > 0)
                list.Add(new JsonO2TestResults(aeO2TestResults.B2S4) { name = "Bank 2 Sensor 4" });

            return list;
        }
    }

    /// <summary>
    /// Named list of module information pairs; the list constructor copies the given items.
    /// </summary>
    public class JsonModuleInfoList : List<JsonNVInformation>
    {
        public JsonModuleInfoList() { }
        public JsonModuleInfoList(List<JsonNVInformation> list) : base(list) { }

        public string name { get; set; }
    }

    public class JsonModuleInformation
    {
        public string Make { get; set; }
        public string Model { get; set; }
        public string Year { get; set; }
        public string VIN { get; set; }
        public string OBDII_Type { get; set; }
        public string InterfaceType { get; set; }
        public List<JsonModuleInfoList> ModuleInfoList { get; set; }

        public JsonModuleInformation() { }
        /// <summary>
        /// Builds ModuleInfoList with at most two sections: the module's own pairs first, when
        /// present, then the pairs taken from Engine7E8Info.
        /// </summary>
        public JsonModuleInformation(ModuleInformation aeModuleInfo) : this()
        {
            Make = aeModuleInfo.Make;
            Model = aeModuleInfo.Model;
            Year = aeModuleInfo.Year;
            VIN = aeModuleInfo.VIN;
            OBDII_Type = aeModuleInfo.OBDII_Type;
            InterfaceType = aeModuleInfo.Interface_Type;

            ModuleInfoList = new List<JsonModuleInfoList>();

            if (aeModuleInfo.ModuleInfoList != null)
            {
                // An empty or null ModuleName falls back to the label "Control Module".
                string moduleName = (aeModuleInfo.ModuleName != null && aeModuleInfo.ModuleName != string.Empty) ? aeModuleInfo.ModuleName : "Control Module";
                ModuleInfoList.Add(new JsonModuleInfoList(aeModuleInfo.ModuleInfoList) { name = moduleName });
            }

            if (aeModuleInfo.Engine7E8Info != null)
            {
                List<JsonNVInformation> nviList = new List<JsonNVInformation>();
                // Each entry is a dictionary from a name to a sequence of strings. Every key
                // becomes one pair whose values are joined with ", " in their order.
                foreach (var nextPair in aeModuleInfo.Engine7E8Info)
                {
                    foreach (string key in nextPair.Keys)
                    {
                        string value = string.Empty;
                        string name = key;
                        foreach (string val in nextPair[key])
                        {
                            value += val + ", ";
                        }
                        // Strips the final separator: values A1 and B2 build "A1, B2, " and end as
                        // "A1, B2". A key with no values gets an empty string, and commas or
                        // spaces that end the last value are stripped as well.
                        value = value.TrimEnd(',', ' ');

                        nviList.Add(new JsonNVInformation() { name = name, value = value });
                    }
                }
                ModuleInfoList.Add(new JsonModuleInfoList(nviList) { name = "ECM #7E8: Engine" });
            }

        }
    }

    /// <summary>
    /// One reading of a sensor. The lowercase fields and timestamp are what JSON carries; the
    /// capitalized properties are ignored by the serializer and give read-only access to the same
    /// values.
    /// </summary>
    [JsonObject]
    public class JsonSensorUpdate
    {
        public double timestamp { get; set; }
        public ushort paramId;
        public string text;
        public double number;

        [JsonIgnore]
        public string Text { get { return text; } }
        [JsonIgnore]
        public double Number { get { return number; } }
        [JsonIgnore]
        public double Timestamp { get { return timestamp; } }

        /// <summary>
        /// Runs the parameterless constructor first for the NO DATA defaults, then sets the id. A
        /// call with no arguments binds to the parameterless constructor instead of this one.
        /// </summary>
        public JsonSensorUpdate(ushort _paramId = 0) : this()
        {
            paramId = _paramId;
        }

        public JsonSensorUpdate()
        {
            paramId = 0;
            text = "NO DATA";
            // The largest ulong value converted to double, about 1.8e19, paired with the NO DATA
            // text as the default reading.
            number = UInt64.MaxValue;
            timestamp = 0.0;
        }

        public JsonSensorUpdate(AE_ResponseSensorResult aE_ResponseSensorResult)
        {
            // index must be an integer from 0 to 65535; otherwise Parse throws and the update is
            // not built.
            paramId = UInt16.Parse(aE_ResponseSensorResult.index);
            text = aE_ResponseSensorResult.text;
            // Parsed with the invariant culture so a dot is always the decimal separator: "12.5"
            // gives 12.5 under any locale. The timestamp starts at 0.
            number = double.Parse(aE_ResponseSensorResult.number, System.Globalization.CultureInfo.InvariantCulture);
            timestamp = 0.0;
        }

        public override int GetHashCode()
        {
            // Hashes exactly the fields that Equals compares and leaves timestamp out, so equal
            // readings taken at different times also hash alike.
            return HashCode.Combine(paramId, text, number);
        }

        /// <summary>
        /// Two updates are equal when the other is a JsonSensorUpdate or subclass with the same
        /// paramId, text and number. Timestamp and, for live samples, isBookmark are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool retVal = false;
            var otherSensorValue = obj as JsonSensorUpdate;
            if( otherSensorValue != null &&
                paramId == otherSensorValue.paramId && 
                text.Equals(otherSensorValue.text) && 
                number == otherSensorValue.number)
            {
                retVal = true;
            }
            return retVal;
        }
    }

    /// <summary>
    /// A live data reading that can also be flagged as a bookmark; isBookmark starts false in every
    /// constructor.
    /// </summary>
    [JsonObject]
    public class JsonLiveDataSample : JsonSensorUpdate
    {
        public bool isBookmark;
        public JsonLiveDataSample(ushort _paramId = 0) : base(_paramId) { }

        public JsonLiveDataSample()
        {
        }

        /// <summary>
        /// Copies the four reading fields from an existing update. The implicit base constructor
        /// sets the defaults first, and they are then overwritten.
        /// </summary>
        public JsonLiveDataSample(JsonSensorUpdate jsonSensorUpdate)
        {
            paramId = jsonSensorUpdate.paramId;
            text = jsonSensorUpdate.text;
            number = jsonSensorUpdate.number;
            timestamp = jsonSensorUpdate.timestamp;
        }
    }

    /// <summary>
    /// Pairs a system's name with the diagnostic capabilities found for it.
    /// </summary>
    public class SystemInfo
    {
        public SystemDiagnosticInfo DiagnosticInformation { get; set; }
        public string SystemName { get; set; }

        public SystemInfo() { }

        public SystemInfo(string _systemName, SystemDiagnosticInfo _diagnosticInformation)
        {
            DiagnosticInformation = _diagnosticInformation;
            SystemName = _systemName;
        }
    }

    /// <summary>
    /// Describes one sensor's display metadata and value ranges; both constructors set
    /// sensorSortPosition to -1.
    /// </summary>
    public class JsonSensorDefinition
    {
        public string name;
        public string unit_english;
        public string unit_metric;
        public double min;
        public double max;
        public double user_defined_min;
        public double user_defined_max;
        public double observed_min;
        public double observed_max;
        public string observed_min_text;
        public string observed_max_text;
        public string group; // category of the sensor
        public ushort paramId;
        public bool isGraphable;
        public int sensorSortPosition;

        public JsonSensorDefinition()
        {
            sensorSortPosition = -1;
        }

        public JsonSensorDefinition(ResponseSensor ae_sensor)
        {
            name = ae_sensor.name;
            unit_english = ae_sensor.unit_english;
            unit_metric = ae_sensor.unit_metric;
            group = ae_sensor.group;
            paramId = UInt16.Parse(ae_sensor.index);
            // index must parse as an integer from 0 to 65535 or the constructor throws.
            isGraphable = ae_sensor.IsGraphable();

            // min and max parse with the current culture and fall back to 0.0 when a string will
            // not parse. The user-defined and observed ranges then start equal to that range. For
            // example, min "n/a" and max "255" give 0 to 255 for all three ranges.
            if (!double.TryParse(ae_sensor.min, out min))
                min = 0.0;
            if (!double.TryParse(ae_sensor.max, out max))
                max = 0.0;
            user_defined_min = min;
            user_defined_max = max;
            observed_min = min;
            observed_max = max;
            observed_min_text = string.Empty;
            observed_max_text = string.Empty;
            sensorSortPosition = -1;
        }
    }

    /// <summary>
    /// Capabilities of a connected vehicle system: sensor definitions, actuations, system tests,
    /// support flags, and the cap on active sensors.
    /// </summary>
    [JsonObject]
    public class SystemDiagnosticInfo
    {
        public int max_active_sensor_limit;

        public List<JsonSensorDefinition> sensors;
        public List<ResponseActuation> actuations;
        public List<ResponseSystemTest> system_tests;
        public bool supported_enhanced_freezeframes;
        public bool supported_requesting_cleared_codes;
        public bool supported_requesting_history_codes;
        public bool supported_requesting_nrscc;

        public SystemDiagnosticInfo()
        {
            max_active_sensor_limit = 0;
            supported_enhanced_freezeframes = false;
            supported_requesting_cleared_codes = false;
            supported_requesting_history_codes = false;
            supported_requesting_nrscc = false;
            sensors = new List<JsonSensorDefinition>();
            actuations = new List<ResponseActuation>();
            system_tests = new List<ResponseSystemTest>();
        }

        public SystemDiagnosticInfo(ConnectVehicleResponse connectedVehicleResponse)
        {
            // Each support flag is true only for the exact string "true". Only the nrscc flag also
            // accepts a null value, reading it as false.
            supported_enhanced_freezeframes = connectedVehicleResponse.supported_enhanced_freezeframes.Equals("true") ? true : false;
            supported_requesting_cleared_codes = connectedVehicleResponse.supported_requesting_cleared_codes.Equals("true") ? true : false;
            supported_requesting_history_codes = connectedVehicleResponse.supported_requesting_history_codes.Equals("true") ? true : false;
            supported_requesting_nrscc = (connectedVehicleResponse.supported_requesting_nrscc != null && connectedVehicleResponse.supported_requesting_nrscc.Equals("true")) ? true : false;
            max_active_sensor_limit = connectedVehicleResponse.max_active_sensor_limit;
            // Actuations and system tests are shared by reference with the response, while sensors
            // are rebuilt as new definitions in the response's order.
            actuations = connectedVehicleResponse.actuations;
            system_tests = connectedVehicleResponse.system_tests;
            sensors = new List<JsonSensorDefinition>();
            foreach (var sensor in connectedVehicleResponse.sensors)
            {
                sensors.Add(new JsonSensorDefinition(sensor));
            }
        }
    }

    /// <summary>
    /// MIL data split into the MIL Status value and the list of all other entries.
    /// </summary>
    [JsonObject]
    public class JsonMilInformation
    {
        public JsonMilInformation()
        {
            milInformation = new List<JsonNVUInformation>();
            milStatus = "Unknown";
        }

        /// <summary>
        /// Moves the entry named exactly "MIL Status" into milStatus and keeps every other entry in
        /// milInformation, in order and as the same instances. If no entry has that name, milStatus
        /// stays null, since this constructor does not chain to the one that sets "Unknown". If
        /// several entries have it, the last one wins.
        /// </summary>
        public JsonMilInformation(RetrieveMilInfoResponse source)
        {
            List<JsonNVUInformation> list = new List<JsonNVUInformation>();
            foreach (var item in source.milResults)
            {
                if (item.name.Equals("MIL Status"))
                    milStatus = item.value;
                else
                    list.Add(item);
            }
            milInformation = list;
        }

        public string milStatus { get; set; }
        public List<JsonNVUInformation> milInformation { get; set; }
    }

    /// <summary>
    /// Emission monitors plus the onboard test results taken from the same response.
    /// </summary>
    [JsonObject]
    public class JsonMonitorSet : JsonEmissionMonitors
    {
        /// <summary>
        /// The chained constructors create Continuous, NonContinuous and OnboardTestResults before
        /// the loops add to them.
        /// </summary>
        public JsonMonitorSet(OnboardTestInformationResponse obdTestInfoResp) : this()
        {
            foreach (ResponseIM_Monitor item in obdTestInfoResp.im_monitors)
            {
                JsonEmissionMonitor obdMonitor = new JsonEmissionMonitor { Title = item.title, Status = item.status };

                // Titles are lowercased before matching, so "Misfire Monitor" or "Fuel System" go
                // to Continuous while a title such as "Catalyst" goes to NonContinuous. Order
                // within each list follows the response.
                if (item.title.ToLower().Contains("misfire") || item.title.ToLower().Contains("fuel system") || item.title.ToLower().Contains("comprehensive component"))
                    Continuous.Add(obdMonitor);
                else
                    NonContinuous.Add(obdMonitor);
            }

            foreach (VehicleDiagnostics.BelroVio.OnboardTestResult result in obdTestInfoResp.monitor_results)
            {
                // Converts the response's test result type into this namespace's class of the same
                // name; the full names tell the two apart.
                OnboardTestResults.Add(new VehicleDiagnostics.OnboardTestResult(result));
            }
        }

        public List<OnboardTestResult> OnboardTestResults { get; set; }
        public JsonMonitorSet()
        {
            OnboardTestResults = new List<OnboardTestResult>();
        }
    }

    /// <summary>
    /// One onboard monitor test with its value and limits kept as strings, as the response gives
    /// them.
    /// </summary>
    [JsonObject]
    public class OnboardTestResult
    {
        public OnboardTestResult() { }

        public OnboardTestResult(VehicleDiagnostics.BelroVio.OnboardTestResult obdTestResult)
        {
            TestId = obdTestResult.tid;
            ComponentId = obdTestResult.cid;
            Value = obdTestResult.value;
            Min = obdTestResult.min;
            Max = obdTestResult.max;
            Units = obdTestResult.units;
        }

        public string TestId { get; set; }
        public string ComponentId { get; set; }
        public string Value { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        public string Units { get; set; }
    }

    [JsonObject]
    public class JsonEmissionMonitors
    {
        public JsonEmissionMonitors()
        {
            Continuous = new List<JsonEmissionMonitor>();
            NonContinuous = new List<JsonEmissionMonitor>();
        }

        /// <summary>
        /// Rebuilds both monitor lists from an OBD monitor status object, keeping each monitor's
        /// name as Title along with its status.
        /// </summary>
        public JsonEmissionMonitors(VehicleDiagnostics.Diag.Obd2.ObdMonitorsStatus obdMonitorStatus) : this()
        {
            foreach (VehicleDiagnostics.Diag.Obd2.EmissionMonitor monitor in obdMonitorStatus.NonContinuousMonitors)
            {
                NonContinuous.Add(new JsonEmissionMonitor(monitor));
            }

            foreach (VehicleDiagnostics.Diag.Obd2.EmissionMonitor monitor in obdMonitorStatus.ContinuousMonitors)
            {
                Continuous.Add(new JsonEmissionMonitor(monitor));
            }
        }

        public List<JsonEmissionMonitor> Continuous { get; set; }
        public List<JsonEmissionMonitor> NonContinuous { get; set; }
    }

    [JsonObject]
    public class JsonEmissionMonitor
    {
        public JsonEmissionMonitor() { }

        public JsonEmissionMonitor(VehicleDiagnostics.Diag.Obd2.EmissionMonitor emissionMonitor)
        {
            Title = emissionMonitor.Name;
            Status = emissionMonitor.Status;
        }
        public string Title { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// A trouble code with its info parameters and freeze frames. The parameterless constructor
    /// leaves all three non-null and empty, which GetTroubleCodeRecordsFromTroubleCodeList relies
    /// on when it adds a note.
    /// </summary>
    [JsonObject]
    public class JsonTroubleCodeRecord
    {
        public JsonTroubleCode troubleCode { get; set; }
        public List<JsonFreezeFrameRecord> freezeFrames { get; set; }
        public List<JsonDtcInfoParam> infoList { get; set; }

        public JsonTroubleCodeRecord()
        {
            troubleCode = new JsonTroubleCode();
            freezeFrames = new List<JsonFreezeFrameRecord>();
            infoList = new List<JsonDtcInfoParam>();
        }
        
        public JsonTroubleCodeRecord(ResponseDtc source)
        {
            // Titles of five characters or fewer get two spaces appended so a space always follows
            // the code: "P0301" becomes "P0301  ", giving code "P0301" and an empty description.
            string title = (source.title.Length > 5) ? source.title : source.title + "  ";
            int codeIndex = title.IndexOf(' ');
            // A longer title with no space takes its first five characters as the code, and the
            // description starts at index 6: "P0301-7F" gives "P0301" and "7F".
            if (codeIndex < 0)
                codeIndex = 5;
            string dtcNumber = title.Substring(0, codeIndex);
            // "P0420 Catalyst Efficiency" splits at the first space into "P0420" and "Catalyst
            // Efficiency".
            string description = title.Substring(codeIndex + 1).Trim();
            string status = String.Empty;
            string symptom = String.Empty;
            infoList = new List<JsonDtcInfoParam>();
            foreach (var nextParam in source.information_list)
            {
                JsonDtcInfoParam newParam = new JsonDtcInfoParam();
                // Splits at the first colon, so "Status: Confirmed" gives name "Status" and value
                // "Confirmed". An entry without a colon becomes a name with an empty value.
                int valIndex = nextParam.IndexOf(':');
                if (valIndex < 0)
                {
                    newParam.name = nextParam;
                    newParam.value = "";
                }
                else
                {
                    newParam.name = nextParam.Substring(0, valIndex);
                    newParam.value = nextParam.Substring(valIndex + 1).Trim();
                }
                // Names match case-insensitively, a later status or symptom entry replaces an
                // earlier one, and these entries still stay in infoList. Only the first two
                // characters of a symptom value are kept, so "7F other" yields "7F".
                if (newParam.name.Equals("status", StringComparison.InvariantCultureIgnoreCase))
                    status = newParam.value;
                else if (newParam.name.Equals("symptom", StringComparison.InvariantCultureIgnoreCase))
                    symptom = newParam.value.Length > 2 ? newParam.value.Substring(0, 2) : newParam.value;
                infoList.Add(newParam);
            }
            // The code field becomes dtcNumber plus "-" and the symptom when a symptom was found,
            // for example "P0301-7F".
            troubleCode = new JsonTroubleCode(dtcNumber, description, status, symptom);

            freezeFrames = new List<JsonFreezeFrameRecord>();
            foreach (var ff in source.freeze_frame_list)
            {
                // Each freeze frame keeps its title and splits its sensor strings at the first
                // colon like the info list; number stays 0 here.
                JsonFreezeFrameRecord newFF = new JsonFreezeFrameRecord { title = ff.title, parameterList = new List<JsonFreezeFrameParam>() };
                foreach (var nextParam in ff.sensor_list)
                {
                    JsonFreezeFrameParam newParam = new JsonFreezeFrameParam();
                    int valIndex = nextParam.IndexOf(':');
                    if (valIndex < 0)
                    {
                        newParam.name = nextParam;
                        newParam.value = "";
                    }
                    else
                    {
                        newParam.name = nextParam.Substring(0, valIndex);
                        newParam.value = nextParam.Substring(valIndex + 1).Trim();
                    }
                    newFF.parameterList.Add(newParam);
                }
                freezeFrames.Add(newFF);
            }

        }

        /// <summary>
        /// Wraps each code in a record with empty freeze frames, in input order. A status
        /// containing "permanent" in any case adds an explanatory Note entry to that record's info
        /// list.
        /// </summary>
        public static List<JsonTroubleCodeRecord> GetTroubleCodeRecordsFromTroubleCodeList(List<JsonTroubleCode> troubleCodes)
        {
            List<JsonTroubleCodeRecord> records = new List<JsonTroubleCodeRecord>();
            foreach (var item in troubleCodes)
            {
                JsonTroubleCodeRecord record = new JsonTroubleCodeRecord { troubleCode = item };
                if (item.status.ToLower().Contains("permanent"))
                    record.infoList.Add(new JsonDtcInfoParam { name = "Note", value = "Permanent DTCs shall be stored in non-volatile memory (NVRAM) and may not be erased by any diagnostic services (generic or enhanced) or by disconnecting power to the ECU" });

                records.Add(record);
            }

            return records;
        }
    }

    /// <summary>
    /// One freeze frame's title, number and name and value parameters; the parameter list starts
    /// empty.
    /// </summary>
    [JsonObject]
    public class JsonFreezeFrameRecord
    {
        public List<JsonFreezeFrameParam> parameterList { get; set; }
        public string title { get; set; }
        public int number { get; set; }

        public JsonFreezeFrameRecord()
        {
            parameterList = new List<JsonFreezeFrameParam>();
        }
    }

    /// <summary>
    /// Result flag, status text and a list of per-system trouble code sets.
    /// </summary>
    public class JsonRetrieveSystemsWithDtcsResult
    {
        public bool Result { get; set; }
        public string Status { get; set; }
        public List<JsonSystemTroubleCodes> Systems { get; set; }

        public JsonRetrieveSystemsWithDtcsResult() { }
    }

    /// <summary>
    /// One parameter reading with its number kept as a string.
    /// </summary>
    [JsonObject]
    public class JsonParameterData
    {
        public ushort ParamId { get; set; }
        public string Number { get; set; }
        public string Text { get; set; }

        public JsonParameterData() { }
    }

    [JsonObject]
    public class JsonTroubleCode
    {
        public string code { get; set; }
        public string description { get; set; }
        public string status { get; set; }
        public string symptomByte { get; set; }
        public string dtcNumber { get; set; }

        /// <summary>
        /// True when dtcNumber starts with an uppercase P, B, C or U. dtcNumber must be non-empty
        /// because the getter takes its first character.
        /// </summary>
        [JsonIgnore]
        public bool IsJ2012Format
        {
            get
            {
                return (dtcNumber.Substring(0, 1).Equals("P")
                    || dtcNumber.Substring(0, 1).Equals("B")
                    || dtcNumber.Substring(0, 1).Equals("C")
                    || dtcNumber.Substring(0, 1).Equals("U"));
            }
        }

        public JsonTroubleCode() { }

        /// <summary>
        /// When a symptom byte is given and dtcNumber has at most five characters, code joins them
        /// with a hyphen: "P0301" and "7F" give "P0301-7F". Otherwise code equals dtcNumber.
        /// </summary>
        public JsonTroubleCode(
            string _dtcNumber,
            string _description = "Description Unavailable",
            string _status = "Unknown",
            string _symptomByte = "") : this()
        {
            dtcNumber = _dtcNumber;
            description = _description;
            status = _status;
            symptomByte = _symptomByte;
            code = (_dtcNumber.Length <= 5 && symptomByte != string.Empty) ? dtcNumber + "-" + symptomByte : dtcNumber;
        }
    }

    /// <summary>
    /// A trouble code serialized with the keys "Code" and "Text" instead of the property names.
    /// </summary>
    [JsonObject]
    public class JsonJ2012Dtc
    {
        [JsonProperty("Code")]
        public string code { get; set; }
        [JsonProperty("Text")]
        public string description { get; set; }

        public JsonJ2012Dtc() { }
    }

    /// <summary>
    /// Wraps a list of such codes under the key DTCList.
    /// </summary>
    [JsonObject]
    public class JsonJ2012Dtcs
    {
        public List<JsonJ2012Dtc> DTCList { get; set; }

        public JsonJ2012Dtcs() { }
    }
}
