using JalvoRix.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using VehicleDiagnostics.Diag;
using VehicleDiagnostics.Diag.Obd2;
using VehicleDiagnostics.Services;
using VehicleDiagnostics.Services.DiagServices;
using VehicleDiagnostics.Services.DiagServices.Obd;
using VehicleDiagnostics.Services.ELM327Services;

namespace VehicleDiagnostics
{
    /// <summary>
    /// Talks to an ELM327 adapter with AT text commands, and each reply ends at the "&gt;" prompt.
    /// Device fields read "Unknown" until InitializeDevice fills them.
    /// </summary>
    public class ELM327Client : ScantoolClient
    {
        private const string UNKNOWN_VALUE = "Unknown";

        private const int ERR_NONE = 0;
        private const int ERR_UNKNOWN = -1;
        private const int ERR_NO_DATA = 263;
        private const int ERR_INVALID_RESPONSE_FORMAT = 266;
        private const int ERR_END_PARAMS = 273;
        private const int ERR_UNSUPPORTED = 274;
        private const int ERR_INVALID_COMMAND = 275;
        private const int ERR_RESPONSE_INTERRUPTED = 276;
        private const int ERR_NO_DATA_MSG = 1795;
        private const int ERR_STARTUP = 1809;
        private const int ERR_BUS_INIT = 1809;
        private const int ERR_INVALID_BUS_FORMAT = 1810;
        private const int ERR_INVALID_PARAMETER = 1811;
        private const int ERR_FB_ERROR = 1813;

        /// <summary>
        /// Every request sent through ExecuteVcommServiceAsync gets this 8 s wait, replacing
        /// whatever timeout its command carried.
        /// </summary>
        private const int VCOMM_BLOCK_TIMEOUT_MS = 8000;

        private string _elm327firmwareVersion;

        private string _programmableParameters;

        /// <summary>
        /// Gets or sets a flag if the Auto Detect Protocol functionality of the ELM327 should be used.
        /// </summary>
        public bool AutoDetectProtocol { get; set; }

        protected string _manufacturerInfo;

        /// <summary>
        /// Gets the ELM327 device manufacturer information.
        /// The device must have been polulated from a successfull call to the InitializeDevice method.
        /// </summary>
        public string ManufacturerInfo { get { return _manufacturerInfo; } }

        protected string _serialNumber;

        /// <summary>
        /// Gets the ELM327 device serial number.
        /// The device must have been polulated from a successfull call to the InitializeDevice method.
        /// </summary>
        public string SerialNumber { get { return _serialNumber; } }

        protected string _deviceInformation;//AT@1

        /// <summary>
        /// Gets the ELM327 device information.
        /// The device must have been polulated from a successfull call to the InitializeDevice method.
        /// </summary>
        public string DeviceInformation { get { return _deviceInformation; } }

        protected string _firmwareVersion;

        /// <summary>
        /// Gets the ELM327 firmware version.
        /// The device must have been polulated from a successfull call to the InitializeDevice method.
        /// </summary>
        public string FirmwareVersion { get { return _firmwareVersion; } }

        protected BusProtocol _busProtocol;

        /// <summary>
        /// Gets the ELM327 bus protocol.
        /// The device must have been polulated from a successfull call to the InitializeDevice method.
        /// </summary>
        public BusProtocol BusProtocol
        {
            get { return _busProtocol; }
            protected set { _busProtocol = value; }
        }

        /// <summary>
        /// A flag which indicates if the communications protocol is CAN.
        /// The device must have been polulated from a successfull call to the InitializeDevice method.
        /// </summary>
        public bool ProtocolCAN
        {
            get
            {
                if (_busProtocol == null) return false;
                else
                    return _busProtocol.IsCAN;
            }
        }

        /// <summary>
        /// A flag which indicates if the communications protocol is CAN 11 Bit.
        /// The device must have been polulated from a successfull call to the InitializeDevice method.
        /// </summary>
        public bool Protocol11BitCAN
        {
            get
            {
                if (_busProtocol == null) return false;
                else
                    return _busProtocol.IsCAN_11_Bit;
            }
        }

        protected bool _showHeader;

        /// <summary>
        /// Gets a flag the communications protocol is configured to show header information.
        /// The device must have been polulated from a successfull call to the InitializeDevice method.
        /// </summary>
        public bool ShowHeader
        {
            get { return _showHeader; }
            protected set { _showHeader = value; }
        }


        /// <summary>
        /// Constructor for the <see cref="ELM327Client"/> class.  If this constructor is used to create the class, the only supported
        /// communications mode is Direct Streaming mode.
        /// </summary>
        /// <param name="inputStream">The data input stream for the communications device.</param>
        /// <param name="outputStream">The data output stream for the communications device.</param>
        /// <param name="logger">A logger instance.</param>
        public ELM327Client(Stream inputStream, Stream outputStream, ILogger logger = null)
            : this(null, logger)
        {
            _deviceStream = new DeviceStream(inputStream, outputStream);
        }


        /// <summary>
        /// Constructor for the <see cref="ELM327Client"/> class.  This constructor initializes
        /// the data members used to communication with the ELM327 device.  
        /// </summary>
        /// <param name="deviceComm">The <see cref="IDeviceCommunications"/> implementation to use.  If the default, a null will be passeded, then
        /// the direct mode streaming will be enabled.</param>
        /// <param name="logger">A logger instance.</param>
        public ELM327Client(IDeviceCommunications deviceComm = null, ILogger logger = null) : base(deviceComm, logger)
        {
            BufferSize = 512;

            // The adapter prints ">" when it is ready for the next command, so ">" marks the end
            // of a reply; "\r" ends each line.
            EOL = ">";

            EOM = "\r";

            //Reset device info
            _serialNumber = string.Empty;
            _deviceInformation = string.Empty;
            _firmwareVersion = string.Empty;

            AutoDetectProtocol = false;

            _busProtocol = null;
            _showHeader = false;

            // These assignments override the empty strings above. InitializeDevice compares
            // _firmwareVersion with UNKNOWN_VALUE to decide whether to fall back to the reset
            // reply, so this sentinel must stay.
            _elm327firmwareVersion = UNKNOWN_VALUE;
            _manufacturerInfo = UNKNOWN_VALUE;
            _serialNumber = UNKNOWN_VALUE;
            _deviceInformation = UNKNOWN_VALUE;
            _firmwareVersion = UNKNOWN_VALUE;

        }



