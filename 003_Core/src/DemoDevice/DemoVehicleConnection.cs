/*
 * Simulates a vehicle diagnostic connection from canned demo data, so the rest of the program can
 * run through the same IVehicleConnection calls without hardware. SetMakeAsync must run first: it
 * picks the demo vehicle object that almost every later call reads, and calls made before it
 * mostly return RESOURCE_NOT_AVAILABLE or do nothing. ConnectToVehicleAsync then loads a recorded
 * live-data file into a playback object. ActivateSensorsAsync starts that playback, and each
 * played frame is filtered against the active sensor list before it is raised as
 * OnJsonSensorUpdate. Several calls block the calling thread with fixed delays to imitate real
 * device timing, and return an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvoRix.Shared;
using System.Timers;
using VehicleDiagnostics.BelroVio;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.DemoDevice.LiveData;

namespace VehicleDiagnostics.DemoDevice
{
	public class DemoVehicleConnection : IVehicleConnection
	{
		/// <summary>
		/// Sensor ids whose recorded live-data values are forwarded to listeners; kept free of
		/// duplicates by ActivateSensorsAsync and emptied on stop or disconnect.
		/// </summary>
		private List<ushort> _activeSensorIds = new List<ushort>();
		/// <summary>
		/// Fixed at construction from the device's OBD type; it chooses the device info returned
		/// and whether make-specific demo vehicles are used.
		/// </summary>
		private readonly bool isEnhanced;
		/// <summary>
		/// Static, so one battery timer is shared by every instance, and each call to
		/// StartBatteryVoltageMonitoring replaces the stored timer.
		/// </summary>
		private static System.Timers.Timer batteryTimer;
		/// <summary>
		/// Time of the last power balance update forwarded to the UI; starts at DateTime.MinValue,
		/// so the first update always passes the throttle.
		/// </summary>
		protected DateTime _powerBalanceTimer;
		/// <summary>
		/// Created fresh on each successful ConnectToVehicleAsync and dropped on disconnect; sensor
		/// calls made while it is null do nothing.
		/// </summary>
		protected LiveDataDemoPlayback _liveDataDemoPlayback;
		private DemoVehicleData demoVehicleData;

		/// <summary>
		/// Empty string rather than null when no make has been set.
		/// </summary>
		public string ConnectedSystem { get => demoVehicleData?.SystemName ?? ""; }
		public string DeviceDescription { get; set; }
		public DeviceTypeEnum DeviceType { get; }
		public DemoDeviceData DemoVciData { get; set; }

		public delegate void ReceivedAnswerFromUI(string response);
		public event UpdateBatteryVoltage OnBatteryVoltageUpdate;
		public event DtcUpdateReceivedDelegate OnDtcUpdateReceived;
		public event AE_Client.ConnectToSystemProgressUpdateDelegate OnSystemConnectUpdate;
		public event AE_Client.MessageUpdate OnDisplayMessageBox;
		public event AE_Client.DisableActuation OnDisableActuationReceived;

		public event EventHandler<List<JsonSensorUpdate>> OnJsonSensorUpdate;
		public event SystemTestDisplayUpdate OnUpdateSystemTest;
		public event AE_Client.SystemTestGraphingSetup OnSystemTestGraphingSetup;
		public event AE_Client.SystemTestComboBoxUpdate OnUpdateSystemTestComboBox;
		public event ConnectionLostDelegate OnConnectionLost;

		public event DisplayPleaseWaitMessage OnDisplayPleaseWait;
		public event IssCallbackCommandReceived OnIssCallbackReceived;

		public event EventHandler<List<JsonSensorDefinition>> OnJsonSensorInfoUpdate;

		public event EventHandler<string> OnInterruptCurrentProcessResponse;
		public event ReceivedAnswerFromUI OnReceivedAnswer;

		public DemoVehicleConnection(ObdDevice obdDevice, ILogger logger)
		{
			DeviceType = DeviceTypeEnum.Demo;
			if (logger != null)
				logger.Log("Creating demo connection", LogType.Info);

			this.isEnhanced = obdDevice.ObdType == ObdType.Enhanced;
			// Questions answered through SendQuestionResponse reach whichever demo vehicle is
			// current when the answer arrives, or go nowhere if none is set.
			this.OnReceivedAnswer += answer => this.demoVehicleData?.ReceivedAnswer(answer);
		}

		public Task<(ResponseStatus status, JsonDeviceInitInfo initInfo)> InitDiagnosticInterfaceAsync()
		{

			return Task.FromResult((new ResponseStatus(), DemoDeviceData.DeviceInitInfo(isEnhanced)));
		}

		/// <summary>
		/// Rewrites the response in place before raising it, and only when someone is subscribed.
		/// Example: message_type "display_question_box" loses its prefix to become "question_box"
		/// and then "yes_no_question_box"; "display_message_box" becomes "message_box".
		/// </summary>
		public void DisplayMessageBox(MessageResponse messageResp)
		{
			if (OnDisplayMessageBox != null)
			{
				// A connection failure message is reworded to speak of a system rather than a
				// controller.
				if (messageResp.message.Contains("Communications could not be established with the controller"))
				{
					messageResp.title = "Vehicle Connection Failed";
					messageResp.title.Replace("Module", "System");
					messageResp.message = messageResp.message.Replace("controller", "system");
				}

				messageResp.message_type = messageResp.message_type.Replace("display_", string.Empty);
				if (messageResp.message_type.Equals("question_box"))
				{
					messageResp.message_type = "yes_no_question_box";
				}
				OnDisplayMessageBox.Invoke(messageResp);
			}

		}

		public Task<ResponseStatus> AuthorizeDeviceAsync(string authdata)
		{
			return Task.FromResult(new ResponseStatus());
		}

		public Task<ResponseStatus> DeauthorizeDeviceAsync(string deauthData)
		{
			return Task.FromResult(new ResponseStatus());
		}

		public async Task<ResponseStatus> EndSessionAsync()
		{
			var result = new ResponseStatus();
			await StopAllSensorsAsync();
			return result;
		}

		public Task<(ResponseStatus status, JsonDeviceSettingsInfo settingInfo)> GetDeviceSettingsAsync()
		{
			return Task.FromResult((new ResponseStatus(), DemoDeviceData.DeviceSettingsInfo(isEnhanced)));
		}

		private Task<(ResponseStatus status, JsonVehicleSettings vehicleSettings)> VehicleSettings()
		{
			var result = (status: new ResponseStatus(ResponseCodes.RESOURCE_NOT_AVAILABLE), vehicleSettings: (JsonVehicleSettings)null);

			if (this.demoVehicleData != null)
			{
				result = (status: new ResponseStatus(), vehicleSettings: this.demoVehicleData?.GetVehicleSettings());
			}

			return Task.FromResult(result);
		}

		/// <summary>
		/// Drops the current demo vehicle, then builds a new one. On an enhanced device the
		/// lowercased make is matched against chevrolet, ford, toyota and bmw for their own demo
		/// classes, while any other make gets the generic demo data. A basic device always gets the
		/// generic demo data. The event handlers are attached to each newly built vehicle, and the
		/// result is the new vehicle's settings.
		/// </summary>
		public Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetMakeAsync(string make)
		{
			this.demoVehicleData = null;
			if (this.isEnhanced)
			{
				if (make.ToLower().Equals("chevrolet"))
				{
					this.demoVehicleData = new DemoChevyVehicle();
				}
				else if (make.ToLower().Equals("ford"))
				{
					this.demoVehicleData = new DemoFordVehicle();
				}
				else if (make.ToLower().Equals("mazda"))
				{
					this.demoVehicleData = new DemoVehicleData(make);
				}
				else if (make.ToLower().Equals("toyota"))
				{
					this.demoVehicleData = new DemoToyotaVehicle();
				}
				else if (make.ToLower().Equals("bmw"))
				{
					this.demoVehicleData = new DemoBmwVehicle();
				}
				else
				{
					this.demoVehicleData = new DemoVehicleData(make);
					// An unrecognised make on an enhanced device warns the user that only generic
					// data exists, unless the generic OBD-II make itself was chosen.
					if (!make.ToLower().Equals("generic obd-ii"))
					{
						DisplayMessageBox(new MessageResponse { message_type = "display_message_box", title = "Connect to System", message = $"Note: The selected make {make} only contains Generic OBD-II demo data. Select Chevy, Ford, Toyota or BMW make to demo enhanced features" });
					}
				}
			}
			else
			{
				this.demoVehicleData = new DemoVehicleData(make);
			}
			this.demoVehicleData.OnActivateSystemTestResp += ActivateSystemTestResp;
			this.demoVehicleData.OnUpdateSystemTest += UpdateSystemTest;
			this.demoVehicleData.OnUpdateSystemTestComboBox += UpdateSystemTestComboBox;
			this.demoVehicleData.OnSetupSystemTestGraphing += SetupSystemTestGraphing;
			this.demoVehicleData.OnUpdatePowerBalanceTest += UpdatePowerBalanceTest;
			this.demoVehicleData.OnDisplayMessageBox += DisplayMessageBox;
			return VehicleSettings();
		}

		/// <summary>
		/// Like the other setters below, a value is stored only when a make is already set. With no
		/// make the value is dropped and VehicleSettings reports RESOURCE_NOT_AVAILABLE.
		/// </summary>
		public Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetVinAsync(string vin)
		{
			if (this.demoVehicleData != null)
			{
				this.demoVehicleData.Vin = vin;
			}
			return VehicleSettings();
		}

		public Task<(ResponseStatus status, string vin)> GetVinAsync()
		{
			// The "Not Reported" placeholder and RESOURCE_NOT_AVAILABLE are returned until a make
			// has been set.
			var result = (status: new ResponseStatus(ResponseCodes.RESOURCE_NOT_AVAILABLE), vin: "Not Reported");

			if (this.demoVehicleData != null)
			{
				result = (status: new ResponseStatus(), vin: this.demoVehicleData?.Vin);
			}

			return Task.FromResult(result);
		}

		public Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetEngineAsync(string engine)
		{
			if (this.demoVehicleData != null)
			{
				this.demoVehicleData.Engine = engine;
			}
			return VehicleSettings();
		}

		public Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetModelAsync(string model)
		{
			if (this.demoVehicleData != null)
			{
				this.demoVehicleData.Model = model;
			}
			return VehicleSettings();
		}

		public Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetModelYearAsync(string modelYear)
		{
			if (this.demoVehicleData != null)
			{
				this.demoVehicleData.ModelYear = modelYear;
			}
			return VehicleSettings();
		}

		public Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetProductLineAsync(string productLine)
		{
			if (this.demoVehicleData != null)
			{
				this.demoVehicleData.ProductLine = productLine;
			}
			return VehicleSettings();
		}

		public Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetTransferCaseAsync(string transferCase)
		{
			if (this.demoVehicleData != null)
			{
				this.demoVehicleData.TransferCase = transferCase;
			}
			return VehicleSettings();
		}

		public Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetTransmissionAsync(string transmission)
		{
			if (this.demoVehicleData != null)
			{
				this.demoVehicleData.Transmission = transmission;
			}
			return VehicleSettings();
		}

		public Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> ReadVehicleInfoAsync()
		{
			return VehicleSettings();
		}

		/// <summary>
		/// Blocks the caller for the whole simulated connection. The live-data file is loaded
		/// synchronously, and then progress values 0, 13, 26, 39, 52, 65, 78 and 91 are reported
		/// 800 ms apart, eight updates in about 6.4 s. The result is set before the loop, but the
		/// task is only handed back after the loop ends.
		/// </summary>
		public Task<(ResponseStatus status, SystemDiagnosticInfo diagnosticInfo)> ConnectToVehicleAsync(string system)
		{
			var connectedDiagnosticInfo = new TaskCompletionSource<(ResponseStatus status, SystemDiagnosticInfo systemInfo)>();

			if (this.demoVehicleData == null)
			{
				connectedDiagnosticInfo.SetResult((status: new ResponseStatus(ResponseCodes.RESOURCE_NOT_AVAILABLE), systemInfo: null));

				DisplayMessageBox(new MessageResponse { message_type = "display_message_box", title = "Connect to System", message = "No demo data for this vehicle." });
			}
			else
			{
				var diagInfo = new SystemDiagnosticInfo(this.demoVehicleData?.SetSystemDiagInfo(system));
				_liveDataDemoPlayback = new LiveDataDemoPlayback();
				// Frames are wired to the sensor filter only when the recording loads; otherwise
				// sensors can be activated but no live values arrive.
				if (_liveDataDemoPlayback.LoadLiveDataDemoData(this.demoVehicleData.LiveDataFrameInfoFileName).Result)
				{
					_liveDataDemoPlayback.OnFramePostEvent += LiveDataDemoPlayback_OnFramePostEvent;
				}

				connectedDiagnosticInfo.SetResult((status: new ResponseStatus(), systemInfo: diagInfo));

				for (int i = 0; i < 100; i += 13)
				{
					this.OnSystemConnectUpdate?.Invoke(string.Format("{0}", i));
					Task.Delay(800).Wait();
				}
			}

			return connectedDiagnosticInfo.Task;
		}

		/// <summary>
		/// Passes on only the parameters of a frame that are currently active. Example: a frame
		/// carrying ids 12, 13 and 14 with only 13 active raises one update holding 13. A frame
		/// with no active ids raises nothing.
		/// </summary>
		private void LiveDataDemoPlayback_OnFramePostEvent(object sender, JsonLiveDataDemoFrame frameData)
		{
			List<JsonSensorUpdate> sensorUpdateParameters = new List<JsonSensorUpdate>();
			foreach (var parameter in frameData.parameters)
			{
				if (_activeSensorIds.Contains(parameter.paramId))
				{
					sensorUpdateParameters.Add(parameter);
				}
			}
			if (sensorUpdateParameters.Count > 0)
			{
				OnJsonSensorUpdate?.Invoke(this, sensorUpdateParameters);
			}
		}

		/// <summary>
		/// The requested units are ignored; the result is always SUCCESS.
		/// </summary>
		public async Task<ResponseStatus> SetParameterUnitsAsync(string units)
		{
			int result = ResponseCodes.SUCCESS;

			return await Task.Run(() =>
			{
				return new ResponseStatus(result);
			});
		}

		/// <summary>
		/// Fetches the demo codes first, then imitates a per-system scan by raising one progress
		/// update per system, 500 ms apart. Example: three systems give cur_index/max_index of 1/3,
		/// 2/3 and 3/3 over about 1.5 s. A "Generic Powertrain" connection instead waits 2.5 s with
		/// no progress updates.
		/// </summary>
		public Task<(ResponseStatus status, List<JsonSystemTroubleCodes> codeData)> ReadTroubleCodeInformationAsync(ScanningOptions scanningOptions)
		{
			var troubleCodeInformation = new TaskCompletionSource<(ResponseStatus status, List<JsonSystemTroubleCodes> dtcInfo)>();

			if (this.demoVehicleData == null)
			{
				troubleCodeInformation.SetResult((status: new ResponseStatus(ResponseCodes.RESOURCE_NOT_AVAILABLE), dtcInfo: null));
				return troubleCodeInformation.Task;
			}

			var dtcInfo = this.demoVehicleData?.GetTroubleCodeInformation(scanningOptions);
			//simulate the response update like real data is received
			int index = 0;
			if (this.ConnectedSystem != "Generic Powertrain")
			{
				foreach (var entry in dtcInfo)
				{
					var response = new DtcProgressUpdateResponse() { system = entry.systemName };
					response.cur_index = (++index).ToString();
					response.max_index = dtcInfo.Count.ToString();
					var progress = new JsonDtcProgressUpdate(response);
					OnDtcUpdateReceived?.Invoke(progress);
					Task.Delay(500).Wait();
				}
			}
			else
			{
				Task.Delay(2500).Wait();
			}

			troubleCodeInformation.SetResult((status: new ResponseStatus(), dtcInfo: dtcInfo));
			return troubleCodeInformation.Task;
		}

		/// <summary>
		/// Only the exact string "all" counts as clearing every system. In that case the
		/// vehicle-wide list of systems is scanned first so each one can report progress, 800 ms
		/// apart, before the demo vehicle clears its codes. The status returned is always a default
		/// ResponseStatus.
		/// </summary>
		public Task<ResponseStatus> ClearTroubleCodesAsync(string systems)
		{
			new ResponseStatus(-1);
			bool clearAll = systems.Equals("all");
			if (clearAll)
			{
				var dtcInfo = this.demoVehicleData?.GetTroubleCodeInformation(new ScanningOptions() { isVehicleWideScan = clearAll });
				//simulate the response update like real data is received
				int index = 0;
				foreach (var entry in dtcInfo)
				{
					var response = new DtcProgressUpdateResponse() { system = entry.systemName };
					response.cur_index = (++index).ToString();
					response.max_index = dtcInfo.Count.ToString();
					var progress = new JsonDtcProgressUpdate(response);
					this.OnDtcUpdateReceived?.Invoke(progress);
					Task.Delay(800).Wait();
				}
			}
			this.demoVehicleData?.ClearTroubleCodes(clearAll);
			return Task.FromResult(new ResponseStatus());
		}

		public void SendQuestionResponse(string answer)
		{
			this.OnReceivedAnswer?.Invoke(answer);
		}

		/// <summary>
		/// Raises the current demo battery voltage every 10 s until stopped; Elapsed runs on a
		/// thread pool thread, so handlers of OnBatteryVoltageUpdate must not assume the UI thread.
		/// </summary>
		public void StartBatteryVoltageMonitoring()
		{
			batteryTimer = new System.Timers.Timer((double)10000);
			batteryTimer.Elapsed += OnBatteryTimer;
			batteryTimer.AutoReset = true;
			batteryTimer.Enabled = true;
		}

		private void OnBatteryTimer(object source, ElapsedEventArgs e)
		{
			this.OnBatteryVoltageUpdate.Invoke(this.demoVehicleData?.BatteryVoltage);
		}

		/// <summary>
		/// Stops, disposes and clears the shared static timer, so a second call does nothing.
		/// </summary>
		public void StopBatteryVoltageMonitoring()
		{
			if (batteryTimer != null)
			{
				batteryTimer.Stop();
				batteryTimer.Dispose();
				batteryTimer = null;
			}
		}

		/// <summary>
		/// Actuations run through the demo vehicle on a worker thread, and the result is null when
		/// no make is set. Index 3 also tells the UI to disable actuation "3", and index 5 also
		/// shows a success message box.
		/// </summary>
		public async Task<ResponseStatus> ActivateActuationAsync(ushort index, string value)
		{
			var result = await Task.Run(() =>
			{
				return demoVehicleData?.ActuationActivate(index, value);
			});

			if (index == 3)
			{
				OnDisableActuationReceived?.Invoke("3");
			}
			if (index == 5)
			{
				DisplayMessageBox(new MessageResponse { message_type = "display_message_box", title = "Success", message = "The vehicle has successfully accepted the request." });
			}
			return result;
		}

		public async Task<ResponseStatus> UpdateActuationAsync(ushort index, string value)
		{
			var result = await Task.Run(() =>
			{
				return demoVehicleData?.ActuationUpdate(index, value);
			});
			return result;
		}

		public async Task<ResponseStatus> DeactivateActuationAsync(ushort index)
		{
			var result = await Task.Run(() =>
			{
				return demoVehicleData?.ActuationDeactivate(index);
			});
			return result;
		}

		public async Task<ResponseStatus> StopAllActuationsAsync()
		{
			var result = await Task.Run(() =>
			{
				return demoVehicleData?.ActuationStopAll();
			});
			return result;
		}

		public async Task<ResponseStatus> SystemTestUserInputUpdateAsync(SystemTestUserInputCommand input)
		{
			return await Task.Run(() =>
			{
				return new ResponseStatus(demoVehicleData.SystemTestUserInputUpdate(input));
			});
		}

		public async Task<ResponseStatus> SystemTestComboBoxSelectionUpdateAsync(string index)
		{
			return await Task.Run(() =>
			{
				return new ResponseStatus(demoVehicleData.SystemTestComboBoxSelectionUpdate(index));
			});
		}

		public async Task<ResponseStatus> ActivateSystemTestAsync(string indexString)
		{
			var result = await Task.Run(() =>
			{
				return demoVehicleData?.ActivateSystemTest(indexString);
			});

			return result;

		}

		/// <summary>
		/// The interruption message reaches the UI before the demo vehicle is told to stop the
		/// test.
		/// </summary>
		public async Task<ResponseStatus> DeactivateSystemTestAsync()
		{
			//show the user the cancelled message
			this.OnUpdateSystemTest.Invoke("activate_system_test", "You have interrupted the system test.", null);

			var result = await Task.Run(() =>
			{
				return new ResponseStatus(demoVehicleData.DeactivateSystemTest());
			});
			return result;
		}

		/// <summary>
		/// A demo vehicle that throws NotImplementedException for MIL data is reported as
		/// SERVICE_UNSUPPORTED instead of failing the task; any other exception still propagates.
		/// </summary>
		public Task<(ResponseStatus status, JsonMilInformation milInformation)> RetrieveMilInformationAsync()
		{
			var milInformation = new TaskCompletionSource<(ResponseStatus status, JsonMilInformation milInfo)>();
			try
			{
				milInformation.SetResult((status: new ResponseStatus(), milInfo: demoVehicleData?.ReadMILInformation()));
			}
			catch (NotImplementedException)
			{
				milInformation.SetResult((status: new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), milInfo: null));
			}
			return milInformation.Task;
		}

		/// <summary>
		/// Parameters with static demo values are answered at once with a single update and never
		/// enter the active list, so playback frames never repeat them. Other ids are added once
		/// each. Playback is started, without awaiting, whenever any sensor is active, including
		/// ones activated by earlier calls.
		/// </summary>
		public Task<ResponseStatus> ActivateSensorsAsync(List<ushort> sensorIds)
		{
			foreach (var sensor in sensorIds)
			{
				//check if demo vehicle values are static
				if (demoVehicleData.StaticSystemParameterValues.Exists(x => x.paramId == sensor))
				{
					var staticValueParam = demoVehicleData.StaticSystemParameterValues.First(x => x.paramId == sensor);
					List<JsonSensorUpdate> updates = new List<JsonSensorUpdate>() { staticValueParam };
					OnJsonSensorUpdate?.Invoke(this, updates);
				}
				else if (!_activeSensorIds.Contains(sensor))
				{
					_activeSensorIds.Add(sensor);
				}
			}
			if (_activeSensorIds.Count > 0)
			{
				_liveDataDemoPlayback?.StartPlaybackAsync();
			}
			return Task.FromResult(new ResponseStatus());
		}

		public Task<ResponseStatus> PauseSensorsAsync()
		{
			_liveDataDemoPlayback?.PauseLiveDataRecordingPlayback();
			return Task.FromResult(new ResponseStatus());
		}

		public Task<ResponseStatus> ResumeSensorsAsync()
		{
			_liveDataDemoPlayback?.ResumeLiveDataRecordingPlayback();
			return Task.FromResult(new ResponseStatus());
		}

		/// <summary>
		/// Ids that are not active are ignored; playback stops only once the last active sensor is
		/// removed.
		/// </summary>
		public Task<ResponseStatus> DeactivateSensorsAsync(List<ushort> sensorIds)
		{
			foreach (var id in sensorIds)
			{
				_activeSensorIds?.Remove(id);
			}
			if (_activeSensorIds.Count == 0)
			{
				_liveDataDemoPlayback?.StopPlayback();
			}
			return Task.FromResult(new ResponseStatus());
		}

		/// <summary>
		/// Stops playback and clears the list but keeps the loaded playback object, so sensors can
		/// be activated again without reconnecting.
		/// </summary>
		public Task<ResponseStatus> StopAllSensorsAsync()
		{
			_liveDataDemoPlayback?.StopPlayback();
			_activeSensorIds.Clear();
			return Task.FromResult(new ResponseStatus());
		}

		/// <summary>
		/// Unlike StopAllSensorsAsync, this also drops the playback object, so live data needs a
		/// new ConnectToVehicleAsync before sensors produce values again.
		/// </summary>
		public Task<ResponseStatus> DisconnectFromVehicleAsync()
		{
			_liveDataDemoPlayback?.StopPlayback();
			_liveDataDemoPlayback = null;
			_activeSensorIds.Clear();
			return Task.FromResult(new ResponseStatus());
		}

		public void InterruptCurrentProcess()
		{
			//nothing to do here as the completion of this action will remove the running thread
		}

		public async Task<(ResponseStatus status, JsonEmissionMonitors monitorResults)> RetrieveEmissionMonitorInformationAsync()
		{
			//Not Used in Demo Mode
			int result = -1;

			return await Task.Run(() =>
			{
				return (new ResponseStatus(result), new JsonEmissionMonitors());
			});
		}

		public async Task<(ResponseStatus status, JsonEmissionMonitors monitorInformation)> RetrieveEmissionMonitorInformationThisCycleAsync()
		{
			//Not Used in Demo Mode
			int result = -1;
			return await Task.Run(() =>
			{
				return (new ResponseStatus(result), new JsonEmissionMonitors());
			});
		}

		/// <summary>
		/// Always false in this class; the matching retrieval method always returns result code -1.
		/// </summary>
		public bool IsEmissionMonitorInformationThisCycleSupported()
		{
			return false;
		}

		/// <summary>
		/// Same pattern as MIL retrieval: NotImplementedException from the demo vehicle becomes
		/// SERVICE_UNSUPPORTED with no data.
		/// </summary>
		public Task<(ResponseStatus status, JsonMonitorSet monitorInformation)> RetrieveOnboardTestInformationAsync()
		{
			var monitorTestInformation = new TaskCompletionSource<(ResponseStatus status, JsonMonitorSet info)>();
			try
			{
				monitorTestInformation.SetResult((status: new ResponseStatus(), info: demoVehicleData?.ReadOnBoardTestInformation()));
			}
			catch (NotImplementedException)
			{
				monitorTestInformation.SetResult((status: new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), info: null));
			}
			return monitorTestInformation.Task;
		}

		/// <summary>
		/// This and the next three retrievals always report SERVICE_UNSUPPORTED, together with an
		/// empty object or list.
		/// </summary>
		public Task<(ResponseStatus status, List<JsonNVInformation> inPerformanceDataList)> RetrieveInPerformanceTrackingAsync()
		{
			var metrics = new List<JsonNVInformation>();
			return Task.FromResult((status: new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), performanceMetrics: metrics));
		}

		public Task<(ResponseStatus status, JsonModuleInformation moduleInformation)> RetrieveModuleInformationAsync()
		{
			var info = new JsonModuleInformation();
			return Task.FromResult((status: new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), moduleInformation: info));
		}

		public Task<(ResponseStatus status, List<JsonNVInformation> statusList)> RetrieveFuelSystemStatusAsync()
		{
			var fss = new List<JsonNVInformation>();
			return Task.FromResult((status: new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), fuelSystemStatus: fss));
		}

		public Task<(ResponseStatus status, List<JsonO2TestResults> o2TestResults)> RetrieveO2TestResultsAsync()
		{
			var o2 = new List<JsonO2TestResults>();
			return Task.FromResult((status: new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), o2TestResults: o2));
		}

		/// <summary>
		/// The voltage is null when no make has been set, though the status is still a default
		/// ResponseStatus.
		/// </summary>
		public Task<(ResponseStatus status, string batteryVoltage)> GetBatteryVoltageAsync()
		{
			var readVoltage = new TaskCompletionSource<(ResponseStatus status, string batteryVoltage)>();
			readVoltage.SetResult((status: new ResponseStatus(), batteryVoltage: this.demoVehicleData?.BatteryVoltage));
			return readVoltage.Task;
		}

		/// <summary>
		/// Throttles power balance updates to at most one every 300 ms, and updates arriving in
		/// between are dropped, not queued. Example: updates at 0, 100 and 350 ms forward the first
		/// and the third. No update is forwarded when nobody is subscribed.
		/// </summary>
		public void UpdatePowerBalanceTest(ResponseUpdateSystemTestDisplay updateSystemTestResp)
		{
			var timeElapsed = DateTime.Now - _powerBalanceTimer;

			if (OnUpdateSystemTest != null)
			{
				if (timeElapsed.TotalMilliseconds > 300)
				{
					_powerBalanceTimer = DateTime.Now;
					OnUpdateSystemTest.Invoke(updateSystemTestResp.command, updateSystemTestResp.message, "");
				}
			}
		}

		/// <summary>
		/// Forwards the test's final message and result, where plain display updates pass an empty
		/// result.
		/// </summary>
		public void ActivateSystemTestResp(ResponseActivateSystemTest activateSystemTestResp)
		{
			if (OnUpdateSystemTest != null)
			{
				OnUpdateSystemTest.Invoke(activateSystemTestResp.command, activateSystemTestResp.final_msg, activateSystemTestResp.result);
			}
		}

		public void UpdateSystemTest(ResponseUpdateSystemTestDisplay updateSystemTestResp)
		{
			OnUpdateSystemTest?.Invoke(updateSystemTestResp.command, updateSystemTestResp.message, "");
		}

		public void UpdateSystemTestComboBox(SystemTestComboBox systemTestCombobox)
		{
			OnUpdateSystemTestComboBox?.Invoke(systemTestCombobox);
		}

		public void SetupSystemTestGraphing(string command)
		{
			OnSystemTestGraphingSetup?.Invoke(command);
		}

		/// <summary>
		/// Accepted to satisfy the interface; the response is not used.
		/// </summary>
		public void IssResponse(string command, bool result)
		{

		}

		public void IssAuthenticationResponse(string command, bool result, string data)
		{

		}
	}
}
