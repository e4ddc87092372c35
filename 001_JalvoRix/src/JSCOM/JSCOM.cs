/*
 * Holds the fixed strings that the C# and JavaScript sides use to name things to each other: the
 * bridge function name, event names sent web-to-native and native-to-web, navigation commands,
 * product names, unit-system names and settings keys. Every member of the four static classes is a
 * public const string, so there is no state and no call order to respect. Const values are copied
 * into the calling code when it is compiled, so code that uses a changed value must be rebuilt.
 * The value prefixes group the events: conn_ for the device link, vcomm_ for vehicle
 * communication, mod_ for app modules such as recordings, reports and stored settings.
 */
using System;
using System.Linq;

namespace JalvoRix.JSCOM
{
    /// <summary>
    /// The three blocks below are marked only by their doc comments. A new name should go into the
    /// block that matches the direction its event travels.
    /// </summary>
    public static class NativeEvents
    {
        /**
         * Used in js in order to invoke native functionality.
         */
        public const String NOTIFY_CS = "notifyCS";

        /**
         * Used for events sent from the web to native.
         */
        public const String CONN_DEVICE_GET = "conn_get_devices";
        /// <summary>
        /// Each constant is matched by its value, not by its name. Most values are the name in
        /// lowercase, but several differ, so copy the value when wiring the other side.
        /// </summary>
        public const String CONN_DEVICE_DISCOVER = "conn_discover_devices";
        public const String CONN_DEVICE_RENAME = "conn_rename_device";
        public const String CONN_DEVICE_CONNECT = "conn_connect_device";
        public const String CONN_DEVICE_INIT = "conn_device_init";
        public const String CONN_CAN_BLUETOOTH_SCAN = "conn_can_bluetooth_scan";
        public const String CONN_DEVICE_DISCONNECT = "conn_disconnect_device";
        public const String CONN_GET_BATTERY_VOLTAGE = "conn_get_battery_voltage";
        public const String CONN_START_BATTERY_VOLTAGE_MONITORING = "conn_start_battery_voltage_monitoring";
        public const String CONN_STOP_BATTERY_VOLTAGE_MONITORING = "conn_stop_battery_voltage_monitoring";
        /// <summary>
        /// The value drops the word "device": it is "conn_is_connected".
        /// </summary>
        public const String CONN_IS_DEVICE_CONNECTED = "conn_is_connected";
        public const String CONN_SET_PARAMETER_UNITS = "conn_set_parameter_units";
        public const String CONN_GET_PARAMETER_UNITS = "conn_get_parameter_units";
        /// <summary>
        /// The value is "conn_get_settings", without "device".
        /// </summary>
        public const String CONN_GET_DEVICE_SETTINGS = "conn_get_settings";
        public const String CONN_AUTHORIZE_DEVICE = "conn_authorize_device";
        public const String CONN_DEAUTHORIZE_DEVICE = "conn_deauthorize_device";
        /// <summary>
        /// The four VCI log file events share the "vci_log_files" stem: retrieve, save, upload and
        /// clear.
        /// </summary>
        public const String CONN_RETRIEVE_VCI_LOG_FILES = "conn_retrieve_vci_log_files";
        public const String CONN_SAVE_VCI_LOG_FILES = "conn_save_vci_log_files";
        public const String CONN_UPLOAD_VCI_LOG_FILES = "conn_upload_vci_log_files";
        public const String CONN_CLEAR_VCI_LOG_FILES = "conn_clear_vci_log_files";