        /// <summary>
        /// Method to initialize the ELM327 communications device.  This method needs to be called before attempting
        /// to communicate with the device.  
        /// </summary>
        /// <returns>Returns a status code. 0 is returned if successful.</returns>
        public async Task<int> InitializeDevice()
        {
            int errCode = ERR_STARTUP;
            // The steps must run in this order. The reset and the defaults return the adapter to
            // its default settings, so any setting written before them would be lost. Echo, line
            // feeds, spaces and headers are switched off only afterwards, so replies reach the
            // parsers without echoed commands or header bytes.
            Dictionary<ConfigurationParameters, object> startupParameters = new Dictionary<ConfigurationParameters, object>()
            {
                { ConfigurationParameters.RESET_VCI, null},
                { ConfigurationParameters.SET_DEFAULTS, null},
                { ConfigurationParameters.LOOPBACK, On_Off.Off},
                { ConfigurationParameters.LINE_FEED, On_Off.Off},
                { ConfigurationParameters.PRINT_SPACES, On_Off.Off},
                { ConfigurationParameters.SHOW_HEADERS, On_Off.Off},
            };

            //Read programmable parameters
            await ReadProgrammableParametersAsync();

            // The first failing write stops the loop, and the later settings are not sent. The
            // result of the programmable-parameter read above never affects errCode.
            foreach (var kvp in startupParameters)
            {
                errCode = await WriteConfigurationParameterAsync(kvp.Key, kvp.Value);
                if (ERR_NONE != errCode) break;
            }

            // Identity strings are read only after every setting succeeded. A failed read leaves
            // "Unknown" and does not change the returned status.
            if (ERR_NONE == errCode)
            {
                await RetrieveDeviceFirmwareVersionAsync();
                await RetrieveSerialNumberAsync();
                await RetrieveManufacturerIdStringAsync();
                await RetrieveDeviceInformationAsync();
            }

            //If the device firmware string wasn't retrieved, used the firmware string from the ELM327
            if (_firmwareVersion.Equals(UNKNOWN_VALUE)) _firmwareVersion = _elm327firmwareVersion;

            // ParseTextResponse maps a "NO DATA" or "CAN ERROR" text reply to ERR_NO_DATA_MSG. It
            // is reported here as ERR_NO_DATA so callers test a single code.
            if (ERR_NO_DATA_MSG == errCode) errCode = ERR_NO_DATA;

            return errCode;
        }


        /// <summary>
        /// Writes a single ELM327 configuration parameter value to the VCI.
        /// </summary>
        /// <param name="parameter">The <see cref="ConfigurationParameters"/> value which identifies configuration parameter being written.</param>
        /// <returns>Returns a status code.  0 is returned if successful.</returns>
        public async Task<int> WriteConfigurationParameterAsync(ConfigurationParameters parameter)
        {
            return await WriteConfigurationParameterAsync(parameter, null);
        }

        /// <summary>
        /// Write a value to a ELM327 configuration parameter.
        /// </summary>
        /// <param name="parameter">The parameter being written to.</param>
        /// <param name="value">The value being written to the parameter.</param>
        /// <returns>A status code.  0 is returned if the paramter is successfully writtne to the VCI.</returns>
        public async Task<int> WriteConfigurationParameterAsync(ConfigurationParameters parameter, Object value)
        {
            // A null value selects the no-argument overload, which handles only RESET_VCI,
            // WARM_RESET and SET_DEFAULTS. Otherwise the boxed value must have exactly the type
            // the case casts to: On_Off, string, byte[], byte, or int for TIMEOUT_MS. A boxed int
            // passed for SET_PROTOCOL throws InvalidCastException.
            if (Logger != null) Logger.Log("Writting Configuration Paramter for " + parameter.ToString(), LogType.VCI);
            int errorCode = ERR_UNKNOWN;
            if (value == null)
            {
                errorCode = await writeConfigurationParameterAsync(parameter);
            }
            else
            {
                switch (parameter)
                {
                    case ConfigurationParameters.LINE_FEED:
                    case ConfigurationParameters.LOOPBACK:
                    case ConfigurationParameters.ALLOW_LONG_MESSAGES:
                    case ConfigurationParameters.SHOW_HEADERS:
                    case ConfigurationParameters.CAN_AUTO_FORMAT:
                    case ConfigurationParameters.FLOW_CONTROL_ON_OFF:
                    case ConfigurationParameters.PRINT_SPACES:
                        errorCode = await writeConfigurationParameterAsync(parameter, (On_Off)value);
                        break;
                    case ConfigurationParameters.CAN_ID_FILTER:
                    case ConfigurationParameters.CAN_ID_MASK:
                    case ConfigurationParameters.FLOW_CONTROL_MSG:
                    case ConfigurationParameters.FLOW_CONTROL_HEADER:
                    case ConfigurationParameters.SET_BAUD_RATE:
                    case ConfigurationParameters.SET_KEEP_ALIVE_MSG:
                        errorCode = await writeConfigurationParameterAsync(parameter, (string)value);
                        break;
                    case ConfigurationParameters.CAN_RECV_ADDRESS:
                    case ConfigurationParameters.RECV_ADDRESS:
                    case ConfigurationParameters.SET_HEADER:
                        // Dashes are removed and leading zeros trimmed. Bytes {0x07, 0xE0} give
                        // "07-E0", then "07E0", then "7E0".
                        string svalue = BitConverter.ToString((byte[])value).Replace("-", " ").Replace(" ", "").TrimStart('0');
                        errorCode = await writeConfigurationParameterAsync(parameter, svalue);
                        break;
                    case ConfigurationParameters.TESTER_ADDRESS:
                    case ConfigurationParameters.ADAPTIVE_TIMING:
                    case ConfigurationParameters.CAN_PRIORITY:
                    case ConfigurationParameters.FLOW_CONTROL_MODE:
                    case ConfigurationParameters.SET_PROTOCOL:
                    case ConfigurationParameters.SET_INIT_ADDR:
                        errorCode = await writeConfigurationParameterAsync(parameter, (byte)value);
                        // The cached protocol changes only after the adapter accepted
                        // SET_PROTOCOL, so a rejected request keeps the old value.
                        if ((ERR_NONE == errorCode) && (ConfigurationParameters.SET_PROTOCOL == parameter))
                            _busProtocol = BusProtocol.GetBusProtocol((byte)value);
                        break;
                    //Convert milliseconds to ELM321 time (ms / 4)
                    case ConfigurationParameters.TIMEOUT_MS:
                        // The value is divided by 4 as an integer and then cut to its low byte.
                        // 200 ms gives 50, sent as "ATST32". 1020 ms gives 255 (0xFF), the largest
                        // that fits. 1100 ms gives 275, and 275 & 0xFF = 19, sent as "ATST13".
                        int val = (int)value / 4;
                        errorCode = await writeConfigurationParameterAsync(parameter, (byte)(val & 0xFF));
                        break;
                    default:
                        errorCode = ERR_UNSUPPORTED;
                        break;
                }
            }

            // ERR_END_PARAMS is reported as ERR_NO_DATA, the same mapping used by the other
            // service paths in this class.
            if (ERR_END_PARAMS == errorCode) errorCode = ERR_NO_DATA;

            return errorCode;
        }

