using System;
using System.Collections.Generic;
using System.Linq;

namespace VehicleDiagnostics.Defines
{
    /// <summary>
    /// Integer status codes shared by devices and the demo vehicle. Device and transport errors are
    /// BASE_ERROR plus an offset (0x0101 to 0x0114). Vehicle command errors are
    /// OBD_COMMAND_FAILED_BASE plus an offset (0x0701 to 0x0716). The two general failures are
    /// negative through the unchecked cast: ERR_FAILED is -1 and UNKNOWN_ERROR is -2. Offsets are
    /// not listed in numeric order, so check the whole block for a clash before adding a code.
    /// </summary>
    public sealed class ResponseCodes
    {
        /// <summary>
        /// CODE: General Failure
        /// </summary>
        public const int ERR_FAILED = unchecked((int)0xFFFFFFFF); /* General Failure */
        /// <summary>
        /// CODE: Unknown Error
        /// </summary>
        public const int UNKNOWN_ERROR = unchecked((int)0xFFFFFFFE); /* Unknown Error */

        /// <summary>
        /// 0x0100 (256). Device codes must stay below 0x0700, or they overlap the vehicle command
        /// block derived from this value.
        /// </summary>
        public const int BASE_ERROR = (0x0100);
        /// <summary>
        /// CODE: Success
        /// </summary>
        public const int SUCCESS = (0x0000); /* Success */
        /// <summary>
        /// CODE: User cancelled the request
        /// </summary>
        public const int ERR_REQUEST_CANCELLED = (BASE_ERROR + 0x0001);/* User cancelled the request */
        /// <summary>
        /// CODE: Device Not Authorized
        /// </summary>
        public const int ERR_DEVICE_NOT_AUTHORIZED = (BASE_ERROR + 0x0004);/* Device Not Authorized */
        /// <summary>
        /// CODE: Device Authorization Failed
        /// </summary>
        public const int ERR_DEVICE_AUTH_FAILED = (BASE_ERROR + 0x000D);/* Device Authorization Failed */
        /// <summary>
        /// CODE: Device In Use
        /// </summary>
        public const int DEVICE_IN_USE = (BASE_ERROR + 0x0005);/* Device In Use */
        /// <summary>
        /// CODE: Device is not connected
        /// </summary>
        public const int ERR_DEVICE_NOT_CONNECTED = (BASE_ERROR + 0x0006);/* Device is not connected */
        /// <summary>
        /// CODE: Lost communications with the device
        /// </summary>
        public const int LOST_COMMUNICATIONS_WITH_DEVICE = (BASE_ERROR + 0x0007);/* Lost communications with the device */
        /// <summary>
        /// CODE: Device reading has stopped. VCI device must be restarted
        /// </summary>
        public const int DEVICE_READING_STOPPED = (BASE_ERROR + 0x0014);/* VCI device communications have stopped and must be restarted */
        /// <summary>
        /// CODE: Device Resource Not Available
        /// </summary>
        public const int RESOURCE_NOT_AVAILABLE = (BASE_ERROR + 0x0008);/* Resource not available */
        /// <summary>
        /// CODE: Error transmitting message to the device
        /// </summary>
        public const int TRANSMIT_MESSAGE_ERROR = (BASE_ERROR + 0x0009);/* Error transmitting message to the device */
        /// <summary>
        /// CODE: Error transmitting message: Invalid data received from device
        /// </summary>
        public const int TRANSMIT_ERR_INVALID_DATA_RECEIVED = (BASE_ERROR + 0x0013); /* Error transmitting message: Invalid data received from device */
        /// <summary>
        /// CODE: Error receiving message from the device
        /// </summary>
        public const int RECEIVE_MESSAGE_ERROR = (BASE_ERROR + 0x000A); /* Error reading from the device */
        /// <summary>
        /// CODE: Error Buffer Empty Response
        /// </summary>
        public const int ERR_BUFFER_EMPTY = (BASE_ERROR + 0x0011);/* Error Buffer Empty Response */
        /// <summary>
        /// CODE: Invalid Function Parameters
        /// </summary>
        public const int ERR_INVALID_PARAMETERS = (BASE_ERROR + 0x0012);/* Invalid Function Parameters */

