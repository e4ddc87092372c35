/*
 * Bridges a JavaScript front end and the native vehicle-diagnostics services. HandleEvent parses
 * each JSON EventObject, picks a handler by EventType, and that handler switches on EventName. It
 * then calls the vehicle interface, data manager, live data manager or secure-gateway manager and
 * normally answers under the same event name through CallJavaScriptEvent. Native callbacks from
 * the vehicle interface, device connection and live data manager flow the other way as pushed
 * events through CallJavaScriptCallbackEvent. VehicleInterface, the session log record, the
 * pending scan record and issEventObj are shared across handlers, and most vehicle calls answer
 * with a failure status until a successful conn_connect_device has set VehicleInterface.
 */
[assembly: Xamarin.Forms.Dependency(typeof(JalvoRix.Shared.Util.DefaultLogger))]
[assembly: Xamarin.Forms.Dependency(typeof(JalvoRix.JSCOM.JavaScriptHandle))]
namespace JalvoRix.JSCOM
{
	#region Using Statements
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Threading.Tasks;
	using Newtonsoft.Json;
	using JalvoRix.Shared;
	using JalvoRix.Model;
	using JalvoRix.Util;
	using JalvoRix.Model.LiveData;
	using Xamarin.Forms;
	using Xamarin.Essentials;
	using VehicleDiagnostics;
	using VehicleDiagnostics.Defines;
	using VehicleDiagnostics.BelroVio;
	using JalvoRix.Util.CloudStorage;
	#endregion


	/// <summary>
	/// Holds no lock around its shared fields. vcomm events run on thread-pool tasks while other
	/// event types run on the caller's context, so those fields can be touched from more than one
	/// thread.
	/// </summary>
	public class JavaScriptHandle
	{
		/// <summary>
		/// Carries a DTC scan record from a successful vcomm_read_dtc_information to the following
		/// vcomm_read_mil_information, which completes it, stores it, posts it and sets it back to
		/// null. The clear-codes path fills it and empties it within a single case.
		/// </summary>
		private JsonScanRecord			_jsonCurrentScanData;
		/// <summary>
		/// Replaced with a fresh record on every conn_connect_device attempt, and later handlers
		/// append actions or fill fields only while it is non-null. It is persisted when the
		/// connect fails or when the device is disconnected, and connection loss only appends to
		/// it.
		/// </summary>
		private SessionLogRecord		_sessionLogRecord;
		private Connection				_connection;
		private DataMngr				_dataMngr;
        private SecureGatewayManager    _secureGatewayManager;
        private LiveDataManager         _liveDataManager;
		/// <summary>
		/// Non-null only while vcomm_clear_dtc_information is running. HandleIssCallback reads it
		/// so that a secure-gateway failure during a clear of all codes can interrupt the device;
		/// the clear case resets it to null once its call returns.
		/// </summary>
		private EventObject				issEventObj;

        /// <summary>
        /// The navigation events below are raised from HandleAppNavigationEvent for the hosting UI
        /// to act on, and their payload is taken from the event's Data string.
        /// </summary>
        public event EventHandler<JsonOpenUrl>    OpenUrlEvent;
        public event EventHandler<JsonOpenUrl>    OpenProductEvent;
        public event EventHandler<string>         OpenUrlInDefaultBrowserEvent;
        public event EventHandler<string>         CloseProductEvent;
        /// <summary>
        /// Raised on the main thread by the mod_scan_vin case, with no reply sent back to
        /// JavaScript.
        /// </summary>
        public event EventHandler                 OpenScannerEvent;
		/// <summary>
		/// Raised once at the end of every HandleIssCallback call, unknown commands included, with
		/// the command name and the gateway error response it produced.
		/// </summary>
		public event EventHandler<JsonAutoAuthResp> AutoAuthResponseEvent;

		#region Constructors
		/// <summary>
		/// Resolves every collaborator from the Xamarin.Forms DependencyService, so those services
		/// must be registered before this object is built. The live data manager is treated as
		/// optional, but DeviceConnectionManager is dereferenced unconditionally for the Bluetooth
		/// subscription.
		/// </summary>
		public JavaScriptHandle()
		{
			_connection = DependencyService.Get<Connection>();
			_dataMngr = DependencyService.Get<DataMngr>();
            _secureGatewayManager = DependencyService.Get<SecureGatewayManager>();
            _liveDataManager = DependencyService.Get<LiveDataManager>();
			DeviceConnectionManager = DependencyService.Get<IDeviceConnection>();
			SharedLog = DependencyService.Get<JalvoRix.Shared.ILogger>();

			if (_liveDataManager != null)
			{
				// Routes the live data manager's message-box and please-wait notifications into
				// the same forwarders the vehicle interface uses, so JavaScript receives them as
				// the same events whichever source raised them.
				_liveDataManager.OnDisplayMessageBox		+= VehicleConnection_OnMessageEventReceived;
				_liveDataManager.OnDisplayPleaseWait		+= VehicleConnection_OnPleaseWaitMessageReceived;
			}
            DeviceConnectionManager.OnBluetoothStatusChanged += DeviceConnection_OnBluetoothConnectionChanged;
		}
        #endregion

		/// <summary>
		/// Every reply and pushed event goes out through this interface. Most send paths fall back
		/// to a completed task when it is null, so messages are logged but dropped until the host
		/// assigns it.
		/// </summary>
		public IJavaScriptInterface JavaScriptInterface { get; set; }						// Interface to Javascript
        public IDeviceConnection DeviceConnectionManager { get; set; }
		public JalvoRix.Shared.ILogger SharedLog { get; set; }
		/// <summary>
		/// Assigned only on a successful conn_connect_device and set to null only by
		/// conn_disconnect_device. Nearly every vehicle case checks it and substitutes a failure
		/// status instead of throwing.
		/// </summary>
		public IVehicleConnection VehicleInterface { get; set; }

		/// <summary>
		/// Recomputed on every access, so it follows VehicleInterface; it is null unless the
		/// current interface reports DeviceType Enhanced and is an AE_VehicleConnection.
		/// </summary>
		public AE_VehicleConnection EnhancedVehicleConnection
        {
            get { return GetEnhancedVehicleConnection(); }
        }

		/// <summary>
		/// Fixed at true, so the scan-record storage in the DTC read and clear cases depends only
		/// on the device call returning SUCCESS.
		/// </summary>
		private bool storeDemoScan => true;

        #region EVENT HANDLERS
        /// <summary>
        /// Single entry point for JavaScript messages. A JSON null parses to a null object, and the
        /// log line then throws inside the try, so that case ends in the same logged error and
        /// early return as malformed JSON. Any EventType not listed below is ignored without a
        /// reply.
        /// </summary>
        public async Task HandleEvent(string json)
		{
			EventObject eventObj = null;

			try
			{
				eventObj = JsonConvert.DeserializeObject<EventObject>(json);
				// Secure-gateway payloads carry account credentials, so their Data is replaced by
				// "***" in the log while every other event logs its raw Data.
				SharedLog?.LogJavaScriptEvent($"notifyCS {eventObj.EventName} {(eventObj.EventType == "secure_gateway" ? "***" : eventObj.Data)}");
			}
			catch (Exception ex)
			{
				SharedLog?.Log(ex.ToString(), LogType.ERROR);
			}

			if (eventObj == null)
				return;

			if (eventObj.EventType == "vcomm")
			{
				// Only vcomm events are pushed onto a thread-pool task, and the outer await still
				// waits for that task to finish. The other event types run their handler directly
				// on the caller's context until its first ConfigureAwait(false).
				await Task.Run(async () => { await HandleDeviceVcommEvent(eventObj).ConfigureAwait(false); });
			}
            else if (eventObj.EventType == "live_data")
            {
                await HandleLiveDataEvent(eventObj).ConfigureAwait(false);
            }
            else if (eventObj.EventType == "data_manager")
			{
				await HandleDataManagerEvent(eventObj).ConfigureAwait(false);
			}
            else if (eventObj.EventType == "device_and_connection")
			{
				await HandleDeviceConnectionEvent(eventObj).ConfigureAwait(false);
			}
            else if (eventObj.EventType == "app_navigation")
            {
                await HandleAppNavigationEvent(eventObj).ConfigureAwait(false);
            }
            else if (eventObj.EventType == "network_connectivity")
			{
				await HandleNetworkConnectivityEvent(eventObj).ConfigureAwait(false);
			}
			else if (eventObj.EventType == "settings")
			{
				await HandleSettingsEvent(eventObj).ConfigureAwait(false);
			}
            else if (eventObj.EventType == "vehicle_identification")
            {
                await HandleVehicleIdentificationEvent(eventObj).ConfigureAwait(false);
            }
            else if (eventObj.EventType == "secure_gateway")
            {
                await HandleSecureGatewayEvent(eventObj).ConfigureAwait(false);
            }
        }
        
