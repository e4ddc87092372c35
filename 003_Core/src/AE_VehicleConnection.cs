using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

using JalvoRix.Shared;

using VehicleDiagnostics.BelroVio;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.Services.AE_Services;

namespace VehicleDiagnostics
{
    /// <summary>
    /// Class is responsible to be a superset of IVehicleConnection and the implementation to a specific
    /// OBD API.
    /// </summary>
    public class AE_VehicleConnection : IVehicleConnection
    {
        #region Private enumerators

        /// <summary>
        /// Client for the VCI. All commands and all VCI callbacks handled below pass through it. It
        /// is created and starts reading in the constructor.
        /// </summary>
        private readonly AE_Client aeInterface;

        /// <summary>
        /// Triggers battery voltage read requests to be sent to VCI at predefined intervals.
        /// </summary>
        private Timer readBatteryVoltageTimer;

        /// <summary>
        /// This timer is used to send keep alive messages to VCI while sensors are active.
        /// The timer is enabled when the VCI has sensors activated/enabled. When a sensor update is
        /// received back from the VCI, the timer keeps running.
        /// </summary>
        private Timer keepAliveTimer;

        /// <summary>
        /// Flag to determine when sensors are activated/enabled and sending updates.
        /// </summary>
        private bool _sensorsActive;

        /// <summary>
        /// May be null. Direct uses here go through logger?.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// Token to lock data when changing values during multi-thread wait operations
        /// </summary>
        protected object commandLock;

        /// <summary>
        /// Holds either "current" or "all". ReadTroubleCodeInformationAsync and
        /// ClearTroubleCodesAsync set it, and DtcProgressUpdate uses it to decide which progress
        /// messages to forward.
        /// </summary>
        protected string _dtcScanningSystems;

        /// <summary>
        /// Non-null only while connected to a system. ConnectToVehicleAsync will not start a new
        /// connection until DisconnectFromVehicleAsync clears it.
        /// </summary>
        protected SystemInfo _connectedSystemInfo;

        protected String _emissionsSystemErrorMessage;

        /// <summary>
        /// Time of the last forwarded graphing update. UpdatePowerBalanceTest uses it to pass on at
        /// most one update per 450 ms.
        /// </summary>
        protected DateTime _graphingSysTestUpdateTimer;

        /// <summary>
        /// Together with _sensorsActive and connectingToVehicle, these flags make the battery
        /// voltage timer skip its read while another operation is using the VCI.
        /// </summary>
        private bool _systemTestRunning;
        private bool _actuationsRunning;

        /// <summary>
        /// On Bluetooth LE no keep-alive ping is sent, although the keep-alive timer still runs.
        /// </summary>
        private bool _isBluetoothLE;

        /// <summary>
        /// True only while ConnectToVehicleAsync is running.
        /// </summary>
        private bool connectingToVehicle;

        #endregion Private enumerators

        #region Public properties

        /// <summary>
        /// Raised with the display_window text of each freeze frame notification from the VCI.
        /// </summary>
        public EventHandler<string> OnFreezeFrameNotifyUpdate;

        /// <summary>
        /// Flag to determine if a message that communications could not be established
        /// with the controller was received back from the VCI
        /// </summary>
        private bool vehicleConnectionFailedMessageReceived;

        /// <summary>
        /// This list is used to hold the received error messages. If an error message is received more than once,
        /// we should not display it.
        /// </summary>
        private readonly List<string> receivedErrorMessageCallbackList;

        /// <summary>
        /// Set by DisplayMessageBox when the VCI reports that emission related systems could not be
        /// cleared. ClearTroubleCodesAsync resets it before each clear and reads it afterwards.
        /// </summary>
        private bool unableToClearEmissionRelatedDtcsMessageReceived;

        /// <summary>
        /// Set when ReadVehicleInfoAsync obtains a reported VIN, so a connection failure in
        /// ConnectToVehicleAsync shows the quick scan text. The next ConnectToVehicleAsync resets
        /// it.
        /// </summary>
        private bool _isQuickScan = false;

        /// <summary>
        /// SendQuestionBoxWaitForRespAsync polls this flag and SendQuestionResponse sets it.
        /// </summary>
        private bool _messageBoxResponseReceived;
        private String _messageBoxResponseAnswer = String.Empty;

        /// <summary>
        /// Gets or sets the type of OBD device being used.
        /// </summary>
        public DeviceTypeEnum DeviceType { get; set; }

        public string DeviceDescription { get; set; }

        public string ConnectedSystem
        {
            get { return _connectedSystemInfo?.SystemName; }
        }

        /// <summary>
        /// IDs currently scheduled for reading. Its count tells OnSensorUpdateReceived when a full
        /// set of updates has arrived.
        /// </summary>
        private List<ushort> _scheduledParamIdList = new List<ushort>();

        /// <summary>
        /// Sensor updates received but not yet forwarded.
        /// </summary>
        private List<JsonSensorUpdate> _updatedParameterList = new List<JsonSensorUpdate>();

        #endregion Public properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AE_VehicleConnection"/> class.
        /// This sets up the client for communicating with the OBD device.
        /// </summary>
        /// <param name="obdDevice">Description object of desired VCI to use</param>
        public AE_VehicleConnection(ObdDevice obdDevice, ILogger logger)
        {
            DeviceType = DeviceTypeEnum.Enhanced;

            this.logger = logger;

            aeInterface = new AE_Client(obdDevice.DeviceCommunications, logger);

            aeInterface.TransmitErrorEvent += AeInterface_TransmitErrorEvent;

            aeInterface.StartReading();
            _connectedSystemInfo = null;

            // Shown by RetrieveOnboardTestInformationAsync when the connected system is not
            // generic powertrain.
            _emissionsSystemErrorMessage = "Emissions Information only available for Generic Powertrain system";
            _dtcScanningSystems = "current";

            aeInterface.OnSystemConnectUpdate += ConnectSystemProgressUpdate;
            aeInterface.OnDtcProgressUpdate += DtcProgressUpdate;
            aeInterface.OnMessageUpdate += DisplayMessageBox;
            aeInterface.OnPleaseWaitReceived += this.DisplayPleaseWaitMessage;
            aeInterface.OnDisableActuation += DisableActuation;
            aeInterface.OnIssCallbackCmdReceived += IssCallbackReceived;
            aeInterface.OnCommLostWithDevice += ConnectionLostCallback;
            aeInterface.OnSensorUpdate += OnSensorUpdateReceived;
            aeInterface.OnSensorInfoUpdate += OnUpdateSensorInfoReceived;
            aeInterface.OnPauseSensorsResp += OnPauseSensorsReceived;
            aeInterface.OnActivateSystemTestResp += ActivateSystemTestRespCallback;
            aeInterface.OnUpdateSystemTestComboBox += UpdateSystemTestComboBoxCallback;
            aeInterface.OnSetupSystemTestGraphing += SetupSystemTestGraphingCallback;
            aeInterface.OnFreezeFrameNotify += EnhancedFFProgressUpdate;
            aeInterface.OnInterruptCurrentProcessResponse += OnInterruptCurrentProcessResponseReceived;

            commandLock = new object();
            _isBluetoothLE = obdDevice.IsBluetoothLE ? true : false;
            _connectedSystemInfo = null;
            _systemTestRunning = false;
            _actuationsRunning = false;
            _sensorsActive = false;

            connectingToVehicle = false;
            vehicleConnectionFailedMessageReceived = false;
            // Starts true, but ClearTroubleCodesAsync sets it false before each clear, so it only
            // matters once a clear has begun.
            unableToClearEmissionRelatedDtcsMessageReceived = true;
            // Messages already shown since the last CheckReturnValueForError. DisplayMessageBox
            // drops repeats of them.
            receivedErrorMessageCallbackList = new List<string>();
        }

        /// <summary>
        /// Transmit errors go straight to OnDisplayMessageBox and skip the duplicate filtering in
        /// DisplayMessageBox.
        /// </summary>
        private void AeInterface_TransmitErrorEvent(object sender, string e)
        {
            OnDisplayMessageBox?.Invoke(new MessageResponse { message = e, title = "Transmit Error", message_type = "transmit_error" });
        }

        #endregion Constructors

        #region Events

        #region OnConnectionLost

        /// <summary>
        /// This event is raised when communications with the vehicle and/or vehicle interface is lost. This can happen if the OBD
        /// port is disconnected during a processing operation
        /// </summary>
        public event ConnectionLostDelegate OnConnectionLost;

        #endregion OnConnectionLost

        #region OnBatteryVoltageUpdate

        /// <summary>
        /// This event is raised when the battery voltage has been read.
        /// </summary>
        public event UpdateBatteryVoltage OnBatteryVoltageUpdate;

        #endregion OnBatteryVoltageUpdate

        #region OnDtcUpdateReceived

        /// <summary>
        /// This event is raised when the trouble code scanning for a particular system has returned.
        /// </summary>
        public event DtcUpdateReceivedDelegate OnDtcUpdateReceived;

        #endregion OnDtcUpdateReceived

        #region OnSystemConnectUpdate

        /// <summary>
        /// This event is raised when the VCI has sent status message while connecting to the target system.
        /// </summary>
        public event AE_Client.ConnectToSystemProgressUpdateDelegate OnSystemConnectUpdate;

        #endregion OnSystemConnectUpdate

        #region OnDisplayMessageBox

        /// <summary>
        /// This event is raised when the message box is displayed.
        /// </summary>
        public event AE_Client.MessageUpdate OnDisplayMessageBox;

        #endregion OnDisplayMessageBox

        #region OnDisplayPleaseWait

        /// <summary>
        /// This event is raised when the please wait box is displayed.
        /// </summary>
        public event DisplayPleaseWaitMessage OnDisplayPleaseWait;

        #endregion OnDisplayPleaseWait

        #region OnDisableActuationReceived

        /// <summary>
        /// This event is raised when the ISS signals the actuation to be turned off.
        /// </summary>
        public event AE_Client.DisableActuation OnDisableActuationReceived;

