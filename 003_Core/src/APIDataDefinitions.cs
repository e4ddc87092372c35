/*
 * Shared vocabulary for the diagnostics code: reply tokens and protocol numbers for an
 * ELM327-style adapter, enums for vehicle communication, service, parameter and sensor states, and
 * a callback type that carries battery voltage as text. Nothing here runs; other code compares
 * adapter replies against the tokens and stores or switches on the enum values.
 */
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics
{
    public static class ELM327Defines
    {
        /// <summary>
        /// The reply tokens contain no spaces (for example UNABLETOCONNECT), so they only equal
        /// reply text that has had its spaces removed. SEARCHING keeps its dots, and
        /// COMMAND_INVALID is a lone question mark.
        /// </summary>
        public const string OK = "OK";
        public const string NO_DATA = "NODATA";
        public const string DATA_ERROR = "DATAERROR";
        public const string AT = "AT";
        public const string ELM327 = "ELM327";

        public const string CAN_ERROR = "CANERROR";
        public const string BUS_INIT = "BUSINIT";
        public const string BUS_ERROR = "BUSERROR";

        public const string SEARCHING = "SEARCHING...";
        public const string STOPPED = "STOPPED";

        public const string COMMAND_INVALID = "?";

        public const string UNABLE_TO_CONNECT = "UNABLETOCONNECT";
        public const string FEEDBACK_ERROR = "FBERROR";

        //Device Init Protocols
        public const byte AUTOMATIC = 0;
        //Spec J1850 PWM
        public const byte J1850PWM = 1;
        public const byte J1850VPW = 2;
        public const byte ISO9141 = 3;
        public const byte ISO14230_FIVE_BAUD = 4;
        public const byte ISO14230_FAST_INIT = 5;
        public const byte ISO15765_11_BIT = 6;
        public const byte ISO15765_29_BIT = 7;
        //Spec ISO15765 250kBd, 11bit
        public const byte ISO15765_11_BIT_250K = 8;
        public const byte ISO15765_29_BIT_250K = 9;
        public const byte J1939_29_BIT_250K = 10;
        public const byte USER_CAN_1 = 11;
        public const byte USER_CAN_2 = 12;
        /// <summary>
        /// The numbering jumps from 12 to 31 and again from 32 to 61, so no constant holds 13 to 30
        /// or 33 to 60; code that maps a number back to a name must not assume a dense range.
        /// </summary>
        public const byte ISO11898_11_BIT = 31;
        public const byte ISO11898_29_BIT = 32;
        public const byte SW_ISO11898_11_BIT = 61;
        /// <summary>
        /// Declared out of numeric order, with 63 before 62 and 64, so read the values, not the
        /// positions.
        /// </summary>
        public const byte SW_ISO15765_11_BIT = 63;
        public const byte SW_ISO11898_29_BIT = 62;
        public const byte SW_ISO15765_29_BIT = 64;
    }

    /// <summary>
    /// Numbering starts at 1, so default(VehicleCommunicationStatus), which is 0, matches no
    /// member, not even Unknown.
    /// </summary>
    public enum VehicleCommunicationStatus
    {
        Offline = 1,

        Communicating,

        No_COM,

        Loss_COM,

        Unknown
    }

    public enum ServiceType
    {
        SEND_RECEIVE = 1,
        SEND_ONLY = 2,
        RECEIVE_ONLY = 3,
        SEND_RECEIVE_MULTIPLE = 4,
        SEND_ONCE_RECEIVE_MULTIPLE = 5,
    }

    public enum ServiceStatus
    {
        SERVICE_CREATED = 1,
        SERVICE_RUNNING,
        SERVICE_FINISHED,
        SERVICE_CANCELLED,
        SERVICE_PAUSED
    }

    public enum ParameterType
    {
        Numeric,
        Status,
        Logistical,
        SEV,
        Discovery,
    }

    public enum SensorUpdateRates
    {
        One_Shot = 0,

        Fast_Rate = 1,

        Medium_Rate = 2,

        Slow_Rate = 3
    }

    public enum ResponseType
    {
        PositiveResponse,
        NegativeResponse,
        InvalidResponse
    }

    public enum On_Off
    {
        Off,

        On
    }

    public enum O2SensorLayout
    {
        Two_Banks = 0,

        Four_Banks = 1,
    }

    public enum EngineType
    {
        Spark = 0,

        Compression = 1,

        Unknown = 2
    }

    public delegate void UpdateBatteryVoltage(string batteryVoltage);
}