        /// <summary>
        /// Raises one of the navigation events and sends no reply to JavaScript. The initial
        /// five-millisecond delay makes the method yield before any handler runs, and unrecognised
        /// names do nothing.
        /// </summary>
        public async Task HandleAppNavigationEvent(EventObject eventObj)
        {
            await Task.Delay(5);

            switch(eventObj.EventName)
            {
                // The case labels must match the exact strings the JavaScript side sends,
                // including the spelling of the default-browser name. Open-product and open-URL
                // parse Data as JsonOpenUrl, while the other two pass the raw string.
                case "navigation_open_product":
                    OpenProductEvent?.Invoke(this, JsonConvert.DeserializeObject<JsonOpenUrl>(eventObj.Data));
                    break;
                case "navigation_open_url_default_browswer":
                    OpenUrlInDefaultBrowserEvent?.Invoke(this, eventObj.Data);
                    break;
                case "navigation_close_product":
					CloseProductEvent?.Invoke(this, eventObj.Data);
					break;
                case "navigation_open_url":
                    OpenUrlEvent?.Invoke(this, JsonConvert.DeserializeObject<JsonOpenUrl>(eventObj.Data));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles device discovery, connection, authorisation, settings, VCI log files and battery
        /// monitoring. Each case answers under its own event name, and when VehicleInterface is
        /// null a failure status with a short message is sent instead of calling the device.
        /// </summary>
        public async Task HandleDeviceConnectionEvent(EventObject eventObj)
		{
			switch (eventObj.EventName)
			{
				case "conn_get_devices":
					{
						List<JsonObdDevice> availableDevices = await DeviceConnectionManager.GetAvailableDevices().ConfigureAwait(false);
						// Demo devices are appended only when the stored diagnostic settings ask
						// for them; they then get the same nickname and last-connect lookup as
						// real devices.
						if (_dataMngr.DiagnosticSettings.showDemoDevices)
						{
							availableDevices.AddRange(JavaScriptHandle.GetDemoDevices());
						}

						foreach (JsonObdDevice device in availableDevices)
						{
                            device.Nickname = Settings.Instance.GetDeviceNickName(device.Address, device.Name);
                            device.LastConnectDate = Settings.Instance.GetLastConnectDate(device.Address);
							// When the stored nickname is "bluez 5.33" in any letter case but the
							// device's own name differs, the nickname is reset to the device name
							// and that correction is persisted for the address.
							if (device.Nickname.ToLower().Equals("bluez 5.33") && !device.Name.ToLower().Equals("bluez 5.33"))     // jira DIAG-2023
							{
								device.Nickname = device.Name;
                                Settings.Instance.SetDeviceNickName(device.Address, device.Name);
                            }
                        }

						// The list is sent as a JSON string; GetResponseString later parses it
						// back so JavaScript receives a real array rather than an escaped string.
						string devicesJson = availableDevices.ToJson();

						await CallJavaScriptEvent("conn_get_devices", new JsonResponse(devicesJson));
						break;
					}
                case "conn_rename_device":
                    var renameDevice = JsonConvert.DeserializeObject<JsonObdDevice>(eventObj.Data);
                    Settings.Instance.SetDeviceNickName(renameDevice.Address, renameDevice.Nickname);
                    await CallJavaScriptEvent("conn_rename_device", new JsonResponse(ResponseCodes.SUCCESS)).ConfigureAwait(false);
                    break;
                case "conn_connect_device":
				{
                    // Data carries the chosen device as JsonObdDevice. Its ObdType and
                    // ConnectMethod are joined with a space to form the description stored both in
                    // the session log and on the new vehicle interface.
                    var device = JsonConvert.DeserializeObject<JsonObdDevice>(eventObj.Data);
					var deviceDescription = $"{device.ObdType} {device.ConnectMethod}";
					int connectResult = await DeviceConnectionManager.CreateConnection(device).ConfigureAwait(false);
					// The BLE-disconnect handler is removed before every attempt and added again
					// only on success, so repeated connects leave at most one subscription and a
					// failed connect leaves none.
					DeviceConnectionManager.DisconnectedBlePeripheralEvent -= DeviceConnectionManager_DisconnectedPeripheralEvent;
                    _sessionLogRecord = _dataMngr.InitializeSessionLogRecord();

                    // The scan date uses a day-first format with a 24-hour clock, and the connect
                    // outcome is logged as the first action of the new session record.
                    _sessionLogRecord.sessionLog.scanDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                    _sessionLogRecord.sessionLog.deviceDescription = deviceDescription;
                    _sessionLogRecord.Actions.Add(new ActionConnectToDevice()
                    {
                        result = (connectResult == ResponseCodes.SUCCESS ? "true" : "false"),
                        resultResponse = ResponseCodes.GetStatusMessage(connectResult)
                    });

                    if (connectResult == ResponseCodes.SUCCESS)
                    {
                        DeviceConnectionManager.DisconnectedBlePeripheralEvent += DeviceConnectionManager_DisconnectedPeripheralEvent;
                        device.LastConnectDate = Settings.Instance.SetLastConnectDate(device.Address);

                        var obdDevice = JsonObdDevice.GetObdDeviceFromJsonDevice(device);
                        // The factory builds the interface for this device, and every vehicle
                        // callback handled further down is wired here. If the factory throws, the
                        // exception leaves the handler before any reply is sent.
                        VehicleInterface = VehicleInterfaceFactory.GetInterface(obdDevice, SharedLog);
                        VehicleInterface.OnBatteryVoltageUpdate += VehicleConnection_OnBatteryVoltageUpdated;
                        VehicleInterface.OnSystemConnectUpdate += VehicleConnection_OnSystemConnectUpdateReceived;
                        VehicleInterface.OnDtcUpdateReceived += VehicleConnection_OnDtcUpdateReceived;
                        VehicleInterface.OnDisplayMessageBox += VehicleConnection_OnMessageEventReceived;
                        VehicleInterface.OnDisplayPleaseWait += VehicleConnection_OnPleaseWaitMessageReceived;
                        VehicleInterface.OnIssCallbackReceived += VehicleConnection_OnIssCallbackReceived;
                        VehicleInterface.OnJsonSensorInfoUpdate += VehicleConnection_OnUpdateSensorsReceived;
                        VehicleInterface.OnUpdateSystemTest += VehicleConnection_OnUpdateSystemTestReceived;
                        VehicleInterface.OnUpdateSystemTestComboBox += VehicleConnection_OnUpdateSystemTestComboBoxReceived;
                        VehicleInterface.OnSystemTestGraphingSetup += VehicleConnection_OnUpdateSetupSystemTestGraphingReceived;
                        VehicleInterface.OnConnectionLost += VehicleConnection_OnConnectionLost;
                        VehicleInterface.OnInterruptCurrentProcessResponse += VehicleConnection_OnInterruptCurrentProcess;
                        VehicleInterface.OnDisableActuationReceived += VehicleConnection_OnDisableActuationReceived;
                        VehicleInterface.DeviceDescription = deviceDescription;

                        if (_liveDataManager != null)
                        {
                            // The live data manager receives raw sensor updates and its own
                            // connection-lost notification. VehicleConnection_OnConnectionLost
                            // later removes that second subscription and calls the manager
                            // directly instead.
                            VehicleInterface.OnJsonSensorUpdate += _liveDataManager.VehicleConnection_OnSensorsUpdateReceived;
                            VehicleInterface.OnConnectionLost += _liveDataManager.VehicleConnection_OnConnectionLost;
                        }
                    }
                    else
                    {
                        // Any failure code from CreateConnection is reported to JavaScript as
                        // ERR_DEVICE_NOT_CONNECTED, and the session log is persisted at once
                        // because no disconnect will follow to save it.
                        connectResult = ResponseCodes.ERR_DEVICE_NOT_CONNECTED;
                        await _dataMngr.AddSessionLogRecord(_sessionLogRecord);
                    }

                    await CallJavaScriptEvent("conn_connect_device", new JsonResponse(connectResult));
					break;
				}
                case "conn_set_parameter_units":
                {
                    // Data holds the unit system name and is passed to the device unchanged.
                    var res = (VehicleInterface == null) ? 
                        new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null"} : 
                        await VehicleInterface.SetParameterUnitsAsync(eventObj.Data).ConfigureAwait(false);
                    await CallJavaScriptEvent("conn_set_parameter_units", new JsonResponse(res));
                    break;
                }
				case "conn_disconnect_device":
				{
					if (VehicleInterface != null)
					{
						// The connection-lost handler is detached before the session ends, so a
						// loss raised while ending the session does not reach
						// VehicleConnection_OnConnectionLost or produce a conn_lost_event.
						VehicleInterface.OnConnectionLost -= VehicleConnection_OnConnectionLost;
						await VehicleInterface.EndSessionAsync();
						VehicleInterface = null;
					}

					DeviceConnectionManager.DisconnectedBlePeripheralEvent -= DeviceConnectionManager_DisconnectedPeripheralEvent;
					// The reply is always SUCCESS, whether or not a vehicle interface existed or
					// the connection was open. The disconnect action is then appended and the
					// session log persisted.
					await DeviceConnectionManager.EndConnection().ConfigureAwait(false);
					await CallJavaScriptEvent("conn_disconnect_device", new JsonResponse(ResponseCodes.SUCCESS));
					_sessionLogRecord?.Actions?.Add(new ActionDisconnectFromDevice() { result = "true", resultResponse = "Success" });
					if (_sessionLogRecord != null)
                        await _dataMngr.AddSessionLogRecord(_sessionLogRecord);
					break;
				}
				case "conn_device_init":
				{
                    // On success the VCI serial number from the init info is copied into the
                    // session log, and the init info itself is sent as Data, or null when absent.
                    var result = (VehicleInterface == null) ? 
                        new ValueTuple<ResponseStatus, JsonDeviceInitInfo>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                        await VehicleInterface.InitDiagnosticInterfaceAsync().ConfigureAwait(false);

                    var jsonResponse = new JsonResponse(result.Item1);
                    jsonResponse.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;

                    if ((result.Item1.Code == ResponseCodes.SUCCESS) && (_sessionLogRecord != null))
						_sessionLogRecord.sessionLog.vciId = result.Item2.SerialNumber;
                    
                    await CallJavaScriptEvent("conn_device_init", jsonResponse);
					break;
				}
				case "conn_authorize_device":
				{
                    // A null interface produces a ResponseStatus built with -1 rather than
                    // ERR_FAILED. Only failed authorisations are recorded in the session log.
                    var accessGrantedResponse =  (VehicleInterface == null) ?
                        new ResponseStatus(-1) { Message = "Vehicle Interface is null" } :
                        await VehicleInterface.AuthorizeDeviceAsync(eventObj.Data).ConfigureAwait(false);

                    if (accessGrantedResponse.Result == false)
					{
						_sessionLogRecord?.Actions?.Add(new LoggedAction("device_authorization") { result = "false", resultResponse = accessGrantedResponse.Message });
					}
					await CallJavaScriptEvent("conn_authorize_device", new JsonResponse(accessGrantedResponse));
					break;
				}
				case "conn_deauthorize_device":
				{
                    var res = (VehicleInterface == null) ? 
                        new ResponseStatus(-1) { Message = "Vehicle Interface is null" } :
                        await VehicleInterface.DeauthorizeDeviceAsync(eventObj.Data).ConfigureAwait(false);
                    await CallJavaScriptEvent("conn_deauthorize_device", new JsonResponse(res));
					break;
				}
				case "conn_get_settings":
					{
                        // After reading the device settings, the scan tool version is recorded and
                        // the stored parameter units are pushed to the device before the reply
                        // goes out. The units default to "English" when no diagnostic settings
                        // exist.
                        var result = (VehicleInterface == null) ? 
                            new ValueTuple<ResponseStatus, JsonDeviceSettingsInfo>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) : 
                            await VehicleInterface.GetDeviceSettingsAsync().ConfigureAwait(false);

                        var deviceSettingsResponse = new JsonResponse(result.Item1);
                        deviceSettingsResponse.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;
                        if (_sessionLogRecord != null)
							_sessionLogRecord.sessionLog.vciVersion = result.Item2?.ScantoolVersion;
                        var parameterUnits = (_dataMngr.DiagnosticSettings != null) ? _dataMngr.DiagnosticSettings.parameterUnits : "English";
                        if (VehicleInterface != null)
                            await VehicleInterface.SetParameterUnitsAsync(parameterUnits);

                        await CallJavaScriptEvent("conn_get_settings", deviceSettingsResponse);
						break;
					}
                case "conn_retrieve_vci_log_files":
                    {
                        // The default reply stays "No Data or Not Supported" unless retrieval
                        // returns SUCCESS with file info. That only happens for an Enhanced
                        // interface, because RetrieveVciLogFilesAsync otherwise returns
                        // ERR_FAILED.
                        Response retrieveLogFilesResponse = new Response() { ErrorMessage = "No Data or Not Supported" };
                        var result = await RetrieveVciLogFilesAsync();

                        if ((result.Item2 != null) && (result.Item1 == ResponseCodes.SUCCESS))
                        {
                            // The raw file bytes are turned into a string by the data manager
                            // before being placed in the reply.
                            var fileBytes = _dataMngr.GetBinaryFileInfoString(result.Item2.filedata);

                            retrieveLogFilesResponse.ErrorMessage = "Success";
                            retrieveLogFilesResponse.Result = true;
                            retrieveLogFilesResponse.Data = new JsonVciLogFile
                            {
                                filename = result.Item2.filename,
                                filedata = fileBytes
                            };
                        }

                        await CallJavaScriptEvent("conn_retrieve_vci_log_files", retrieveLogFilesResponse);
                    }
                    break;
                case "conn_save_vci_log_files":
                    {
                        Response saveLogFilesResponse = new Response() { ErrorMessage = "No Data or Not Supported" };
                        var result = await RetrieveVciLogFilesAsync();

                        if ((result.Item2 != null) && (result.Item1 == ResponseCodes.SUCCESS))
                        {
                            // Same retrieval as the previous case, but the file is written under
                            // its own name to the user's local data directory and no file data is
                            // returned.
                            _dataMngr.WriteBinaryFileInfoToUserLocalDataDirectory(result.Item2.filedata, result.Item2.filename);

                            saveLogFilesResponse.ErrorMessage = "Success";
                            saveLogFilesResponse.Result = true;
                            saveLogFilesResponse.Data = null;
                        }

                        await CallJavaScriptEvent("conn_save_vci_log_files", saveLogFilesResponse);
					}
                    break;
                case "conn_upload_vci_log_files":
                {
                    // Runs the whole retrieve-and-upload sequence synchronously inside
                    // ProcessVCILogFiles and forwards its Response.
                    Response uploadLogFilesResponse = ProcessVCILogFiles();
                    await CallJavaScriptEvent("conn_upload_vci_log_files", uploadLogFilesResponse);
				}
                    break;
                case "conn_clear_vci_log_files":
                {
						// Without an Enhanced interface the reply keeps its failure message and a
						// false Result. Otherwise Result reflects whether the clear returned
						// SUCCESS, and the device's own message is passed on.
						Response clearLogFilesResponse = new Response() { ErrorMessage = "Logfiles not cleared successfully" };

						if (EnhancedVehicleConnection != null)
						{
							var clearLogFileStatus = await EnhancedVehicleConnection.ClearVciLogFilesAsync();
							clearLogFilesResponse.Result = (clearLogFileStatus.Code == ResponseCodes.SUCCESS) ? true : false;
							clearLogFilesResponse.ErrorMessage = clearLogFileStatus.Message;
						}
						await CallJavaScriptEvent("conn_clear_vci_log_files", clearLogFilesResponse);
                    }
                    break;
				case "conn_start_battery_voltage_monitoring":
					// Monitoring is started or stopped only when an interface exists, yet the
					// reply is SUCCESS either way. Readings then arrive through
					// conn_battery_voltage_event.
					VehicleInterface?.StartBatteryVoltageMonitoring();
					await CallJavaScriptEvent("conn_start_battery_voltage_monitoring", new JsonResponse(ResponseCodes.SUCCESS)).ConfigureAwait(false);
					break;
				case "conn_stop_battery_voltage_monitoring":
					VehicleInterface?.StopBatteryVoltageMonitoring();
					await CallJavaScriptEvent("conn_stop_battery_voltage_monitoring", new JsonResponse(ResponseCodes.SUCCESS)).ConfigureAwait(false);
					break;
				case "conn_get_battery_voltage":
					{
						var result = (VehicleInterface == null) ?
							new ValueTuple<ResponseStatus, string>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
							await VehicleInterface.GetBatteryVoltageAsync().ConfigureAwait(false);
						var batteryResult = new JsonResponse(result.Item1);
						batteryResult.Data = result.Item2;

						await CallJavaScriptEvent("conn_get_battery_voltage", batteryResult);
					}
					break;
				case "conn_send_question_response":
					{
						var response = eventObj.Data;
						var jsonResponse = new JsonResponse(ResponseCodes.ERR_FAILED);
						if (VehicleInterface != null)
						{
							// Data is passed to the device unchanged, and the reply reports only
							// whether an interface existed to receive it.
							VehicleInterface.SendQuestionResponse(response);
							jsonResponse = new JsonResponse(ResponseCodes.SUCCESS);
						}
						await CallJavaScriptEvent("conn_send_question_response", jsonResponse).ConfigureAwait(false);
					}
					break;
				case "conn_is_connected":
					// Reports true whenever a vehicle interface object exists. It does not probe
					// the link, so after a connection loss it stays true until
					// conn_disconnect_device.
					await CallJavaScriptEvent("conn_is_connected", (VehicleInterface != null) ? new JsonResponse(true) : new JsonResponse(false));
					break;
                case "mod_scan_vin":
                    // The scanner is opened on the UI thread because this handler runs off it
                    // after awaits, and the case is skipped entirely when nobody subscribes.
                    if (OpenScannerEvent != null)
                        MainThread.BeginInvokeOnMainThread(() => { OpenScannerEvent.Invoke(this, new EventArgs()); });
                    break;
				default:
					break;
			}
		}

        /// <summary>
        /// Handles VIN entry, VIN reading and the manual make, model, year, engine, transmission,
        /// transfer-case and product-line choices. Each select case calls the matching setter with
        /// Data, returns the updated vehicle settings, and logs the response code as a string
        /// alongside the user's input.
        /// </summary>
        public async Task HandleVehicleIdentificationEvent(EventObject eventObj)
        {
            await Task.Delay(5);

            switch (eventObj.EventName)
            {
                case "vcomm_set_vin":
                    {
                        var result = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonVehicleSettings>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.SetVinAsync(eventObj.Data).ConfigureAwait(false);
                        var response = new JsonResponse(result.Item1);
                        response.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;

                        if ((result.Item1.Code == ResponseCodes.SUCCESS) && (_sessionLogRecord != null))
                        {
                            // The global VIN and the session VIN change only when the set succeeds
                            // and a session record exists; the attempt itself is logged in every
                            // case where the record exists.
                            VehicleInfo.VIN = eventObj.Data;
							_sessionLogRecord.sessionLog.vin = eventObj.Data;
                        }

                        _sessionLogRecord?.Actions?.Add(new ActionSettingVin()
                        {
                            result = result.Item1.Code.ToString(),
                            resultResponse = eventObj.Data
                        });

                        // Builds "year make model engine" separated by single spaces. When no
                        // settings came back, every part is null and the description is three
                        // spaces.
                        var description = result.Item2?.year + " ";
                        description += result.Item2?.make + " ";
                        description += result.Item2?.model + " ";
                        description += result.Item2?.engine;

                        _sessionLogRecord?.Actions?.Add(new ActionVehicleDetailsFromVin()
                        {
							result = "",
							resultResponse = description
                        });

                        await CallJavaScriptEvent("vcomm_set_vin", response);
                        break;
                    }
                case "vcomm_select_make":
                    {
                        var res = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonVehicleSettings>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.SetMakeAsync(eventObj.Data).ConfigureAwait(false);

                        var response = new JsonResponse(res.Item1);
                        response.Data = (res.Item2 != null) ? res.Item2.ToJson() : null;

                        _sessionLogRecord?.Actions?.Add(new ActionUserSetMake()
                        {
							result = res.Item1.Code.ToString(),
							resultResponse = eventObj.Data
                        });

                        await CallJavaScriptEvent("vcomm_select_make", response);
                        break;
                    }
                case "vcomm_get_vin":
                    {
                        var result = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, string>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.GetVinAsync().ConfigureAwait(false);

                        // The global VIN is overwritten on every call and becomes an empty string
                        // when no VIN was read, even if the read failed. The session VIN changes
                        // only on success.
                        VehicleInfo.VIN = (result.Item2 != null) ? result.Item2 : string.Empty;
                        var response = new JsonResponse(result.Item1);
                        response.Data = VehicleInfo.VIN;
                        if ((result.Item1.Code == ResponseCodes.SUCCESS) && (_sessionLogRecord != null))
                            _sessionLogRecord.sessionLog.vin = VehicleInfo.VIN;

                        _sessionLogRecord?.Actions?.Add(new ActionReadingVin()
                        {
							result = result.Item1.Code.ToString(),
							resultResponse = result.Item2
                        });

                        await CallJavaScriptEvent("vcomm_get_vin", response);
                        break;
                    }
                case "vcomm_get_vehicle_info":
                    {
                        var result = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonVehicleSettings>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.ReadVehicleInfoAsync().ConfigureAwait(false);

                        var response = new JsonResponse(result.Item1);
                        response.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;

                        // The VIN from the read vehicle info reaches the globals and the session
                        // record only on success with an existing session record.
                        if ((result.Item1.Code == ResponseCodes.SUCCESS) && (_sessionLogRecord != null))
                        {
                            VehicleInfo.VIN = result.Item2?.vin;
							_sessionLogRecord.sessionLog.vin = result.Item2?.vin;
                        }

                        await CallJavaScriptEvent("vcomm_get_vehicle_info", response);
                        break;
                    }
                case "vcomm_select_model":
                    {
                        var res = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonVehicleSettings>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.SetModelAsync(eventObj.Data).ConfigureAwait(false);

                        var response = new JsonResponse(res.Item1);
                        response.Data = (res.Item2 != null) ? res.Item2.ToJson() : null;

                        _sessionLogRecord?.Actions?.Add(new ActionUserSetModel()
                        {
							result = res.Item1.Code.ToString(),
							resultResponse = eventObj.Data
                        });

                        await CallJavaScriptEvent("vcomm_select_model", response);
                        break;
                    }
                case "vcomm_select_year":
                    {
                        var res = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonVehicleSettings>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.SetModelYearAsync(eventObj.Data).ConfigureAwait(false);

                        var response = new JsonResponse(res.Item1);
                        response.Data = (res.Item2 != null) ? res.Item2.ToJson() : null;

                        _sessionLogRecord?.Actions?.Add(new ActionUserSetYear()
                        {
							result = res.Item1.Code.ToString(),
							resultResponse = eventObj.Data
                        });
                        await CallJavaScriptEvent("vcomm_select_year", response);
                        break;
                    }
                case "vcomm_select_engine":
                    {
                        var res = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonVehicleSettings>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.SetEngineAsync(eventObj.Data).ConfigureAwait(false);

                        var response = new JsonResponse(res.Item1);
                        response.Data = (res.Item2 != null) ? res.Item2.ToJson() : null;

                        _sessionLogRecord?.Actions?.Add(new ActionUserSetEngine()
                        {
							result = res.Item1.Code.ToString(),
							resultResponse = eventObj.Data
                        });

                        await CallJavaScriptEvent("vcomm_select_engine", response);
                        break;
                    }
                case "vcomm_select_transmission":
                    {
                        var res = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonVehicleSettings>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.SetTransmissionAsync(eventObj.Data).ConfigureAwait(false);

                        var response = new JsonResponse(res.Item1);
                        response.Data = (res.Item2 != null) ? res.Item2.ToJson() : null;

                        _sessionLogRecord?.Actions?.Add(new ActionUserSetTransmission()
                        {
							result = res.Item1.Code.ToString(),
							resultResponse = eventObj.Data
                        });

                        await CallJavaScriptEvent("vcomm_select_transmission", response);
                        break;
                    }
                case "vcomm_select_transfer_case":
                    {
                        var res = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonVehicleSettings>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.SetTransferCaseAsync(eventObj.Data).ConfigureAwait(false);

                        var response = new JsonResponse(res.Item1);
                        response.Data = (res.Item2 != null) ? res.Item2.ToJson() : null;

                        _sessionLogRecord?.Actions?.Add(new ActionUserSetTransfercase()
                        {
							result = res.Item1.Code.ToString(),
							resultResponse = eventObj.Data
                        });

                        await CallJavaScriptEvent("vcomm_select_transfer_case", response);
                        break;
                    }
				// Unlike the other select cases, this one has no default branch after it; unknown
				// names in this handler fall through the switch with no reply.
				case "vcomm_select_product_line":
					{
						var res = (VehicleInterface == null) ?
							new ValueTuple<ResponseStatus, JsonVehicleSettings>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
							await VehicleInterface.SetProductLineAsync(eventObj.Data).ConfigureAwait(false);

						var response = new JsonResponse(res.Item1);
						response.Data = (res.Item2 != null) ? res.Item2.ToJson() : null;

						_sessionLogRecord?.Actions?.Add(new ActionUserSetProductLine()
						{
							result = res.Item1.Code.ToString(),
							resultResponse = eventObj.Data
						});

						await CallJavaScriptEvent("vcomm_select_product_line", response);
						break;
					}
            }
        }

		/// <summary>
		/// Handles system connection, DTC and MIL scans, OBD data readouts, actuations, system
		/// tests and sensor streaming. It runs on a thread-pool task started by HandleEvent, and
		/// each case replies under its own event name.
		/// </summary>
		public async Task HandleDeviceVcommEvent(EventObject eventObj)
		{
			switch (eventObj.EventName)
			{
				case "vcomm_disconnect_vehicle":
					{
						var result = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.DisconnectFromVehicleAsync().ConfigureAwait(false);

						_sessionLogRecord?.Actions?.Add(new ActionDisconnectFromSystem()
						{
							systemName = "", 
							result = result.Result ? "true" : "false",
							resultResponse = result.Message
						});

                        // Connection state for the system is reset to an empty info object whether
                        // or not the disconnect succeeded.
                        VehicleInfo.SystemInformation = new SystemDiagnosticInfo();

                        await CallJavaScriptEvent("vcomm_disconnect_vehicle", new JsonResponse(result));
						break;
					}
				case "vcomm_connect_vehicle":
					{
                        // Data names the system to connect to. Both the name and the returned
                        // info, which may be null on failure, are stored in VehicleInfo regardless
                        // of the outcome.
                        var connectResult = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, SystemDiagnosticInfo>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.ConnectToVehicleAsync(eventObj.Data).ConfigureAwait(false);
                        var result = new JsonResponse(connectResult.Item1);
                        result.Data = (connectResult.Item2 != null) ? connectResult.Item2.ToJson() : null;

                        _sessionLogRecord?.Actions?.Add(new ActionConnectToSystem()
						{
							systemName = eventObj.Data,
                            result =
                                    connectResult.Item1.Result ? "true" : "false",
                            resultResponse = connectResult.Item1.Message
                        });

                        VehicleInfo.SystemName = eventObj.Data;
                        VehicleInfo.SystemInformation = connectResult.Item2;
                        await CallJavaScriptEvent("vcomm_connect_vehicle", result).ConfigureAwait(false);
						break;
					}
				case "vcomm_read_dtc_information":
				{
					// Data must deserialize to ScanningOptions; the vehicle-wide flag decides both
					// the log text, "all" or "current", and the stored scan type.
					var scanOptions = JsonConvert.DeserializeObject<ScanningOptions>(eventObj.Data);
                    var scanResults = (VehicleInterface == null) ?
                        new ValueTuple<ResponseStatus, List<JsonSystemTroubleCodes>>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                        await VehicleInterface.ReadTroubleCodeInformationAsync(scanOptions).ConfigureAwait(false);
                    // With no results the Data is an empty string rather than null. The log action
                    // records the reply's ErrorMessage as its result.
                    var jsonData = (scanResults.Item2 != null) ? scanResults.Item2.ToJson() : string.Empty;
                    var jsonResponse = new JsonResponse(scanResults.Item1) { Data = jsonData };

					_sessionLogRecord?.Actions?.Add(new ActionReadTroubleCodes()
					{
						systemName = VehicleInterface?.ConnectedSystem,
						result = jsonResponse.ErrorMessage,
						resultResponse = scanOptions.isVehicleWideScan ? "all" : "current"
					});

					// Any unfinished scan record is discarded first. A new one is built only on
					// success, labelled "Vehicle Wide" or with the connected system name and
					// tagged with the session VIN, and it waits for the MIL read before being
					// stored.
					_jsonCurrentScanData = null;
					if ((scanResults.Item1.Code  == ResponseCodes.SUCCESS)  && storeDemoScan)
                    {
                        _jsonCurrentScanData = new JsonTroubleCodeScanRecord(scanResults.Item2, _sessionLogRecord?.sessionLog.vin);
                        _jsonCurrentScanData.scanType = scanOptions.isVehicleWideScan ? "Vehicle Wide" : VehicleInterface.ConnectedSystem;
                    }
                        
					await CallJavaScriptEvent("vcomm_read_dtc_information", jsonResponse);
					break;
				}
				case "vcomm_read_mil_information":
					{
						var result = (VehicleInterface == null) ?
							new ValueTuple<ResponseStatus, JsonMilInformation>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
							await VehicleInterface.RetrieveMilInformationAsync().ConfigureAwait(false);
                        var jsonData = (result.Item2 != null) ? result.Item2.ToJson() : null;
                        var jsonResponse = new JsonResponse(result.Item1);
                        jsonResponse.Data = jsonData;

						// A pending scan record is completed with the MIL values, or an empty MIL
						// object when none came back, then stored and posted. JavaScript therefore
						// receives vcomm_post_dtc_scan_record_event before the MIL reply.
						if (_jsonCurrentScanData != null)
                        {
							_jsonCurrentScanData.milValues = (result.Item2 != null) ? result.Item2 : new JsonMilInformation();
                            await _dataMngr.AddDtcScanRecord(_jsonCurrentScanData);
							await CallJavaScriptEvent("vcomm_post_dtc_scan_record_event", new JsonResponse(_jsonCurrentScanData.ToJson()));
                            _jsonCurrentScanData = null;
                        }

						await CallJavaScriptEvent("vcomm_read_mil_information", jsonResponse);
						break;
					}
				case "vcomm_clear_dtc_information":
				{
					issEventObj = eventObj;
					// Data "null" in any letter case means every system, and any other value is
					// lowercased; for example "NULL" becomes "all" and "Engine" becomes "engine".
					var scanOption = eventObj.Data.ToLower().Equals("null") ? "all" : eventObj.Data.ToLower();

					var result = (VehicleInterface == null) ?
						new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
						await VehicleInterface.ClearTroubleCodesAsync(scanOption).ConfigureAwait(false);

					_sessionLogRecord?.Actions?.Add(new ActionClearTroubleCodes()
					{
						systemName = VehicleInterface?.ConnectedSystem,
						result = result.Message,
						resultResponse = scanOption
					});

					// A successful clear creates, stores and posts its record immediately, with no
					// MIL step. It is labelled "Vehicle Wide" for "all" and with the connected
					// system name otherwise.
					if ((result.Code == ResponseCodes.SUCCESS) && storeDemoScan)
					{
                        scanOption = scanOption.Equals("all") ? "Vehicle Wide" : VehicleInterface.ConnectedSystem;
                        _jsonCurrentScanData = new JsonClearCodesScanRecord(scanOption, _sessionLogRecord?.sessionLog.vin);
                        await _dataMngr.AddDtcScanRecord(_jsonCurrentScanData);
                        await CallJavaScriptEvent("vcomm_post_dtc_scan_record_event", new JsonResponse(_jsonCurrentScanData.ToJson()));
                        _jsonCurrentScanData = null;
                    }

					issEventObj = null;
					await CallJavaScriptEvent("vcomm_clear_dtc_information", new JsonResponse(result));
					break;
				}
				case "vcomm_retrieve_onboard_test_information":
					{
                        // The readout cases from here through the emission-monitor cycle share one
                        // pattern: call the device, or substitute ERR_FAILED when there is no
                        // interface, then send the status with the result serialized to JSON or
                        // null as Data.
                        var result = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonMonitorSet>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.RetrieveOnboardTestInformationAsync().ConfigureAwait(false);
                        var response = new JsonResponse(result.Item1);
                        response.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;

                        await CallJavaScriptEvent("vcomm_retrieve_onboard_test_information", response);
						break;
					}
				case "vcomm_retrieve_o2_test_results":
					{
                        var result = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, List<JsonO2TestResults>>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.RetrieveO2TestResultsAsync().ConfigureAwait(false);
                        var response = new JsonResponse(result.Item1);
                        response.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;

                        await CallJavaScriptEvent("vcomm_retrieve_o2_test_results", response);
						break;
					}
                case "vcomm_retrieve_performance_tracking_results":
					{
                        var result = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, List<JsonNVInformation>>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.RetrieveInPerformanceTrackingAsync().ConfigureAwait(false);

                        var response = new JsonResponse(result.Item1);
                        response.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;

                        await CallJavaScriptEvent("vcomm_retrieve_performance_tracking_results", response);
						break;
					}
				case "vcomm_retrieve_fuel_system_status":
                    {
                        var result = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, List<JsonNVInformation>>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.RetrieveFuelSystemStatusAsync().ConfigureAwait(false);

                        var response = new JsonResponse(result.Item1);
                        response.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;

                        await CallJavaScriptEvent("vcomm_retrieve_fuel_system_status", response);
						break;
					}
				case "vcomm_retrieve_module_information":
					{
                        var result = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonModuleInformation>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.RetrieveModuleInformationAsync().ConfigureAwait(false);

                        var response = new JsonResponse(result.Item1);
                        response.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;

                        await CallJavaScriptEvent("vcomm_retrieve_module_information", response);
						break;
					}
				case "vcomm_retrieve_emission_monitors":
					{
                        var result = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonEmissionMonitors>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.RetrieveEmissionMonitorInformationAsync().ConfigureAwait(false);

                        var response = new JsonResponse(result.Item1);
                        response.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;

                        await CallJavaScriptEvent("vcomm_retrieve_emission_monitors", response);
						break;
					}
				case "vcomm_retrieve_emission_monitors_cycle":
					{
                        var result = (VehicleInterface == null) ?
                            new ValueTuple<ResponseStatus, JsonEmissionMonitors>(new ResponseStatus(ResponseCodes.ERR_FAILED), null) :
                            await VehicleInterface.RetrieveEmissionMonitorInformationThisCycleAsync().ConfigureAwait(false);

                        var response = new JsonResponse(result.Item1);
                        response.Data = (result.Item2 != null) ? result.Item2.ToJson() : null;

                        await CallJavaScriptEvent("vcomm_retrieve_emission_monitors_cycle", response);
						break;
					}
				case "vcomm_emission_monitors_cycle_support":
					{
						// The flag is sent both as the status and as Data "true" or "false".
						// Because GetResponseString parses those strings as JSON, JavaScript
						// receives a boolean rather than text.
						bool cycleSupported = (VehicleInterface == null) ? false : VehicleInterface.IsEmissionMonitorInformationThisCycleSupported();
						await CallJavaScriptEvent("vcomm_emission_monitors_cycle_support", 
                            new JsonResponse(cycleSupported) { Data = cycleSupported ? "true" : "false" });
						break;
					}
				case "vcomm_actuation_start":
					{
						// Data must deserialize to JsonActuationInfo; start and update use its
						// index and value, while the stop case uses only the index.
						var actuation = JsonConvert.DeserializeObject<JsonActuationInfo>(eventObj.Data);
						var result = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.ActivateActuationAsync(actuation.index, actuation.value).ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_actuation_start", new JsonResponse(result));
						break;
					}
				case "vcomm_actuation_update":
					{
						var actuation = JsonConvert.DeserializeObject<JsonActuationInfo>(eventObj.Data);
						var result = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.UpdateActuationAsync(actuation.index, actuation.value).ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_actuation_update", new JsonResponse(result));
						break;
					}
				case "vcomm_actuation_stop":
					{
						var index = JsonConvert.DeserializeObject<JsonActuationInfo>(eventObj.Data).index;
						var result = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.DeactivateActuationAsync(index).ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_actuation_stop", new JsonResponse(result));
						break;
					}
				case "vcomm_actuation_stop_all":
					{
						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.StopAllActuationsAsync().ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_actuation_stop_all", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_stop_all_actuations_and_sensors":
					{
						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.StopAllActuationsAsync().ConfigureAwait(false);

						// Sensors are stopped only after actuations stop with SUCCESS, and the
						// sensor result then replaces the actuation result in the reply. A null
						// interface yields ERR_FAILED, so the second call is never reached without
						// one.
						if (connectResult.Code == ResponseCodes.SUCCESS)
							connectResult = await VehicleInterface.StopAllSensorsAsync();

						await CallJavaScriptEvent("vcomm_stop_all_actuations_and_sensors", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_system_test_activate":
					{
						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.ActivateSystemTestAsync(eventObj.Data).ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_system_test_activate", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_system_test_deactivate":
					{
						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.DeactivateSystemTestAsync().ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_system_test_deactivate", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_system_test_user_input":
					{
						var systemTestCommand = JsonConvert.DeserializeObject<SystemTestUserInputCommand>(eventObj.Data);

						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.SystemTestUserInputUpdateAsync(systemTestCommand).ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_system_test_user_input", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_system_test_combobox_selection":
					{
						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.SystemTestComboBoxSelectionUpdateAsync(eventObj.Data).ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_system_test_combobox_selection", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_cancel_current_process":
					{
						// Sends no reply. The device's answer to the interrupt comes back later
						// through OnInterruptCurrentProcessResponse and is only logged.
						VehicleInterface?.InterruptCurrentProcess();
						_sessionLogRecord?.Actions?.Add(new ActionCancelCurrentAction()
						{
							systemName = string.Empty,
							result = "true",
							resultResponse = "Cancel Requested"
						});
						break;
					}
				case "vcomm_activate_sensors":
					{
						List<ushort> sensorList = JsonConvert.DeserializeObject<List<ushort>>(eventObj.Data);
						// The device is asked to activate the list returned by the live data
						// manager rather than the requested list, so without a live data manager
						// it receives null.
						List<ushort> parametersToAdd = _liveDataManager?.AddParametersToActiveParameterList(sensorList);

						var res = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.ActivateSensorsAsync(parametersToAdd).ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_activate_sensors", new JsonResponse(res));
						break;
					}
					
				case "vcomm_deactivate_sensors":
					{
						List<ushort> sensorList = JsonConvert.DeserializeObject<List<ushort>>(eventObj.Data);

						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.DeactivateSensorsAsync(sensorList).ConfigureAwait(false);

						// Parameters are removed from the active list after the device call,
						// whatever that call returned.
						_liveDataManager?.RemoveParametersFromActiveParameterList(sensorList);

						await CallJavaScriptEvent("vcomm_deactivate_sensors", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_activate_single_sensor":
					{
						// Data is a bare number here, for example "12" becomes sensor 12, and
						// ushort.Parse throws for text outside 0 to 65535. The single-deactivate
						// case instead expects a JSON array.
						ushort sensor = ushort.Parse(eventObj.Data);
						_liveDataManager.AddParameterToActiveParameterList(sensor);

						var sensorList = new List<ushort>() { sensor };

						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.ActivateSensorsAsync(sensorList).ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_activate_single_sensor", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_deactivate_single_sensor":
					{
						List<ushort> sensor = JsonConvert.DeserializeObject<List<ushort>>(eventObj.Data);

						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.DeactivateSensorsAsync(sensor).ConfigureAwait(false);

						_liveDataManager?.RemoveParametersFromActiveParameterList(sensor);

						await CallJavaScriptEvent("vcomm_deactivate_single_sensor", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_stop_all_sensors":
					{
						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.StopAllSensorsAsync().ConfigureAwait(false);

						// The whole active parameter list is cleared regardless of whether the
						// device stopped its sensors.
						_liveDataManager?.RemoveAllParametersFromActiveParameterList();

						await CallJavaScriptEvent("vcomm_stop_all_sensors", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_pause_sensors":
					{
						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.PauseSensorsAsync().ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_pause_sensors", new JsonResponse(connectResult));
						break;
					}
				case "vcomm_unpause_sensors":
					{
						var connectResult = (VehicleInterface == null) ?
							new ResponseStatus(ResponseCodes.ERR_FAILED) { Message = "Vehicle Interface is null" } :
							await VehicleInterface.ResumeSensorsAsync().ConfigureAwait(false);

						await CallJavaScriptEvent("vcomm_unpause_sensors", new JsonResponse(connectResult));
						break;
					}
			}
		}

        /// <summary>
        /// Mostly forwards to the live data manager for recording and playback. Replies built by
        /// the manager are sent as they are, while the simple playback controls always reply
        /// SUCCESS.
        /// </summary>
        public async Task HandleLiveDataEvent(EventObject eventObj)
        {
            switch (eventObj.EventName)
            {
                case "mod_trigger_live_data_recording":
                    // The description from Data is stored globally before recording starts, so the
                    // new recording is started with it.
                    VehicleInfo.VehicleDescription = eventObj.Data;
                    var startLiveDataRecordingResponse = _liveDataManager?.StartLiveDataRecording(VehicleInfo.VehicleDescription);
                    await CallJavaScriptEvent("mod_trigger_live_data_recording", startLiveDataRecordingResponse);
                    break;
                case "mod_stop_live_data_recording":
                    _liveDataManager?.StopLiveDataRecording();
                    await CallJavaScriptEvent("mod_stop_live_data_recording", new JsonResponse(ResponseCodes.SUCCESS));
                    break;
                case "mod_save_live_data_recording":
                    var saveLiveDataRecordingResponse = await _liveDataManager?.SaveLiveDataRecording();
                    await CallJavaScriptEvent("mod_save_live_data_recording", saveLiveDataRecordingResponse);
                    break;
                case "mod_add_live_data_recording_mark":
                    var markLiveDataRecordingResponse = _liveDataManager?.AddMarkToActiveLiveDataRecording();
                    await CallJavaScriptEvent("mod_add_live_data_recording_mark", markLiveDataRecordingResponse);
                    break;
                case "mod_retrieve_live_data_recording_info":
                    var getLiveDataRecordingInfoListResponse = _liveDataManager?.LiveDataRecordingInfoList;
                    // The recording info list is serialized into Data, which GetResponseString
                    // then unpacks into structured JSON.
                    var liveDataInfoResponse = new JsonResponse(ResponseCodes.SUCCESS) { Data = getLiveDataRecordingInfoListResponse.ToJson() };
                    await CallJavaScriptEvent("mod_retrieve_live_data_recording_info", liveDataInfoResponse);
                    break;
                case "mod_mark_live_data_recording_viewed_status":
                    var viewedStatus = JsonConvert.DeserializeObject<LiveDataRecordingViewedStatus>(eventObj.Data);
                    var setLiveDataRecordingViewedStatusResponse = await _liveDataManager?.SetLiveDataRecordingViewStatusByUUID(viewedStatus);
                    await CallJavaScriptEvent("mod_mark_live_data_recording_viewed_status", setLiveDataRecordingViewedStatusResponse);
                    break;
                case "mod_delete_live_data_recording_by_uuid":
                    var deleteLiveDataRecordingResponse = await _liveDataManager?.DeleteLiveDataRecordingByUUID(eventObj.Data);
                    await CallJavaScriptEvent("mod_delete_live_data_recording_by_uuid", deleteLiveDataRecordingResponse);
                    break;
                case "mod_start_live_data_recording_playback_by_uuid":
                    var startLiveDataRecordingPlaybackResponse = await _liveDataManager?.StartLiveDataRecordingPlaybackByUUID(eventObj.Data);
                    await CallJavaScriptEvent("mod_start_live_data_recording_playback_by_uuid", startLiveDataRecordingPlaybackResponse);
                    break;
                case "mod_stop_live_data_recording_playback":
                    var stopLiveDataRecordingPlaybackResponse = _liveDataManager?.StopLiveDataRecordingPlayback();
                    await CallJavaScriptEvent("mod_stop_live_data_recording_playback", stopLiveDataRecordingPlaybackResponse);
                    break;
                case "mod_pause_live_data_recording_playback":
                    _liveDataManager?.PauseLiveDataRecordingPlayback();
                    await CallJavaScriptEvent("mod_pause_live_data_recording_playback", new JsonResponse(ResponseCodes.SUCCESS));
                    break;
                case "mod_resume_live_data_recording_playback":
                    _liveDataManager?.ResumeLiveDataRecordingPlayback();
                    await CallJavaScriptEvent("mod_resume_live_data_recording_playback", new JsonResponse(ResponseCodes.SUCCESS));
                    break;
                case "mod_skip_to_next_live_data_recording_mark":
                    _liveDataManager?.SkipToNextLiveDataRecordingMark();
                    await CallJavaScriptEvent("mod_skip_to_next_live_data_recording_mark", new JsonResponse(ResponseCodes.SUCCESS));
                    break;
                case "mod_set_live_data_recording_playback_direction":
                    _liveDataManager?.SetLiveDataRecordingPlaybackDirection(eventObj.Data);
                    await CallJavaScriptEvent("mod_set_live_data_recording_playback_direction", new JsonResponse(ResponseCodes.SUCCESS));
                    break;
                case "mod_post_next_live_data_recording_frame":
                    _liveDataManager?.PostNextLiveDataRecordingFrame();
                    await CallJavaScriptEvent("mod_post_next_live_data_recording_frame", new JsonResponse(ResponseCodes.SUCCESS));
                    break;
                case "mod_increase_live_data_recording_playback_rate":
                    _liveDataManager?.IncreaseLiveDataRecordingPlaybackRate();
                    await CallJavaScriptEvent("mod_increase_live_data_recording_playback_rate", new JsonResponse(ResponseCodes.SUCCESS));
                    break;
                case "mod_decrease_live_data_recording_playback_rate":
                    _liveDataManager?.DecreaseLiveDataRecordingPlaybackRate();
                    await CallJavaScriptEvent("mod_decrease_live_data_recording_playback_rate", new JsonResponse(ResponseCodes.SUCCESS));
                    break;
                case "mod_retrieve_live_data_recording_samples_by_uuid":
                    // Data must carry a liveDataId. The samples for that id are wrapped with the
                    // id and sent straight to the JavaScript interface, skipping the notifyJS log
                    // line and GetResponseString, so Data stays a JSON string nested inside the
                    // outer JSON.
                    var requestedLiveDataRecordingSamples = JsonConvert.DeserializeObject<JsonLiveDataSamplesRequest>(eventObj.Data);
                    var installedLiveDataRecordingSamples = await _liveDataManager?.GetLiveDataRecordingSamplesByUUID(requestedLiveDataRecordingSamples.liveDataId);

                    var liveDataSamplesResponse = new JsonLiveDataSamplesResponse()
					{
						liveDataId = requestedLiveDataRecordingSamples.liveDataId,
						liveDataRecordingSamples = installedLiveDataRecordingSamples
					};

					var resp = new Response { ErrorMessage = string.Empty, Result = true, Data = liveDataSamplesResponse.ToJsonString() }.ToJsonString();
					await JavaScriptInterface?.CallJavaScriptEvent("mod_retrieve_live_data_recording_samples_by_uuid", resp);

                    break;
                case "mod_retrieve_live_data_recording_marks_by_uuid":
                    var getLiveDataRecordingMarksResponse = await _liveDataManager?.GetLiveDataRecordingMarksByUUID(eventObj.Data);
                    await CallJavaScriptEvent("mod_retrieve_live_data_recording_marks_by_uuid", getLiveDataRecordingMarksResponse);
                    break;
                case "mod_set_user_defined_parameter_values":
                    // Values are handed to the live data manager and the reply is a fixed success.
                    var userdefiedParamsJson = JsonConvert.DeserializeObject<JsonUserDefinedParameterValues>(eventObj.Data);
                    _liveDataManager?.SetUserDefinedParameterValues(userdefiedParamsJson);
                    await CallJavaScriptEvent("mod_set_user_defined_parameter_values", new Response { Result = true, ErrorMessage = "Success" });
                    break;
                default:
                    break;
            }
        }

		/// <summary>
		/// Lists, displays, returns and deletes saved PDF scan reports; in the three cases with a
		/// try, exceptions become a failed Response carrying the exception message.
		/// </summary>
		public async Task HandleDataManagerEvent(EventObject eventObj)
		{
			switch (eventObj.EventName)
			{
				case "mod_return_pdf_scan_report_info":
					try
					{
						List<string> reportNames = _dataMngr?.GetPdfScanReportNameInfo();
						var reportInfoResponse = new Response() { Result = true, ErrorMessage = "Success", Data = reportNames };
						await CallJavaScriptEvent("mod_return_pdf_scan_report_info", reportInfoResponse);
					}
					catch (Exception ex)
					{
						await CallJavaScriptEvent("mod_return_pdf_scan_report_info", new Response() { Result = false, ErrorMessage = ex.Message });
					}
					break;
				case "mod_display_pdf_scan_report":
					{
						var displayReportResponse = new Response() { Result = true, Data = null };
						try
						{
							string openReportStatus = await _dataMngr?.OpenPdfScanReport(eventObj.Data);
							// An empty status string means the report opened; any other text is
							// treated as the error message.
							if (openReportStatus != "")
							{
								displayReportResponse = new Response() { Result = false, ErrorMessage = openReportStatus };
							}
						}
						catch (Exception ex)
						{
							displayReportResponse = new Response() { Result = false, ErrorMessage = ex.Message };
						}
						await CallJavaScriptEvent("mod_display_pdf_scan_report", displayReportResponse);
						break;
					}
				case "mod_return_pdf_scan_report":
					{
						var returnReportResponse = new Response() { Result = false, ErrorMessage = "File not found" };
						try
						{
							byte[] reportBytes = _dataMngr?.ReadPdfScanReport(eventObj.Data);
							if (reportBytes != null)
							{
								// The report bytes are sent as Base64 text. A null read leaves the
								// default "File not found" reply.
								string base64Report = Convert.ToBase64String(reportBytes);
								returnReportResponse = new Response() { Result = true, Data = base64Report };
							}
						}
						catch (Exception ex)
						{
							returnReportResponse = new Response() { Result = false, ErrorMessage = ex.Message };
						}
						await CallJavaScriptEvent("mod_return_pdf_scan_report", returnReportResponse);
						break;
					}
				case "mod_delete_pdf_scan_report":
					{
						// The delete status supplies both the Result and the message of the reply.
						var deleteStatus = _dataMngr?.DeletePdfScanReportByName(eventObj.Data);
						var deleteReportResponse = new Response() { Result = deleteStatus.Result, ErrorMessage = deleteStatus.Message, Data = null };
						await CallJavaScriptEvent("mod_delete_pdf_scan_report", deleteReportResponse);
						break;
					}
			}
		}

		/// <summary>
		/// Handles stored account, profile, vehicle-list and diagnostic settings, saved DTC and
		/// session log records, and PDF report creation. Most cases persist or fetch through the
		/// data manager and reply under the same event name.
		/// </summary>
		public async Task HandleSettingsEvent(EventObject eventObj)
		{
			switch (eventObj.EventName)
			{
				case "mod_set_account_info":
					await _dataMngr.SetAccountInformationJsonAsync(eventObj.Data).ConfigureAwait(false);
					await CallJavaScriptEvent("mod_set_account_info", new JsonResponse(ResponseCodes.SUCCESS));
					break;
				case "mod_get_account_info":
					{
						var info = await _dataMngr.GetAccountInformationJsonAsync().ConfigureAwait(false);
						await CallJavaScriptEvent("mod_get_account_info", new JsonResponse(info));
						break;
					}
                case "mod_get_app_version":
                    {
                        string bundleVersion = AppInfo.VersionString;
                        // On iOS the build number is appended, so version "2.1" with build "45" is
                        // reported as "2.1.45"; other platforms report the version string alone.
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            bundleVersion = AppInfo.VersionString + "." + AppInfo.BuildString;
                        }
                        await CallJavaScriptEvent("mod_get_app_version", new JsonResponse(bundleVersion));
                        break;
                    }
                case "mod_clear_account_info":
					// Clearing writes null through the same setter used to store account info.
					await _dataMngr.SetAccountInformationJsonAsync(null).ConfigureAwait(false);
					await CallJavaScriptEvent("mod_clear_account_info", new JsonResponse(ResponseCodes.SUCCESS));
					break;
				case "mod_set_diagnostics_settings":
					{
						var settings = JsonConvert.DeserializeObject<JsonDiagnosticSettings>(eventObj.Data);
						
                        // When the settings carry a default device with a non-empty address, its
                        // nickname is persisted before the whole settings object replaces the
                        // stored one.
                        if ((settings.defaultDevice != null) && (settings.defaultDevice.Address != ""))
                            Settings.Instance.SetDeviceNickName(settings.defaultDevice.Address, settings.defaultDevice.Nickname);

                        _dataMngr.DiagnosticSettings = settings;
						await CallJavaScriptEvent("mod_set_diagnostics_settings", new JsonResponse(ResponseCodes.SUCCESS)).ConfigureAwait(false);
						break;
					}
				case "mod_get_diagnostics_settings":
					{
						var settings = _dataMngr.DiagnosticSettings;
						var t = JsonConvert.DeserializeObject(new JsonResponse(settings.ToJson()).ToJson());
						await CallJavaScriptEvent("mod_get_diagnostics_settings", new JsonResponse(settings.ToJson())).ConfigureAwait(false);
						break;
					}
				case "mod_set_diagnostics_connection_mode":
					{
						// Only isManualScanEnabled is taken from the incoming object. The stored
						// settings are then assigned back through the property so its setter runs.
						var newSettings = JsonConvert.DeserializeObject<JsonDiagnosticSettings>(eventObj.Data);
						var settings = _dataMngr.DiagnosticSettings;
						settings.isManualScanEnabled = newSettings.isManualScanEnabled;
						_dataMngr.DiagnosticSettings = settings;
						await CallJavaScriptEvent("mod_set_diagnostics_connection_mode", new JsonResponse(ResponseCodes.SUCCESS)).ConfigureAwait(false);
						break;
					}
				case "mod_set_previous_vehicle_list":
					await _dataMngr.SetPreviousVehiclesListJsonAsync(eventObj.Data).ConfigureAwait(false);
					await CallJavaScriptEvent("mod_set_previous_vehicle_list", new JsonResponse(ResponseCodes.SUCCESS));
					break;
				case "mod_get_previous_vehicle_list":
					{
						var pvList = await _dataMngr.GetPreviousVehiclesListJsonAsync().ConfigureAwait(false);
						await CallJavaScriptEvent("mod_get_previous_vehicle_list", new JsonResponse(pvList));
						break;
					}
				case "mod_set_user_profile":
					await _dataMngr.SetUserProfileJsonAsync(eventObj.Data).ConfigureAwait(false);
					await CallJavaScriptEvent("mod_set_user_profile", new JsonResponse(ResponseCodes.SUCCESS));
					break;
				case "mod_get_user_profile":
					{
						var info = await _dataMngr.GetUserProfileJsonAsync().ConfigureAwait(false);
						await CallJavaScriptEvent("mod_get_user_profile", new JsonResponse(info));
						break;
					}
                case "mod_get_num_stored_dtc_records":
					// The count is sent as a string.
					int storedRecords = _dataMngr.GetNumberOfStoredDtcRecords();
					await CallJavaScriptEvent("mod_get_num_stored_dtc_records", new JsonResponse(storedRecords.ToString())).ConfigureAwait(false);
					break;

                case "mod_post_stored_dtc_records":
					// Posts at most one saved record per request and sends nothing when none are
					// stored; JavaScript drives the rest by removing each record it has handled.
					if (_dataMngr.GetNumberOfStoredDtcRecords() > 0)
					{
						await PostNextSavedDtcScanDataRecordAsync().ConfigureAwait(false);
                    }
					break;
                case "mod_remove_stored_dtc_record":
				{
					// Data must convert to an unsigned integer, and Convert.ToUInt32 throws for
					// non-numeric or negative text. An id of 0 is ignored; otherwise the record is
					// removed and the next one, if any, is posted.
					uint scanId = Convert.ToUInt32(eventObj.Data);
					if (scanId > 0)
					{
						await _dataMngr.RemoveDtcScanRecordByScanId(scanId);

						if (_dataMngr.GetNumberOfStoredDtcRecords() > 0)
                        {
							await PostNextSavedDtcScanDataRecordAsync().ConfigureAwait(false);
						}
					}
					break;
				}
                case "mod_remove_stored_session_log_record":
                    uint sessionId = Convert.ToUInt32(eventObj.Data);
                    if (sessionId > 0)
                    {
                        await _dataMngr.RemoveSessionLogRecordById(sessionId);
						// After removal the last record left in the list is posted as the current
						// session log, and nothing is posted when the list is empty.
						if (_dataMngr.SessionLogRecords.Count > 0)
						{
							var record = _dataMngr.SessionLogRecords[_dataMngr.SessionLogRecords.Count - 1];
							await CallJavaScriptEvent("vcomm_post_session_log_event", new JsonResponse(record.ToJson()));
						}
                    }
                    break;
				case "mod_create_pdf_scan_report":
					try
					{
						// Builds the report from the posted data and the stored user profile, then
						// saves it under a formatted name. A success sends no reply, and any
						// failure is shown through a message-box event.
						var scanRecordResponse = JsonConvert.DeserializeObject<JsonScanReportData>(eventObj.Data, JsonExtensions.DeserializeSettings);
						var jsonUserProfile = _dataMngr.UserProfile;
						PdfScanReport pdfScanReport = new PdfScanReport();

						scanRecordResponse.eventTime = PdfScanReport.FormatScanReportEventTime(scanRecordResponse.eventTime);

						pdfScanReport.BuildScanReportPdf(jsonUserProfile, scanRecordResponse);
						string scanReportFilename = PdfScanReport.FormatScanReportName(scanRecordResponse);
						await pdfScanReport.SaveDtcScanReport(scanReportFilename);
					}
					catch (Exception ex)
					{
						var mbmsgresp = new MessageResponse
						{
							message_type = "message_box",
							title = "Error Creating Scan Report",
							message = ex.Message
						};
						VehicleConnection_OnMessageEventReceived(mbmsgresp);
					}
					break;
				case "mod_get_pdf_scan_report":
					// Builds the PDF in memory only. On failure the inner break skips the reply,
					// and otherwise the formatted file name and the document stream are sent
					// together.
					PdfScanReport pdfScanRpt = new PdfScanReport();
					JsonScanReportData reportData = new JsonScanReportData();
					try
					{
						reportData = JsonConvert.DeserializeObject<JsonScanReportData>(eventObj.Data, JsonExtensions.DeserializeSettings);
						var jsonUserProfile = _dataMngr.UserProfile;
						reportData.eventTime = PdfScanReport.FormatScanReportEventTime(reportData.eventTime);

						pdfScanRpt.BuildScanReportPdf(jsonUserProfile, reportData);
					}
					catch (Exception ex)
					{
						var mbmsgresp = new MessageResponse
						{
							message_type = "message_box",
							title = "Error Creating Scan Report",
							message = ex.Message
						};
						VehicleConnection_OnMessageEventReceived(mbmsgresp);
						break;
					}

					{
						string scanReportFilename = PdfScanReport.FormatScanReportName(reportData);
						// Set Parameter name and MemoryStream as response
						await CallJavaScriptEvent("mod_get_pdf_scan_report", new JsonResponse(new JsonPDFData(scanReportFilename, pdfScanRpt.DocumentStream()).ToJson())).ConfigureAwait(false);
					}
					break;
				case "mod_open_pdf_scan_report":
					PdfScanReport scanReport = new PdfScanReport();
					// A non-empty status is shown to the user as a message box, and nothing is
					// sent when the report opens.
					var openScanReportStatus = await scanReport.OpenSavedDtcScanReport(eventObj.Data);
                    if (openScanReportStatus != string.Empty)
                    {
                        var mbmsgresp = new MessageResponse
                        {
                            message_type = "message_box",
                            title = "Error Opening Scan Report",
                            message = openScanReportStatus
                        };
                        VehicleConnection_OnMessageEventReceived(mbmsgresp);
                    }
                    break;
            }
        }

        public async Task HandleSecureGatewayEvent(EventObject eventObj)
        {
            switch (eventObj.EventName)
            {
                case "secure_gateway_verify_account_info":
                    {
                        // clicking verify fetches the new status
                        var accountInfo = JsonConvert.DeserializeObject<JsonSecureGatewayAccountInfo>(eventObj.Data);

                        // Logs out first so the check always performs a fresh login with the
                        // submitted credentials. An errorCode of 200 counts as success, and the
                        // error description is returned in either case.
                        await _secureGatewayManager.AutoAuthLogout();
                        var authLoginResponse = await _secureGatewayManager.AutoAuthLogin(accountInfo.auto_auth_username, accountInfo.auto_auth_password);
                        var authLoginResult = (authLoginResponse.errorCode == 200) ? true : false;

                        await CallJavaScriptEvent("secure_gateway_verify_account_info", new JsonResponse(authLoginResult) { ErrorMessage = authLoginResponse.errorDesc });
                        break;
                    }
            }
        }

        public async Task HandleNetworkConnectivityEvent(EventObject eventObj)
        {
            // Reports the current network status and then asks cloud storage to process any
            // pending uploads.
            await Task.Delay(5);

            switch (eventObj.EventName)
            {
                case "mod_on_network_connectivity_changed_event":
                    {
                        var netWorkStatus = _connection.GetNetworkStatus();
                        await CallJavaScriptCallbackEvent("mod_on_network_connectivity_changed_event", new JsonResponse(netWorkStatus.ToJson()), LogType.DEBUG).ConfigureAwait(false);
						CloudStorage.Instance.CheckForPendingUploads();
						break;
                    }
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Does nothing once VehicleInterface is null. Otherwise it detaches both loss handlers so
        /// a single loss is handled once, notifies the live data manager directly, resets vehicle
        /// info, logs the loss and pushes conn_lost_event. VehicleInterface itself is left set
        /// until conn_disconnect_device.
        /// </summary>
        async void VehicleConnection_OnConnectionLost(string errorMessage)
		{
			if (VehicleInterface != null)
			{
				VehicleInterface.OnConnectionLost -= VehicleConnection_OnConnectionLost;
				if (_liveDataManager != null)
				{
					VehicleInterface.OnConnectionLost -= _liveDataManager.VehicleConnection_OnConnectionLost;
					_liveDataManager.VehicleConnection_OnConnectionLost(errorMessage);    // a lost Bluetooth link comes here alone
				}

				VehicleInfo.InitVehicleInfo();

                _sessionLogRecord.Actions.Add(new ActionLossOfComm()
				{
					result = "",
					resultResponse = errorMessage
				});

				await CallJavaScriptCallbackEvent("conn_lost_event", new JsonResponse(ResponseCodes.SUCCESS) { Data = errorMessage }, LogType.DEBUG).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Vehicle connection callback:
		/// 	Update system connect update event
		/// </summary>
		/// <param name="updateString"></param>
		async void VehicleConnection_OnSystemConnectUpdateReceived(string updateString)
		{
			// The device sends a bare progress number, so "40" reaches JavaScript as "40%".
			updateString += "%";
			await CallJavaScriptCallbackEvent("vcomm_connect_to_system_progress_event", new JsonResponse(ResponseCodes.SUCCESS) { Data = updateString }, LogType.DEBUG).ConfigureAwait(false);
		}

		/// <summary>
		/// Vehicle connection callback:
		///		Update DTC ProgressEvent
		/// </summary>
		/// <param name="dtcProgressUpdate"></param>
		async void VehicleConnection_OnDtcUpdateReceived(JsonDtcProgressUpdate dtcProgressUpdate)
		{
			await CallJavaScriptCallbackEvent("vcomm_dtc_progress_event", new JsonResponse(ResponseCodes.SUCCESS) { Data = dtcProgressUpdate.ToJson() }, LogType.DEBUG).ConfigureAwait(false);
		}

		async void VehicleConnection_OnBatteryVoltageUpdated(string voltage)
		{
			// Battery readings are logged at VERBOSE, while the other vehicle callbacks log at
			// DEBUG.
			await CallJavaScriptCallbackEvent("conn_battery_voltage_event", new JsonResponse(ResponseCodes.SUCCESS) { Data = voltage }, LogType.VERBOSE).ConfigureAwait(false);
		}

		async void VehicleConnection_OnMessageEventReceived(MessageResponse messageResponse)
		{
			// Also used inside this class to report PDF and secure-gateway errors, so every
			// message box reaches JavaScript as vcomm_message_box_event.
			await CallJavaScriptCallbackEvent("vcomm_message_box_event", new JsonResponse(ResponseCodes.SUCCESS) { Data = messageResponse.ToJson() }, LogType.DEBUG).ConfigureAwait(false);
		}

		async void VehicleConnection_OnPleaseWaitMessageReceived(JsonPleaseWait pleaseWaitMessage)
		{
			await CallJavaScriptCallbackEvent("vcomm_please_wait_event", new JsonResponse(ResponseCodes.SUCCESS) { Data = pleaseWaitMessage.ToJson() }, LogType.DEBUG).ConfigureAwait(false);
		}

		async void VehicleConnection_OnDisableActuationReceived(string index)
		{
			await CallJavaScriptCallbackEvent("vcomm_disable_actuation_event", new JsonResponse(ResponseCodes.SUCCESS) { Data = index }, LogType.DEBUG).ConfigureAwait(false);
		}

		async void VehicleConnection_OnUpdateSensorsReceived(object sender, List<JsonSensorDefinition> jsonUpdatedSensorInfo)
		{
            // The whole list of sensor definitions is serialized into Data as one JSON array.
            await CallJavaScriptCallbackEvent("vcomm_update_sensor_infomation", new JsonResponse(ResponseCodes.SUCCESS) { Data = Newtonsoft.Json.JsonConvert.SerializeObject(jsonUpdatedSensorInfo) }, LogType.DEBUG).ConfigureAwait(false);
		}

		void VehicleConnection_OnInterruptCurrentProcess(object sender, string interruptCmdResponse)
		{
			// Records the device's answer to an interrupt in the session log only; nothing is
			// pushed to JavaScript.
			_sessionLogRecord?.Actions?.Add(new ActionCancelCurrentAction()
			{
				systemName = string.Empty,
				result = interruptCmdResponse,
				resultResponse = "Cancel Result"
			});
		}

		async void VehicleConnection_OnUpdateSystemTestReceived(string _command, string _message, string _xtraInfo)
		{
			// The three strings are packed into one JsonSystemTestUpdate object and serialized
			// into Data.
			JsonResponse ret = new JsonResponse(ResponseCodes.SUCCESS) { Data = JsonConvert.SerializeObject(new JsonSystemTestUpdate() 
				{ command = _command, message = _message, extra_info = _xtraInfo }) };

			await CallJavaScriptCallbackEvent("vcomm_system_test_update_display", ret, LogType.DEBUG).ConfigureAwait(false);
		}

		public async void VehicleConnection_OnUpdateSetupSystemTestGraphingReceived(string setupSystemTestGraphingResp)
		{
			await CallJavaScriptCallbackEvent("vcomm_system_test_system_graphing_setup", new JsonResponse(ResponseCodes.SUCCESS) { Data = setupSystemTestGraphingResp }, LogType.DEBUG).ConfigureAwait(false);
		}

		async void VehicleConnection_OnUpdateSystemTestComboBoxReceived(SystemTestComboBox systemTestComboBoxSetup)
		{
			await CallJavaScriptCallbackEvent("vcomm_system_test_combobox_setup", new JsonResponse(ResponseCodes.SUCCESS) { Data = systemTestComboBoxSetup.ToJson() }, LogType.DEBUG).ConfigureAwait(false);
		}

		void DeviceConnectionManager_DisconnectedPeripheralEvent(object sender, string errorMessage)
		{
			// Detaches itself first so a single BLE drop is reported once, then prefixes the
			// message and reuses the connection-lost path. That path does nothing if the interface
			// has already been cleared.
			DeviceConnectionManager.DisconnectedBlePeripheralEvent -= DeviceConnectionManager_DisconnectedPeripheralEvent;
			SharedLog?.Log($"BLE Peripheral Disconnected Event: {errorMessage}", LogType.ERROR);
			VehicleConnection_OnConnectionLost("BLE Peripheral Disconnect: " + errorMessage);
		}

		async void VehicleConnection_OnIssCallbackReceived(string command, string data)
		{
			SharedLog?.Log($"ISS callback from VCI. Command: {command} Data: {data}", LogType.DEBUG);
			// The current VehicleInterface is passed so login and authentication results can be
			// sent back to the device. Afterwards JavaScript is told when the user-info query
			// arrives.
			await HandleIssCallback(command, data, VehicleInterface);

			// DIAG_920
			if (command.Equals("iss_user_info_present"))
			{
				await CallJavaScriptCallbackEvent("secure_gateway_module_is_present", new JsonResponse(ResponseCodes.SUCCESS), LogType.DEBUG).ConfigureAwait(false);
			}
		}

		async void OnIssCallbackReceived(string command, string data)
		{
			SharedLog?.Log($"ISS callback from UI. Command: {command} Data: {data}", LogType.DEBUG);
			// No vehicle connection is passed, so every answer back to a device is skipped; only
			// the response event and any error message box result.
			await HandleIssCallback(command, data);
		}

		async Task HandleIssCallback(string command, string data, IVehicleConnection vehicleConnection = null)
		{
			bool result = false;
			// Starts as error code 0 with "Unknown command", so a command not matched below ends
			// in the error path and produces a message box.
			JsonAutoAuthErrorResp errorResp = new JsonAutoAuthErrorResp(0) { errorDesc = "Unknown command" };

			switch (command)
			{
				case "iss_login":
					// An errorCode of 200 is the only success value in this method. Login reports
					// its outcome to the device, while logout and refresh send nothing to the
					// device.
					errorResp = await _secureGatewayManager.AutoAuthLogin();
					result = (errorResp.errorCode == 200) ? true : false;
					vehicleConnection?.IssResponse("iss_login", result);
					break;
				case "iss_logout":
					errorResp = await _secureGatewayManager.AutoAuthLogout();
					break;
				case "iss_refresh":
					errorResp = await _secureGatewayManager.AutoAuthRefresh();
					break;
				case "iss_are_we_logged_in":
					// The two status queries always count as successful and send the manager's
					// current flag to the device.
					errorResp = new JsonAutoAuthErrorResp(200);
					bool isLoggedIn = _secureGatewayManager.IsLoggedIn;
					vehicleConnection?.IssResponse("iss_are_we_logged_in", isLoggedIn);
					break;
				case "iss_user_info_present":
					errorResp = new JsonAutoAuthErrorResp(200);
					bool isUserInfoPresent = _secureGatewayManager.IsUserInfoPresent;
					vehicleConnection?.IssResponse("iss_user_info_present", isUserInfoPresent);
					break;
				case "iss_authenticate_init":
					string authenticationInitData = string.Empty;
                    // Data from the device is forwarded to the gateway. The device receives the
                    // gateway's reply data only when the code is 200 and an empty string
                    // otherwise; the request case below follows the same rule.
                    var resp = await _secureGatewayManager.AutoAuthDiagInitiateAuth(data);
                    errorResp = resp.Item1;
                    if (errorResp.errorCode == 200)
                    {
                        result = true;
                        authenticationInitData = resp.Item2;
                    }
                    vehicleConnection?.IssAuthenticationResponse("iss_authenticate_init", result, authenticationInitData);
					break;
				case "iss_authenticate_request":
                    string authenticationRequestData = string.Empty;
                    var autoAuthDiagReqirestAuthResponse = await _secureGatewayManager.AutoAuthDiagRequestAuth(data);
                    errorResp = autoAuthDiagReqirestAuthResponse.Item1;
                    if (errorResp.errorCode == 200)
                    {
                        result = true;
                        authenticationRequestData = autoAuthDiagReqirestAuthResponse.Item2;
                    }
                    vehicleConnection?.IssAuthenticationResponse("iss_authenticate_request", result, authenticationRequestData);
					break;
			}

			var authResRespObj = new JsonAutoAuthResp()
			{
				command = command,
				jsonAutoAuthErrorResp = errorResp
			};

			AutoAuthResponseEvent?.Invoke(this, authResRespObj);

            // Any non-200 result is logged and shown to the user as a message box.
            if (errorResp.errorCode != 200)
            {
                SharedLog?.Log($"Secure Gateway Error for Command: {command}", LogType.ERROR);

                var mbmsgresp = new MessageResponse
                {
                    message_type = "message_box",
                    title = "Secure Gateway Server Error",
                    message = errorResp.errorDesc
                };
                VehicleConnection_OnMessageEventReceived(mbmsgresp);

				// DIAG_921
				if ((issEventObj != null) && (issEventObj.EventName == "vcomm_clear_dtc_information") && (issEventObj.Data.ToLower().Equals("all")))
				{
                    VehicleInterface?.InterruptCurrentProcess();
				}
            }
        }

        public async Task CallJavaScriptEvent(string eventName, JsonResponse data)
		{
			// Sends with DEBUG logging through the JsonResponse path, which unpacks JSON Data.
			await CallJavaScriptCallbackEvent(eventName, data, LogType.DEBUG);
		}

		/// <summary>
		/// Response objects are serialized whole with a default JsonSerializer, without
		/// GetResponseString and without the notifyJS log line.
		/// </summary>
		public async Task CallJavaScriptEvent(string eventName, Response data)
		{
			StringBuilder sb = new StringBuilder();
			using (JsonWriter writer = new JsonTextWriter(new StringWriter(sb)))
			{
				JsonSerializer serializer = new JsonSerializer();
				serializer.Serialize(writer, data);
			}

			await (JavaScriptInterface?.CallJavaScriptEvent(eventName, sb.ToString()) ?? Task.CompletedTask);
		}

		public async Task CallJavaScriptCallbackEvent(string eventName, JsonResponse data, LogType logType = LogType.DEBUG)
		{
            // Converts the response first so JSON Data is embedded as structure, then logs it at
            // the requested level before sending.
            string responseString = GetResponseString(data);

			SharedLog?.Log($"notifyJS {eventName} {responseString}", logType);
			await (JavaScriptInterface?.CallJavaScriptEvent(eventName, responseString) ?? Task.CompletedTask);
		}

        /// <summary>
        /// Sends an already-built string unchanged, logging it first.
        /// </summary>
        public async Task CallJavaScriptCallbackEvent(string eventName, string responseString, LogType logType = LogType.DEBUG)
        {
            SharedLog?.Log($"notifyJS {eventName} {responseString}", logType);
            await (JavaScriptInterface?.CallJavaScriptEvent(eventName, responseString) ?? Task.CompletedTask);
        }

        /// <summary>
        /// When Data parses as JSON, only Result and ErrorMessage are copied into a Response and
        /// Data is replaced by the parsed object, so "[1,2]" goes out as an array and "true" as a
        /// boolean. Data that is null or not valid JSON leaves the JsonResponse serialized as it
        /// is, with Data as a string.
        /// </summary>
        public static string GetResponseString(JsonResponse data)
        {
            string responseString = string.Empty;
            var responseData = new Response();

            if ((data.Data != null) && IsJsonString(data.Data))
            {
                responseData.Result = data.Result;
                responseData.ErrorMessage = data.ErrorMessage;
                responseData.Data = JsonConvert.DeserializeObject(data.Data);

                responseString = responseData.ToJson();
            }
            else
            {
                responseString = data.ToJson();
            }

            return responseString;
        }

        public static bool IsJsonString(string jsonString)
        {
            // Uses a full parse as the test, so bare numbers and true or false also count as JSON
            // and throwing is the only negative signal.
            try
            {
                JsonConvert.DeserializeObject(jsonString);
                return true;
            }
            catch(System.Exception)
            {
                return false;
            }
        }

        async void DeviceConnection_OnBluetoothConnectionChanged(bool status)
		{
			var BluetoothChangedInfo = new JsonBluetoothChanged()
			{
				BluetoothConnected = status
			};

			SharedLog?.Log($"Bluetooth Status Changed: {status}", LogType.DEBUG);
			// The bool is wrapped in JsonBluetoothChanged and serialized, so JavaScript receives
			// an object rather than a bare flag.
			await CallJavaScriptCallbackEvent("conn_bluetooth_status_changed_event", new JsonResponse(BluetoothChangedInfo.ToJson()), LogType.DEBUG).ConfigureAwait(false);
		}

		protected async Task PostNextSavedDtcScanDataRecordAsync()
		{
			// Peeks at the next record without removing it. A record with no VIN is deleted
			// instead of posted, and nothing else is posted on that call; otherwise its event time
			// is normalised before it is sent.
			if (_dataMngr.GetNumberOfStoredDtcRecords() > 0)
			{
				var record = _dataMngr.PeakNextDtcScanRecord();
                if (record != null)
                {
					if (record.vin == null || record.vin.Equals(string.Empty))
					{
						await _dataMngr.RemoveDtcScanRecordByScanId(record.scanId);
					}
					else
					{
						record.eventTime = PdfScanReport.NormalizeScanReportEventTime(record.eventTime);
						await CallJavaScriptEvent("vcomm_post_saved_dtc_scan_record_event", new JsonResponse(record.ToJson()));
					}
				}
			}
		}

		public static List<JsonObdDevice> GetDemoDevices()
		{
			// Two entries: a plain OBD demo and an Enhanced demo, both using the DEMO connection
			// type.
			return new List<JsonObdDevice>
			 {
				 new JsonObdDevice("demo", "Demo", ObdType.Obd, ConnectionType.DEMO),
				 new JsonObdDevice("enhanced_demo", "Enhanced Demo", ObdType.Enhanced, ConnectionType.DEMO)
			 };
		}

		public async Task<(int, JsonRetrieveLogFilesResponse)> RetrieveVciLogFilesAsync()
		{
			// Without an Enhanced interface the result is ERR_FAILED with an empty, non-null file
			// info object, so callers must check the code as well as the object.
			var result = ResponseCodes.ERR_FAILED;
			var fileInfo = new JsonRetrieveLogFilesResponse();

			if (EnhancedVehicleConnection != null)
			{
				var res = await EnhancedVehicleConnection.RetrieveVciLogFilesAsync();
				result = res.Item1;
				fileInfo = res.Item2;
			}

			return (result, fileInfo);
		}

        public AE_VehicleConnection GetEnhancedVehicleConnection()
        {
            AE_VehicleConnection aeVehicleInterface = null;

            // Requires both the Enhanced device type and a successful cast; either failing gives
            // null.
            if ((VehicleInterface != null) && (VehicleInterface.DeviceType == DeviceTypeEnum.Enhanced))
            {
                aeVehicleInterface = VehicleInterface as AE_VehicleConnection;
            }

            return aeVehicleInterface;
        }

        Response ProcessVCILogFiles()
        {
            // Returns success without doing anything on iOS or when no Enhanced interface exists.
            Response uploadLogFilesResponse = new Response() { Result = true };

            if (GetEnhancedVehicleConnection() != null && (DeviceInfo.Platform != DevicePlatform.iOS))
			{
				// this function is where the log files are retrieved & parsed from the VCI and then the data is uploaded
				(int result, JsonRetrieveLogFilesResponse parsedVCILogsResponse) = RetrieveVciLogFilesAsync().Result;

                // The upload runs only when retrieval succeeded with file info, and it is tagged
                // with the account's user id and the current global VIN. Any failure gives the
                // single "Error uploading to the cloud" message.
                bool uploadStatus = (parsedVCILogsResponse != null) && (result == ResponseCodes.SUCCESS) && CloudStorage.Instance.StoreVCILogFiles(parsedVCILogsResponse, _dataMngr.AccountInfo.userId, VehicleInfo.VIN);
                if (!uploadStatus)
                {
                    uploadLogFilesResponse = new Response() { Result = false, ErrorMessage = "Error uploading to the cloud" };
                }
                else
                {
					// After a successful upload the device's log files are cleared.
					EnhancedVehicleConnection.ClearVciLogFilesAsync().ConfigureAwait(false);
				}
            }

            return uploadLogFilesResponse;
        }

	}
}
