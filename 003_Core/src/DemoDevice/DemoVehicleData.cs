/*
 * Simulates one connected vehicle for demo mode: vehicle settings, canned trouble codes,
 * per-system connect responses, actuation state and system-test events, with derived make classes
 * swapping in their own data. SetSystemDiagInfo must run before anything system-specific. It
 * creates _connectVehicleResponse, which the actuation and system-test calls check against, and it
 * sets the code JSON that a single-system read uses. Trouble codes are parsed fresh from the JSON
 * strings on every read, and clearing only records flags that GetTroubleCodeInformation applies to
 * that parsed copy, so the stored strings never change. ReadMILInformation builds on the same
 * read, and events carry system-test results and questions to the page, whose reply ReceivedAnswer
 * routes to the pending callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VehicleDiagnostics.BelroVio;
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics.DemoDevice
{
	//
	// Demo data of one vehicle. Used as is it is the generic OBD-II vehicle of any make;
	// the make specific vehicles derive from it.
	//
	public class DemoVehicleData : DemoDeviceData
	{
		public const string GENERIC_POWERTRAIN = "Generic Powertrain";
		public const string ENHANCED_POWERTRAIN_CAN = "Enhanced Powertrain CAN";
		public const string FOUR_BY_FOUR_CONTROL_SYSTEM = "4x4 Control CAN";
		public const string TRANSMISSION_CONTROL_MODULE = "Transmission Control Module";

		protected const string GenericConnectVehicleResponseJson = "{\"command\":\"connect_vehicle\",\"result\":\"true\",\"message\":\"\",\"max_active_sensor_limit\":\"-1\",\"supported_enhanced_freezeframes\":\"false\",\"supported_requesting_cleared_codes\":\"false\",\"supported_requesting_history_codes\":\"false\",\"sensors\":[],\"actuations\":[],\"system_tests\":[]}";
		/// <summary>
		/// SetSystemDiagInfo replaces ***SystemName*** with the selected system's name, so a system
		/// with no canned data reads back as one system with this status and no codes.
		/// </summary>
		protected const string EmptyDTCList = "{\"systems\":[{\"system_name\":\"***SystemName***\",\"system_status\":\"No diagnostic codes retrieved\",\"dtc_list\":[]}]}";

		private const string GenericVehicleSettingsJson = "{\"model_list\":[\"Generic Vehicle\"],\"engine_type_used\":\"false\",\"engine_type_title\":\"Engine Type\",\"engine_type_list\":[],\"transmission_used\":\"false\",\"transmission_title\":\"Transmission\",\"transmission_list\":[],\"product_line_used\":\"false\",\"product_line_title\":\"Product Line\",\"product_line_list\":[],\"transfer_case_used\":\"false\",\"transfer_case_title\":\"Transfer Case\",\"transfer_case_list\":[],\"system_list\":{\"engine_group\":[\"Generic Powertrain\"],\"transmission_group\":[],\"brakes_group\":[],\"safety_group\":[],\"tpms_group\":[],\"other_group\":[]},\"model\":\"Generic Vehicle\",\"year\":\"2018\",\"engine\":\"\",\"product_line\":\"\",\"transmission\":\"\",\"transfer_case\":\"\",\"system\":\"Generic Powertrain\",\"vin\":\"1N4AL3AP8JC231503\"}";
		private const string GenericDtcsJson = "{\"systems\":[{\"system_name\":\"Generic Powertrain\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0128     Coolant Thermostat (Coolant Temperature Below Thermostat Regulating Temperature)\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]},{\"title\":\"P0420     Catalyst System Efficiency Below Threshold (Bank 1)\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]},{\"title\":\"P0442     Evaporative Emission Control System Leak Detected (Small Leak)\",\"information_list\":[\"Status: Pending\"],\"freeze_frame_list\":[]}]}]}";
		private const string OnBoardTestInformationJson = "{\"command\":\"read_onboard_test_information\",\"result\":\"true\",\"im_monitors\":[{\"title\":\"Misfire Monitoring\",\"status\":\"Complete\"},{\"title\":\"Fuel System Monitoring\",\"status\":\"Complete\"},{\"title\":\"Comprehensive Component Monitoring\",\"status\":\"Complete\"},{\"title\":\"Catalyst Monitoring\",\"status\":\"Not Completed\"},{\"title\":\"Heated Catalyst Monitoring\",\"status\":\"Not Supported\"},{\"title\":\"Evaporative System Monitoring\",\"status\":\"Not Completed\"},{\"title\":\"Secondary Air System Monitoring\",\"status\":\"Not Supported\"},{\"title\":\"Oxygen Sensor Monitoring\",\"status\":\"Complete\"},{\"title\":\"Oxygen Sensor Heater Monitoring\",\"status\":\"Complete\"},{\"title\":\"EGR System Monitoring\",\"status\":\"Complete\"}],\"monitor_results\":[{\"tid\":\"($21) Catalyst Monitor Bank 1\",\"cid\":\"($80) Manufacturer Defined Test Index\",\"value\":\"138\",\"min\":\"0\",\"max\":\"250\",\"units\":\"$24\"},{\"tid\":\"($A2) Misfire Cylinder 1 DataBytes\",\"cid\":\"($0B) Misfire counts (Exponential Weighted Moving Average)\",\"value\":\"0\",\"min\":\"0\",\"max\":\"65535\",\"units\":\"$24\"},{\"tid\":\"($A2) Misfire Cylinder 1 DataBytes\",\"cid\":\"($0C) Misfire counts for last/current driving cycles (calculated, rounded to an integer value)\",\"value\":\"2\",\"min\":\"0\",\"max\":\"65535\",\"units\":\"$24\"}]}";

		private readonly JsonVehicleSettings _vehicleSettings = new JsonVehicleSettings();
		/// <summary>
		/// Holds the names of systems cleared one at a time. A vehicle-wide read checks each
		/// returned system against this set.
		/// </summary>
		private readonly HashSet<string> _clearedSystems = new HashSet<string>();
		/// <summary>
		/// Maps an actuation index to its last value. An entry exists only from activation until
		/// deactivation or StopAll.
		/// </summary>
		private readonly Dictionary<ushort, string> _activeActuations = new Dictionary<ushort, string>();
		/// <summary>
		/// Set by a clear-all. Nothing in this class resets it, so every later read, single-system
		/// or vehicle-wide, empties every system that has codes.
		/// </summary>
		private bool _allCodesCleared;

		/// <summary>
		/// Built by SetSystemDiagInfo and null until then; the actuation and system-test checks
		/// treat null as no system selected.
		/// </summary>
		protected ConnectVehicleResponse _connectVehicleResponse;
		protected string _systemTestName;
		/// <summary>
		/// The single pending answer callback. Asking a second question before the first is
		/// answered replaces it.
		/// </summary>
		private DemoVehicleConnection.ReceivedAnswerFromUI _questionAnswered;

		/// <summary>
		/// These are raised only through the protected wrapper methods below. The system-test
		/// response fires from a background task.
		/// </summary>
		public event AE_Client.ActivateSystemTestResponse OnActivateSystemTestResp;
		public event AE_Client.SystemTestDisplayUpdate OnUpdateSystemTest;
		public event AE_Client.SystemTestComboBoxUpdate OnUpdateSystemTestComboBox;
		public event AE_Client.SystemTestGraphingSetup OnSetupSystemTestGraphing;
		public event AE_Client.SystemTestDisplayUpdate OnUpdatePowerBalanceTest;
		public event AE_Client.MessageUpdate OnDisplayMessageBox;

		public string SystemName { get; protected set; }
		public string LiveDataFrameInfoFileName { get; protected set; }
		public List<JsonSensorUpdate> StaticSystemParameterValues { get; protected set; }

		/// <summary>
		/// These accessors read and write _vehicleSettings directly, so a later SetVehicleSettings
		/// call that names the same field overwrites a value set here.
		/// </summary>
		public string Vin { get => _vehicleSettings.vin; set => _vehicleSettings.vin = value; }
		public string Engine { get => _vehicleSettings.engine; set => _vehicleSettings.engine = value; }
		public string Model { get => _vehicleSettings.model; set => _vehicleSettings.model = value; }
		public string ModelYear { get => _vehicleSettings.year; set => _vehicleSettings.year = value; }
		public string ProductLine { get => _vehicleSettings.product_line; set => _vehicleSettings.product_line = value; }
		public string TransferCase { get => _vehicleSettings.transfer_case; set => _vehicleSettings.transfer_case = value; }
		public string Transmission { get => _vehicleSettings.transmission; set => _vehicleSettings.transmission = value; }

		protected string SystemDtcsJson { get; set; }
		protected string VehicleWideDtcsJson { get; set; }
		protected string VehicleSettingsJson { get; set; }

		public DemoVehicleData(string make)
		{
			StaticSystemParameterValues = new List<JsonSensorUpdate>();
			VehicleWideDtcsJson = GenericDtcsJson;
			VehicleSettingsJson = GenericVehicleSettingsJson;
			// Settings are applied before make is stored because the generic JSON has no make key.
			// A derived constructor with its own settings JSON must call SetVehicleSettings again.
			SetVehicleSettings(VehicleSettingsJson);
			_vehicleSettings.make = make;
		}

		public JsonVehicleSettings GetVehicleSettings()
		{
			return _vehicleSettings;
		}

		// Takes over the settings the json names, the others are kept
		public void SetVehicleSettings(string json)
		{
			// Replace makes Newtonsoft put in new list instances instead of appending to the
			// existing ones, so after two calls model_list holds only the second JSON's models.
			// Keys the JSON omits keep their current values.
			JsonConvert.PopulateObject(json, _vehicleSettings, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
		}

		public virtual ConnectVehicleResponse SetSystemDiagInfo(string system)
		{
			// Every selection resets the frame file, static values and code JSON to the generic
			// ones, so nothing from the previously selected system carries over.
			SystemName = system;
			LiveDataFrameInfoFileName = "GenericPowertrainFrameData.json.gz";
			StaticSystemParameterValues = new List<JsonSensorUpdate>();
			SystemDtcsJson = (system == GENERIC_POWERTRAIN) ? GenericDtcsJson : EmptyDTCList.Replace("***SystemName***", system);

			// The response is deserialized anew each time, so changes made for one system, such as
			// its sensor list, don't leak into the next. In the generic response the actuations
			// and system_tests lists are empty.
			_connectVehicleResponse = JsonConvert.DeserializeObject<ConnectVehicleResponse>(GenericConnectVehicleResponseJson);
			_connectVehicleResponse.sensors = DemoHardware.ParameterData.GenericPowertrainSystem();
			return _connectVehicleResponse;
		}

		public List<JsonSystemTroubleCodes> GetTroubleCodeInformation(ScanningOptions scanningOptions)
		{
			// A vehicle-wide scan reads every system; otherwise only the selected system's JSON is
			// read. Example: after ClearTroubleCodes(false) with SystemName set, a single-system
			// read empties every system it returns, while a vehicle-wide read empties only the
			// system with that name.
			var systems = ParseTroubleCodes(scanningOptions.isVehicleWideScan ? VehicleWideDtcsJson : SystemDtcsJson);
			bool systemCleared = !scanningOptions.isVehicleWideScan && _clearedSystems.Contains(SystemName ?? "");
			foreach (var system in systems)
			{
				// Systems that already have no codes keep their own status, such as the one taken
				// from EmptyDTCList.
				if ((_allCodesCleared || systemCleared || _clearedSystems.Contains(system.systemName ?? "")) && system.troubleCodes.Count > 0)
				{
					system.troubleCodes.Clear();
					system.status = "No diagnostic codes retrieved";
				}
			}
			return systems;
		}

		public void ClearTroubleCodes(bool clearAll)
		{
			// clearAll takes precedence. A per-system clear with no system selected is ignored.
			if (clearAll)
			{
				_allCodesCleared = true;
			}
			else if (SystemName != null)
			{
				_clearedSystems.Add(SystemName);
			}
		}

		// Reads both shapes the demo data comes in: the RetrieveDtcResponse "systems" list
		// and the "read_dtcs" list of codes that each name their system
		private static List<JsonSystemTroubleCodes> ParseTroubleCodes(string json)
		{
			var systems = new List<JsonSystemTroubleCodes>();
			if (string.IsNullOrEmpty(json))
			{
				return systems;
			}

			// JObject.Parse throws on malformed JSON. A document with neither a "systems" nor a
			// "dtcs" key yields an empty list.
			var response = JObject.Parse(json);
			if (response["systems"] != null)
			{
				foreach (var system in response["systems"].ToObject<List<DtcSystemResponse>>())
				{
					systems.Add(new JsonSystemTroubleCodes(system));
				}
			}
			else if (response["dtcs"] != null)
			{
				foreach (var dtc in response["dtcs"])
				{
					// Codes are grouped by their system field in order of first appearance; a
					// later entry for a system already seen joins that system's entry.
					string systemName = (string)dtc["system"];
					var system = systems.Find(x => x.systemName == systemName);
					if (system == null)
					{
						system = new JsonSystemTroubleCodes() { result = true, status = "", systemName = systemName };
						systems.Add(system);
					}

					// an entry without description only names the system that was read
					string description = (string)dtc["description"];
					if (!string.IsNullOrEmpty(description))
					{
						// The code field is set to NA because this shape carries only a
						// description and a status. A missing status becomes an empty string.
						system.troubleCodes.Add(new JsonTroubleCodeRecord() { troubleCode = new JsonTroubleCode("NA", description, (string)dtc["status"] ?? "") });
					}
				}
			}
			return systems;
		}

		public JsonMilInformation ReadMILInformation()
		{
			var milInformation = new JsonMilInformation();
			// Counts every returned code whose status text does not contain "Pending", treating a
			// null status as empty. For example, statuses Stored, Pending and Stored give 2, which
			// turns the MIL on; cleared codes are already removed by this read, so clearing turns
			// the MIL off.
			int confirmedCodes = GetTroubleCodeInformation(new ScanningOptions()).Sum(x => x.troubleCodes.Count(y => !(y.troubleCode.status ?? "").Contains("Pending")));
			if (confirmedCodes > 0)
			{
				milInformation.milStatus = "On";
				// These are fixed demo values; only the choice between On and Off depends on the
				// codes.
				milInformation.milInformation.Add(new JsonNVUInformation() { name = "Time Since Engine Start", value = "612", unit = "sec" });
				milInformation.milInformation.Add(new JsonNVUInformation() { name = "Engine run time while MIL is activated", value = "148", unit = "min" });
				milInformation.milInformation.Add(new JsonNVUInformation() { name = "Warm-ups Since Trouble Codes Cleared", value = "23", unit = "" });
			}
			else
			{
				milInformation.milStatus = "Off";
				milInformation.milInformation.Add(new JsonNVUInformation() { name = "Engine run time since DTCs cleared", value = "0", unit = "min" });
				milInformation.milInformation.Add(new JsonNVUInformation() { name = "Distance Traveled With Malfunction Indicator Lamp (MIL) On", value = "0", unit = "mi" });
				milInformation.milInformation.Add(new JsonNVUInformation() { name = "Distance Traveled Since Codes Cleared", value = "0", unit = "mi" });
			}
			return milInformation;
		}

		public virtual JsonMonitorSet ReadOnBoardTestInformation()
		{
			// Builds the monitor set from the fixed JSON on every call. The method is virtual so a
			// derived vehicle can return its own monitors.
			return new JsonMonitorSet(JsonConvert.DeserializeObject<OnboardTestInformationResponse>(OnBoardTestInformationJson));
		}

		public ResponseStatus ActuationActivate(ushort index, string value)
		{
			// Requires a selected system, and the index must be below the count of that system's
			// actuations. Activating an index a second time just replaces its value.
			if (_connectVehicleResponse == null || index >= _connectVehicleResponse.actuations.Count)
			{
				return new ResponseStatus(ResponseCodes.ERR_INVALID_PARAMETERS, "Invalid actuation selected");
			}
			_activeActuations[index] = value;
			return new ResponseStatus();
		}

		public ResponseStatus ActuationUpdate(ushort index, string value)
		{
			// Only an index that was activated before can be updated; otherwise the call returns
			// an error and stores nothing.
			if (!_activeActuations.ContainsKey(index))
			{
				return new ResponseStatus(ResponseCodes.ERR_INVALID_PARAMETERS, "Actuation is not active");
			}
			_activeActuations[index] = value;
			return new ResponseStatus();
		}

		public ResponseStatus ActuationDeactivate(ushort index)
		{
			// Removing an index that isn't active still returns success.
			_activeActuations.Remove(index);
			return new ResponseStatus();
		}

		public ResponseStatus ActuationStopAll()
		{
			_activeActuations.Clear();
			return new ResponseStatus();
		}

		public virtual ResponseStatus ActivateSystemTest(string indexString)
		{
			int index;
			// Fails for non-numeric text, for no selected system, or for an index outside
			// system_tests. The generic response's list is empty, so every index fails unless a
			// derived class fills it.
			if (!int.TryParse(indexString, out index) || _connectVehicleResponse == null || index < 0 || index >= _connectVehicleResponse.system_tests.Count)
			{
				return new ResponseStatus(ResponseCodes.ERR_INVALID_PARAMETERS, "Invalid system test selected");
			}

			// The name is captured in a local so the delayed message names the test chosen now,
			// even if _systemTestName changes before it is sent.
			string systemTestName = _systemTestName = _connectVehicleResponse.system_tests[index].name;
			// Returns success at once. About three seconds later the result event fires on a
			// thread-pool thread with a not-supported message, so handlers must not assume they
			// run on the caller's thread.
			Task.Run(async () =>
			{
				await Task.Delay(3000);
				ActivateSystemTestRespWrapper(new ResponseActivateSystemTest
				{
					command = "activate_system_test",
					final_msg = "System Test " + systemTestName + " Execution not supported in Demo Mode",
					result = "true"
				});
			});
			return new ResponseStatus();
		}

		public virtual int DeactivateSystemTest()
		{
			// These base defaults report success and do nothing; derived vehicles override them.
			return ResponseCodes.SUCCESS;
		}

		public virtual int SystemTestComboBoxSelectionUpdate(string input)
		{
			return ResponseCodes.SUCCESS;
		}

		public virtual int SystemTestUserInputUpdate(SystemTestUserInputCommand input)
		{
			return ResponseCodes.SUCCESS;
		}

		protected void ActivateSystemTestRespWrapper(ResponseActivateSystemTest activateSystemTestResp)
		{
			// These wrappers let derived classes raise events that only this class can invoke.
			// Each does nothing when no handler is attached.
			OnActivateSystemTestResp?.Invoke(activateSystemTestResp);
		}

		protected void UpdateSystemTestRespWrapper(ResponseUpdateSystemTestDisplay updateSystemTestResp)
		{
			OnUpdateSystemTest?.Invoke(updateSystemTestResp);
		}

		protected void ActivateSystemTestDisplayComboboxWrapper(SystemTestComboBox systemTestCombobox)
		{
			OnUpdateSystemTestComboBox?.Invoke(systemTestCombobox);
		}

		protected void SetupSystemTestGraphingWrapper(string setupSystemTestGraphing)
		{
			OnSetupSystemTestGraphing?.Invoke(setupSystemTestGraphing);
		}

		protected void UpdatePowerBalanceTestWrapper(ResponseUpdateSystemTestDisplay updateSystemTestResp)
		{
			OnUpdatePowerBalanceTest?.Invoke(updateSystemTestResp);
		}

		// Asks the user; the answer the page sends back is handed to questionAnswered
		protected void DisplayQuestionBoxWrapper(MessageResponse question, DemoVehicleConnection.ReceivedAnswerFromUI questionAnswered)
		{
			_questionAnswered = questionAnswered;
			OnDisplayMessageBox?.Invoke(question);
		}

		public void ReceivedAnswer(string answer)
		{
			// The callback is cleared before it is invoked, so a handler that asks a follow-up
			// question can install its own callback. An answer that arrives with no pending
			// question is dropped.
			var questionAnswered = _questionAnswered;
			_questionAnswered = null;
			questionAnswered?.Invoke(answer);
		}
	}
}