        #endregion OnDisableActuationReceived

        #region OnIssCallBackReceived

        /// <summary>
        /// This event is raised when ISS command has been received.
        /// This event will return a string containing the callback command sent from the ISS.
        /// </summary>
        public event IssCallbackCommandReceived OnIssCallbackReceived;

        #endregion OnIssCallBackReceived

        #region OnSensorReceived

        /// <summary>
        /// This event is raised when the VCI has returned the current values of the requested OBD parameters.
        /// </summary>
        public event EventHandler<List<JsonSensorUpdate>> OnJsonSensorUpdate;

        #endregion OnSensorReceived

        #region OnUpdateSystemTest

        /// <summary>
        /// This event raised when new system test data is returned
        /// </summary>
        public event SystemTestDisplayUpdate OnUpdateSystemTest;

        #endregion OnUpdateSystemTest

        #region OnSystemTestGraphingSetup
        /// <summary>
        /// The event is raised with score data is available
        /// </summary>
        public event AE_Client.SystemTestGraphingSetup OnSystemTestGraphingSetup;
        #endregion OnSystemTestGraphingSetup

        #region OnUpdateSystemTestComboBox

        /// <summary>
        /// This event raised when combo box select new index. (i.e. Bank #)
        /// </summary>
        public event AE_Client.SystemTestComboBoxUpdate OnUpdateSystemTestComboBox;

        #endregion OnUpdateSystemTestComboBox

        #region OnInterruptCurrentProcessResponse

        /// <summary>
        /// The event is raised after receiving an InterruptCurrentProcessResponse.
        /// </summary>
        public event EventHandler<string> OnInterruptCurrentProcessResponse;

        #endregion OnInterruptCurrentProcessResponse

        #region OnSensorInfoReceived

        /// <summary>
        /// The event is raised when the speed order of the sensors to poll change.
        /// </summary>
        public event EventHandler<List<JsonSensorDefinition>> OnJsonSensorInfoUpdate;

        #endregion OnSensorInfoReceived

        #endregion Events

        #region Public Methods

        #region InitDiagnosticInterfaceAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method will initialize the device and downloads the default vehicle settings.
        /// This method is to be called once at connection time.
        /// </summary>
        /// <returns>Task</returns>
        public async Task<ValueTuple<ResponseStatus, JsonDeviceInitInfo>> InitDiagnosticInterfaceAsync()
        {
            JsonDeviceInitInfo initResponse = null;
            AE_DeviceInitService initService = new AE_DeviceInitService(aeInterface, null);
            int responseCode = await initService.ExecuteServiceAsync();

            // The offline use count and developer flag are read only after a successful init. When
            // init fails, initResponse stays null.
            if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
            {
                initResponse = new JsonDeviceInitInfo(initService.ConvertedResponse);

                AE_RetrieveOfflineUseCountService offlineCountService = new AE_RetrieveOfflineUseCountService(aeInterface, null);
                responseCode = await offlineCountService.ExecuteServiceAsync();
            
                // responseCode now holds the offline count result. If that call fails, the caller
                // sees the failure code together with a non-null initResponse.
                if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
                {
                    // int.Parse throws FormatException when the count is not a whole number.
                    initResponse.NumOfflineUsesRemaining = int.Parse(offlineCountService.ConvertedResponse.count);
                    bool isDevMode = await CheckForDevModeVersionAsync();
                    initResponse.IsDeveloperBuild = isDevMode ? true : false;
                }
            }

            // This test applies to whichever code came last, so an unknown command from either the
            // init service or the offline count service is reported as permission denied.
            if ((int)ResponseStatusCodes.RESULT_UNKNOWN_COMMAND == responseCode)
                responseCode = (int)ResponseStatusCodes.RESULT_PERMISSION_DENIED;

            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            return (responseStatus, initResponse);
        }

        /// <summary>
        /// True when the scan tool version contains "dev" in any case. Any service failure gives
        /// false.
        /// </summary>
        protected async Task<bool> CheckForDevModeVersionAsync()
        {
            var isDevMode = false;

            var defaultSettingsService = new AE_DefaultSettingsService(aeInterface, null);
            int responseCode = await defaultSettingsService.ExecuteServiceAsync();

            if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
            {
                if(defaultSettingsService.ConvertedResponse.scantool_version.ToLower().Contains("dev"))
                {
                    isDevMode = true;
                }
            }

            return isDevMode;
        }

        #endregion InitDiagnosticInterface

        #region AuthorizeDeviceAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method authorizes the device.
        /// </summary>
        /// <param name="authData"></param>
        /// <returns>Task</returns>
        public async Task<ResponseStatus> AuthorizeDeviceAsync(string authData)
        {
            int result = 0;
            // ExecuteServiceAsync reports the exchange itself. When that succeeds, the code
            // returned by the device replaces it.
            AE_Service authenticationService = new AE_Service(new AuthCommand(authData), aeInterface, logger, ServiceType.SEND_RECEIVE);
            result = await authenticationService.ExecuteServiceAsync();
            if (result == (int)ResponseStatusCodes.RESULT_SUCCESS)
            {
                result = authenticationService.Result;
            }
            ResponseStatus deviceAuthStatus = new ResponseStatus(result);
            return deviceAuthStatus;
        }

        #endregion AuthorizeDeviceAsync

        #region DeauthorizeDeviceAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method deauthorizes the device.
        /// </summary>
        /// <param name="deauthData"></param>
        /// <returns></returns>
        public async Task<ResponseStatus> DeauthorizeDeviceAsync(string deauthData)
        {
            int result = 0;
            AE_Service deauthenticationService = new AE_Service(new DeauthCommand(deauthData), aeInterface, logger, ServiceType.SEND_RECEIVE);
            result = await deauthenticationService.ExecuteServiceAsync();
            if (result == (int)ResponseStatusCodes.RESULT_SUCCESS)
            {
                result = deauthenticationService.Result;
            }
            ResponseStatus deviceDeauthStatus = new ResponseStatus(result);
            return deviceDeauthStatus;
        }

        #endregion DeauthorizeDeviceAsync

        #region GetDeviceSettingsAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method retrieves the current settings that are set on the device.
        /// </summary>
        /// <returns>Task</returns>
        public async Task<(ResponseStatus status, JsonDeviceSettingsInfo settingInfo)> GetDeviceSettingsAsync()
        {
            JsonDeviceSettingsInfo deviceSettings = null;

            // The generic make is set first. Only DEVICE_NOT_FOUND skips the settings calls, which
            // returns null settings; other failures still carry on.
            int result = await SetGenericObd2MakeAsync().ConfigureAwait(false);
            if ((int)ResponseStatusCodes.RESULT_DEVICE_NOT_FOUND != result)
            {
                AE_DefaultSettingsService defaultSettingsService = new AE_DefaultSettingsService(aeInterface, null);
                result = await defaultSettingsService.ExecuteServiceAsync();

                // The system settings call below overwrites result. The returned status therefore
                // reflects only that last call, while deviceSettings may still be null from a
                // failed read here.
                if ((int)ResponseStatusCodes.RESULT_SUCCESS == result)
                {
                    deviceSettings = new JsonDeviceSettingsInfo(defaultSettingsService.ConvertedResponse);
                }

                AE_SetSystemSettingsService aE_SetSystemSettingsService =
                    new AE_SetSystemSettingsService(aeInterface, null);

                result = await aE_SetSystemSettingsService.ExecuteServiceAsync();
            }

            return (new ResponseStatus(result), deviceSettings);
        }

        /// <summary>
        /// Sets the make to "Generic OBD-II", the same text ReadVehicleInfoAsync treats as no
        /// specific make.
        /// </summary>
        protected async Task<int> SetGenericObd2MakeAsync()
        {
            AE_VehicleSettingsService setMakeService = new AE_VehicleSettingsService("set_vehicle_make", "Generic OBD-II", aeInterface, logger);
            int responseCode = await setMakeService.ExecuteServiceAsync();

            return responseCode;
        }
        #endregion GetDeviceSettingsAsync

        #region GetDefaultSettingsAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method retrieves the default settings that are set on the device.
        /// </summary>
        /// <returns>Task</returns>
        public async Task<(ResponseStatus responseStatus, JsonDeviceSettingsInfo deviceSettings)> GetDefaultSettingsAsync()
        {
            // When the service fails, this returns an empty settings object rather than null.
            JsonDeviceSettingsInfo deviceSettings = new JsonDeviceSettingsInfo();

            AE_DefaultSettingsService defaultSettingsService = new AE_DefaultSettingsService(aeInterface, null);
            int result = await defaultSettingsService.ExecuteServiceAsync();

            if ((int)ResponseStatusCodes.RESULT_SUCCESS == result)
            {
                deviceSettings = new JsonDeviceSettingsInfo(defaultSettingsService.ConvertedResponse);
            }

            return (new ResponseStatus(result), deviceSettings);
        }
        #endregion GetDefaultSettingsAsync

        #region EndSessionAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method Ends the scanning and allows for the device send/receive
        /// thread to be stopped. This method is to be called once at the end of
        /// the scaning session, after ExitDiagnosticsSessionAsync.
        /// </summary>
        /// <returns>Task</returns>
        public Task<ResponseStatus> EndSessionAsync()
        {
            // The voltage timer is stopped before reading stops, so no further voltage requests
            // are issued on this session.
            StopBatteryVoltageMonitoring();

            aeInterface?.StopReading();

            return Task.FromResult(new ResponseStatus((int)ResponseStatusCodes.RESULT_SUCCESS));
        }
        #endregion EndSessionAsync