        /// <summary>
        /// 0x0100 * 7 = 0x0700 (1792). For example, NO_RESP_FROM_VEHICLE is 0x0703 (1795). Changing
        /// BASE_ERROR moves this whole block.
        /// </summary>
        public const int OBD_COMMAND_FAILED_BASE = (BASE_ERROR * 7);
        /// <summary>
        /// CODE: General Failure
        /// </summary>
        public const int VCOMM_ERR_FAILED = (OBD_COMMAND_FAILED_BASE + 0x0001); /* General Failure */
        /// <summary>
        /// CODE: Service Not supported
        /// </summary>
        public const int SERVICE_UNSUPPORTED = (OBD_COMMAND_FAILED_BASE + 0x0002); /* Service Not supported */
        /// <summary>
        /// CODE: Error Value Out of Range
        /// </summary>
        public const int ERR_VALUE_OUT_OF_RANGE = (OBD_COMMAND_FAILED_BASE + 0x0013);/* Error Value Out of Range */
        /// <summary>
        /// CODE: No Response from Vehicle
        /// </summary>
        public const int NO_RESP_FROM_VEHICLE = (OBD_COMMAND_FAILED_BASE + 0x0003); /* No Response from Vehicle */
        /// <summary>
        /// CODE: Negative Response. No data found
        /// </summary>
        public const int NEGATIVE_RESP = (OBD_COMMAND_FAILED_BASE + 0x0006); /* Negative Response. No data found */
        /// <summary>
        /// CODE: Negative Response. Mode not supported
        /// </summary>
        public const int NEGATIVE_RESP_MODE_NOT_SUPPORTED = (OBD_COMMAND_FAILED_BASE + 0x0007); /* Negative Response. Mode not supported */
        /// <summary>
        /// CODE: Negative Response. Sub-Function not supported
        /// </summary>
        public const int NEGATIVE_RESP_SUBFUNCTION_NOT_SUPPORTED = (OBD_COMMAND_FAILED_BASE + 0x0008); /* Negative Response. Sub-Function not supported */
        /// <summary>
        /// CODE: Negative Response. Conditions not correct
        /// </summary>
        public const int NEGATIVE_RESP_CONDITIONS = (OBD_COMMAND_FAILED_BASE + 0x0009); /* Negative Response. Conditions not correct */
        /// <summary>
        /// CODE: Negative Response. Request out of range
        /// </summary>
        public const int NEGATIVE_RESP_OUT_OF_RANGE = (OBD_COMMAND_FAILED_BASE + 0x000A); /* Negative Response. Request out of range */
        /// <summary>
        /// CODE: Negative Response. Response pending
        /// </summary>
        public const int NEGATIVE_RESP_PENDING = (OBD_COMMAND_FAILED_BASE + 0x000B); /* Negative Response. Response pending */
        /// <summary>
        /// CODE: Negative Response. Repeat request later
        /// </summary>
        public const int NEGATIVE_RESP_REPEAT_REQUEST = (OBD_COMMAND_FAILED_BASE + 0x000C); /* Negative Response. Repeat request later */
        /// <summary>
        /// CODE: Fault Codes could not be successfully cleared
        /// </summary>
        public const int CODES_NOT_CLEARED = (OBD_COMMAND_FAILED_BASE + 0x000D); /* Fault Codes could not be successfully cleared */
        /// <summary>
        /// CODE: Fault Codes could not be successfully cleared. Conditions not correct
        /// </summary>
        public const int CODES_NOT_CLEARED_CONDITIONS = (OBD_COMMAND_FAILED_BASE + 0x000E); /* Fault Codes could not be successfully cleared. Conditions not correct */
        /// <summary>
        /// CODE: Unable to clear Emissions Related Systems
        /// </summary>
        public const int EMISSIONS_CODES_NOT_CLEARED = (OBD_COMMAND_FAILED_BASE + 0x000F); /* Unable to clear Emissions Related Systems */
        /// <summary>
        /// CODE: Response does not match request
        /// </summary>
        public const int ERR_INVALID_RESPONSE = (OBD_COMMAND_FAILED_BASE + 0x0010); /* Response does not match request */
        /// <summary>
        /// CODE: Could not establish communications with vehicle
        /// </summary>
        public const int ERR_INIT_FAILED = (OBD_COMMAND_FAILED_BASE + 0x0011); /* Could not establish communications with vehicle */
        /// <summary>
        /// CODE: Vehicle Bus Error
        /// </summary>
        public const int VEHICLE_BUS_ERROR = (OBD_COMMAND_FAILED_BASE + 0x0012); /* Vehicle Bus Error */
        /// <summary>
        /// CODE: Vehicle Bus Signal Feedback problem
        /// </summary>
        public const int FEEDBACK_ERROR = (OBD_COMMAND_FAILED_BASE + 0x0015); /* Vehicle Bus Signal Feedback problem */
        /// <summary>
        /// CODE: Request only partly successful
        /// </summary>
        public const int PARTIAL_SUCCESS = (OBD_COMMAND_FAILED_BASE + 0x0016); /* Request only partly successful */


