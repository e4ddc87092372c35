/*
 * Shared text and number constants for the diagnostics code: display names for interface types,
 * initialization modes and vehicle makes, command and callback identifiers, unit symbols,
 * user-facing result messages and dialog titles, and small enums for device and OBD kinds. Every
 * string and number declared in these classes is a const, so its value is copied into each
 * referencing assembly at compile time, and changing one means rebuilding those callers. The two
 * enums at the end take their numbers from response-code constants.
 */
using System;

namespace VehicleDiagnostics
{
    namespace BelroVio
    {
        public static class AE_InitializationTypes
        {
            public const string OBD2Compliant = "OBD-II Compliant";
            public const string NonOBD2Only = "Non-OBD-II Only";
            /// <summary>
            /// The identifier spells KW2000 but the value reads KWP2000, so a text search for the
            /// identifier alone misses places that hold the value.
            /// </summary>
            public const string KW2000ForcedECMInit = "KWP2000 Forced ECM Init";
            public const string CANPhysicalAddressing = "CAN Physical Addressing";
        }

        public static class AE_InterfaceTypes
        {
            public const string AutoDetect = "Auto Detect";
            public const string KWP2000 = "KWP2000";
            public const string ISO9141_2 = "ISO9141-2";
            public const string CAN_29BIT = "CAN (29-Bit)";
            /// <summary>
            /// CAN_11BIT is the bare word CAN, which is also the start of CAN_29BIT's value; a
            /// StartsWith or Contains test for CAN matches both, so only exact equality tells them
            /// apart.
            /// </summary>
            public const string CAN_11BIT = "CAN";
            public const string J1850_PWM = "J1850 PWM";
            public const string J1850_VPW = "J1850 VPW";
        }

        /// <summary>
        /// GENERIC_OBD2 holds the same text as AE_Definitions.GENERIC_OBDII, and ALL_MODELS sits
        /// here although it is not a make. Any list built from every field of this class therefore
        /// includes both next to the real makes.
        /// </summary>
        public static class AE_Makes
        {
            public const string GENERIC_OBD2 = "Generic OBD-II";
            public const string ACURA = "Acura";
            public const string ALFA_ROMEO = "Alfa Romeo";
            public const string AUDI = "Audi";
            public const string ASTON_MARTIN = "Aston Martin";
            public const string BENTLEY = "Bentley";
            public const string BMW = "BMW";
            public const string BUICK = "Buick";
            public const string CADILLAC = "Cadillac";
            public const string CHEVROLET = "Chevrolet";
            public const string CHRYSLER = "Chrysler";
            public const string CITROEN = "Citroen";
            public const string DAEWOO = "Daewoo";
            public const string DODGE = "Dodge";
            public const string EAGLE = "Eagle";
            public const string FIAT = "Fiat";
            public const string FERRARI = "Ferrari";
            public const string FORD = "Ford";
            public const string FORD_OF_EUROPE = "Ford Of Europe";
            public const string GMC = "GMC";
            public const string GEO = "Geo";
            public const string HOLDEN = "Holden";
            public const string HONDA = "Honda";
            public const string HUMMER = "Hummer";
            public const string HYUNDAI = "Hyundai";
            public const string INFINITI = "Infiniti";
            public const string ISUZU = "Isuzu";
            public const string JAGUAR = "Jaguar";
            public const string JEEP = "Jeep";
            public const string KIA = "Kia";
            public const string LAMBORGHINI = "Lamborghini";
            public const string LAND_ROVER = "Land Rover";
            public const string LEXUS = "Lexus";
            public const string LINCOLN = "Lincoln";
            public const string LOTUS = "Lotus";
            public const string MASERATI = "Maserati";
            public const string MAZDA = "Mazda";
            public const string MERCEDES_BENZ = "Mercedes Benz";
            public const string MERCURY = "Mercury";
            public const string MITSUBISHI = "Mitsubishi";
            public const string MINI = "MINI";
            public const string NISSAN = "Nissan";
            public const string OLDSMOBILE = "Oldsmobile";
            public const string OPEL = "Opel";
            public const string PANOZ = "Panoz";
            public const string PLYMOUTH = "Plymouth";
            public const string PONTIAC = "Pontiac";
            public const string PORSCHE = "Porsche";
            public const string PEUGEOT = "Peugeot";
            public const string RENAULT = "Renault";
            public const string SAAB = "SAAB";
            public const string SALEEN = "Saleen";
            public const string SATURN = "Saturn";
            public const string SCION = "Scion";
            public const string SEAT = "Seat";
            public const string SKODA = "Skoda";
            public const string SMART = "SMART";
            public const string SUBARU = "Subaru";
            public const string SUZUKI = "Suzuki";
            public const string TOYOTA = "Toyota";
            public const string TOYOTA_EUROPE = "Toyota of Europe";
            public const string VOLKSWAGEN = "Volkswagen";
            public const string VOLVO = "Volvo";
            public const string WORKHORSE = "Workhorse";
            public const string ALL_MODELS = "All Models";
        }