        #region SetVinAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method sets the current vin for the currently connected vehicle.
        /// After the Make, Model, and Year have been set, then this method is to be called.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetVinAsync(string vin)
        {
            JsonVehicleSettings jsonVehicleSettings = null;

            // The VIN is sent only after the heart beat check passes. The settings are then built
            // from the service response whatever its code.
            int responseCode = await DeviceCommCheckAsync();
            if((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
            {
                AE_SetVinService setVinService = new AE_SetVinService(vin, aeInterface, null);
                responseCode = await setVinService.ExecuteServiceAsync();
                jsonVehicleSettings = new JsonVehicleSettings(setVinService.ConvertedResponse);
            }
            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Set VIN Error", responseStatus);
            return (responseStatus, jsonVehicleSettings);
        }
        #endregion SetVinAsync

        #region GetVinAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method retrieves the current vin for the currently connected vehicle.
        /// </summary>
        /// <returns>Task<string></returns>
        public async Task<(ResponseStatus, string)> GetVinAsync()
        {
            var (responseCode, vin) = await GetVinResponseAsync();
            // Returns an empty string when retrieval fails, because vin is null when the heart
            // beat fails.
            string vinString = responseCode == (int)ResponseStatusCodes.RESULT_SUCCESS ? vin.vin : "";
            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Get VIN Error", responseStatus);
            return (responseStatus, vinString);
        }

        #endregion GetVinAsync

        #region ReadVehicleInfoAsync

        /// <summary>
        /// Reads the VIN. When the vehicle reports a specific make, it also sets the make and VIN
        /// on the device so scanning can begin without manual selection. The quick scan flag is set
        /// whenever a VIN is reported, even for a generic make.
        /// </summary>
        public async Task<(ResponseStatus, JsonVehicleSettings)> ReadVehicleInfoAsync()
        {
            int responseCode = -1;
            JsonVehicleSettings vehicleSettings = new JsonVehicleSettings();

            var (responseCodeInfo, vehicleInfo) = await GetVinResponseAsync();

            responseCode = responseCodeInfo;
            vehicleSettings = new JsonVehicleSettings(vehicleInfo);
            _isQuickScan = false;

            if (responseCode == (int)ResponseStatusCodes.RESULT_SUCCESS 
                && vehicleSettings.vin != "Not Reported")
            {
                // With "Generic OBD-II" or "Not Selected" the values read from the device are
                // returned as they are, and no make or VIN is set.
                if (vehicleInfo.make != "Generic OBD-II" && vehicleInfo.make != "Not Selected")
                {
                    if(vehicleInfo.make == "BMW")
                    {
                        MessageResponse nextMessageResponse = new MessageResponse { 
                            title = "BMW Vehicle Connection",
                            message = "Please cycle the ignition off and on before proceeding. This is required for the vehicle to respond to further communications.",
                            message_type = "warning_box"
                        };

                        // Blocks until SendQuestionResponse is called. There is no timeout.
                        await SendQuestionBoxWaitForRespAsync(nextMessageResponse);
                    }

                    var initResponse = await SetMakeAsync(vehicleInfo.make);
                    if (initResponse.status.Code == (int)ResponseStatusCodes.RESULT_SUCCESS)
                    {
                        var infoResponse = await SetVinAsync(vehicleSettings.vin);
                        // If SetMakeAsync fails, the VIN read code stays as the result. The make
                        // error has already been shown by SetMakeAsync.
                        responseCode = infoResponse.Item1.Code;
                        vehicleSettings = infoResponse.Item2;
                    }
                }

                // Set even when setting the make or VIN failed.
                _isQuickScan = true;
            }

            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Set VIN Error", responseStatus);
            return (responseStatus, vehicleSettings);
        }

        /// <summary>
        /// Shows the message, then checks every 500 ms until SendQuestionResponse marks it
        /// answered. Waits indefinitely if no answer comes.
        /// </summary>
        public async Task SendQuestionBoxWaitForRespAsync(MessageResponse message)
        {
            _messageBoxResponseReceived = false;
            _messageBoxResponseAnswer = String.Empty;

            DisplayMessageBox(message);

            await Task.Run(async () =>
            {
                while (!_messageBoxResponseReceived)
                {
                    await Task.Delay(500);
                }
            });
        }

        /// <summary>
        /// The answer is transmitted to the VCI before the waiting task is released.
        /// </summary>
        public void SendQuestionResponse(string answer)
        {
            aeInterface?.TransmitCommand(new SendMessageResponse(answer).CommandJson, true);

            _messageBoxResponseReceived = true;
            _messageBoxResponseAnswer = answer;
        }

        /// <summary>
        /// Returns a null response when the heart beat check fails. On success the VIN is
        /// upper-cased in place.
        /// </summary>
        protected async Task<(int, RetrieveVinResponse)> GetVinResponseAsync()
        {
            RetrieveVinResponse aERetrieveVinResponse = null;
            int responseCode = await DeviceCommCheckAsync();
            if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
            {
                AE_RetrieveVinService retrieveVinService = new AE_RetrieveVinService(aeInterface, logger);
                responseCode = await retrieveVinService.ExecuteServiceAsync();

                // make sure the VIN is returned in the upper case format as ISS is expecting that format
                retrieveVinService.ConvertedResponse.vin = retrieveVinService.ConvertedResponse.vin.ToUpper();
                aERetrieveVinResponse = retrieveVinService.ConvertedResponse;
            }
            return (responseCode, aERetrieveVinResponse);
        }

        /// <summary>
        /// Shared by the Set*Async methods. It runs the heart beat check before sending the named
        /// setting and value.
        /// </summary>
        protected async Task<(int, JsonVehicleSettings)> SetVehicleSetting(string setting, string value)
        {
            JsonVehicleSettings jsonVehicleSettings = null;
            int responseCode = await DeviceCommCheckAsync();
            if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
            {
                AE_VehicleSettingsService setVehicleSettingService = new AE_VehicleSettingsService(setting, value, aeInterface, logger);
                responseCode = await setVehicleSettingService.ExecuteServiceAsync();
                jsonVehicleSettings = new JsonVehicleSettings(setVehicleSettingService.ConvertedResponse);
            }

            return (responseCode, jsonVehicleSettings);
        }

        #endregion

        #region SetMakeAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method sets the current make for the currently connected vehicle.
        /// This must be called before setting the model.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetMakeAsync(string make)
        {
            (int responseCode, JsonVehicleSettings jsonVehicleSettings) = await SetVehicleSetting("set_vehicle_make", make);
            // Each public setter passes its status to CheckReturnValueForError. A failure
            // therefore shows an error box or ends the session.
            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Set Make Error", responseStatus);
            return (responseStatus, jsonVehicleSettings);
        }
        #endregion SetMakeAsync

        #region SetModelAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method sets the current model for the currently connected vehicle.
        /// This must be called before setting the year.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetModelAsync(string model)
        {
            (int responseCode, JsonVehicleSettings jsonVehicleSettings) = await SetVehicleSetting("set_vehicle_model", model);
            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Set Model Error", responseStatus);
            return (responseStatus, jsonVehicleSettings);
        }

        #endregion SetModelAsync

        #region SetModelYearAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method sets the current model year for the currently connected vehicle.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetModelYearAsync(string modelYear)
        {
            (int responseCode, JsonVehicleSettings jsonVehicleSettings) = await SetVehicleSetting("set_vehicle_year", modelYear);
            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Set Year Error", responseStatus);
            return (responseStatus, jsonVehicleSettings);
        }

        #endregion SetModelYearAsync

        #region SetEngineAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method sets the current engine type for the currently connected vehicle.
        /// This must be called after Make, Model, and Year have been set.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetEngineAsync(string engine)
        {
            (int responseCode, JsonVehicleSettings jsonVehicleSettings) = await SetVehicleSetting("set_engine_type", engine);
            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Set Engine Error", responseStatus);
            return (responseStatus, jsonVehicleSettings);
        }
        #endregion SetEngineAsync

        #region SetTransmissionAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method sets the current transmission type for the currently connected vehicle.
        /// This must be called after Make, Model, and Year have been set.
        /// </summary>
        /// <returns>Task<int></returns>        
        public async Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetTransmissionAsync(string transmission)
        {
            (int responseCode, JsonVehicleSettings jsonVehicleSettings) = await SetVehicleSetting("set_transmission", transmission);
            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Set Transmission Error", responseStatus);
            return (responseStatus, jsonVehicleSettings);
        }

        #endregion SetTransmissionAsync

        #region SetTransferCaseAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method sets the current transfercase type for the currently connected vehicle.
        /// This must be called after Make, Model, and Year have been set.
        /// </summary>
        /// <returns>Task<int></returns>     
        public async Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetTransferCaseAsync(string transferCase)
        {
            (int responseCode, JsonVehicleSettings jsonVehicleSettings) = await SetVehicleSetting("set_transfer_case", transferCase);
            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Set Transfercase Error", responseStatus);
            return (responseStatus, jsonVehicleSettings);
        }
        #endregion SetTransferCaseAsync


        #region ProductLine

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method sets the current Product Line for the currently connected vehicle.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetProductLineAsync(string productLine)
        {
            (int responseCode, JsonVehicleSettings jsonVehicleSettings) = await SetVehicleSetting("set_product_line", productLine);
            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Set Product Line Error", responseStatus);
            return (responseStatus, jsonVehicleSettings);
        }

        #endregion ProductLine


        #region InterruptCurrentProcess

        /// <summary>
        /// This interrupts the current process, even if blocked.
        /// </summary>
        public void InterruptCurrentProcess()
        {
            // Sent without waiting for a reply. The reply arrives later through
            // OnInterruptCurrentProcessResponse.
            InterrupCurrentProcess cmd = new InterrupCurrentProcess();
            aeInterface.TransmitCommand(cmd.CommandJson, true);
        }

        #endregion InterruptCurrentProcess

        #region ConnectToVehicleAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method connects to the system specified. This method
        /// can only be called after the Make, Model, Year, and Engine,
        /// and Transmission settings have been set.
        /// </summary>
        /// <param name="system">system to connecto, all, driveline, communication, emissions, etc</param>
        /// <returns>Task<int></returns>
        public async Task<(ResponseStatus, SystemDiagnosticInfo)> ConnectToVehicleAsync(string system)
        {
            SystemDiagnosticInfo systemDiagInfo = null;
            ResponseStatus responseStatus = new ResponseStatus((int)ResponseStatusCodes.RESULT_CONNECTION_FAILED);

            // Cleared first, so only a "could not be established" message received during this
            // call changes the result message.
            vehicleConnectionFailedMessageReceived = false;
            if (_connectedSystemInfo == null)
            {
                int responseCode;

                // While this flag is set, the battery voltage timer skips its reads.
                connectingToVehicle = true;
                responseCode = await DeviceCommCheckAsync();

                // allow to call connect to vehicle if device comm is a go or if it is slow to respond
                if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
                {

                    AE_ConnectToVehicleService connectToVehicleService = new AE_ConnectToVehicleService(system, aeInterface, logger);
                    responseCode = await connectToVehicleService.ExecuteServiceAsync();
                    // The VCI's result message is kept even when the connection fails.
                    responseStatus = new ResponseStatus(responseCode) { Message = connectToVehicleService.ResultMessage };

                    if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
                    {
                        systemDiagInfo = new SystemDiagnosticInfo(connectToVehicleService.ConvertedResponse);
                        // Recorded only on success. Until DisconnectFromVehicleAsync clears it,
                        // later calls return RESULT_CONNECTION_FAILED with the "Already connected"
                        // message.
                        _connectedSystemInfo = new SystemInfo(system, systemDiagInfo);
                    }
                }
                else
                {
                    responseStatus = new ResponseStatus(responseCode);
                }
            }
            else
            {
                // The code stays RESULT_CONNECTION_FAILED here, so CheckReturnValueForError shows
                // this message as an error.
                responseStatus.Message = string.Format("Already connected to system {0}", _connectedSystemInfo.SystemName);
            }

            connectingToVehicle = false;
            if (vehicleConnectionFailedMessageReceived)
            {
                responseStatus.Message = "Communications could not be established with the system. Check the connection or validate the vehicle has support for the system.";

                if(_isQuickScan)
                {
                    // Quick scan failed to establish communications with the system
                    responseStatus.Message = "Communications could not be established with the system. Please cycle the ignition on the vehicle and retry with the Manual Scanning Options enabled.";
                }
            }
            CheckReturnValueForError("Vehicle Connection Failed", responseStatus);

            // The quick scan text applies only to the first connect after ReadVehicleInfoAsync.
            _isQuickScan = false;
            return (responseStatus, systemDiagInfo);
        }

        #endregion ConnectToVehicleAsync

        #region SetParameterUnitsAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method sets the units for parameter values.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> SetParameterUnitsAsync(string units)
        {
            SetUnitsCommand unitsCmd = new SetUnitsCommand(units);
            AE_ConfigurationService configurationService = new AE_ConfigurationService(unitsCmd, aeInterface, null);
            int responseCode = await configurationService.ExecuteServiceAsync();
            return new ResponseStatus(responseCode);
        }
        #endregion SetParameterUnitsAsync

        #region DisconnectFromVehicleAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method disconnects from the currently connected system.
        /// This must be called to stop and running commands prior to
        /// changing connecting to a new system.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> DisconnectFromVehicleAsync()
        {
            DisconnectSystemCommand disconnectSystemCommand = new DisconnectSystemCommand();
            AE_Service disconnectService = new AE_Service(disconnectSystemCommand, aeInterface, logger, ServiceType.SEND_RECEIVE);
            int responseCode = await disconnectService.ExecuteServiceAsync();
            // Cleared whatever the disconnect result, so a new connection can always be attempted.
            _connectedSystemInfo = null;
            return new ResponseStatus(responseCode);
        }
        #endregion DisconnectFromVehicleAsync

        #region ReadTroubleCodeInformationAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method retrieves any Diagnostic Trouble Codes that have been
        /// stored or pending in the currently connected system of the module.
        /// </summary>
        /// <returns>Task<JsonDtcLists></returns>
        public async Task<(ResponseStatus, List<JsonSystemTroubleCodes>)> ReadTroubleCodeInformationAsync(ScanningOptions scanningOptions)
        {
            List<JsonSystemTroubleCodes> dtcList = new List<JsonSystemTroubleCodes>();
            int responseCode = await DeviceCommCheckAsync();

            if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
            {
                // Stored so DtcProgressUpdate filters progress messages according to this scan.
                _dtcScanningSystems = scanningOptions.isVehicleWideScan ? "all" : "current";
                AE_ReadTroubleCodesService dtcService = new AE_ReadTroubleCodesService(scanningOptions, aeInterface, logger);
                responseCode = await dtcService.ExecuteServiceAsync();
                // A null list from the service leaves the empty list in place.
                dtcList = dtcService.JsonSystemTroubleCodeList ?? dtcList;

                // An empty result becomes a single failed entry for the connected system. Callers
                // therefore get at least one item once the heart beat passes.
                if (dtcList.Count == 0)
                {
                    JsonSystemTroubleCodes noResults = new JsonSystemTroubleCodes()
                    {
                        result = false,
                        status = "No response received from VCI for this system",
                        systemName = ConnectedSystem,
                        troubleCodes = new List<JsonTroubleCodeRecord>()
                    };

                    dtcList.Add(noResults);
                }
            }

            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Read Trouble Codes Error", responseStatus);
            return (responseStatus, dtcList);
        }

        #endregion ReadTroubleCodeInformationAsync

        #region DeviceCommCheckAsync

        /// <summary>
        /// Every code other than RESULT_CANT_CONNECT counts as success, so only an unreachable
        /// device fails this check. For example, RESULT_UNKNOWN_FAILURE becomes RESULT_SUCCESS.
        /// </summary>
        public async Task<int> DeviceCommCheckAsync()
        {
            AE_Service heartBeatService = new AE_Service(new AE_Command("heart_beat", 5000), aeInterface, logger, ServiceType.SEND_RECEIVE);

            int responseCode = await heartBeatService.ExecuteServiceAsync().ConfigureAwait(false);

            if ((int)ResponseStatusCodes.RESULT_CANT_CONNECT != responseCode)
                responseCode = (int)ResponseStatusCodes.RESULT_SUCCESS;
            else
                responseCode = (int)ResponseStatusCodes.RESULT_DEVICE_NOT_FOUND;

            return responseCode;
        }

        #endregion DeviceCommCheckAsync

        #region DeviceKeepAlivePing

        /// <summary>
        /// Returns -1 when no client exists. CANT_CONNECT is mapped to DEVICE_NOT_FOUND, as in
        /// DeviceCommCheckAsync.
        /// </summary>
        public int DeviceKeepAlivePing()
        {
            int responseCode = -1;
            AE_PingCommand ping_cmd = new AE_PingCommand();

            if (null != aeInterface)
            {
                responseCode = aeInterface.TransmitCommand(ping_cmd.CommandJson, true);
                if ((int)ResponseStatusCodes.RESULT_CANT_CONNECT == responseCode)
                    responseCode = (int)ResponseStatusCodes.RESULT_DEVICE_NOT_FOUND;
            }

            return responseCode;
        }

        #endregion DeviceKeepAlivePing

        #region RetrieveMilInformationAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method retrieves the current MIL status and the Service Monitor
        /// information from the currently connected system.
        /// </summary>
        /// <returns>Task<MilInformation></returns>
        public async Task<(ResponseStatus, JsonMilInformation)> RetrieveMilInformationAsync()
        {
            JsonMilInformation milInfo = new JsonMilInformation();
            AE_RetrieveMilInfoService milInfoService = new AE_RetrieveMilInfoService(aeInterface, logger);
            int responseCode = await milInfoService.ExecuteServiceAsync();

            if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
            {
                foreach (JsonNVUInformation nvuInfo in milInfoService.ConvertedResponse.milResults)
                {
                    // The "MIL Status" entry fills milStatus. Every other entry is appended in the
                    // order received.
                    if (nvuInfo.name.Equals("MIL Status"))
                    {
                        milInfo.milStatus = nvuInfo.value;
                    }
                    else
                    {
                        milInfo.milInformation.Add(nvuInfo);
                    }
                }
            }

            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            CheckReturnValueForError("Retrieve Mil Info Error", responseStatus);
            return (responseStatus, milInfo);
        }

        #endregion RetrieveMilInformationAsync

        #region ClearTroubleCodesAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method clears the Diagnostic Trouble Codes for the currently connected
        /// system or all systems.
        /// </summary>
        /// <param name="systems">string ("current" or "all")</param>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> ClearTroubleCodesAsync(string systems)
        {
            // Reset before the clear, so only a message received during this clear marks partial
            // success.
            unableToClearEmissionRelatedDtcsMessageReceived = false;
            // The comparison is case-sensitive: any other value, "All" included, falls back to
            // "current". A null argument throws.
            if (systems.Equals("current") || systems.Equals("all"))
            {
                _dtcScanningSystems = systems;
            }
            else
            {
                _dtcScanningSystems = "current";
            }

            AE_ClearTroubleCodesService clearDtcService = new AE_ClearTroubleCodesService(_dtcScanningSystems, aeInterface, logger);
            int responseCode = await clearDtcService.ExecuteServiceAsync();
            // The status code comes from the service's Result, while the title below uses the code
            // returned by ExecuteServiceAsync.
            ResponseStatus responseStatus = new ResponseStatus(clearDtcService.Result) { Message = clearDtcService.ResultMessage };
            
            string title = (int)ResponseStatusCodes.RESULT_SUCCESS == responseCode ? "Clear Codes" : "Clear Codes Error";
            if (unableToClearEmissionRelatedDtcsMessageReceived)
            {
                if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
                {
                    responseStatus.Message = "Unable to clear Emissions Related Systems";
                }
                else
                {
                    // When the clear also failed, the note is appended to the VCI message inside
                    // HTML markup.
                    responseStatus.Message = "<html><div>" + responseStatus.Message + "<br><br>Note: Unable to clear Emissions Related Systems</div></html>";
                }
                
                // In both cases the code becomes partial success. Because that is not success,
                // CheckReturnValueForError shows it in a message box.
                responseStatus.Code = (int)ResponseStatusCodes.RESULT_PARTIAL_SUCCESS;
            }
            CheckReturnValueForError(title, responseStatus);
            return responseStatus;
        }

        #endregion ClearTroubleCodesAsync

        #region RetrieveEmissionMonitorInformationAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method is not supported and returns an empty emission monitor set.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<(ResponseStatus, JsonEmissionMonitors)> RetrieveEmissionMonitorInformationAsync()
        {
            // Not supported. Always returns unknown failure with an empty monitor set.
            int result = (int)ResponseStatusCodes.RESULT_UNKNOWN_FAILURE;
            return await Task.Run(() =>
            {
                return (new ResponseStatus(result), new JsonEmissionMonitors());
            });
        }

        #endregion RetrieveEmissionMonitorInformationAsync

        #region RetrieveEmissionMonitorInformationThisCycleAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method is not supported and returns an empty emission monitor set.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<(ResponseStatus, JsonEmissionMonitors)> RetrieveEmissionMonitorInformationThisCycleAsync()
        {
            int result = (int)ResponseStatusCodes.RESULT_UNKNOWN_FAILURE;
            return await Task.Run(() =>
            {
                return (new ResponseStatus(result), new JsonEmissionMonitors());
            });
        }

        /// <summary>
        /// This method checks if the command to retrieve emission monitor information this cycle is supported.
        /// </summary>
        /// <returns></returns>
        public bool IsEmissionMonitorInformationThisCycleSupported()
        {
            return false;
        }

        #endregion RetrieveEmissionMonitorInformationThisCycleAsync

        #region RetrieveOnboardTestInformationAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method retrieves the onboard test information stored in Mode 6 OBD requests, if available
        /// on the currently connected system.
        /// </summary>
        /// <returns>Task<JsonMonitorSet></returns>
        public async Task<(ResponseStatus status, JsonMonitorSet monitorInformation)> RetrieveOnboardTestInformationAsync()
        {
            JsonMonitorSet jsonMonitorSet = null;
            ResponseStatus responseStatus = new ResponseStatus(-1);
            AE_OnboardTestInformationService onboardTestInfoService = new AE_OnboardTestInformationService(aeInterface, null);
            // Mode 6 data is requested only for generic powertrain, compared case-insensitively.
            // Any other system returns status -1 with the emissions message.
            if (ConnectedSystem != null && ConnectedSystem.ToLower().Equals("generic powertrain"))
            {
                int responseCode = await onboardTestInfoService.ExecuteServiceAsync();
                if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
                {
                    jsonMonitorSet = new JsonMonitorSet(onboardTestInfoService.ConvertedResponse);
                }
                responseStatus = new ResponseStatus(responseCode);
            }
            else
            {
                responseStatus.Message = _emissionsSystemErrorMessage;
            }

            CheckReturnValueForError("Retrieve Onboard Test Info Error", responseStatus);
            return (responseStatus, jsonMonitorSet);
        }

        #endregion RetrieveOnboardTestInformationAsync

        #region RetrieveInPerformanceTrackingAsync

        public async Task<(ResponseStatus, List<JsonNVInformation>)> RetrieveInPerformanceTrackingAsync()
        {
            List<JsonNVInformation> trackingCounts = new List<JsonNVInformation>();

            RetrieveInPerformanceTrackingCountsCommand retrievePerformanceTrackingCounts = new RetrieveInPerformanceTrackingCountsCommand();
            AE_RetrieveNameValueDictionaryService performanceTrackingCountsService = new AE_RetrieveNameValueDictionaryService(retrievePerformanceTrackingCounts, aeInterface, logger);
            await performanceTrackingCountsService.ExecuteServiceAsync();

            // These Retrieve methods report the service's Result rather than the value returned by
            // ExecuteServiceAsync, and they show no error box.
            if ((int)ResponseStatusCodes.RESULT_SUCCESS == performanceTrackingCountsService.Result)
            {
                foreach (KeyValuePair<string, string> nameValuePair in performanceTrackingCountsService.ConvertedResponse.values)
                {
                    trackingCounts.Add(new JsonNVInformation(nameValuePair.Key, nameValuePair.Value));
                }
            }

            return (new ResponseStatus(performanceTrackingCountsService.Result), trackingCounts);
        }
        #endregion RetrieveInPerformanceTrackingAsync

        #region RetrieveModuleInformationAsync

        /// <summary>
        /// Launches async task to read the module information from the currently
        /// connected system. Returns a string of module specific information.
        /// </summary>
        /// <returns></returns>
        public async Task<(ResponseStatus, JsonModuleInformation)> RetrieveModuleInformationAsync()
        {
            JsonModuleInformation moduleInfo = new JsonModuleInformation();

            RetrieveModuleInformationCommand moduleInformationCmd = new RetrieveModuleInformationCommand();
            AE_RetrieveModuleInformationService moduleInformationService = new AE_RetrieveModuleInformationService(moduleInformationCmd, aeInterface, logger);
            await moduleInformationService.ExecuteServiceAsync();

            if ((int)ResponseStatusCodes.RESULT_SUCCESS == moduleInformationService.Result)
            {
                moduleInfo = new JsonModuleInformation(moduleInformationService.ConvertedResponse.moduleInformation);
            }

            return (new ResponseStatus(moduleInformationService.Result), moduleInfo);
        }

        #endregion RetrieveModuleInformationAsync

        #region RetrieveFuelSystemStatusAsync

        /// <summary>
        /// Launches async task to read the fuel system status from the currently
        /// connected system. Returns a list of name/value fuel system information.
        /// </summary>
        /// <returns></returns>
        public async Task<(ResponseStatus, List<JsonNVInformation>)> RetrieveFuelSystemStatusAsync()
        {
            List < JsonNVInformation > fuelSystemStatus = new List<JsonNVInformation>();

            RetrieveFuelSystemStatusCommand fuelSystemStatusCmd = new RetrieveFuelSystemStatusCommand();

            AE_RetrieveNameValueArrayService fuelSystemStatusService = new AE_RetrieveNameValueArrayService(fuelSystemStatusCmd, aeInterface, logger);
            await fuelSystemStatusService.ExecuteServiceAsync();

            if ((int)ResponseStatusCodes.RESULT_SUCCESS == fuelSystemStatusService.Result)
            {
                fuelSystemStatus = fuelSystemStatusService.ConvertedResponse.values;
            }

            return (new ResponseStatus(fuelSystemStatusService.Result), fuelSystemStatus);
        }

        #endregion RetrieveFuelSystemStatusAsync



        #region RetrieveO2TestResultAsync

        /// <summary>
        /// Launches async task to read the O2 sensor monitoring test results from the currently
        /// connected system. Returns a list of O2 sensor monitoring test results specific information.
        /// </summary>
        /// <returns></returns>
        public async Task<(ResponseStatus, List<JsonO2TestResults>)> RetrieveO2TestResultsAsync()
        {
            List<JsonO2TestResults> O2TestResults = new List<JsonO2TestResults>();

            RetrieveO2TestResultsCommand o2TestResultsCmd = new RetrieveO2TestResultsCommand();

            AE_RetrieveO2TestResultsService o2TestResultsService = new AE_RetrieveO2TestResultsService(o2TestResultsCmd, aeInterface, logger);
            await o2TestResultsService.ExecuteServiceAsync();

            if ((int)ResponseStatusCodes.RESULT_SUCCESS == o2TestResultsService.Result)
            {
                O2TestResults = JsonO2TestResults.GetO2TestResultsFromAeResponse(o2TestResultsService.ConvertedResponse);
            }

            return (new ResponseStatus(o2TestResultsService.Result), O2TestResults);
        }

        #endregion RetrieveO2TestResultAsync

        #region GetBatteryVoltageAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method reads the battery voltage from the currently connected device.
        /// </summary>
        /// <returns>Task<string></returns>
        public async Task<(ResponseStatus, string)> GetBatteryVoltageAsync()
        {
            string batteryVoltage = string.Empty;
            AE_GetBatteryVoltageService batteryVoltageService = new AE_GetBatteryVoltageService(aeInterface, null, ServiceType.SEND_RECEIVE, 1, 0);
            int responseCode = await batteryVoltageService.ExecuteServiceAsync();

            if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
            {
                double batVolt = 0.0;
                if (Double.TryParse(batteryVoltageService.ConvertedResponse.value, out batVolt))
                {
                    // A fixed 0.35 is added to a numeric reading, e.g. 12.30 is reported as 12.65.
                    // Readings that do not parse are passed on unchanged.
                    batteryVoltage = (batVolt + 0.35).ToString();
                }
                else
                {
                    batteryVoltage = batteryVoltageService.ConvertedResponse.value;
                }
            }

            return (new ResponseStatus(responseCode), batteryVoltage);
        }

        #endregion GetBatteryVoltageAsync

        #region ClearVciLogFilesAsync

        /// <summary>
        /// Clears the VCI log files.
        /// </summary>
        /// <returns></returns>
        public async Task<ResponseStatus> ClearVciLogFilesAsync()
        {
            AE_ClearLogFilesService clearLogFilesService = new AE_ClearLogFilesService(aeInterface, null);
            int responseCode = await clearLogFilesService.ExecuteServiceAsync();
            return new ResponseStatus(responseCode);
        }

        #endregion ClearVciLogFilesAsync

        #region RetrieveVciLogFiles

        public async Task<(int, JsonRetrieveLogFilesResponse)> RetrieveVciLogFilesAsync()
        {
            AE_RetrieveLogFilesService retrieveFileService = new AE_RetrieveLogFilesService(aeInterface, null);
            JsonRetrieveLogFilesResponse jsonRetrieveLogFilesInfo = new JsonRetrieveLogFilesResponse();

            int responseCode = await retrieveFileService.ExecuteServiceAsync();
            if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseCode)
            {
                jsonRetrieveLogFilesInfo = new JsonRetrieveLogFilesResponse(retrieveFileService.ConvertedResponse);
                // A count mismatch means some entries were not converted. It is reported as
                // unknown failure, but the partial list is still returned.
                if (jsonRetrieveLogFilesInfo.filedata.Count != retrieveFileService.ConvertedResponse.filedata.Count)
                    responseCode = (int)ResponseStatusCodes.RESULT_UNKNOWN_FAILURE;
            }
            return (responseCode, jsonRetrieveLogFilesInfo);
        }

        #endregion RetrieveVciLogFiles

        #region StartBatteryVoltageMonitoring

        /// <summary>
        /// This method creates the timer that raises an event for
        /// periodically requesting the battery voltage to be read.
        /// </summary>
        public void StartBatteryVoltageMonitoring()
        {
            // Created only once. With AutoReset false the timer fires once, and the handler
            // restarts it, so reads never overlap and the next one starts 5000 ms after the
            // previous handler ends.
            if (null == readBatteryVoltageTimer)
            {
                readBatteryVoltageTimer = new Timer(5000);
                readBatteryVoltageTimer.Elapsed += OnReadBatteryVoltageTimerEvent;
                readBatteryVoltageTimer.AutoReset = false;
                readBatteryVoltageTimer.Enabled = true;
            }
        }
        #endregion StartBatteryVoltageMonitoring

        #region StartKeepAliveTimer

        /// <summary>
        /// This method creates the timer that raises an event used for
        /// periodically sending keep alive messages to the VCI.
        /// </summary>
        public void StartKeepAliveTimer()
        {
            // Same one-shot pattern at 2500 ms. The handler decides whether to restart.
            if (null == keepAliveTimer)
            {
                keepAliveTimer = new Timer(2500);
                keepAliveTimer.Elapsed += OnKeepAliveTimerEvent;
                keepAliveTimer.AutoReset = false;
                keepAliveTimer.Enabled = true;
            }
        }

        /// <summary>
        /// This method sends a keep alive ping when the timer expires and 
        /// reinitialize the timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeepAliveTimerEvent(object sender, ElapsedEventArgs e)
        {
            // check for sensors before sending keep alive msg
            if (_sensorsActive)
            {
                // OnSensorUpdateReceived sets _sensorsActive and the end of this handler clears
                // it, so the timer stops on the first tick with no update since the previous tick.
                if (!_isBluetoothLE)
                {
                    DeviceKeepAlivePing();
                }

                // start timer again
                keepAliveTimer?.Stop();
                // Stop then Start re-arms the one-shot timer.
                keepAliveTimer?.Start();
            }
            else // kill timer and do not restart
            {
                keepAliveTimer?.Stop();
                // Set to null so StartKeepAliveTimer creates a new timer the next time sensors are
                // activated.
                keepAliveTimer = null;
            }

            // clear the flag so the timer will be stopped on the next run if not set to active
            _sensorsActive = false;
        }
        #endregion StartKeepAliveTimer

        #region OnReadBatteryVoltageTimerEvent

        /// <summary>
        /// This method triggers the battery voltage to be sent
        /// to the VCI at predefined intervals.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnReadBatteryVoltageTimerEvent(object sender, ElapsedEventArgs e)
        {
            int _responseCode = -1;
            // Reads are skipped while a system test, actuation, sensor stream or connect is in
            // progress, so voltage requests are not interleaved with those exchanges.
            if ((!_systemTestRunning) &&
                (!_actuationsRunning) &&
              (!_sensorsActive) &&
                           (!connectingToVehicle))
            {
                (ResponseStatus responseStatus, string batteryVoltage) = await GetBatteryVoltageAsync();
                _responseCode = responseStatus.Code;
                if ((int)ResponseStatusCodes.RESULT_SUCCESS == responseStatus.Code)
                {
                    // CANT_CONNECT is also logged. Every failure is reported to subscribers as "NO
                    // DATA".
                    OnBatteryVoltageUpdate?.Invoke(batteryVoltage);
                }
                else if ((int)ResponseStatusCodes.RESULT_CANT_CONNECT == responseStatus.Code)
                {
                    logger?.Log("Read Battery Voltage no response from VCI", LogType.VCI);

                    OnBatteryVoltageUpdate?.Invoke("NO DATA");
                }
                else
                {
                    OnBatteryVoltageUpdate?.Invoke("NO DATA");
                }
            }

            // _responseCode stays -1 when the read is skipped, so the timer restarts. After
            // DEVICE_NOT_FOUND the stopped timer stays assigned, so StopBatteryVoltageMonitoring
            // must run before StartBatteryVoltageMonitoring can create a new one.
            if ((int)ResponseStatusCodes.RESULT_DEVICE_NOT_FOUND != _responseCode)
            {
                // Restart the timer unless the VCI could not be found
                readBatteryVoltageTimer?.Stop();
                readBatteryVoltageTimer?.Start();
            }
        }
        #endregion OnReadBatteryVoltageTimerEvent

        #region StopBatteryVoltageMonitoring

        /// <summary>
        /// This method kills the timer that raises
        /// an event for requesting the battery voltage
        /// to be read.
        /// </summary>
        public void StopBatteryVoltageMonitoring()
        {
            readBatteryVoltageTimer?.Stop();
            readBatteryVoltageTimer = null;
        }
        #endregion StopBatteryVoltageMonitoring

        #region ActivateSensorsAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method takes a list of OBD parameters that are to be
        /// read at recurring interval from the currently connected system.
        /// </summary>
        /// <param name="paramIds"></param>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> ActivateSensorsAsync(List<ushort> paramIds)
        {
            // Each ID enters the schedule once, but the full list, including IDs already
            // scheduled, is sent to the VCI.
            foreach (ushort paramId in paramIds)
            {
                if (!_scheduledParamIdList.Contains(paramId))
                {
                    _scheduledParamIdList.Add(paramId);
                }
            }

            AE_Service activateSensorService = new AE_Service(new ActivateSensorCommand(paramIds), aeInterface, logger, ServiceType.SEND_RECEIVE);
            int responseCode = await activateSensorService.ExecuteServiceAsync();

            // The keep-alive timer starts whatever the activation result.
            StartKeepAliveTimer();

            return new ResponseStatus(responseCode);
        }
        #endregion ActivateSensorsAsync

        #region DeactivateSensorsAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method takes a list of OBD parameter ID that are to be
        /// removed from the list of parameters being monitored.
        /// </summary>
        /// <param name="paramIds"></param>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> DeactivateSensorsAsync(List<ushort> paramIds)
        {
            AE_Service stopSensorService = new AE_Service(new DeactivateSensorCommand(paramIds), aeInterface, logger, ServiceType.SEND_RECEIVE);
            int responseCode = await stopSensorService.ExecuteServiceAsync();

            foreach (ushort paramId in paramIds)
            {
                // IDs are removed locally even when the VCI reports a failure.
                _scheduledParamIdList.Remove(paramId);
            }

            return new ResponseStatus(responseCode);
        }
        #endregion DeactivateSensorsAsync

        #region StopAllSensorsAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method tells the curretly connected VCI to stop
        /// monitoring ALL the parameters and clear them from the list
        /// if being monitored.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> StopAllSensorsAsync()
        {
            AE_Service stopAllSensors = new AE_Service(new StopAllSensorsCommand(), aeInterface, logger, ServiceType.SEND_RECEIVE);
            int responseCode = await stopAllSensors.ExecuteServiceAsync();

            _scheduledParamIdList.Clear();
            return new ResponseStatus(responseCode);
        }
        #endregion StopAllSensorsAsync

        #region PauseSensorsAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method pauses the sensors, but leaves them active in the active sensor list
        /// of the device.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> PauseSensorsAsync()
        {
            AE_Service pauseSensorsService = new AE_Service(new PauseSensorsCommand(), aeInterface, logger, ServiceType.SEND_RECEIVE);
            // The pause handler is detached while this pause is in flight, so this pause does not
            // trigger the automatic resume in OnPauseSensorsReceived.
            aeInterface.OnPauseSensorsResp -= OnPauseSensorsReceived;
            int responseCode = await pauseSensorsService.ExecuteServiceAsync();
            aeInterface.OnPauseSensorsResp += OnPauseSensorsReceived;

            return new ResponseStatus(responseCode);
        }
        #endregion PauseSensorsAsync

        #region ResumeSensorsAsync

        public async Task<ResponseStatus> ResumeSensorsAsync()
        {
            // SEND_ONLY: no response is awaited.
            AE_Service resumeSensorsService = new AE_Service(new ResumeSensorsCommand(), aeInterface, logger, ServiceType.SEND_ONLY);
            int responseCode = await resumeSensorsService.ExecuteServiceAsync();
            return new ResponseStatus(responseCode);
        }
        #endregion ResumeSensorsAsync

        #region IssResponse

        /// <summary>
        /// This method sends the response received from the ISS.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="result"></param>
        public void IssResponse(string command, bool result)
        {
            CallbackResponseCmd callbackResponseCmd = new CallbackResponseCmd(command, result);
            aeInterface?.TransmitCommand(callbackResponseCmd.CommandJson, true);
        }
        #endregion IssResponse

        #region IssAuthenticationResponse

        /// <summary>
        /// This method sends the authentication response received from the ISS.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="result"></param>
        /// <param name="data"></param>
        public void IssAuthenticationResponse(string command, bool result, string data)
        {
            IssCallbackResponseCmd callbackResponseCmd = new IssCallbackResponseCmd(command, result, data);
            aeInterface?.TransmitCommand(callbackResponseCmd.CommandJson, true);
        }
        #endregion IssAuthenticationResponse

        #region ActivateActuationAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// Actuations available for monitor must first be enabled through this command
        /// before they can be monitored by MonitorActuationAsync
        /// </summary>
        /// <param name="index"></param>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> ActivateActuationAsync(ushort index, string value)
        {
            // Set before sending, so voltage reads stop even if activation fails. Only
            // StopAllActuationsAsync clears it.
            _actuationsRunning = true;
            AE_Service activateActuationService = new AE_Service(new ActivateActuationCommand(index, value), aeInterface, logger, ServiceType.SEND_RECEIVE);
            int responseCode = await activateActuationService.ExecuteServiceAsync();

            return new ResponseStatus(responseCode);
        }
        #endregion ActivateActuationAsync

        #region UpdateActuationAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method updates the enabled actuations with a new value.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<ResponseStatus> UpdateActuationAsync(ushort index, string value)
        {
            AE_Service updateActuationService = new AE_Service(new UpdateActuationCommand(index, value), aeInterface, logger, ServiceType.SEND_RECEIVE);
            int responseCode = await updateActuationService.ExecuteServiceAsync();

            return new ResponseStatus(responseCode);
        }
        #endregion UpdateActuationAsync

        #region DeactivateActuationAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// Actuations that have been enabled to read must be turned off through
        /// this command before another actuation command can be sent.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> DeactivateActuationAsync(ushort index)
        {
            AE_Service deactivateActuationService = new AE_Service(new DeactivateActuationCommand(index), aeInterface, logger, ServiceType.SEND_RECEIVE);
            int responseCode = await deactivateActuationService.ExecuteServiceAsync();

            return new ResponseStatus(responseCode);
        }
        #endregion DeactivateActuationAsync

        #region StopAllActuationsAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method disables all currently enabled actuations.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> StopAllActuationsAsync()
        {
            AE_Service stopAllActuations = new AE_Service(new StopAllActuationsCommand(), aeInterface, logger, ServiceType.SEND_RECEIVE);
            int responseCode = await stopAllActuations.ExecuteServiceAsync();

            _actuationsRunning = false;
            return new ResponseStatus(responseCode);
        }
        #endregion StopAllActuationsAsync

        #region SystemTestUserInputUpdateAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method updates the response to the user for a
        /// particular System Test.
        /// </summary>
        /// <param name="systemTestUserInputCommand"></param>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> SystemTestUserInputUpdateAsync(SystemTestUserInputCommand systemTestUserInputCommand)
        {
            logger?.Log("Updating System Test based on user input", LogType.VCI);
            AE_Service systemTestUserInputService = new AE_Service(systemTestUserInputCommand, aeInterface, logger, ServiceType.SEND_ONLY);
            int responseCode = await systemTestUserInputService.ExecuteServiceAsync();
            return new ResponseStatus(responseCode);
        }
        #endregion SystemTestUserInputUpdateAsync

        #region SystemTestComboBoxSelectionUpdateAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method updates the response to the user for a
        /// particular System Test.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> SystemTestComboBoxSelectionUpdateAsync(string selectedComboboxIndex)
        {
            SystemTestSelectionCommand systemTestSelectionCommand = new SystemTestSelectionCommand(selectedComboboxIndex);
            logger?.Log("User combobox selection index: " + selectedComboboxIndex, LogType.VCI);
            AE_Service systemTestSelectionService = new AE_Service(systemTestSelectionCommand, aeInterface, logger, ServiceType.SEND_ONLY);
            int responseCode = await systemTestSelectionService.ExecuteServiceAsync();
            return new ResponseStatus(responseCode);
        }
        #endregion SystemTestComboBoxSelectionUpdateAsync

        #region ActivateSystemTestAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method requests a particular System Test that is available
        /// for the currently connected system to be activated.
        /// </summary>
        /// <param name="indexString"></param>
        /// <returns>Task<SystemTestResponse></returns>
        public async Task<ResponseStatus> ActivateSystemTestAsync(string indexString)
        {
            logger?.Log("Activating system test with index: " + indexString, LogType.VCI);
            // ushort.Parse throws on non-numeric text, and the index must be within system_tests.
            // Graphing tests get the throttled UpdatePowerBalanceTest handler; all others get
            // UpdateSystemTest.
            if (_connectedSystemInfo != null && _connectedSystemInfo.DiagnosticInformation.system_tests[ushort.Parse(indexString)].supports_graphing)
            {
                _graphingSysTestUpdateTimer = DateTime.Now;
                aeInterface.OnUpdateSystemTest += UpdatePowerBalanceTest;
            }
            else
            {
                aeInterface.OnUpdateSystemTest += UpdateSystemTest;
            }
            // Cleared by ActivateSystemTestRespCallback when the final response arrives, not by
            // DeactivateSystemTestAsync.
            _systemTestRunning = true;
            AE_ActivateSystemTestService activateSystemTestService = new AE_ActivateSystemTestService(ushort.Parse(indexString), aeInterface, null);
            
            return new ResponseStatus(await activateSystemTestService.ExecuteServiceAsync());
        }
        #endregion ActivateSystemTestAsync

        #region DeactivateSystemTestAsync

        /// <summary>
        /// This method launches the request on a seperate thread.
        /// This method ends the currently running system test
        /// and sends a stop command to the VCI.
        /// </summary>
        /// <returns>Task<int></returns>
        public async Task<ResponseStatus> DeactivateSystemTestAsync()
        {
            logger?.Log("Deactivating running system test", LogType.VCI);
            AE_Service deactivateSystemTestService = new AE_Service(new DeactivateSystemTestCommand(), aeInterface, logger, ServiceType.SEND_RECEIVE);
            int responseCode = await deactivateSystemTestService.ExecuteServiceAsync();
            ResponseStatus responseStatus = new ResponseStatus(responseCode);
            responseStatus.Message = (int)ResponseStatusCodes.RESULT_SUCCESS == responseCode ? "System test successfully deactivated" : "System test could not be deactivated";
            return responseStatus;
        }
        #endregion DeactivateSystemTestAsync

        #endregion Public Methods

        #region Protected Vehicle Methods
        #region OnSensorReceived

        private void OnSensorUpdateReceived(SensorUpdateResponse sensorsUpdate)
        {
            // Keeps the keep-alive timer running for another period.
            _sensorsActive = true;
            foreach (AE_ResponseSensorResult sensorRes in sensorsUpdate.sensors)
            {
                if (sensorRes.text == null || sensorRes.text.Equals(string.Empty))
                {
                    // An empty text falls back to the numeric value.
                    sensorRes.text = sensorRes.number;
                }
                JsonSensorUpdate updatedParam = new JsonSensorUpdate(sensorRes);
                _updatedParameterList.Add(updatedParam);
            }

            // Updates are forwarded in batches, once 3 are buffered or the buffer reaches the
            // scheduled count. With 5 IDs arriving one per message, batches go out at 3, then at 3
            // again. With 2 IDs, a batch goes out at 2; with no IDs scheduled, every message is
            // forwarded.
            if ((_updatedParameterList.Count >= 3) || (_updatedParameterList.Count >= _scheduledParamIdList.Count))
            {
                OnSensorReceivedWrapper(_updatedParameterList);
                // Handlers receive this same list instance, which is cleared right after the
                // event. A handler that keeps the data past the call must copy it.
                _updatedParameterList.Clear();
            }
        }

        /// <summary>
        /// async void: exceptions from the resume are not seen by the raiser of the event.
        /// </summary>
        private async void OnPauseSensorsReceived(object sender, EventArgs e)
        {
            // Resume sensors once pause operation is completed.
            await ResumeSensorsAsync();
        }

        private void OnUpdateSensorInfoReceived(object sender, List<ResponseSensor> updatedSensorInfoList)
        {
            List<JsonSensorDefinition> updatedSensorDefintitions = new List<JsonSensorDefinition>();

            foreach (ResponseSensor updatedSensorInfo in updatedSensorInfoList)
            {
                updatedSensorDefintitions.Add(new JsonSensorDefinition(updatedSensorInfo));
            }
            OnJsonSensorInfoUpdate?.Invoke(this, updatedSensorDefintitions);
        }

        private void OnInterruptCurrentProcessResponseReceived(object sender, string result)
        {
            OnInterruptCurrentProcessResponse?.Invoke(this, result);
        }
        #endregion OnSensorReceived

        #region OnSensorReceivedWrapper

        protected virtual void OnSensorReceivedWrapper(List<JsonSensorUpdate> jsonResultsList)
        {
            // Fire the event to update the sensor parameter.
            OnJsonSensorUpdate?.Invoke(this, jsonResultsList);
        }
        #endregion OnSensorReceivedWrapper

        #region IssCallbackReceived

        /// <summary>
        /// This method listens for callbacks from the device and bubbles up to the ISS interface.
        /// </summary>
        /// <param name="command"></param>
        protected void IssCallbackReceived(string command, string jsonData)
        {
            OnIssCallbackReceived?.Invoke(command, jsonData);
        }
        #endregion IssCallbackReceived

        #region Method->DisplayDtcProgressMessageBox

        /// <summary>
        /// This method calls the calback to display the progress dialog.
        /// </summary>
        /// <param name="dtcProgress">DtcProgressUpdateResponse</param>
        protected void DtcProgressUpdate(DtcProgressUpdateResponse dtcProgress)
        {
            if (null != OnDtcUpdateReceived)
            {
                // Progress without a system name, or with Current 0, is dropped.
                if (null == dtcProgress.system ||
                    dtcProgress.system.Equals(string.Empty) ||
                    dtcProgress.system.Equals(" ") ||
                    dtcProgress.Current == 0)
                {
                    return;
                }

                // Ignore updates from systems that finish clearing dtcs
                //  but are not part of the current units system for 
                //  Current system scanning option; The VCI will scan the
                //  wrong system for current scanning when system ids are included
                //  in the request, so check and override the progress update values
                //  for current scanning.
                if (_dtcScanningSystems.Equals("current") &&
                         dtcProgress.system.Equals(ConnectedSystem))
                {
                    // When scanning only the current system, its progress is forced to 1 of 1.
                    dtcProgress.cur_index = "1";
                    dtcProgress.max_index = "1";
                }

                // For "all" every update is forwarded. For "current" only updates for the
                // connected system are forwarded.
                if (_dtcScanningSystems.Equals("all") ||
                    (_dtcScanningSystems.Equals("current") &&
                     (ConnectedSystem.Equals(dtcProgress.System))))
                {
                    OnDtcUpdateReceived.Invoke(new JsonDtcProgressUpdate(dtcProgress));
                }
            }
        }
        #endregion Method->DisplayDtcProgressMessageBox

        #region EnhancedFFProgressUpdate

        private void EnhancedFFProgressUpdate(object sender, NotifyUpdate ffNotifyUpdate)
        {
            OnFreezeFrameNotifyUpdate?.Invoke(this, ffNotifyUpdate.display_window);
        }
        #endregion EnhancedFFProgressUpdate

        #region Method->DisplayDtcProgressMessageBox

        /// <summary>
        /// This method calls the calback to disable the actuation related
        /// messages to be ignored.
        /// </summary>
        /// <param name="indexString">string</param>
        private void DisableActuation(string indexString)
        {
            if (OnDisableActuationReceived != null)
            {
                OnDisableActuationReceived(indexString);
            }
        }
        #endregion Method->DisplayDtcProgressMessageBox

        #region ActivateSystemTestRespCallback

        protected void ActivateSystemTestRespCallback(ResponseActivateSystemTest activateSystemTestResp)
        {
            // Final response of a system test. It clears the running flag and removes both update
            // handlers, whichever one was attached.
            _systemTestRunning = false;
            OnUpdateSystemTest?.Invoke(activateSystemTestResp.command, activateSystemTestResp.final_msg, activateSystemTestResp.result);

            aeInterface.OnUpdateSystemTest -= UpdatePowerBalanceTest;
            aeInterface.OnUpdateSystemTest -= UpdateSystemTest;
        }
        #endregion ActivateSystemTestRespCallback

        #region UpdateSystemTest

        protected void UpdatePowerBalanceTest(ResponseUpdateSystemTestDisplay updateSystemTestResp)
        {
            TimeSpan diff = DateTime.Now - _graphingSysTestUpdateTimer;
            // Forwards at most one update per 450 ms measured from the last forwarded one,
            // starting at activation. Updates at 200 ms and 500 ms after activation forward only
            // the second; the next must come after 950 ms.
            if (OnUpdateSystemTest != null && diff.TotalMilliseconds > 450)
            {
                _graphingSysTestUpdateTimer = DateTime.Now;
                OnUpdateSystemTest?.Invoke(updateSystemTestResp.command, updateSystemTestResp.message, "");
            }
        }
        protected void UpdateSystemTest(ResponseUpdateSystemTestDisplay updateSystemTestResp)
        {
            if (OnUpdateSystemTest != null)
            {
                OnUpdateSystemTest(updateSystemTestResp.command, updateSystemTestResp.message, "");
            }
        }
        #endregion UpdateSystemTest

        #region UpdateSystemTestComboBox

        protected void UpdateSystemTestComboBoxCallback(SystemTestComboBox updateSystemTestComboBox)
        {
            OnUpdateSystemTestComboBox?.Invoke(updateSystemTestComboBox);
        }
        #endregion UpdateSystemTestComboBox

        #region SetupSystemTestGraphingCallback

        protected void SetupSystemTestGraphingCallback(string setupSystemTestGraphingResp)
        {
            OnSystemTestGraphingSetup?.Invoke(setupSystemTestGraphingResp);
        }
        #endregion SetupSystemTestGraphingCallback

        #region CheckReturnValueForError

        /// <summary>
        /// This method verifies that the VCI return value is not success.
        /// If not success, it will call the DisplayMessageBoxCallback to display the error.
        /// </summary>
        /// <param name="messageboxTitle">string</param>
        /// <param name="responseStatus">ResponseStatus</param>
        protected void CheckReturnValueForError(string messageboxTitle, ResponseStatus responseStatus)
        {
            // DEVICE_NOT_FOUND and CANT_CONNECT end the session through ConnectionLostCallback.
            // Any other non-success code, partial success included, is shown with the given title.
            if (responseStatus.Code != (int)ResponseStatusCodes.RESULT_SUCCESS)
            {
                if (((int)ResponseStatusCodes.RESULT_DEVICE_NOT_FOUND == responseStatus.Code) 
                    || ((int)ResponseStatusCodes.RESULT_CANT_CONNECT == responseStatus.Code))
                {
                    ConnectionLostCallback(this, "Lost communications with vehicle interface");
                }
                else
                {
                    DisplayMessageBoxCallback(new MessageResponse { message = responseStatus.Message, title = messageboxTitle });
                }
            }

            // The shown-message list is cleared after every checked operation, so the next
            // operation can show the same VCI message again.
            receivedErrorMessageCallbackList.Clear();
        }
        #endregion CheckReturnValueForError

        #region DisplayMessageBox

        /// <summary>
        /// This method shows the message box returned from the VCI when a sendMessage command is sent.
        /// This is mainly used for updating the usr on errors in code.
        /// </summary>
        /// <param name="messageResp">MessageResponse</param>
        protected void DisplayMessageBox(MessageResponse messageResp)
        {
            if (messageResp != null)
            {
                // These early returns also skip the acknowledgement sent to the VCI at the end of
                // this method.
                if (receivedErrorMessageCallbackList.Contains(messageResp.message) ||
                    messageResp.message.ToLower().Contains("cycle the ignition key to complete process"))
                {
                    // ignore error message if it is already shown, alerts of warnings too
                    return;
                }
                else if (messageResp.message.ToLower().Contains(("Unable to clear Emissions Related Systems").ToLower()))
                {
                    // ClearTroubleCodesAsync reads this flag after the clear to report partial
                    // success.
                    unableToClearEmissionRelatedDtcsMessageReceived = true;
                    // don't display "Unable to clear Emissions Related Systems" message box to user
                    // as it is displayed at the end of the msgboxtext string and
                    // a response from the user is sometimes not sent to the vci
                    return;
                }
                else
                {
                    // During actuations or system tests, messages are not recorded, so repeats
                    // there are shown again.
                    if (false == _actuationsRunning && false == _systemTestRunning)
                    {
                        receivedErrorMessageCallbackList.Add(messageResp.message);
                    }
                }

                // The connection failure text is not shown here. ConnectToVehicleAsync sees the
                // flag and reports its own message instead. The title and message edits only
                // change this object.
                if (messageResp.message.ToLower().Contains("communications could not be established with the controller"))
                {
                    vehicleConnectionFailedMessageReceived = true;
                    messageResp.title = "Vehicle Connection Failed";
                    messageResp.message = messageResp.message.Replace("controller", "system");
                    return;
                }

                // The "display_" prefix is removed, e.g. "display_question_box" becomes
                // "question_box", which is then renamed "yes_no_question_box".
                messageResp.message_type = messageResp.message_type.Replace("display_", string.Empty);
                if (messageResp.message_type.Equals("question_box"))
                {
                    messageResp.message_type = "yes_no_question_box";
                }

                // Dispatch the message to the business logic layer.
                DisplayMessageBoxCallback(messageResp);
            }

            // Boxes that need no user answer are acknowledged with "0" at once. Question and
            // warning boxes wait for SendQuestionResponse.
            if (null != aeInterface &&
                null != messageResp &&
                !messageResp.message_type.Equals("yes_no_question_box") &&
                !messageResp.message_type.Equals("warning_box"))
            {
                // Send back the response
                SendMessageResponse sendMessageResponse = new SendMessageResponse("0");
                aeInterface?.TransmitCommand(sendMessageResponse.CommandJson, true);
            }
        }
        #endregion DisplayMessageBox

        #region DisplayMessageBoxCallback

        /// <summary>
        /// This method displays the callback routine specific user agent to
        /// let the user know about the error.
        /// </summary>
        /// <param name="messageResp">MessageResponse</param>
        protected void DisplayMessageBoxCallback(MessageResponse messageResp)
        {
            // A null message is ignored.
            if (messageResp != null)
            {
                OnDisplayMessageBox?.Invoke(messageResp);
            }
        }
        #endregion DisplayMessageBoxCallback

        #region DisplayPleaseWaitMessage

        /// <summary>
        /// This method forwards the please wait message returned from the VCI.
        /// </summary>
        /// <param name="pleaseWaitResp">AE_PleaseWaitResponse</param>
        protected void DisplayPleaseWaitMessage(AE_PleaseWaitResponse pleaseWaitResp)
        {
            OnDisplayPleaseWait?.Invoke(new JsonPleaseWait(pleaseWaitResp));
        }
        #endregion DisplayPleaseWaitMessage

        #region ConnectSystemProgressUpdate

        /// <summary>
        /// This method makes sure the progress update dialog is
        /// being displayed and updated.
        /// </summary>
        /// <param name="systemProgressUpdate">SystemConnectProgressUpdate</param>
        protected void ConnectSystemProgressUpdate(string systemProgressUpdate)
        {
            if (OnSystemConnectUpdate != null)
            {
                OnSystemConnectUpdate(systemProgressUpdate);
            }
        }
        #endregion ConnectSystemProgressUpdate   

        #region Method->CommunicationDeviceLost

        /// <summary>
        /// This method notifies the interface of the communication device being lost.
        /// Communications is disabled for any Read/Write requests in the ISS.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="statusMessage"></param>
        protected async void ConnectionLostCallback(object sender, string statusMessage)
        {
            // The handler is detached first, so further loss notifications from the client do not
            // end the session again. async void: the caller does not wait for the session to end.
            aeInterface.OnCommLostWithDevice -= ConnectionLostCallback;
            await EndSessionAsync();
            logger?.Log("OnConnectionLost Invoked from AE_VehicleConnection", LogType.VCI);
            OnConnectionLost?.Invoke(statusMessage);
        }

        #endregion Method->CommunicationDeviceLost

        #endregion Protected Vehicle Methods
    }
}