        /// <summary>
        /// Sets the configuration parameter which takes a string.
        /// </summary>
        /// <param name="parameter">The <see cref="ConfigurationParameters"/> value which identifies configuration parameter being written.</param>
        /// <param name="value">The value corresponding to the configuration parameter.</param>
        /// <returns>Returns a status code.  0 is returned if successful.</returns>
        protected async Task<int> writeConfigurationParameterAsync(ConfigurationParameters parameter, string value)
        {
            // The value is appended to the AT prefix without a separator. For example, SET_HEADER
            // with "7E0" sends "ATSH7E0\r" and waits up to 3 s for "OK". An unlisted parameter
            // returns ERR_UNSUPPORTED without sending anything.
            int errorCode = ERR_UNKNOWN;
            string command = null;
            switch (parameter)
            {
                case ConfigurationParameters.SET_HEADER:
                    command = "ATSH";
                    break;
                case ConfigurationParameters.SET_KEEP_ALIVE_MSG:
                    command = "ATWM";
                    break;
                case ConfigurationParameters.SET_BAUD_RATE:
                    command = "ATIB";
                    break;
                case ConfigurationParameters.CAN_ID_FILTER:
                    command = "ATCF";
                    break;
                case ConfigurationParameters.CAN_ID_MASK:
                    command = "ATCM";
                    break;
                case ConfigurationParameters.CAN_RECV_ADDRESS:
                    command = "ATCRA";
                    break;
                case ConfigurationParameters.RECV_ADDRESS:
                    command = "ATSR";
                    break;
                case ConfigurationParameters.FLOW_CONTROL_MSG:
                    command = "ATFCSD";
                    break;
                case ConfigurationParameters.FLOW_CONTROL_HEADER:
                    command = "ATFCSH";
                    break;
                default:
                    errorCode = ERR_UNSUPPORTED;
                    break;
            }

            if (command != null)
            {
                errorCode = await ExecuteServiceAsync<string>(new ELM327WriteCongiurationParameterService(new ELM327Command() { CommandJson = command + value + "\r", Command = "OK", Timeout = 3000 }));
            }

            return errorCode;
        }

        /// <summary>
        /// Sets the specified configuration parameter.  
        /// </summary>
        /// <param name="parameter">The <see cref="ConfigurationParameters"/> value which identifies configuration parameter being written.</param>
        /// <returns>Returns a status code.  0 is returned if successful.</returns>
        protected async Task<int> writeConfigurationParameterAsync(ConfigurationParameters parameter)
        {
            // The reset commands go through ResetVciAsync so the reply buffer is drained
            // afterwards. ATD is given 5 s for its "OK".
            int errorCode = ERR_UNKNOWN;
            switch (parameter)
            {
                case ConfigurationParameters.RESET_VCI:
                    errorCode = await ResetVciAsync("ATZ\r");
                    break;
                case ConfigurationParameters.WARM_RESET:
                    errorCode = await ResetVciAsync("ATWS\r");
                    break;
                case ConfigurationParameters.SET_DEFAULTS:
                    ELM327WriteCongiurationParameterService setDefaultsService = new ELM327WriteCongiurationParameterService(new ELM327Command() { Command = "OK", CommandJson = "ATD\r", Timeout = 5000 });
                    errorCode = await ExecuteServiceAsync<string>(setDefaultsService);
                    break;
                default:
                    errorCode = ERR_UNSUPPORTED;
                    break;
            }
            return errorCode;
        }