        public static class AE_Commands
        {
            public const string DEFAULT_SETTINGS = "default_settings";

            public const string SET_UNITS = "set_units";

            public const string SET_INTERFACE_TYPE = "set_interface_type";

            public const string SET_INITIALIZATION_TYPE = "set_initialization_type";

            public const string OBD_COMMAND = "obd_command";
            public const string UNKNOWN_COMMAND = "unknown_command";

            public const string SET_VIN = "set_vin";

            public const string SET_VEHICLE_MAKE = "set_vehicle_make";

            public const string SET_VEHICLE_MODEL = "set_vehicle_model";

            public const string SET_VEHICLE_YEAR = "set_vehicle_year";

            public const string SET_ENGINE_TYPE = "set_engine_type";

            public const string SET_PRODUCT_LINE = "set_product_line";

            public const string SET_TRANSMISSION = "set_transmission";

            public const string SET_TRANSFER_CASE = "set_transfer_case";

            public const string RETRIEVE_MIL_INFO = "retrieve_mil_info";

            public const string RETRIEVE_BATTERY_VOLTAGE = "retrieve_vehicle_battery_voltage";

            public const string RETRIEVE_VIN = "retrieve_vin";

            public const string CONNECT_VEHICLE = "connect_to_vehicle";

            public const string DISCONNECT_VEHICLE = "disconnect_from_vehicle";

            public const string CLEAR_CODES = "clear_dtcs";

            public const string READ_CODES = "retrieve_dtcs";

            public const string PENDING_CODES = "pending_codes";

            public const string ACTIVE_CODES = "active_codes";

            public const string FREEZE_FRAME = "freeze_frame";

            public const string ONBOARD_TEST_INFORMATION = "retrieve_onboardtest_information";

            public const string MONITORS_CURRENT_CYCLE = "onboardtest_information_current";

            /// <summary>
            /// Same value as ONBOARD_TEST_INFORMATION. A C# switch that uses both as case labels
            /// fails to compile with a duplicate case, and a received string cannot show which
            /// member was meant.
            /// </summary>
            public const string ONBOARD_MONITORING_INFORMATON = "retrieve_onboardtest_information";

            public const string RETRIEVE_IN_PERFORMANCE_TRACKING = "retrieve_in_performance_tracking";

            public const string RETRIEVE_FUEL_SYSTEM_STATUS = "retrieve_fuel_system_status";

            public const string RETRIEVE_O2_TEST_RESULTS = "retrieve_o2_test_results";

            public const string RETRIEVE_MODULE_INFORMATION = "retrieve_module_information";

            public const string ACTIVATE_SENSOR = "activate_sensor";

            public const string UPDATE_SENSOR_VALUE = "update_sensor_value";

            public const string UPDATE_SENSOR_INFO = "update_sensor_information";

            public const string DEACTIVATE_SENSOR = "deactivate_sensor";

            public const string STOP_ALL_SENSORS = "stop_all_sensors";

            /// <summary>
            /// Same text as AE_Pending.PAUSE_SENSORS_CALLBACK, so a received pause_sensors string
            /// alone cannot show whether it is this command or that callback.
            /// </summary>
            public const string PAUSE_SENSORS = "pause_sensors";

            public const string UNPAUSE_SENSORS = "unpause_sensors";

            public const string ACTIVATE_ACTUATION = "activate_actuation";

            public const string UPDATE_ACTUATION = "update_actuation";

            public const string DEACTIVATE_ACTUATION = "deactivate_actuation";

            public const string STOP_ALL_ACTUATIONS = "stop_all_actuations";

            public const string DISABLE_ACTUATION = "disable_actuation";

            public const string ACTIVATE_SYSTEM_TEST = "activate_system_test";

            public const string SYSTEM_TEST_USER_INPUT = "system_test_user_input";