        /// <summary>
        /// Filled once by the static constructor. Dictionary.Add throws on a duplicate key, so two
        /// constants with the same value make type initialization fail. The first GetStatusMessage
        /// call then throws TypeInitializationException.
        /// </summary>
        static readonly Dictionary<int, string> _resultMessage = new Dictionary<int, string>();
        static ResponseCodes()
        {
            _resultMessage.Add(SUCCESS, "Success");
            _resultMessage.Add(ERR_FAILED, "General Failure");
            // This entry must stay, because GetStatusMessage falls back to it for every
            // unregistered code.
            _resultMessage.Add(UNKNOWN_ERROR, "Unknown Error"); 

            _resultMessage.Add(ERR_REQUEST_CANCELLED, "Request cancelled by user"); /* User cancelled the request */
            _resultMessage.Add(ERR_DEVICE_NOT_AUTHORIZED, "Device not authorized or request invalid"); /* Device Not Authorized */
            _resultMessage.Add(ERR_DEVICE_AUTH_FAILED, "Device authorization failed"); /* Device Authorization Failed */
            _resultMessage.Add(DEVICE_IN_USE, "Device in use");
            _resultMessage.Add(RESOURCE_NOT_AVAILABLE, "Resource not available"); /* Resource not available */
            _resultMessage.Add(ERR_DEVICE_NOT_CONNECTED, "No communications with vehicle interface");
            _resultMessage.Add(DEVICE_READING_STOPPED, "Device reading stopped. VCI needs to be restarted");
            _resultMessage.Add(LOST_COMMUNICATIONS_WITH_DEVICE, "Lost communications with vehicle interface");
            _resultMessage.Add(TRANSMIT_MESSAGE_ERROR, "Error transmitting message to VCI");
            _resultMessage.Add(RECEIVE_MESSAGE_ERROR, "Response contained invalid or missing data");
            _resultMessage.Add(ERR_BUFFER_EMPTY, "Error Buffer Empty"); /* Error Buffer Empty Response */
            // The same text is used for NEGATIVE_RESP_MODE_NOT_SUPPORTED and
            // NEGATIVE_RESP_SUBFUNCTION_NOT_SUPPORTED, so only Code tells these apart.
            _resultMessage.Add(ERR_INVALID_PARAMETERS, "Parameter not supported by current system");

            _resultMessage.Add(VCOMM_ERR_FAILED, "General Vehicle Communications Error");
            _resultMessage.Add(SERVICE_UNSUPPORTED, "Service not supported");  /* Service Not supported */
            // Shares its text with NEGATIVE_RESP_OUT_OF_RANGE.
            _resultMessage.Add(ERR_VALUE_OUT_OF_RANGE, "Negative Response. Request out of range");
            _resultMessage.Add(NO_RESP_FROM_VEHICLE, "No response from vehicle"); /* No Response from Vehicle */
            _resultMessage.Add(NEGATIVE_RESP, "Negative Response"); /* Negative Response. No data found */
            _resultMessage.Add(NEGATIVE_RESP_MODE_NOT_SUPPORTED, "Parameter not supported by current system"); /* Negative Response. Mode not supported */
            _resultMessage.Add(NEGATIVE_RESP_SUBFUNCTION_NOT_SUPPORTED, "Parameter not supported by current system");
            _resultMessage.Add(NEGATIVE_RESP_CONDITIONS, "Negative Response. Conditions not correct"); /* Negative Response. Conditions not correct */
            _resultMessage.Add(NEGATIVE_RESP_OUT_OF_RANGE, "Negative Response. Request out of range"); /* Negative Response. Request out of range */
            _resultMessage.Add(NEGATIVE_RESP_PENDING, "Negative Response. Response pending"); /* Negative Response. Response pending */
            _resultMessage.Add(NEGATIVE_RESP_REPEAT_REQUEST, "Negative Response. Repeat request later"); /* Negative Response. Repeat request later */
            _resultMessage.Add(CODES_NOT_CLEARED, "Diagnostic Trouble Codes could not be cleared successfully");
            _resultMessage.Add(CODES_NOT_CLEARED_CONDITIONS, "Trouble Codes not cleared. Conditions not correct."); /* Fault Codes could not be successfully cleared. Conditions not correct */
            _resultMessage.Add(EMISSIONS_CODES_NOT_CLEARED, "Unable to clear Emissions Related Systems"); /* Unable to clear Emissions Related Systems */
            _resultMessage.Add(ERR_INVALID_RESPONSE, "Response does not match request"); /* Response does not match request */
            _resultMessage.Add(TRANSMIT_ERR_INVALID_DATA_RECEIVED, "VCI received invalid data");
            _resultMessage.Add(ERR_INIT_FAILED, "Communications could not be established with vehicle");
            _resultMessage.Add(VEHICLE_BUS_ERROR, "Vehicle Bus Error");
            _resultMessage.Add(FEEDBACK_ERROR, "Vehicle Bus Error - Signal Feedback Problem"); /* Vehicle Bus Signal Feedback problem */
            _resultMessage.Add(PARTIAL_SUCCESS, "Request partially successful");
        }