        /// <summary>
        /// Sets the configuraiton parameter which takes a byte as the parameter value.
        /// </summary>
        /// <param name="parameter">The <see cref="ConfigurationParameters"/> value which identifies configuration parameter being written.</param>
        /// <param name="value">The byte value for the configuration parameter.</param>
        /// <returns>Returns a status code.  0 is returned if successful.</returns>
        protected async Task<int> writeConfigurationParameterAsync(ConfigurationParameters parameter, byte value)
        {
            // errorCode starts at ERR_NONE and changes only on failed validation or an unlisted
            // parameter, so a command is sent only when a case set the prefix. "{0:X}" does not
            // pad: protocol 6 becomes "6", giving "ATSP6\r", or "ATSPA6\r" with automatic
            // detection.
            int errorCode = ERR_NONE;
            string command = string.Empty;
            ELM327Command ecmd = new ELM327Command() { Command = "OK", Timeout = 3000 };
            string pvalue = string.Format("{0:X}", value);
            switch (parameter)
            {
                case ConfigurationParameters.TESTER_ADDRESS:
                    command = "ATTA";
                    break;
                case ConfigurationParameters.SET_PROTOCOL:
                    // Automatic detection gets 10 s instead of 4 s because the adapter may try
                    // several protocols before answering.
                    if (AutoDetectProtocol)
                    {
                        command = "ATSPA";
                        ecmd.Timeout = 10000;
                    }
                    else
                    {
                        command = "ATSP";
                        ecmd.Timeout = 4000;
                    }
                    break;
                case ConfigurationParameters.TIMEOUT_MS:
                    command = "ATST";
                    pvalue = value.ToString("X");
                    // A zero value is sent as two digits, "ATST00".
                    pvalue = pvalue.Equals("0") ? "00" : pvalue;
                    break;
                case ConfigurationParameters.SET_INIT_ADDR:
                    command = "ATIIA";
                    break;
                case ConfigurationParameters.CAN_PRIORITY:
                    command = "ATCP";
                    break;
                // A byte is never negative, so only the upper bound matters here and below. Values
                // of 3 and above return ERR_INVALID_PARAMETER without sending.
                case ConfigurationParameters.ADAPTIVE_TIMING:
                    //Validate value
                    if ((value >= 0) && (value <= 2)) command = "ATAT";
                    else errorCode = ERR_INVALID_PARAMETER;
                    break;
                case ConfigurationParameters.FLOW_CONTROL_MODE:
                    //Validate value
                    if ((value >= 0) && (value <= 2)) command = "ATFCSM";
                    else errorCode = ERR_INVALID_PARAMETER;
                    break;
                default:
                    errorCode = ERR_UNSUPPORTED;
                    break;
            }

            if (errorCode == ERR_NONE)
            {
                ecmd.CommandJson = command + pvalue + "\r";
                ELM327WriteCongiurationParameterService service = new ELM327WriteCongiurationParameterService(ecmd);
                errorCode = await ExecuteServiceAsync<string>(service);

            }

            return errorCode;
        }

        /// <summary>
        /// Sets the configuraiton parameter which takes an On or Off value as the parameter value.
        /// </summary>
        /// <param name="parameter">The <see cref="ConfigurationParameters"/> value which identifies configuration parameter being written.</param>
        /// <param name="value">The On/Off value for the configuraiton parameter.</param>
        /// <returns>Returns a status code.  0 is returned if successful.</returns>
        protected async Task<int> writeConfigurationParameterAsync(ConfigurationParameters parameter, On_Off value)
        {
            // Each setting maps to a fixed AT command with a 1 or 0 suffix, or AL/NL for long
            // messages, and waits up to 3 s for "OK".
            ELM327Command ecmd = new ELM327Command() { Command = "OK", Timeout = 3000 };
            switch (parameter)
            {
                case ConfigurationParameters.LINE_FEED:
                    if (value == On_Off.On) ecmd.CommandJson = "ATL1\r";
                    else ecmd.CommandJson = "ATL0\r";
                    break;
                case ConfigurationParameters.LOOPBACK:
                    if (value == On_Off.On) ecmd.CommandJson = "ATE1\r";
                    else ecmd.CommandJson = "ATE0\r";
                    break;
                case ConfigurationParameters.ALLOW_LONG_MESSAGES:
                    if (value == On_Off.On) ecmd.CommandJson = "ATAL\r";
                    else ecmd.CommandJson = "ATNL\r";
                    break;
                case ConfigurationParameters.SHOW_HEADERS:
                    // _showHeader follows the requested value as soon as the command is built,
                    // before the adapter replies. ParseResponsesCAN reads it through ShowHeader.
                    if (value == On_Off.On)
                    {
                        ecmd.CommandJson = "ATH1\r";
                        _showHeader = true;
                    }
                    else
                    {
                        ecmd.CommandJson = "ATH0\r";
                        _showHeader = false;
                    }
                    break;
                case ConfigurationParameters.CAN_AUTO_FORMAT:
                    if (value == On_Off.On) ecmd.CommandJson = "ATCAF1\r";
                    else ecmd.CommandJson = "ATCAF0\r";
                    break;
                case ConfigurationParameters.FLOW_CONTROL_ON_OFF:
                    if (value == On_Off.On) ecmd.CommandJson = "ATCFC1\r";
                    else ecmd.CommandJson = "ATCFC0\r";
                    break;
                case ConfigurationParameters.PRINT_SPACES:
                    if (value == On_Off.On) ecmd.CommandJson = "ATS1\r";
                    else ecmd.CommandJson = "ATS0\r";
                    break;
            }

            ELM327WriteCongiurationParameterService service = new ELM327WriteCongiurationParameterService(ecmd);
            return await ExecuteServiceAsync<string>(service);
        }