            public const string DEACTIVATE_SYSTEM_TEST = "deactivate_system_test";

            public const string UPDATE_SYSTEM_TEST_DISPLAY = "update_system_test_display";

            public const string SETUP_SYSTEM_TEST_GRAPHING = "setup_system_test_graphing";

            public const string SYSTEM_TEST_COMBOBOX_SETUP = "system_test_combobox_setup";

            public const string SYSTEM_TEST_COMBOBOX_ADD_STRING = "system_test_combobox_add_string";

            public const string SYSTEM_TEST_COMBOBOX_DISPLAY = "system_test_combobox_display";

            public const string SYSTEM_TEST_COMBOBOX_SELECTION = "system_test_combobox_selection";

            /// <summary>
            /// Same value as RETRIEVE_BATTERY_VOLTAGE; the same duplicate-case rule applies if both
            /// appear in one switch.
            /// </summary>
            public const string BATTERY_VOLTAGE = "retrieve_vehicle_battery_voltage";

            public const string ACTIVATED_FEATURES = "retrieve_active_features";

            public const string ACTIVATION_CODE = "set_activation_code";

            public const string PING = "ping";

            public const string HEART_BEAT = "heart_beat";

            public const string INTERRUPT_CURRENT_PROCESS = "interrupt_current_process";

            public const string SYSTEM_SETTINGS = "set_system_settings";

            public const string SERIAL_NUMBER = "retrieve_serial_number";

            public const string OFFLINE_COUNT = "retrieve_offline_count";

            public const string EMBEDDED_COMMAND = "embedded_system_command";

            public const string REBOOT = "reboot";

            public const string AP_MODE = "ap_mode";

            public const string CONFIG_WEBSITE = "config_website";

            public const string RETRIEVE_LOGFILE = "retrieve_logfile";

            public const string CLEAR_LOGS = "clear_logs";

            /// <summary>
            /// These three are short bare words, while the ISS variants below have their own iss_
            /// prefixed values, so init and iss_authenticate_init are separate commands.
            /// </summary>
            public const string AUTHENTICATION_INIT = "init";

            public const string AUTHENTICATION_AUTH = "auth";

            public const string AUTHENTICATION_DEAUTH = "deauth";

            public const string DISPLAY_ALERT_BOX = "display_alert_box";

            public const string DISPLAY_MESSAGE_BOX = "display_message_box";

            public const string DISPLAY_WARNING_BOX = "display_warning_box";

            public const string DISPLAY_QUESTION_BOX = "display_question_box";

            public const string DISPLAY_PLEASE_WAIT = "display_please_wait";

            public const string MESSAGE_BOX_RESPONSE = "message_box_response";

            public const string ISS_LOGIN = "iss_login";

            public const string ISS_LOGOUT = "iss_logout";

            public const string ISS_USER_INFO_PRESENT = "iss_user_info_present";

            public const string ISS_ARE_WE_LOGGED_IN = "iss_are_we_logged_in";

            public const string ISS_AUTHENTICATION_INIT = "iss_authenticate_init";

            public const string ISS_AUTHENTICATION_REQUEST = "iss_authenticate_request";
        }

        public static class AE_Definitions
        {
            /// <summary>
            /// Lowercase text. bool.ToString() returns True and False with capitals, so an ordinal
            /// comparison of that output with these constants never matches; bool.Parse and
            /// bool.TryParse accept either case.
            /// </summary>
            public const string TRUE = "true";
            public const string FALSE = "false";

            /// <summary>
            /// The identifiers and values differ: ENGLISH_UNITS holds English and STANDARD_UNITS
            /// holds Metric, so unit settings deal in those two words.
            /// </summary>
            public const string ENGLISH_UNITS = "English";
            public const string STANDARD_UNITS = "Metric";

            public const string BIT = "Bit";
            public const string HEX = "HEX";
            public const string ASCII = "ASCII";

            public const string STATUS = "Status";

            /// <summary>
            /// A dash, kept as a separate constant from Units.NO_UNITS, so a check against one does
            /// not catch the other.
            /// </summary>
            public const string NO_UNIT = "-";


            /// <summary>
            /// All three status texts begin with "Status: " including the space, and
            /// DTC_STATUS_EMPTY is that prefix alone. StartsWith(DTC_STATUS_EMPTY) is true for all
            /// three, so test for stored and pending first. Trimming before comparing drops the
            /// trailing space and stops the empty form from matching.
            /// </summary>
            public const string DTC_STATUS_STORED = "Status: Stored";
            public const string DTC_STATUS_PENDING = "Status: Pending";
            public const string DTC_STATUS_EMPTY = "Status: ";