        /// <summary>
        /// From here the constants use the keyword string while the conn_ block uses String. Both
        /// are System.String, so the types are identical.
        /// </summary>
        public const string VCOMM_SET_VIN = "vcomm_set_vin";
        /// <summary>
        /// The SET_ names send "select" values: VCOMM_SET_MAKE is "vcomm_select_make", and the same
        /// holds for model, year, engine, transmission, transfer case and product line. Of the SET_
        /// constants, only VCOMM_SET_VIN keeps "set" in its value.
        /// </summary>
        public const string VCOMM_SET_MAKE = "vcomm_select_make";
        public const string VCOMM_GET_VIN = "vcomm_get_vin";
        public const string VCOMM_GET_VEHICLE_INFO = "vcomm_get_vehicle_info";
        public const string VCOMM_SET_MODEL = "vcomm_select_model";
        public const string VCOMM_SET_YEAR = "vcomm_select_year";
        public const string VCOMM_SET_ENGINE = "vcomm_select_engine";
        public const string VCOMM_SET_TRANSMISSION = "vcomm_select_transmission";
        /// <summary>
        /// The names join words (TRANSFERCASE, PRODUCTLINE) while the values split them:
        /// "transfer_case", "product_line".
        /// </summary>
        public const string VCOMM_SET_TRANSFERCASE = "vcomm_select_transfer_case";
        public const string VCOMM_SET_PRODUCTLINE = "vcomm_select_product_line";
        public const string VCOMM_CONNECT_VEHICLE = "vcomm_connect_vehicle";
        public const string VCOMM_DISCONNECT_VEHICLE = "vcomm_disconnect_vehicle";
        public const string VCOMM_CANCEL_CURRENT_PROCESS = "vcomm_cancel_current_process";
        /// <summary>
        /// Reading DTC information pairs with VCOMM_CLEAR_DTC_INFORMATION further down.
        /// </summary>
        public const string VCOMM_READ_DTC_INFORMATION = "vcomm_read_dtc_information";
        public const string VCOMM_READ_MIL_INFORMATION = "vcomm_read_mil_information";
        public const string VCOMM_RETRIEVE_ONBOARD_TEST_INFORMATION = "vcomm_retrieve_onboard_test_information";
        public const string VCOMM_RETRIEVE_O2_TEST_RESULTS = "vcomm_retrieve_o2_test_results";
        public const string VCOMM_RETRIEVE_PERFORMANCE_TRACKING_RESULTS = "vcomm_retrieve_performance_tracking_results";
        public const string VCOMM_RETRIEVE_FUEL_SYSTEM_STATUS = "vcomm_retrieve_fuel_system_status";
        public const string VCOMM_RETRIEVE_MODULE_INFORMATION = "vcomm_retrieve_module_information";
        public const string VCOMM_RETRIEVE_EMISSION_MONITORS = "vcomm_retrieve_emission_monitors";
        public const string VCOMM_RETRIEVE_EMISSION_MONITORS_CYCLE = "vcomm_retrieve_emission_monitors_cycle";
        public const string VCOMM_EMISSION_MONITORS_CYCLE_SUPPORT = "vcomm_emission_monitors_cycle_support";
        public const string VCOMM_CLEAR_DTC_INFORMATION = "vcomm_clear_dtc_information";
        /// <summary>
        /// Sensor commands come as single-sensor and multi-sensor activate/deactivate pairs, plus
        /// stop-all, pause and unpause. VCOMM_STOP_ALL_ACTUATIONS_AND_SENSORS names both this group
        /// and the actuation group.
        /// </summary>
        public const string VCOMM_ACTIVATE_SINGLE_SENSOR = "vcomm_activate_single_sensor";
        public const string VCOMM_DEACTIVATE_SINGLE_SENSOR = "vcomm_deactivate_single_sensor";
        public const string VCOMM_ACTIVATE_SENSORS = "vcomm_activate_sensors";
        public const string VCOMM_DEACTIVATE_SENSORS = "vcomm_deactivate_sensors";
        public const string VCOMM_STOP_ALL_SENSORS = "vcomm_stop_all_sensors";
        public const string VCOMM_PAUSE_SENSORS = "vcomm_pause_sensors";
        public const string VCOMM_UNPAUSE_SENSORS = "vcomm_unpause_sensors";
        /// <summary>
        /// Actuations have start, update, stop and stop-all values.
        /// </summary>
        public const string VCOMM_ACTUATION_START = "vcomm_actuation_start";
        public const string VCOMM_ACTUATION_STOP = "vcomm_actuation_stop";
        public const string VCOMM_ACTUATION_STOP_ALL = "vcomm_actuation_stop_all";
        public const string VCOMM_ACTUATION_UPDATE = "vcomm_actuation_update";
        public const string VCOMM_STOP_ALL_ACTUATIONS_AND_SENSORS = "vcomm_stop_all_actuations_and_sensors";
        /// <summary>
        /// The web sends these four system-test values. The native-to-web system-test values are
        /// VCOMM_SYSTEM_TEST_UPDATE_DISPLAY, COMBOBOX_SETUP and GRAPHING_SETUP in the later block.
        /// </summary>
        public const string VCOMM_SYSTEM_TEST_ACTIVATE = "vcomm_system_test_activate";
        public const string VCOMM_SYSTEM_TEST_DEACTIVATE = "vcomm_system_test_deactivate";
        public const string VCOMM_SYSTEM_TEST_USER_INPUT = "vcomm_system_test_user_input";
        public const string VCOMM_SYSTEM_TEST_COMBOBOX_SELECTION = "vcomm_system_test_combobox_selection";