        /// <summary>
        /// Resets the VCI.  All the configuration parameters revert to its default settings.  
        /// </summary>
        /// <param name="command"></param>
        /// <returns>Returns a status code.  0 is returned if successful.</returns>
        protected async Task<int> ResetVciAsync(string command = "ATZ\r")
        {
            // The firmware field is cleared first so a failed reset cannot leave a stale value. On
            // success, the reset reply is kept as the fallback firmware string used by
            // InitializeDevice.
            if (Logger != null) Logger.Log("Reseting OBD Device.", LogType.VCI);

            _firmwareVersion = UNKNOWN_VALUE; //Reset ELM323 device firmware version
            ELM327ResetService resetService = new ELM327ResetService(command);
            await ExecuteServiceAsync<string>(resetService);
            if (resetService.Result == ERR_NONE)
            {
                _elm327firmwareVersion = resetService.ConvertedResponse;
                string cachedLine;
                // Lines queued by the reset are discarded so the next read does not pick them up
                // as its reply.
                do
                {
                    cachedLine = null;
                } while (_messageBuffer.TryTake(out cachedLine) && (_messageBuffer.Count > 0));
            }
            return resetService.Result;
        }

        /// <summary>
        /// Retrieves the header information from all the ECUs on CAN communication protocols.  This method turns on 
        /// Show Headers (if currently turned off), retrieves the ECU header information, then turns Show Headers back off.
        /// The Monitor Status parameter #01 is retrieved from the ECUs.
        /// </summary>
        /// <returns>A list of ECU header strings.</returns>
        public async Task<List<string>> LearnECUHeadersAsync()
        {
            List<string> headers = new List<string>();

            // If switching headers on fails, no request is sent and an empty list is returned. The
            // status of switching them back off is not returned to the caller.
            int errorCode = await WriteConfigurationParameterAsync(ConfigurationParameters.SHOW_HEADERS, On_Off.On);
            if (errorCode == ERR_NONE)
            {
                var readMonitorStatusService = new ObdReadParameterServiceRaw(Constants.Mode01, Constants.PID_Monitor_Status, default(byte?), Logger);
                errorCode = await ExecuteVcommServiceAsync(readMonitorStatusService);
                headers = readMonitorStatusService.ConvertedResponse;
                //format each header for proper 8 characters
                for (int i = 0; i < headers.Count; i++)
                {
                    // Keeps the first 8 characters, the header width. A 29-bit header is 8 hex
                    // digits, and on 11-bit CAN ParseResponsesCAN pads the 3-digit id with
                    // "00000", so "7E8..." becomes "000007E8".
                    headers[i] = (headers[i].Length > 8) ? headers[i].Substring(0, 8) : headers[i];
                    if (Logger != null) Logger.Log("ECU Header: " + headers[i], LogType.VCI);
                }

                errorCode = await WriteConfigurationParameterAsync(ConfigurationParameters.SHOW_HEADERS, On_Off.Off);
            }

            return headers;
        }


        /// <summary>
        /// Retrieves the configuration parameters which can be programmed by the OEM on an ELM327 device.
        /// </summary>
        /// <returns>Returns a status code.  0 is returned if successful.</returns>
        protected async Task<int> ReadProgrammableParametersAsync()
        {
            if (Logger != null) Logger.Log("Reading programmable parameters.", LogType.VCI);

            ELM327Service readParamService = new ELM327Service(new ELM327ReadProgrammableParametersCommand());
            await ExecuteServiceAsync<string>(readParamService);
            if (readParamService.Result == ERR_NONE)
            {
                // Kept only when the read succeeds; otherwise the previous value stays.
                _programmableParameters = readParamService.ConvertedResponse;
            }

            return readParamService.Result;
        }


        /// <summary>
        /// Sets the value for a programmable parameter.
        /// </summary>
        /// <param name="parameter">The programmable parameter number in hex.</param>
        /// <param name="value">The value for the programmable parameter.</param>
        /// <returns></returns>
        protected async Task<int> SetProgrammableParameterAsync(byte parameter, byte value)
        {
            if (Logger != null) Logger.Log("Setting parameter " + parameter.ToString("X2") + " to value " + value.ToString("X2") + ".", LogType.VCI);
            // Parameter and value are two uppercase hex digits each, so parameter 0x0C with value
            // 0xFF sends "ATPP0CSVFF\r".
            string command = "ATPP" + parameter.ToString("X2") + "SV" + value.ToString("X2") + "\r";
            ELM327Service setParameterService = new ELM327Service(new ELM327Command()
            {
                Command = "OK",
                Timeout = 4000,
                CommandJson = command
            });
            await ExecuteServiceAsync<string>(setParameterService);
            return setParameterService.Result;
        }


        /// <summary>
        /// Activates a programmable parameter.
        /// </summary>
        /// <param name="parameter">The programmable parameter number in hex.</param>
        /// <returns>ACK from device if successful.  NACK if bad command or parameter number.</returns>
        protected async Task<int> ActivateProgrammableParameterAsync(byte parameter)
        {
            if (Logger != null) Logger.Log("Activating parameter: " + parameter.ToString("X2") + ".", LogType.VCI);
            // Parameter 0x0C sends "ATPP0CON\r"; a reply other than "OK" comes back as a non-zero
            // status.
            string command = "ATPP" + parameter.ToString("X2") + "ON\r";
            ELM327Service activateParameterService = new ELM327Service(new ELM327Command()
            {
                Command = "OK",
                Timeout = 4000,
                CommandJson = command
            });
            await ExecuteServiceAsync<string>(activateParameterService);
            return activateParameterService.Result;
        }