            public const string DTC_DESC_UNKNOWN = "Unknown Trouble Code Description";

            public const string SYSTEM_SCAN_CURRENT = "current";
            public const string SYSTEM_SCAN_ALL = "all";

            public const string MIL_STATUS = "MIL Status";

            /// <summary>
            /// Same text as Definitions.VIN_NOT_REPORTED, so the two compare equal although they
            /// live in different namespaces.
            /// </summary>
            public const string VIN_NOT_FOUND = "Not Reported";

            public const string GENERIC_OBDII = "Generic OBD-II";

            public const string GENERIC_POWERTRAIN = "Generic Powertrain";
        }

        /// <summary>
        /// Identifiers do not always mirror values: DTC_NOTIFY_UPDATE holds dtc_progress_update and
        /// FF_NOTIFY_UPDATE holds freezeframe_notify_update, so match on values when tracing a
        /// callback.
        /// </summary>
        public static class AE_Pending
        {
            public const string OBDII_NOTIFY_UPDATE = "obdii_notify_update";

            public const string DTC_CLEAR_NOTIFY_UPDATE = "dtc_clear_notify";

            public const string ENHANCED_SYSTEM_NOTIFY_UPDATE = "enhanced_system_notify_update";

            public const string DTC_NOTIFY_UPDATE = "dtc_progress_update";

            public const string FF_NOTIFY_UPDATE = "freezeframe_notify_update";

            public const string AUTO_UPDATE_PROGRESS = "autodetect_progress_update";

            public const string PAUSE_SENSORS_CALLBACK = "pause_sensors";
        }
    }
}

namespace VehicleDiagnostics
{
    namespace Defines
    {
        public static class  Definitions
        {
            public const string VIN_NOT_REPORTED = "Not Reported";

            public const string VIN_NOT_PROGRAMMED = "Not Programmed";

            public const string NO_RESULT = "No DataBytes";

            /// <summary>
            /// NO DATA with a space, unlike ELM327Defines.NO_DATA, which has none; the two never
            /// compare equal, so use the one whose form matches the text being tested.
            /// </summary>
            public const string NO_DATA = "NO DATA";

            public const string NEG_RESP = "Neg Resp";

            public const string NOT_SELECTED = "Not Selected";

            /// <summary>
            /// SEND_RECV_CONTINUOUS and UNDEFINED are both -1, and INVALID_PID is -1 as a short, so
            /// a bare -1 has no meaning without knowing which field it came from.
            /// </summary>
            public const int SEND_RECV_CONTINUOUS = -1;

            public const int OBD_MSG_SIZE = 7;

            public const int MAX_NUM_FFFR = 1;

            public const int UNDEFINED = -1;

            /// <summary>
            /// When this short is compared with a ushort id, both sides widen to int, so it never
            /// equals any ushort value from 0 to 65535.
            /// </summary>
            public const short INVALID_PID = -1;

            /// <summary>
            /// These equal On_Off.On.ToString() and On_Off.Off.ToString(), because enum ToString
            /// returns the member name, so either form gives the same MIL text.
            /// </summary>
            public const string MIL_ON_STATUS = "On";

            public const string MIL_OFF_STATUS = "Off";


        }

        /// <summary>
        /// Several symbols use non-ASCII characters (˚, °, λ, ³), so the source encoding and the
        /// display font both have to keep them intact.
        /// </summary>
        public static class Units
        {
            public const string NO_UNITS = "";

            /// <summary>
            /// The Fahrenheit mark is the ring character ˚, while DEGRESS_CELSIUS uses the degree
            /// sign °. They are different characters, so searching or splitting on one misses the
            /// other. DEGREES uses the same ring as Fahrenheit.
            /// </summary>
            public const string DEGRESS_FAHRENHEIT = "˚F";

            public const string DEGRESS_CELSIUS = "°C";

            public const string POUNDS_PER_SQUARE_INCH = "psi";

            public const string BARS = "bars";

            public const string PASCALS = "Pa";

            public const string KILOPASCALS = "kPa";

            public const string INCHS_OF_WATER = "inH2O";

            public const string MILES = "mi";

            public const string KILOMETERS = "km";

            public const string MILES_PER_HOUR = "mph";

            public const string KILOMETERS_PER_HOUR = "kph";