        /// <summary>
        /// Live data recording events cover recording, marks and viewed status, playback control,
        /// and retrieval of samples and marks.
        /// </summary>
        public const string MOD_TRIGGER_LIVE_DATA_RECORDING = "mod_trigger_live_data_recording";
        public const string MOD_STOP_LIVE_DATA_RECORDING = "mod_stop_live_data_recording";
        public const string MOD_SAVE_LIVE_DATA_RECORDING = "mod_save_live_data_recording";
        public const string MOD_ADD_LIVE_DATA_RECORDING_MARK = "mod_add_live_data_recording_mark";
        public const string MOD_RETRIEVE_LIVE_DATA_RECORDING_INFO = "mod_retrieve_live_data_recording_info";
        public const string MOD_MARK_LIVE_DATA_RECORDING_VIEWED_STATUS = "mod_mark_live_data_recording_viewed_status";
        /// <summary>
        /// The _by_uuid values single out one recording by its uuid. The playback pause, resume,
        /// stop, direction and rate values carry no such suffix.
        /// </summary>
        public const string MOD_DELETE_LIVE_DATA_RECORDING_BY_UUID = "mod_delete_live_data_recording_by_uuid";
        public const string MOD_START_LIVE_DATA_RECORDING_PLAYBACK_BY_UUID = "mod_start_live_data_recording_playback_by_uuid";
        public const string MOD_PAUSE_LIVE_DATA_RECORDING_PLAYBACK = "mod_pause_live_data_recording_playback";
        public const string MOD_RESUME_LIVE_DATA_RECORDING_PLAYBACK = "mod_resume_live_data_recording_playback";
        public const string MOD_STOP_LIVE_DATA_RECORDING_PLAYBACK = "mod_stop_live_data_recording_playback";
        public const string MOD_SET_LIVE_DATA_RECORDING_PLAYBACK_DIRECTION = "mod_set_live_data_recording_playback_direction";
        public const string MOD_INCREASE_LIVE_DATA_RECORDING_PLAYBACK_RATE = "mod_increase_live_data_recording_playback_rate";
        public const string MOD_DECREASE_LIVE_DATA_RECORDING_PLAYBACK_RATE = "mod_decrease_live_data_recording_playback_rate";
        public const string MOD_POST_NEXT_LIVE_DATA_RECORDING_FRAME = "mod_post_next_live_data_recording_frame";
        public const string MOD_SKIP_TO_NEXT_LIVE_DATA_RECORDING_MARK = "mod_skip_to_next_live_data_recording_mark";
        public const string MOD_RETRIEVE_LIVE_DATA_RECORDING_SAMPLES_BY_UUID = "mod_retrieve_live_data_recording_samples_by_uuid";
        public const string MOD_RETRIEVE_LIVE_DATA_RECORDING_MARKS_BY_UUID = "mod_retrieve_live_data_recording_marks_by_uuid";
        public const string MOD_SET_USER_DEFINED_PARAMETER_VALUES = "mod_set_user_defined_parameter_values";

        /// <summary>
        /// PDF scan report events are split in two: display, return info, return and delete here,
        /// and create, get and open at MOD_CREATE_PDF_SCAN_REPORT.
        /// </summary>
        public const string MOD_DISPLAY_PDF_SCAN_REPORT = "mod_display_pdf_scan_report";
        public const string MOD_RETURN_PDF_SCAN_REPORT_INFO = "mod_return_pdf_scan_report_info";
        public const string MOD_RETURN_PDF_SCAN_REPORT = "mod_return_pdf_scan_report";
        public const string MOD_DELETE_PDF_SCAN_REPORT = "mod_delete_pdf_scan_report";