        /// <summary>
        /// Never returns null for a missing key. Any code without an entry, such as BASE_ERROR
        /// itself or 0x0700, yields "Unknown Error".
        /// </summary>
        static public string GetStatusMessage(int code)
        {
            if (_resultMessage.ContainsKey(code) == true)
            {
                return _resultMessage[code];
            }
            else
                return _resultMessage[UNKNOWN_ERROR];
        }
    }

    /// <summary>
    /// Members alias ResponseCodes values, so casting between int and the enum keeps the code. The
    /// value, not the member name, picks the message. For example,
    /// GetStatusMessage((int)VCI_RESPONSE_NEGATIVE) returns "VCI received invalid data".
    /// </summary>
    public enum ErrorCode
    {
        VCI_SUCCESS = ResponseCodes.SUCCESS,
        VCI_RESPONSE_ERROR = ResponseCodes.ERR_INVALID_RESPONSE, /* reply is not the one awaited: read again */
        VCI_RESPONSE_NEGATIVE = ResponseCodes.TRANSMIT_ERR_INVALID_DATA_RECEIVED,
        /// <summary>
        /// The stored value is NEGATIVE_RESP_PENDING, 0x070B (1803).
        /// </summary>
        VCI_RESPONSE_NEGATIVE_SERVICE_NOT_SUPPORTED_IN_ACTIVE_SESSION = ResponseCodes.NEGATIVE_RESP_PENDING, /* negative response code 0x78 */
        VCI_ERR_ASYNC_CALL_CANCELLED = ResponseCodes.ERR_REQUEST_CANCELLED
    }

    /// <summary>
    /// Same aliasing as ErrorCode. RESULT_UNKNOWN_FAILURE is -2, and RESULT_PARTIAL_SUCCESS is
    /// 0x0716, which is not SUCCESS.
    /// </summary>
    public enum ResponseStatusCodes
    {
        RESULT_SUCCESS = ResponseCodes.SUCCESS,
        RESULT_CANT_CONNECT = ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE,
        RESULT_DEVICE_NOT_FOUND = ResponseCodes.ERR_DEVICE_NOT_CONNECTED,
        RESULT_CONNECTION_FAILED = ResponseCodes.ERR_INIT_FAILED,
        RESULT_PARTIAL_SUCCESS = ResponseCodes.PARTIAL_SUCCESS,
        RESULT_PERMISSION_DENIED = ResponseCodes.ERR_DEVICE_NOT_AUTHORIZED,
        RESULT_UNKNOWN_COMMAND = ResponseCodes.ERR_INVALID_PARAMETERS, /* reply "unknown_command" */
        RESULT_UNKNOWN_FAILURE = ResponseCodes.UNKNOWN_ERROR
    }

    /// <summary>
    /// Pairs a code with display text. Code and Message are independent setters, so assigning Code
    /// later does not refresh Message.
    /// </summary>
    public class ResponseStatus
    {
        public int Code { get; set; }
        /// <summary>
        /// True only for exactly SUCCESS (0). PARTIAL_SUCCESS and every other code give false.
        /// </summary>
        public bool Result
        {
            get
            {
                if (Code == ResponseCodes.SUCCESS)
                    return true;
                else
                    return false;
            }
        }

        public string Message { get; set; }

        /// <summary>
        /// Code 0 with the message "Success".
        /// </summary>
        public ResponseStatus() : this(ResponseCodes.SUCCESS)
        {
        }

        /// <summary>
        /// Runs the code constructor first, so the table lookup happens and is then overwritten by
        /// the given message, even when that message is null.
        /// </summary>
        public ResponseStatus(int code, string message):this(code)
        {
            Message = message;
        }

        /// <summary>
        /// Message comes from the table, and any unregistered code gets "Unknown Error".
        /// </summary>
        public ResponseStatus(int code)
        {
            Code = code;
            Message = ResponseCodes.GetStatusMessage(code);
        }
    }
}