            public const string PERCENTAGE = "%";

            public const string GRAMS_PER_SECOND = "g/s";

            public const string POUNDS_PER_MINUTE = "lb/min";

            public const string SECONDS = "sec";

            public const string MINUTES = "min";

            public const string HOURS = "hrs";

            public const string REVOLUTIONS_PER_MINUTE = "rpm";

            /// <summary>
            /// Two voltage labels exist, the symbol V here and the word volts in VOLTS, and a check
            /// against one does not match the other.
            /// </summary>
            public const string VOLTAGE = "V";

            public const string VOLTS = "volts";

            public const string CURRENT = "mA";

            public const string DEGREES = "˚";

            public const string LAMBDA = "λ";

            public const string LITERS_PER_HOUR = "L/h";

            public const string GALLONS_PER_HOUR = "gal/h";

            public const string PARTS_PER_MILLION = "ppm";

            public const string FOOT_POUNDS = "ft lb";

            public const string NEWTON_METERS = "Nm";

            public const string MILLIGRAMS_PER_CUBEDFOOT = "mg/ft³";

            public const string MILLIGRAMS_PER_CUBEDMETER = "mg/m³";

            public const string POUNDS = "lb";

            public const string KILOGRAMS = "kg";
        }

        public static class ResultStrings
        {
            public const string SUCCESS = "Success";

            public const string GENERAL_FAILURE = "General Failure";

            public const string UNKNOWN_ERROR = "Unknown Error";

            public const string REQUEST_CANCELLED = "Request cancelled by user";

            public const string DEVICE_NOT_AUTHORIZED = "Device not authorized or request invalid";

            public const string DEVICE_AUTHORIZATION_FAILED = "Device authorization failed";

            public const string DEVICE_IN_USE = "Device in use";

            public const string RESOURCE_NOT_AVAILABLE = "Resource not available";

            //Communications with device lost
            public const string NO_COMM_VCI = "No communications with vehicle interface";

            public const string LOST_COMM_VCI = "Lost communications with vehicle interface";

            public const string DEVICE_READING_STOPPED = "Device reading stopped. VCI needs to be restarted";

            public const string TRANSMIT_MESSAGE_ERROR = "Error transmitting message to VCI";

            /// <summary>
            /// Shares its name with ELM327Defines.FEEDBACK_ERROR but holds a readable sentence, not
            /// the FBERROR token, so qualify the class when using either. It also begins with
            /// VEHICLE_BUS_ERROR's text, so a StartsWith test for that constant matches this one as
            /// well.
            /// </summary>
            public const string FEEDBACK_ERROR = "Vehicle Bus Error - Signal Feedback Problem";

            public const string RECEIVE_MESSAGE_ERROR = "Response contained invalid or missing data";


            public const string ERROR_BUFFER_EMPTY = "Error Buffer Empty";

            public const string INVALID_OR_MISSING_DATA = "VCI received invalid data";

            public const string INVALID_RESPONSE = "Response does not match request";


            //Vehicle Response Errors
            public const string VEHICLE_COMM_ERROR = "General Vehicle Communications Error";

            public const string SERVICE_NOT_SUPPORTED = "Service not supported";

            public const string VALUE_OUT_OF_RANGE = "Value is out of range";

            public const string NO_RESP_VEHICLE = "No response from vehicle";

            /// <summary>
            /// This text starts each of the four NEGATIVE_RESP_ texts below, which add a period and
            /// a reason. StartsWith(NEGATIVE_RESPONSE) therefore matches all five, while
            /// Definitions.NEG_RESP is a separate short form that matches none of them.
            /// </summary>
            public const string NEGATIVE_RESPONSE = "Negative Response";

            public const string PARAMETER_NOT_SUPPORTED = "Parameter not supported by current system";

            public const string NEGATIVE_RESP_CONDITIONS = "Negative Response. Conditions not correct";

            public const string NEGATIVE_RESP_OUT_OF_RANGE = "Negative Response. Request out of range";

            public const string NEGATIVE_RESP_PENDING = "Negative Response. Response pending";

            public const string NEGATIVE_RESP_REPEAT_REQUEST = "Negative Response. Repeat request later";

            public const string CODES_NOT_CLEARED_CONDITIONS = "Trouble Codes not cleared. Conditions not correct.";