        /// <summary>
        /// These event values differ from the SettingsKeys values: "mod_get_diagnostics_settings"
        /// here against "diag_settings" there.
        /// </summary>
        public const string MOD_GET_DIAGNOSTICS_SETTINGS = "mod_get_diagnostics_settings";
        public const string MOD_SET_DIAGNOSTICS_SETTINGS = "mod_set_diagnostics_settings";
        public const string MOD_CLEAR_DIAGNOSTICS_SETTINGS = "mod_clear_diagnostics_settings";
        public const string MOD_SET_DIAGNOSTICS_CONNECTION_MODE = "mod_set_diagnostics_connection_mode";

        public const string MOD_GET_INSPECTION_SETTINGS = "mod_get_inspection_settings";
        public const string MOD_SET_INSPECTION_SETTINGS = "mod_set_inspection_settings";

        /// <summary>
        /// The matching settings key, SettingsKeys.ACCOUNT_INFO, has the value "login_info", not
        /// "account_info".
        /// </summary>
        public const string MOD_SET_ACCOUNT_INFO = "mod_set_account_info";
        public const string MOD_GET_ACCOUNT_INFO = "mod_get_account_info";
        public const string MOD_CLEAR_ACCOUNT_INFO = "mod_clear_account_info";

        public const string MOD_SET_USER_PROFILE = "mod_set_user_profile";
        public const string MOD_GET_USER_PROFILE = "mod_get_user_profile";

        public const string MOD_SET_PREVIOUS_VEHICLE_LIST = "mod_set_previous_vehicle_list";
        public const string MOD_GET_PREVIOUS_VEHICLE_LIST = "mod_get_previous_vehicle_list";

        public const string MOD_GET_NUM_STORED_DTC_RECORDS = "mod_get_num_stored_dtc_records";
        public const string MOD_POST_STORED_DTC_RECORDS = "mod_post_stored_dtc_records";
        public const string MOD_REMOVE_STORED_DTC_RECORD = "mod_remove_stored_dtc_record";

        public const string MOD_REMOVE_STORED_SESSION_LOG_RECORD = "mod_remove_stored_session_log_record";
        public const string MOD_CREATE_PDF_SCAN_REPORT = "mod_create_pdf_scan_report";
        public const string MOD_GET_PDF_SCAN_REPORT = "mod_get_pdf_scan_report";
        public const string MOD_OPEN_PDF_SCAN_REPORT = "mod_open_pdf_scan_report";
        public const string MOD_GET_APP_VERSION = "mod_get_app_version";

        /// <summary>
        /// The value ends in "_event", like most native-to-web values below, yet it is declared
        /// above that block's comment.
        /// </summary>
        public const string MOD_ON_NETWORK_CONNECTIVITY_CHANGED = "mod_on_network_connectivity_changed_event";

        public const string MOD_SCAN_VIN = "mod_scan_vin";

        /**
         * Used for events sent from native to the web.
         */
        public const String CONN_NO_BLUETOOTH_EVENT = "conn_no_bluetooth_event";
        /// <summary>
        /// Most values in this block end in "_event", but VCOMM_UPDATE_SENSOR_INFORMATION and the
        /// three system-test values do not. The suffix alone does not tell the direction.
        /// </summary>
        public const String CONN_BLUETOOTH_STATUS_CHANGED_EVENT = "conn_bluetooth_status_changed_event";
        public const String CONN_LOST_EVENT = "conn_lost_event";
        public const String CONN_BATTERY_VOLTAGE_EVENT = "conn_battery_voltage_event";
        public const String CONN_ISS_EVENT = "conn_iss_event";