        /// <summary>
        /// Deactivates a programmable parameter.
        /// </summary>
        /// <param name="parameter">The programmable parameter number in hex.</param>
        /// <returns>ACK from device if successful.  NACK if bad command or parameter number.</returns>
        protected async Task<int> DeactivateProgrammableParameterAsync(byte parameter)
        {
            if (Logger != null) Logger.Log("Deactivating parameter: " + parameter.ToString("X2") + ".", LogType.VCI);
            string command = "ATPP" + parameter.ToString("X2") + "OFF\r";
            ELM327Service deActivateParameterService = new ELM327Service(new ELM327Command()
            {
                Command = "OK",
                Timeout = 4000,
                CommandJson = command
            });
            await ExecuteServiceAsync<string>(deActivateParameterService);
            return deActivateParameterService.Result;
        }


        /// <summary>
        /// Retrieves information about the ELM327 device.   If successful, The value can be obtained from the device.
        /// </summary>
        protected async Task RetrieveDeviceInformationAsync()
        {
            // Each identity field is set to "Unknown" before its read, so a failed read never
            // leaves a value from an earlier device.
            _deviceInformation = UNKNOWN_VALUE;
            ELM327RetrieveDeviceInformationService retrieveDeviceInfoService = new ELM327RetrieveDeviceInformationService();
            await ExecuteServiceAsync<string>(retrieveDeviceInfoService);
            if (retrieveDeviceInfoService.Result == ERR_NONE)
            {
                _deviceInformation = retrieveDeviceInfoService.ConvertedResponse;
            }
        }

        /// <summary>
        /// Retrieves the device firmware version.  If successful, The value can be obtained from the device.
        /// </summary>
        protected async Task RetrieveDeviceFirmwareVersionAsync()
        {
            _firmwareVersion = UNKNOWN_VALUE;
            ELM327RetrieveDeviceFirmwareVersionService retrieveDeviceFirmwareService = new ELM327RetrieveDeviceFirmwareVersionService();
            await ExecuteServiceAsync<string>(retrieveDeviceFirmwareService);
            if (retrieveDeviceFirmwareService.Result == ERR_NONE)
            {
                _firmwareVersion = retrieveDeviceFirmwareService.ConvertedResponse;
            }
        }

        /// <summary>
        /// Retrieves the device serial number.  If successful, The value can be obtained from the device.
        /// </summary>
        protected async Task RetrieveSerialNumberAsync()
        {
            _serialNumber = UNKNOWN_VALUE;
            ELM327RetrieveSerialNumberService retrieveSerialNumber = new ELM327RetrieveSerialNumberService();
            await ExecuteServiceAsync<string>(retrieveSerialNumber);
            if (retrieveSerialNumber.Result == ERR_NONE)
            {
                _serialNumber = retrieveSerialNumber.ConvertedResponse;
            }
        }

        /// <summary>
        /// Retrieves the manufacturer string.  If successful, The value can be obtained from the device.
        /// </summary>
        protected async Task RetrieveManufacturerIdStringAsync()
        {
            _manufacturerInfo = UNKNOWN_VALUE;
            ELM327RetrieveDeviceManufacturerInformationService retrieveManufacturerInfo = new ELM327RetrieveDeviceManufacturerInformationService();
            await ExecuteServiceAsync<string>(retrieveManufacturerInfo);
            if (retrieveManufacturerInfo.Result == ERR_NONE)
            {
                _manufacturerInfo = retrieveManufacturerInfo.ConvertedResponse;
            }
        }

        /// <summary>
        /// Retrieves the battery voltage in Volts.
        /// </summary>
        /// <returns>A string containing the voltage</returns>
        public async Task<(int, string voltage)> GetBatteryVoltageAsync()
        {
            if (Logger != null) Logger.Log("Reading battery voltage", LogType.VCI);
            // On failure the voltage text stays "NO DATA" and the status is returned beside it.
            // ERR_END_PARAMS is reported as ERR_NO_DATA.
            string voltage = "NO DATA";
            ELM327GetBatteryVoltageService readBatteryVoltageService = new ELM327GetBatteryVoltageService();
            await ExecuteServiceAsync<string>(readBatteryVoltageService);
            if (readBatteryVoltageService.Result == ERR_NONE)
            {
                voltage = readBatteryVoltageService.ConvertedResponse;
            }
            else if (ERR_END_PARAMS == readBatteryVoltageService.Result)
            {
                readBatteryVoltageService.Result = ERR_NO_DATA;
            }

            return (readBatteryVoltageService.Result, voltage);
        }


        /// <summary>
        /// Format the response message.
        /// </summary>
        /// <param name="response">The response message to format.</param>
        protected override void FormatResponse(string response)
        {
            // Drops the protocol search progress line, every space, the trailing "\r" and ">"
            // prompt, and a leading "\r". Because spaces are gone, later checks look for "NODATA",
            // "CANERROR", "BUSINIT" and "UNABLETOCONNECT" written without spaces. A null response
            // stays null.
            response = response?.Replace("SEARCHING...\r", "")
                          .Replace(" ", "")
                          .TrimEnd('\r')
                          .TrimEnd('\r', '>')
                          .TrimStart('\r');

            base.FormatResponse(response);
        }
        #region ELM327 Message Buffer read and Parse Methods

        /// <summary>
        /// Override the Read Message from the buffer to handle parsing specific to the device.
        /// </summary>
        /// <param name="response">The reply message from the device.</param>
        /// <param name="timeout">The timeout for the read.</param>
        /// <returns>A status code.  0 is returned if the reply has been read and parsed properly and the reply message has been populated.</returns>
        protected override int ReadMessageFromMessageBuffer(out string response, int? timeout = null)
        {
            response = null;
            int errorCode = base.ReadMessageFromMessageBuffer(out response, timeout);
            if (ERR_NONE == errorCode)
            {
                // Status words and text replies go to ParseTextResponse, and hex data goes to
                // ParseVcommResponse. The "V" test catches a voltage reply such as "12.6V", which
                // starts with two hex digits and would otherwise be taken for data.
                if ((response.Contains("OK")) ||
                    (response.Contains("NODATA")) ||
                    (response.Contains("V")) ||
                    !isVcommResponse(response))
                {
                    errorCode = ParseTextResponse(response);
                }
                else
                {
                    // The out argument replaces response with the reassembled data.
                    errorCode = ParseVcommResponse(response, out response);
                }
            }
            return errorCode;
        }