            /// <summary>
            /// This is one of three no-connection texts, with NO_COMM_VEHICLE_AE_CALLBACK and
            /// NO_COMM_VEHICLE_AE_RESP below. Each is a separate constant, so a check against one
            /// misses the others.
            /// </summary>
            public const string NO_COMM_VEHICLE = "Communications could not be established with vehicle";

            /// <summary>
            /// The joined literals are folded by the compiler into one constant, so the result
            /// still works wherever a const string is required, such as a case label.
            /// </summary>
            public const string NO_COMM_VEHICLE_AE_CALLBACK = "Communications could not be established with " +
                                                              "the system. Check the connection or validate " +
                                                              "the vehicle has support for the system.";

            public const string QUICKSCAN_FAILED_MESSAGE = "Communications could not be established with " +
                                                              "the system. Please cycle the ignition on the vehicle and retry with the Manual Scanning Options enabled.";

            public const string NO_COMM_VEHICLE_AE_RESP = "Failed to connect to vehcle";

            public const string VEHICLE_BUS_ERROR = "Vehicle Bus Error";

            public const string UNABLE_TO_CLEAR_EMISSIONS_SYSTEM = "Unable to clear Emissions Related Systems";

            public const string CODES_CLEARED = "Diagnostic Trouble Codes cleared successfully";

            public const string CODES_NOT_CLEARED = "Diagnostic Trouble Codes could not be cleared successfully";

            public const string VEHICLE_WIDE_CODES_NOT_CLEARED = "Unable to Clear Diagnostic Trouble Codes from all systems";
        }

        /// <summary>
        /// Every title here ends in Error except CLEAR_TROUBLE_CODES_INFO.
        /// </summary>
        public static class VcommMessageTitleStrings
        {

            public const string READ_TROUBLE_CODES = "Read Trouble Codes Error";

            public const string CLEAR_TROUBLE_CODES_INFO = "Clear Codes";

            public const string CLEAR_TROUBLE_CODES_ERROR = "Clear Codes Error";

            public const string RETRIEVE_MIL_INFO = "Retrieve Mil Info Error";

            public const string RETRIEVE_ONBOARD_TEST_INFO = "Retrieve Onboard Test Info Error";
        }

        /// <summary>
        /// Most titles end in Error, but CONNECT_TO_SYSTEM and DISCONNECT_FROM_SYSTEM end in
        /// Failed.
        /// </summary>
        public static class VehicleResolutionMessageTitleStrings
        {
            public const string SET_VIN = "Set VIN Error";

            public const string GET_VIN = "Get VIN Error";

            public const string SET_MAKE = "Set Make Error";

            public const string SET_MODEL = "Set Model Error";

            public const string SET_YEAR = "Set Year Error";

            public const string SET_ENGINE = "Set Engine Error";

            public const string SET_TRANSMISSION = "Set Transmission Error";

            public const string SET_TRANSFER_CASE = "Set Transfercase Error";

            public const string SET_PRODUCT_LINE = "Set Product Line Error";

            public const string VEHICLE_SETTINGS = "Set Vehicle Information Error";

            public const string CONNECT_TO_SYSTEM = "Vehicle Connection Failed";

            public const string DISCONNECT_FROM_SYSTEM = "Vehicle Disconnection Failed";
        }

        /// <summary>
        /// Enhanced is 0, so an uninitialized DeviceTypeEnum field reads as Enhanced.
        /// </summary>
        public enum DeviceTypeEnum
        {
            Enhanced = 0,

            Basic = 1,

            Demo = 2
        }

        /// <summary>
        /// Both enums have an Enhanced member, valued 1 here and 0 in DeviceTypeEnum. Casting
        /// through int turns DeviceTypeEnum.Enhanced into ObdType.Obd, so convert by name or with
        /// an explicit mapping.
        /// </summary>
        public enum ObdType
        {
            Obd = 0,

            Enhanced = 1
        }

    }

    /// <summary>
    /// The member takes its number from Defines.ResponseCodes.SUCCESS at compile time, so it equals
    /// that code exactly and follows it after a rebuild.
    /// </summary>
    public enum NegativeResult
    {
        NO_ERROR = Defines.ResponseCodes.SUCCESS
    }

    public enum JsonServiceResponse
    {
        /// <summary>
        /// Because it holds the same number as ERR_BUFFER_EMPTY, a raw result code equal to that
        /// constant also equals this member, and the two cannot be told apart by number.
        /// </summary>
        DIAGNOSTIC_ACTIVE = Defines.ResponseCodes.ERR_BUFFER_EMPTY /* still working, keep waiting */
    }
}