        public const String VCOMM_POST_DTC_SCAN_RECORD_EVENT = "vcomm_post_dtc_scan_record_event";
        public const String VCOMM_POST_SAVED_DTC_SCAN_RECORD_EVENT = "vcomm_post_saved_dtc_scan_record_event";
        public const String VCOMM_POST_SESSION_LOG_EVENT = "vcomm_post_session_log_event";
        public const String VCOMM_SENSOR_UPDATE_EVENT = "vcomm_sensor_update_event";
        public const String VCOMM_UPDATE_SENSOR_INFORMATION = "vcomm_update_sensor_infomation";
        public const String VCOMM_FREEZE_FRAME_NOTIFY_EVENT = "vcomm_freeze_frame_notify_event";
        public const String VCOMM_DTC_PROGRESS_EVENT = "vcomm_dtc_progress_event";
        /// <summary>
        /// The value is "vcomm_connect_to_system_progress_event", longer than the name suggests.
        /// </summary>
        public const String VCOMM_SYSTEM_PROGRESS_EVENT = "vcomm_connect_to_system_progress_event";
        public const String VCOMM_MESSAGE_BOX_EVENT = "vcomm_message_box_event";
        public const String VCOMM_PLEASE_WAIT_EVENT = "vcomm_please_wait_event";
        public const String VCOMM_DISABLE_ACTUATION_EVENT = "vcomm_disable_actuation_event";

        public const String MOD_POST_LIVE_DATA_PLAYBACK_FRAME_EVENT = "mod_post_live_data_playback_frame_event";
        public const String MOD_LIVE_DATA_PLAYBACK_FINISHED_EVENT = "mod_live_data_playback_finished_event";

        public const String VCOMM_SYSTEM_TEST_UPDATE_DISPLAY = "vcomm_system_test_update_display";
        public const String VCOMM_SYSTEM_TEST_COMBOBOX_SETUP = "vcomm_system_test_combobox_setup";
        /// <summary>
        /// The value repeats "system": "vcomm_system_test_system_graphing_setup".
        /// </summary>
        public const String VCOMM_SYSTEM_TEST_GRAPHING_SETUP = "vcomm_system_test_system_graphing_setup";


        /**
         * These are messages that the web can use to control the application
         */
        public const String NAVIGATION_CLOSE_PRODUCT = "navigation_close_product"; // the product menu
        public const String NAVIGATION_OPEN_PRODUCT = "navigation_open_product";  // the product menu
        public const String NAVIGATION_OPEN_URL = "navigation_open_url";
        public const String NAVIGATION_OPEN_URL_DEFAULT_BROWSER = "navigation_open_url_default_browswer";
        /// <summary>
        /// This value keeps the conn_ prefix even though it is declared among the navigation
        /// commands.
        /// </summary>
        public const String CONN_SEND_QUESTION_RESPONSE = "conn_send_question_response";



        /// <summary>
        /// Secure gateway events use their own "secure_gateway_" prefix rather than conn_, vcomm_
        /// or mod_.
        /// </summary>
        public const string SECURE_GATEWAY_VERIFY_ACCOUNT_INFO = "secure_gateway_verify_account_info";
        public const string SECURE_GATEWAY_MODULE_IS_PRESENT = "secure_gateway_module_is_present";


        public const string VCOMM_SELECTION_UPDATE = "vcomm_selection_update";

    }

    /// <summary>
    /// Product names are capitalised words, unlike the snake_case event values. String comparison
    /// with == in C# is ordinal and case-sensitive, so "diagnostics" would not equal DIAGNOSTICS.
    /// </summary>
    public static class ProductNames
    {
        public const string DIAGNOSTICS = "Diagnostics";
        public const string REPAIR = "Repair";
        public const string QUOTE = "Quote";
        public const string INSPECTION = "Inspection";
        public const string COMMUNITY = "Community";

    }
    /// <summary>
    /// The two unit-system names are plain capitalised strings and are case-sensitive under ==.
    /// </summary>
    public static class ParameterUnits
    {
        public const string ENGLISH = "English";
        public const string METRIC = "Metric";
    }

    /// <summary>
    /// Each key is its value, not the constant name. Renaming a constant keeps the key, but editing
    /// a value changes which entry is addressed.
    /// </summary>
    public static class SettingsKeys
    {
        public const string DIAG_SETTINGS = "diag_settings";
        public const string INSPECTION_SETTINGS = "inspection_settings";
        /// <summary>
        /// ACCOUNT_INFO uses the value "login_info".
        /// </summary>
        public const string ACCOUNT_INFO = "login_info";
        public const string USER_PROFILE = "user_profile";
        public const string SESSION_LOGS = "session_logs";
        public const string PREVIOUS_VEHICLES_LIST = "previous_vehicles_list";
        public const string DTC_SCAN_RECORDS = "dtc_scan_records";
    }
}
