/*
 * Defines the JSON message shapes exchanged with the device, written for Newtonsoft.Json, which
 * maps JSON keys to public fields and properties. The command classes derive from AE_Command, and
 * each passes its base a snake_case name string and an integer. Most commands that take an index
 * turn it into a decimal string in the constructor, so the payload holds text, and [JsonIgnore]
 * keeps the typed copies out of the payload. The response classes derive from AE_CommandResponse
 * or AE_Response, and several rebind the key "result" from the base string to a list, dictionary
 * or object. A few computed properties turn raw string fields into booleans, integers or a merged
 * list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VehicleDiagnostics.BelroVio
{
    #region AE Commands

    #region TextResults Commands
    [JsonObject]
    public class RetrieveO2TestResultsCommand : AE_Command
    {
        /// <summary>
        /// The command adds no fields of its own, so only what the base class serializes goes into
        /// its payload.
        /// </summary>
        public RetrieveO2TestResultsCommand() : base("retrieve_o2_test_results", 50000) { }
    }

    [JsonObject]
    public class RetrieveFuelSystemStatusCommand : AE_Command
    {
        public RetrieveFuelSystemStatusCommand() : base("retrieve_fuel_system_status", 50000) { }
    }


    [JsonObject]
    public class RetrieveModuleInformationCommand : AE_Command
    {
        public RetrieveModuleInformationCommand() : base("retrieve_module_information", 50000) { }
    }

    [JsonObject]
    public class RetrieveInPerformanceTrackingCountsCommand : AE_Command
    {
        public RetrieveInPerformanceTrackingCountsCommand() : base("retrieve_in_performance_tracking", 50000) { }
    }

    [JsonObject]
    public class RetrieveMilInfoCommand : AE_Command
    {
        public RetrieveMilInfoCommand() : base("retrieve_mil_info", 30000) { }
    }

    [JsonObject]
    public class RetrieveBatteryVoltageCommand : AE_Command
    {
        /// <summary>
        /// Uses the same name string as RetrieveVehicleBatteryVoltage further down, so the two
        /// classes differ only in the integer given to the base (7000 here, 5000 there).
        /// </summary>
        public RetrieveBatteryVoltageCommand() : base("retrieve_vehicle_battery_voltage", 7000) { }
    }
    #endregion

    [JsonObject]
    public class ActivateSensorCommand : AE_Command
    {
        /// <summary>
        /// Holds the caller's list for local use; [JsonIgnore] keeps it out of the payload, so only
        /// sensors_string is sent.
        /// </summary>
        [JsonIgnore]
        public List<ushort> sensors;

        /// <summary>
        /// Serialized under the key "sensors" as text, e.g. the list [3, 17] is sent as ["3",
        /// "17"]. It is a snapshot built in the constructor, so later edits to sensors never reach
        /// it.
        /// </summary>
        [JsonProperty("sensors")]
        public List<string> sensors_string;

        public ActivateSensorCommand(List<ushort> _list) : base("activate_sensor", 5000)
        {
            // Stores the reference rather than a copy, so this field and the caller's list are the
            // same object.
            sensors = _list;
            sensors_string = new List<string>();
            // A null list gets through the assignment above but throws NullReferenceException
            // here. Duplicates and order are kept as given, and an empty list sends an empty
            // array.
            foreach (var item in _list)
            {
                sensors_string.Add(item.ToString());
            }
        }
    }

    [JsonObject]
    public class DeactivateSensorCommand : AE_Command
    {
        [JsonIgnore]
        public List<ushort> sensors;
        [JsonProperty("sensors")]
        public List<string> sensors_string;

        /// <summary>
        /// Builds the same sensors and sensors_string pair as ActivateSensorCommand; only the name
        /// and the integer (20000) differ.
        /// </summary>
        public DeactivateSensorCommand(List<ushort> _list) : base("deactivate_sensor", 20000)
        {
            sensors = _list;
            sensors_string = new List<string>();
            foreach (var item in _list)
            {
                sensors_string.Add(item.ToString());
            }
        }
    }

    [JsonObject]
    public class StopAllSensorsCommand : AE_Command
    {
        public StopAllSensorsCommand() : base("stop_all_sensors", 5000) { }
    }

    [JsonObject]
    public class PauseSensorsCommand : AE_Command
    {
        public PauseSensorsCommand() : base("pause_sensors", 5000) { }// {"command":"pause_sensors"}

    }

    [JsonObject]
    public class ResumeSensorsCommand : AE_Command
    {
        public ResumeSensorsCommand() : base("unpause_sensors", 5000) { }//{"command":"unpause_sensors"}
    }

    [JsonObject]
    public class ActivateActuationCommand : AE_Command
    {
        public string actuation_index;
        public string value;

        /// <summary>
        /// The index is stored as its decimal string, e.g. 4 becomes "4", while value is passed
        /// through unchanged, null included.
        /// </summary>
        public ActivateActuationCommand(ushort _index, string _value) : base("activate_actuation", 30000)
        {
            actuation_index = _index.ToString();
            value = _value;
        }
    }

    [JsonObject]
    public class UpdateActuationCommand : AE_Command
    {
        public string actuation_index;
        public string value;

        /// <summary>
        /// Same payload shape as ActivateActuationCommand; only the name differs.
        /// </summary>
        public UpdateActuationCommand(ushort _index, string _value) : base("update_actuation", 30000)
        {
            actuation_index = _index.ToString();
            value = _value;
        }
    }

    [JsonObject]
    public class DeactivateActuationCommand : AE_Command
    {
        public string actuation_index;

        public DeactivateActuationCommand(ushort _index) : base("deactivate_actuation", 30000)
        {
            actuation_index = _index.ToString();
        }
    }

    [JsonObject]
    public class DisableActuationCommand : AE_Command
    {
        /// <summary>
        /// Unlike the other actuation commands, the index stays a ushort, so it serializes as a
        /// JSON number, e.g. 2, not the string "2".
        /// </summary>
        [JsonProperty("actuation_index")]
        public ushort actuation_index;

        public DisableActuationCommand(ushort _index) : base("disable_actuation", 5000)
        {
            actuation_index = _index;
        }
    }

    [JsonObject]
    public class StopAllActuationsCommand : AE_Command
    {
        public StopAllActuationsCommand() : base("stop_all_actuations", 10000) { }
    }


    [JsonObject]
    public class ActivateSystemTestCommand : AE_Command
    {
        public string system_test_index; // { "command": "activate_system_test", "system_test_index": 0 }

        public ActivateSystemTestCommand(ushort _index) : base("activate_system_test", 60000)
        {
            // The index is converted to decimal text, so an index of 7 is sent as "7".
            system_test_index = _index.ToString();
        }
    }
    /// <summary>
    /// Takes the index already as text and sends it unchanged. SystemTestComboboxSelection below
    /// sends the same name but carries an int.
    /// </summary>
    [JsonObject]
    public class SystemTestSelectionCommand : AE_Command
    {
        public string index = string.Empty; // { "command": "system_test_combobox_selection" "index":"7"}

        public SystemTestSelectionCommand(string _index) : base("system_test_combobox_selection", 5000)
        {
            index = _index;
        }
    }

    [JsonObject]
    public class SystemTestUserInputCommand : AE_Command
    {
        public string text = string.Empty;  // {"command":"system_test_user_input","text":"osidjfois","button":"next"}
        public string button = string.Empty;

        public SystemTestUserInputCommand(string _text, string _button) : base("system_test_user_input", 5000)
        {
            text = _text;
            button = _button;
        }
    }

    [JsonObject]
    public class DeactivateSystemTestCommand : AE_Command
    {
        public DeactivateSystemTestCommand() : base("deactivate_system_test", 5000) { } //{ "command": "deactivate_system_test"}
    }

    /// <summary>
    /// Sends the same name as SystemTestSelectionCommand, but the index is an int and serializes as
    /// a JSON number. If Index is never set after construction, 0 is sent.
    /// </summary>
    [JsonObject]
    public class SystemTestComboboxSelection : AE_Command
    {
        /// <summary>
        /// This public accessor is hidden from JSON so the value appears only once, through the
        /// private field.
        /// </summary>
        [JsonIgnore]
        public int Index
        {
            get { return index; }
            set
            {
                index = value;
            }
        }
        /// <summary>
        /// [JsonProperty] makes Newtonsoft.Json include this private field under the key "index".
        /// </summary>
        [JsonProperty]
        private int index;
        public SystemTestComboboxSelection() : base("system_test_combobox_selection", 5000) { }
    }

    #region Authentication Commands
    [JsonObject]
    public class InitCommand : AE_Command
    {
        public InitCommand() : base("init", 10000) { }
    }

    [JsonObject]
    public class AuthCommand : AE_Command
    {
        public string data;

        /// <summary>
        /// The string is stored and sent exactly as given; nothing here encodes or checks it.
        /// </summary>
        public AuthCommand(string _data) : base("auth", 10000)
        {
            data = _data;
        }
    }

    [JsonObject]
    public class DeauthCommand : AE_Command
    {
        public string data;

        public DeauthCommand(string _data) : base("deauth", 5000)
        {
            data = _data;
        }
    }
    #endregion Authentication Commands

    #region Vehicle Communication Commands
    [JsonObject]
    public class RetrieveVehicleBatteryVoltage : AE_Command
    {
        public RetrieveVehicleBatteryVoltage() : base("retrieve_vehicle_battery_voltage", 5000) { }
    }

    [JsonObject]
    public class RetrieveActivatedFeatures : AE_Command
    {
        public RetrieveActivatedFeatures() : base("retrieve_active_features", 5000) { }
    }

    [JsonObject]
    public class SetActivationCode : AE_Command
    {
        public string activation_code;

        /// <summary>
        /// The code is stored unmodified and serialized under activation_code.
        /// </summary>
        public SetActivationCode(string code) : base("set_activation_code", 5000)
        {
            activation_code = code;
        }
    }
    #endregion Vehicle Communication Commands

    #region Miscellaneous Commands
    [JsonObject]
    public class AE_PingCommand : AE_Command
    {
        public AE_PingCommand() : base("ping", 5000) { }
    }

    /// <summary>
    /// This command is reserved for UI hooks only.
    /// This command will stop sending DTC commands to the
    /// ECUs and return to the DTC Results page.
    /// </summary>
    [JsonObject]
    public class InterrupCurrentProcess : AE_Command
    {
        public InterrupCurrentProcess() : base("interrupt_current_process", 5000) { }
    }

    [JsonObject]
    public class AE_SetSystemSettingsCmd : AE_Command
    {
        /// <summary>
        /// Sent as an array of objects with the keys field, value and status.
        /// </summary>
        public List<SystemSettings> settings;
        /// <summary>
        /// This parameterless form starts with an empty list for the caller to fill and passes
        /// 8000. The list form passes 12000 and keeps the caller's list by reference, null
        /// included.
        /// </summary>
        public AE_SetSystemSettingsCmd() : base("set_system_settings", 8000) { settings = new List<SystemSettings>(); }

        public AE_SetSystemSettingsCmd(List<SystemSettings> _settings) : base("set_system_settings", 12000) { settings = _settings; }
    }

    /// <summary>
    /// A plain field, value and status triple used as an element of
    /// AE_SetSystemSettingsCmd.settings. It is not a command and has no base class.
    /// </summary>
    [JsonObject]
    public class SystemSettings
    {
        public string field;
        public string value;
        public string status;

    }



    [JsonObject]
    public class RetrieveSerialNumber : AE_Command
    {
        //{ "command": "retrieve_serial_number" }
        public RetrieveSerialNumber() : base("retrieve_serial_number", 8000) { }
    }
    [JsonObject]
    public class RetrieveOfflineCount : AE_Command
    {
        //{ "command": "retrieve_offline_count" }
        public RetrieveOfflineCount() : base("retrieve_offline_count", 7000) { }
    }

    #endregion Miscellaneous Commands

    #endregion AE Commands

    #region AE Responses
    #region Initial Responses
    /// <summary>
    /// Holds only the command key. Classes that derive directly from it, such as
    /// SensorUpdateResponse and NotifyUpdate, have no result field.
    /// </summary>
    [JsonObject]
    public class AE_CommandResponse
    {
        public string command { get; set; }
    }

    /// <summary>
    /// Adds result as a string. The subclasses further down that put [JsonProperty("result")] on a
    /// list, dictionary or object declare a different type for that same key.
    /// </summary>
    [JsonObject]
    public class AE_Response : AE_CommandResponse
    {
        public string result { get; set; }
    }


    [JsonObject]
    public class AE_EmbeddedSystemCmdResponse : AE_Response
    {
        /* 
		{"command":"embedded_system_command","result":"success","system_command":"alert"}
		{"command":"embedded_system_command","result":"success","system_command":"logout"}
		{"command":"embedded_system_command","result":"success","system_command":"sleep"}
		{"command":"embedded_system_command","result":"success","system_command":"ota"}
		{"command":"embedded_system_command","result":"success","system_command":"release"}
		 */

        public string system_command { get; set; }
    }

    [JsonObject]
    public class AE_UnknownCommand : AE_Response
    {
        /*
		 * Unknown command response.
		 *	<root><command name="unknown"><result>failure/</result><message>Unrecognized Command</message></command></root>
		 * This is the CAN h/w failure response.
		 *	{"command":"unknown","result":"failure","message":"Unrecognized Command","trouble_code":"CAN network fail.","title":"Internal Hardware issue"}
		 */
        public string message { get; set; }

    }

    [JsonObject]
    public class VehicleSettingsResponse : AE_Response
    {
        public string year;
        public string make;
        public string model;
        public string engine;
        public string product_line;
        public string transmission;
        public string transfer_case;
        public string system;
        public string vin;
        public string engine_type_used;
        public string transmission_used;
        public string product_line_used;
        public string transfer_case_used;
        public string transfer_case_title;
        public string engine_type_title;
        public string transmission_title;
        public string product_line_title;
        public List<string> engine_type_list;
        public List<string> transmission_list;
        public List<string> product_line_list;
        public List<string> transfer_case_list;


        public List<string> model_list;
        public ResponseSystemList system_list;

        /// <summary>
        /// True only for the exact, case-sensitive text "true". "True", "1", "" or a missing (null)
        /// field all give false, and none of them throws, because the static string.Equals accepts
        /// null.
        /// </summary>
        public bool UseEngine { get { return string.Equals(engine_type_used, "true"); } }
        public bool UseTransmission { get { return string.Equals(transmission_used, "true"); } }
        public bool UseProductLine { get { return string.Equals(product_line_used, "true"); } }
        public bool UseTransferCase { get { return string.Equals(transfer_case_used, "true"); } }
    }


    [JsonObject]
    public class RetrieveVinResponse : VehicleSettingsResponse
    {
        public string protocol_version;
        public string diagnostic_interface_version;
        public string serial_number;
        public string scantool_version;
        public string units;

        public string interface_type;
        public string initialization_type;

        public RetrieveVinResponse() : base() { }
        /// <summary>
        /// Copies every VehicleSettingsResponse field by assignment, so the lists and system_list
        /// are shared with the source, not duplicated. command and result from AE_Response stay
        /// null, and so do this class's own fields from protocol_version through
        /// initialization_type. A null argument throws NullReferenceException.
        /// </summary>
        public RetrieveVinResponse(VehicleSettingsResponse vehicleSettingsResp) : base()
        {
            this.year = vehicleSettingsResp.year;
            this.make = vehicleSettingsResp.make;
            this.model = vehicleSettingsResp.model;
            this.engine = vehicleSettingsResp.engine;
            this.product_line = vehicleSettingsResp.product_line;
            this.transmission = vehicleSettingsResp.transmission;
            this.transfer_case = vehicleSettingsResp.transfer_case;
            this.system = vehicleSettingsResp.system;
            this.vin = vehicleSettingsResp.vin;
            this.engine_type_used = vehicleSettingsResp.engine_type_used;
            this.transmission_used = vehicleSettingsResp.transmission_used;
            this.product_line_used = vehicleSettingsResp.product_line_used;
            this.transfer_case_used = vehicleSettingsResp.transfer_case_used;
            this.transfer_case_title = vehicleSettingsResp.transfer_case_title;
            this.engine_type_title = vehicleSettingsResp.engine_type_title;
            this.transmission_title = vehicleSettingsResp.transmission_title;
            this.product_line_title = vehicleSettingsResp.product_line_title;
            this.engine_type_list = vehicleSettingsResp.engine_type_list;
            this.transmission_list = vehicleSettingsResp.transmission_list;
            this.product_line_list = vehicleSettingsResp.product_line_list;
            this.transfer_case_list = vehicleSettingsResp.transfer_case_list;
            this.model_list = vehicleSettingsResp.model_list;
            this.system_list = vehicleSettingsResp.system_list;
        }
    }

    /// <summary>
    /// Adds the option lists to the VIN response. Each list is filled only when its key is present
    /// in the JSON; otherwise it stays null, since nothing initializes it.
    /// </summary>
    [JsonObject]
    public class DefaultSettingsResponse : RetrieveVinResponse
    {
        public List<string> units_list;
        public List<string> interface_type_list;
        public List<string> initialization_type_list;
        public List<string> year_list;
        public List<string> make_list;
    }

    [JsonObject]
    public class ConnectVehicleResponse : AE_Response
    {
        public string message;
        public int max_active_sensor_limit;

        public List<ResponseSensor> sensors;
        public List<ResponseActuation> actuations;
        public List<ResponseSystemTest> system_tests;

        public string supported_enhanced_freezeframes;
        public string supported_requesting_cleared_codes;
        public string supported_requesting_history_codes;
        public string supported_requesting_nrscc;

        /// <summary>
        /// Sets defaults so that any of these keys missing from the JSON reads as an empty message,
        /// a limit of 0, "false" for each supported_* flag, and empty lists instead of null.
        /// </summary>
        public ConnectVehicleResponse() : base()
        {
            message = string.Empty;
            max_active_sensor_limit = 0;
            supported_enhanced_freezeframes = "false";
            supported_requesting_cleared_codes = "false";
            supported_requesting_history_codes = "false";
            supported_requesting_nrscc = "false";
            sensors = new List<ResponseSensor>();
            actuations = new List<ResponseActuation>();
            system_tests = new List<ResponseSystemTest>();
        }
    }



    [JsonObject]
    public class RetrieveDtcResponse : AE_Response
    {
        public List<DtcSystemResponse> systems;
    }

    [JsonObject]
    public class OnboardTestInformationResponse : AE_Response
    {
        public List<ResponseIM_Monitor> im_monitors;
        public List<OnboardTestResult> monitor_results;
    }


    [JsonObject]
    public class RetrieveMilInfoResponse : AE_Response
    {
        /// <summary>
        /// Binds the JSON key result to a list instead of the base string, so here result must be
        /// an array.
        /// </summary>
        [JsonProperty("result")]
        public List<JsonNVUInformation> milResults;
    }

    [JsonObject]
    public class AE_NameValueResultResponse : AE_Response
    {
        /// <summary>
        /// Here result is expected to be an array, read as JsonNVInformation items.
        /// </summary>
        [JsonProperty("result")]
        public List<JsonNVInformation> values;
    }

    [JsonObject]
    public class AE_StringDictionaryResultResponse : AE_Response
    {
        /// <summary>
        /// Here result is expected to be a JSON object; each of its property names becomes a key
        /// and each value is read as a string.
        /// </summary>
        [JsonProperty("result")]
        public Dictionary<string, string> values;
    }

    [JsonObject]
    public class O2TestResultsResponse : AE_Response
    {
        /// <summary>
        /// Each of the eight lists binds to the JSON key with the same name. Any key the message
        /// leaves out leaves its list null.
        /// </summary>
        public List<JsonNVInformation> B1S1;
        public List<JsonNVInformation> B1S2;
        public List<JsonNVInformation> B1S3;
        public List<JsonNVInformation> B1S4;
        public List<JsonNVInformation> B2S1;
        public List<JsonNVInformation> B2S2;
        public List<JsonNVInformation> B2S3;
        public List<JsonNVInformation> B2S4;
    }

    #endregion

    #region RetrieveModuleInformation Responses

    [JsonObject]
    public class ModuleInformationResponse : AE_Response
    {
        /// <summary>
        /// Here result is read as a single ModuleInformation object.
        /// </summary>
        [JsonProperty("result")]
        public ModuleInformation moduleInformation;
    }

    [JsonObject]
    public class ModuleInformation
    {
        public string Make { get; set; }
        public string Model { get; set; }
        public string Year { get; set; }
        public string VIN { get; set; }
        /// <summary>
        /// JsonProperty maps JSON keys that contain spaces or punctuation, which cannot be C#
        /// names, onto these properties.
        /// </summary>
        [JsonProperty("OBD-II Type")]
        public string OBDII_Type { get; set; }
        [JsonProperty("Interface Type")]
        public string Interface_Type { get; set; }
        /// <summary>
        /// Only this exact key is bound. Entries under any other key are not captured, because
        /// Newtonsoft.Json ignores unmatched keys by default.
        /// </summary>
        [JsonProperty("ECM #7E8: Engine")]
        public List<Dictionary<string, List<string>>> Engine7E8Info { get; set; }
        public List<JsonNVInformation> ModuleInfoList { get; set; }
        public string ModuleName { get; set; }
    }
    #endregion

    #region PerformanceTracking

    /// <summary>
    /// Adds nothing to AE_Response, so only command and result are read from the message.
    /// </summary>
    [JsonObject]
    public class RetrieveTrackingCountsResponse : AE_Response
    {
    }

    #endregion

    #region RetrieveBatteryVoltage
    //{"command":"retrieve_vehicle_battery_voltage","result":"success","value":"12.9"}
    [JsonObject]
    public class RetrieveBatteryVoltageResponse : AE_Response
    {
        public string value;
    }
    #endregion

    #region Sensor Commands
    [JsonObject]
    public class SensorUpdateResponse : AE_CommandResponse
    {
        /// <summary>
        /// Derives from AE_CommandResponse, so no result field is read. Each entry carries an index
        /// plus text and number values, all as strings.
        /// </summary>
        public List<AE_ResponseSensorResult> sensors;
    }

    [JsonObject]
    public class UpdateSensorInformationResponse : AE_CommandResponse
    {
        public List<ResponseSensor> sensors;
    }

    [JsonObject]
    public class AutodetectProgressUpdate
    {
        //{ "command":"autodetect_update","status_update":"1","cur_index":"1","max_index":"5"}
        public string command;
        public string status_update;
        public string cur_index;
        public string max_index;

        /// <summary>
        /// Returns "cur of max" only when status_update is exactly "1", e.g. cur_index "1" and
        /// max_index "5" give "1 of 5". Any other status gives an empty string, and a null
        /// status_update throws NullReferenceException.
        /// </summary>
        public override string ToString()
        {
            if (status_update.Equals("1"))
                return cur_index + " of " + max_index;
            return "";
        }
    }

    [JsonObject]
    public class DtcProgressUpdateResponse : AE_Response //{"command":"dtc_progress_update","system":"Engine","cur_index":"2","max_index":"15"}
    {
        public string system;
        public string cur_index;
        public string max_index;

        [JsonIgnore]
        public int Current
        {
            // int.TryParse turns "2" into 2. Null, empty, "abc" or a number beyond the int range
            // all give 0, so a real 0 cannot be told apart from a bad field.
            get
            {
                int out_result = 0;
                if (int.TryParse(cur_index, out out_result))
                {
                    return out_result;
                }
                else
                {
                    return 0;
                }
            }
        }

        [JsonIgnore]
        public int MaxIndex
        {
            get
            {
                // Parses max_index the same way, e.g. "15" gives 15 and a missing value gives 0.
                int out_result = 0;
                if (int.TryParse(max_index, out out_result))
                {
                    return out_result;
                }
                else
                {
                    return 0;
                }
            }
        }

        public string System { get { return system; } }
    }

    [JsonObject]
    public class DeviceInformationResponse : AE_Response
    {
        public string key;
        public string serial_number;
        public string protocol_version;
    }

    [JsonObject]
    public class OfflineCountResp : AE_Response
    {
        //{"command":"retrieve_offline_count","result":"0","count":"2156"}
        public string count;
    }

    [JsonObject]
    public class ResponseSensor
    {
        public string name { get; set; }
        public string unit_english { get; set; }
        public string unit_metric { get; set; }
        public string min { get; set; }
        public string max { get; set; }
        public string group { get; set; }
        public string index { get; set; }

        /// <summary>
        /// Returns false when unit_english is exactly "Bit", "State", "Mask", "Hex" or empty, and
        /// true otherwise. "RPM" gives true, and so does "bit", since Equals is case-sensitive. A
        /// null unit_english throws NullReferenceException on the first Equals call.
        /// </summary>
        public bool IsGraphable()
        {
            bool is_graphable = true;
            if (unit_english.Equals("Bit") || unit_english.Equals("State") || unit_english.Equals("Mask") || unit_english.Equals("Hex") || unit_english.Equals(string.Empty))
                is_graphable = false;
            return is_graphable;
        }
    }

    [JsonObject]
    public class AE_ResponseSensorResult
    {
        public string index;
        public string text;
        public string number;
    }
    #endregion

    #region Actuation Commands
    [JsonObject]
    public class ResponseActuation
    {
        public string name;
        public string unit;
        public string instructions;
        public List<string> values;
    }

    [JsonObject]
    public class ResponseDisableActuation
    {
        //{"command":"disable_actuation","actuation_index":"0"}
        public string command;
        public string actuation_index;
    }
    #endregion

    #region System Test
    [JsonObject]
    public class SystemTestComboBox
    {
        public string caption;
        public List<string> systemTestOptions;

        /// <summary>
        /// Starts the option list empty so options can be added without a null check.
        /// </summary>
        public SystemTestComboBox()
        {
            systemTestOptions = new List<string>();
        }

    }

    [JsonObject]
    public class SystemTestComboboxSetupCommand : AE_Response
    {
        public string caption;
        // { "command":"system_test_combobox_setup","caption":"Select a Year"}
    }

    [JsonObject]
    public class SystemTestComboboxAddString : AE_Response
    {
        public string new_string;
        //{ "command":"system_test_combobox_add_string","result":"success","new_string":"2012"}

    }

    [JsonObject]
    public class ResponseSystemTest
    {
        public string name;
        public string instructions;
        /// <summary>
        /// These flags are read as JSON booleans, unlike the "true"/"false" string flags used
        /// elsewhere in this file.
        /// </summary>
        public bool supports_next_button;
        public bool supports_back_button;
        public bool supports_done_button;
        public bool supports_graphing;
        public bool supports_text_input;


    }

    [JsonObject]
    public class ResponseActivateSystemTest : AE_Response //{ "command":"activate_system_test","result":"success","final_msg":"System test: Calibrate Throttle completed successfully. \nPress the Done Button to exit this test."}
    {
        public string final_msg;
    }
    [JsonObject]
    public class ResponseDeactivateSystemTest : AE_Response
    {
        //{"command":"deactivate_system_test","result":"success"}
    }

    [JsonObject]
    public class ResponseUpdateSystemTestDisplay
    {
        //{ "command":"system_test_update_test_display","message":"Vehicle battery: 11.584345 V", "index":"0"}
        public string command;
        public string message;
        public string index;
    }
    [JsonObject]
    public class ResponseSystemTestGraphingSetup
    {
        //{ "command":"system_test_graphing_setup","xaxis_label":"Time","yaxis_label":"Speed","datapoint_labels":["Vehicle Speed"]}
        public string command;
        public string xaxis_label;
        public string yaxis_label;
        public List<string> datapoint_labels;
    }
    #endregion

    #region Diagnostic Trouble Codes
    [JsonObject]
    public class DtcSystemResponse
    {
        public string system_name;
        public string system_status;
        public string error;
        public List<ResponseDtc> dtc_list;
    }

    [JsonObject]
    public class ResponseDtc
    {
        public string title;
        public List<string> information_list;
        public List<ResponseFreezeFrame> freeze_frame_list;
    }

    [JsonObject]
    public class ResponseFreezeFrame
    {
        public string title;
        public List<string> sensor_list;
    }

    [JsonObject]
    public class ResponseIM_Monitor
    {
        public string title;
        public string status;
    }

    [JsonObject]
    public class OnboardTestResult
    {
        public string tid;
        public string cid;
        public string value;
        public string min;
        public string max;
        public string units;
    }
    #endregion

    [JsonObject]
    public class ResponseInformation
    {
        public string title;
        public string value;
    }
    #endregion //AE Responses

    #region Embedded Responses
    #region Response Objects


    [JsonObject]
    public class ResponseSystemList
    {
        public List<string> engine_group;
        public List<string> transmission_group;
        public List<string> brakes_group;
        public List<string> safety_group;
        public List<string> tpms_group;
        public List<string> other_group;

        /// <summary>
        /// Computed views are marked [JsonIgnore], so they are neither written to nor read from
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public List<string> all_groups
        {
            // Builds a new list on each read, in a fixed order: engine, transmission, brakes,
            // safety, tpms, other. Duplicates across groups are kept, e.g. ["A"] and ["A","B"]
            // give ["A","A","B"]. Any null group makes AddRange throw ArgumentNullException.
            get
            {
                List<string> all = new List<string>();
                all.AddRange(engine_group);
                all.AddRange(transmission_group);
                all.AddRange(brakes_group);
                all.AddRange(safety_group);
                all.AddRange(tpms_group);
                all.AddRange(other_group);
                return all;
            }
        }

        [JsonIgnore]
        public List<string> generic_obd2
        {
            // Returns a new one-item list on each read; it does not depend on the received groups.
            get {
                return new List<string> { "Generic Powertrain" };
            }
        }

    }


    /// <summary>
    /// Holds the progress indexes as ushort, while DtcProgressUpdateResponse above keeps the same
    /// kind of indexes as strings.
    /// </summary>
    [JsonObject]
    public class AE_Update : AE_Response
    {
        public ushort cur_index;
        public ushort max_index;
    }


    [JsonObject]
    public class DtcUpdateResponse : AE_Update //{"command":"dtc_progress_update","result":"success","system":"Engine","cur_index":"2","max_index":"15"}
    {
        public string system;
    }

    [JsonObject]
    public class AutoDetectUpdateResponse : AE_Update
    {
        //status update is list of messages from embedded, so keep it string.
        public string status_update;

        public string display_window;


    }



    [JsonObject]
    public class MessageResponse
    {
        /// <summary>
        /// The JSON key command is read into message_type. This class does not derive from
        /// AE_CommandResponse, so it has no separate command member.
        /// </summary>
        [JsonProperty("command")]
        public string message_type;
        public string title;
        public string message;
    }

    [JsonObject]
    public class AE_PleaseWaitResponse : AE_Response
    {
        public string display;
        public string msg;
    }

    [JsonObject]
    public class MessageBeep : AE_Response
    {
        public int sound_type;
    }

    [JsonObject]
    public class NotifyUpdate : AE_CommandResponse
    {
        public string display_window;
    }

    [JsonObject]
    public class IssAuthenticateCallback : AE_CommandResponse
    {
        public string data;
    }


    [JsonObject]
    public class RetrieveVehicleBatteryResponse : AE_Response
    {
        public string value;
    }

    [JsonObject]
    public class RetrieveActivatedFeaturesResponse : AE_Response
    {
        /// <summary>
        /// Each flag is kept as the raw string received; unlike VehicleSettingsResponse, no
        /// property here turns them into booleans.
        /// </summary>
        public string gm_enhanced;
        public string ford_enhanced;
        public string chrysler_enhanced;
        public string toyota_enhanced;
        public string nissan_enhanced;
        public string honda_enhanced;
        public string mazda_enhanced;
        public string hyundai_enhanced;
        public string jaguar_enhanced;
        public string landrover_enhanced;
        public string volvo_enhanced;
        public string vag_enhanced;
        public string bmw_enhanced;
        public string mercedes_enhanced;
        public string porsche_enhanced;
        public string subaru_enhanced;
        public string mitsubishi_enhanced;
        public string fiat_enhanced;
        public string renault_enhanced;
        public string gm_europe_enhanced;
        public string isuzu_enhanced;
    }

    [JsonObject]
    public class SerialNumberResponse : AE_Response
    {
        public string serial_number;
    }

    /// <summary>
    /// Has no [JsonObject] attribute, but Newtonsoft.Json still maps its public fields by default.
    /// filedata is read as an array of strings.
    /// </summary>
    public class RetrieveLogFileResponse : AE_Response
    {

        public string filename;
        public List<string> filedata;

    }



    #endregion //Response Objects
    #endregion //Embedded Responses
}