        /// <summary>
        /// Determines if the response looks like a VCOMM response.  VCOMM responses are identified as ASCII 
        /// hex strings.  Responses containing CAN, data or FB error messages are not VCOMM responses.
        /// The first 2 characters must be 0-9 or a-f or A-F.
        /// </summary>
        /// <param name="response">The response string to check if it is a VCOMM formatted response.</param>
        /// <returns>Returns <b>true</b> if the response resembles a VCOMM response, or false otherwise.</returns>
        protected bool isVcommResponse(string response)
        {
            // response must not be null, since Length is read before the try. A reply shorter than
            // two characters gives an empty string, which the "+" pattern rejects, so it counts as
            // text. Only the first two characters are checked: "41..." is data, while "?" and
            // "STOPPED" are text.
            bool retVal = false;

            //Get the 1st 2 bytes of the response
            string firstTwoChars = (response.Length >= 2) ? response.Substring(0, 2) : string.Empty;

            try
            {
                if (!response.Contains("CANERROR") &&
                    !response.Contains("DATAERROR") &&
                    !response.Contains("FBERROR") &&
                    System.Text.RegularExpressions.Regex.IsMatch(firstTwoChars.ToUpper(), "^[0-9A-F]+$"))
                {
                    retVal = true;
                }
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Parses the Vcomm Response.
        /// </summary>
        /// <param name="response">The response string coming from the device.</param>
        /// <param name="parsedResponse">The parsed response.</param>
        /// <returns>A status code.  0 is returned if the response coming from the device is successfully parsed,
        /// otherwise non-zero.</returns>
        protected int ParseVcommResponse(string response, out string parsedResponse)
        {
            int errorCode = ERR_UNKNOWN;
            parsedResponse = string.Empty;

            // Only CAN replies are reassembled. With another protocol, or before a protocol is
            // known, the text passes through unchanged.
            if (_busProtocol != null)
            {
                if (_busProtocol.IsCAN)
                {
                    errorCode = ParseResponsesCAN(response, out parsedResponse);
                }
                else
                {
                    parsedResponse = response;
                    errorCode = ERR_NONE;
                }
            }
            else
            {
                errorCode = ERR_NONE;
                parsedResponse = response;
            }
            return errorCode;
        }

        /// <summary>
        /// Parse the response messages of a text based reply from the device.
        /// </summary>
        /// <param name="responseString"></param>
        /// <returns></returns>
        protected int ParseTextResponse(string responseString)
        {
            int errorCode = ERR_UNKNOWN;

            // Checks run in order and the first match wins. The broad "ERR" test must therefore
            // stay after BUSERROR, FBERROR and CANERROR, which it would otherwise catch. CANERROR
            // reports the same code as NODATA. A reply that matches nothing counts as success.
            if (("OK".Equals(responseString)) ||
                responseString.Contains("ELM327") ||
                responseString.StartsWith("AT", StringComparison.Ordinal))
            {
                errorCode = ERR_NONE;
            }
            else if (responseString.Contains("NODATA")) errorCode = ERR_NO_DATA_MSG;
            else if (responseString.Contains("CANERROR")) errorCode = ERR_NO_DATA_MSG;
            else if (responseString.Contains("BUSERROR")) errorCode = ERR_INVALID_BUS_FORMAT;
            else if (responseString.Contains("FBERROR")) errorCode = ERR_FB_ERROR;
            else if (responseString.ToUpperInvariant().Contains("BUSINIT"))
            {
                //unable to initialize with the bus protocol
                if (!responseString.Contains("OK"))
                {
                    // BUSINIT without OK means the bus could not be initialised. With OK, as in
                    // "BUSINIT:...OK", the reply counts as success.
                    errorCode = ERR_BUS_INIT;
                }
                else
                {
                    responseString = responseString.Replace("BUS INIT:", "").Replace("...OK\r", "").Replace("OK\r", "");
                    errorCode = ERR_NONE;
                }
            }
            else if (responseString.ToUpperInvariant().Contains("UNABLETOCONNECT")) errorCode = ERR_BUS_INIT;
            else if (responseString.Contains("STOPPED")) errorCode = ERR_RESPONSE_INTERRUPTED;
            else if (responseString.ToUpperInvariant().Contains("?")) errorCode = ERR_INVALID_COMMAND;
            else if (responseString.Contains("DATAERROR") || responseString.Contains("ERR")) errorCode = ERR_INVALID_RESPONSE_FORMAT;
            else errorCode = ERR_NONE;

            return errorCode;
        }

        //*******************************************************************************************
        //"SearchingCAN0100"
        //"SearchingCAN<CR>0902"CR>14<CR>014:490201374234<CR>015:554E4B4E4F574E<CR>0\016:4944
        //*******************************************************************************************
        /// <summary>
        /// the original ELM327 parse CAN resposne method.
        /// </summary>
        /// <param name="rawResponse"></param>
        /// <param name="responseString"></param>
        /// <returns></returns>
        protected int ParseResponsesCAN(string rawResponse, out string responseString)
        {
            // Reassembles CAN output from the adapter, split at "\r". A 3-character line is the
            // total byte count in hex, so "014" means 20 bytes and 40 hex characters are expected.
            // Each following "n:" frame line contributes the text after its colon. A line without
            // a colon is a whole single-frame reply. A message is added once the collected text
            // reaches the expected length, and several messages are joined with ":".
            int errorCode = ERR_UNKNOWN;
            int expectedNumOfMsgBytes = 0;
            StringBuilder sb = null;
            responseString = string.Empty;

            //split the raw response at carriage returns
            string[] hexStrings = rawResponse.Split('\r');

            if (hexStrings.Length != 0)
            {
                errorCode = ERR_NONE;
            }

            // A frame line before any length line leaves sb null. That exception is caught and
            // logged, and the method returns ERR_UNKNOWN. A non-hex 3-character line makes
            // Int32.Parse throw with the same result.
            try
            {
                foreach (string hexString in hexStrings)
                {
                    if (hexString.Length == 3)
                    {
                        expectedNumOfMsgBytes = Int32.Parse(hexString, System.Globalization.NumberStyles.HexNumber) * 2;
                        sb = new StringBuilder();
                    }
                    else
                    {
                        //fix the string to remove any colons
                        if (hexString.Contains(":"))
                        { sb.Append(hexString.Substring(hexString.IndexOf(':') + 1)); }
                        else
                        {
                            expectedNumOfMsgBytes = hexString.Length;
                            sb = new StringBuilder(hexString);
                            // With headers shown on 11-bit CAN, padding the 3-digit id with
                            // "00000" gives it the 8-character width of a 29-bit header, which
                            // LearnECUHeadersAsync relies on. The expected length grows by the
                            // same 5.
                            if (ShowHeader && Protocol11BitCAN)
                            {
                                sb.Insert(0, "00000");
                                expectedNumOfMsgBytes += 5;
                            }
                        }
                        if (sb.Length >= expectedNumOfMsgBytes)
                            responseString = responseString.Equals(string.Empty) ? sb.ToString() : responseString + ":" + sb.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                if (Logger != null) Logger.Log("Exception parsing CAN response: " + (ex != null ? ex.Message : "no message"), LogType.Error);
                errorCode = ERR_UNKNOWN;
            }
            return errorCode;
        }


        /// <summary>
        /// the original ELM327 parse non-can response method.
        /// </summary>
        /// <param name="responses"></param>
        /// <param name="responseString"></param>
        /// <returns></returns>
        protected int ParseResponsesNonCAN(string[] responses, out string responseString)
        {
            // Joins the lines with ":" in order, so {"4100BE", "4100A0"} gives "4100BE:4100A0". An
            // empty array returns ERR_UNKNOWN and an empty string.
            int errorCode = ERR_UNKNOWN;
            responseString = string.Empty;
            if (responses.Length != 0)
            {
                errorCode = ERR_NONE;
            }

            foreach (string response in responses)
            {
                responseString = (responseString.Equals(string.Empty)) ? response : responseString + ":" + response;
            }
            return errorCode;
        }

        #endregion

        #region Service Execution Methods

        /// <summary>
        /// Execute a VCOMM Services.
        /// </summary>
        /// <typeparam name="T">The return type of the service.</typeparam>
        /// <param name="service">The VCOMM Service that encapsilates a request and response.</param>
        /// <param name="expectedResponses">0 = not specified</param>
        /// <param name="isLogging">A flag indicating if the service should be logged.</param>
        /// <returns>A status code.  0 is returned if the service is executed properly.</returns>
        public async Task<int> ExecuteVcommServiceAsync<T>(BaseDiagService<T> service, int expectedResponses = 0, bool isLogging = true) where T : class
        {
            // The timeout is overwritten on the service's own command object. The response count
            // is appended to its text as unpadded hex: 2 appends "2" and 12 appends "C". Running
            // the same service again appends again.
            service.Command.Timeout = VCOMM_BLOCK_TIMEOUT_MS;
            if (0 != expectedResponses)
            {
                service.Command.CommandJson += $"{expectedResponses:X}";
            }
            await ExecuteServiceAsync<T>(service, isLogging);

            // ERR_END_PARAMS is reported as ERR_NO_DATA, as elsewhere in this class.
            if (service.Result == ERR_END_PARAMS)
                service.Result = ERR_NO_DATA;

            return service.Result;
        }

        /// <summary>
        /// Performs a device communications check by executing the LoopbackOn_Off.Off command.
        /// </summary>
        /// <returns>Returns a status code. The no data status is passed through; any other status
        /// is reported as 0.</returns>
        public async Task<int> DeviceCommCheckAsync()
        {
            // Turning echo off serves only as a probe. Only ERR_NO_DATA is passed through; every
            // other status, failures included, is reported as 0.
            int errCode = await WriteConfigurationParameterAsync(ConfigurationParameters.LOOPBACK, On_Off.Off);
            if (ERR_NO_DATA != errCode) errCode = ERR_NONE;
            return errCode;
        }

        #endregion
    }

    /// <summary>
    /// CommandJson carries the AT text written to the adapter, ending in "\r". Command carries the
    /// reply text the service waits for, such as "OK". Timeout is in milliseconds.
    /// </summary>
    public class ELM327Command : ICommand
    {
        public string CommandJson { get; set; }
        public string Command { get; set; }
        public int Timeout { get; set; }
    }

    public class ELM327ResetCommand : ELM327Command
    {
        /// <summary>
        /// The reset reply is matched against "ELM327", which ParseTextResponse also treats as
        /// success. The 5 s timeout allows for the adapter restart.
        /// </summary>
        public ELM327ResetCommand(string txCommand = "ATZ\r")
        {
            CommandJson = txCommand;
            Command = "ELM327";
            Timeout = 5000;
        }
    }

    public class ELM327ReadProgrammableParametersCommand : ELM327Command
    {
        public ELM327ReadProgrammableParametersCommand()
        {
            // No fixed reply text is expected for the parameter listing.
            CommandJson = "ATPPS\r";
            Command = string.Empty;
            Timeout = 5000;
        }
    }
}
