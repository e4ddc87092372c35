/*
 * Simulates a diagnostic session with a single demo vehicle whose responses all come from fixed
 * JSON text rather than a live connection. The constructor fills the inherited settings and DTC
 * fields and feeds the settings and system-list payloads to SetVehicleSettings. SetSystemDiagInfo
 * then picks the connect response, DTC list, live-data frame file and sensor list for the chosen
 * system, and keeps the result in _connectVehicleResponse. ActivateSystemTest reads system tests
 * from that stored response, so a system must be selected first. The remaining overrides return
 * canned data or success codes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

using VehicleDiagnostics.BelroVio;
using static VehicleDiagnostics.DemoDevice.DemoHardware.ParameterData;
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics.DemoDevice
{
	public partial class DemoBmwVehicle : DemoVehicleData
	{
		/// <summary>
		/// These display names must match the entries under system_list in VehicleSystemListJson
		/// character for character, because SetSystemDiagInfo switches on the same strings. A name
		/// that differs falls through to the generic defaults.
		/// </summary>
		public const string ENHANCED_POWERTRAIN_B46 = "Enhanced Powertrain B46";
		public const string ABS_DSC = "ABS / DSC";
		public const string GEAR_SELECTOR_SWITCH = "Gear Selector Switch";
		public const string TRANSMISSION_6HP = "Transmission 6HP";
		public const string CRASH_SAFETY_MODULE = "Crash Safety Module";
		public const string ACTIVE_CRUISE_CONTROL_ACC = "Active Cruise Control (ACC)";
		public const string ALL_AROUND_CAMERA_TRSVC = "All Around Camera (TRSVC)";
		public const string AMPLIFIER_HI_TOP = "Amplifier Hi-Top";
		public const string CAMERA_BASED_DRIVER_ASSIST = "Camera Based Driver Assist";
		public const string CENTRAL_GATEWAY_MODULE = "Central Gateway Module";
		public const string CONTROLLER_ZBE06 = "Controller (ZBE06)";
		public const string ELECTROMECHANICAL_POWER_STEERING = "Electromechanical Power Steering";
		public const string FRONTAL_LIGHT_ELECTRONICS_LEFT = "Frontal Light Electronics Left";
		public const string FRONTAL_LIGHT_ELECTRONICS_RIGHT = "Frontal Light Electronics Right";
		public const string FUNCTION_CENTER_ROOF_G11 = "Function Center Roof (G11)";
		public const string HUB_H = "Hub H";
		public const string INTEGRATED_AUTOMATIC_HEATING = "Integrated Automatic Heating";
		public const string INSTRUMENT_CLUSTER_KOMBI = "Instrument Cluster (KOMBI)";
		public const string POWER_CONTROL_MODULE = "Power Control Module";
		public const string SEAT_MODULE_DRIVER_G11 = "Seat Module Driver (G11)";
		public const string SEAT_MODULE_PASSENGER_G11 = "Seat Module Passenger (G11)";
		public const string BODY_DOMAIN_CONTROLLER_BDC = "Body Domain Controller (BDC)";
		public const string TELEMATIC_COMMUNICATION_BOX = "Telematic Communication Box";

		/// <summary>
		/// Settings payload that the constructor stores in VehicleSettingsJson and also passes to
		/// SetVehicleSettings, including the device list and a mileage of 16902.
		/// </summary>
		private static readonly string VehicleSettingsResponseJson = "{\"info\": \"VEHICLE_SETTINGS\",\"ssid\": \"DemoWifi\",\"password\": \"12345\","+
			"\"devices\": [\"Main\",\"Backup1\",\"Backup2\"],\"current_device\": \"Demo\",\"end_of_month\": true, \"mileage\": 16902}";
		/// <summary>
		/// System catalogue for the demo vehicle, split into groups, with every *_used flag set to
		/// "false" and "Generic Powertrain" as the preselected system.
		/// </summary>
		private static readonly string VehicleSystemListJson = "{\"model_list\":[\"7 Series\"],\"engine_type_used\":\"false\",\"engine_type_title\":\"Engine Type\",\"engine_type_list\":[],\"transmission_used\":\"false\",\"transmission_title\":\"Transmission\",\"transmission_list\":[],\"product_line_used\":\"false\",\"product_line_title\":\"Product Line\",\"product_line_list\":[],\"transfer_case_used\":\"false\",\"transfer_case_title\":\"Transfer Case\",\"transfer_case_list\":[],\"system_list\":{\"engine_group\":[\"Generic Powertrain\",\"Enhanced Powertrain B46\"],\"transmission_group\":[\"Transmission 6HP\",\"Gear Selector Switch\"],\"brakes_group\":[\"ABS / DSC\"],\"safety_group\":[\"Crash Safety Module\"],\"tpms_group\":[],\"other_group\":[\"Active Cruise Control (ACC)\",\"All Around Camera (TRSVC)\",\"Amplifier Hi-Top\",\"Body Domain Controller (BDC)\",\"Camera Based Driver Assist\",\"Central Gateway Module\",\"Controller (ZBE06)\",\"Electromechanical Power Steering\",\"Frontal Light Electronics Left\",\"Frontal Light Electronics Right\",\"Function Center Roof (G11)\",\"Hub H\",\"Instrument Cluster (KOMBI)\",\"Integrated Automatic Heating\",\"Power Control Module\",\"Seat Module Driver (G11)\",\"Seat Module Passenger (G11)\",\"Telematic Communication Box\"]},\"make\":\"BMW\",\"model\":\"7 Series\",\"year\":\"2018\",\"engine\":\"\",\"product_line\":\"\",\"transmission\":\"\",\"transfer_case\":\"\",\"system\":\"Generic Powertrain\",\"vin\":\"WBA7E2C53JG142576\"}";

		/// <summary>
		/// Connect responses for each system, used as jsonFile in SetSystemDiagInfo. Each has an
		/// empty sensors array, so the sensor list is always supplied by the parameter list chosen
		/// in the switch. Only the message text differs between them.
		/// </summary>
		private static readonly string EnhancedPowertrainSystem = "{\"command\":\"connect_vehicle\",\"message\":\"Engine Control Modules 61 sps/dst\",\"sensors\":[]}";
		private static readonly string ABS_CANSystem = "{\"command\":\"connect_vehicle\",\"message\":\"BMW VE30 DSC M7131.0.1 CAN\",\"sensors\":[]}";
		private static readonly string GearSelectorSwitchSystem = "{\"command\":\"connect_vehicle\",\"message\":\"GEAR_SELECTOR_SWITCH Not Supported\",\"sensors\":[]}";
		private static readonly string TransmissionSystem = "{\"command\":\"connect_vehicle\",\"message\":\"BMW 6HP19_175XX Transmission\",\"sensors\":[]}";
		private static readonly string CrashSafetyModuleSystem = "{\"command\":\"connect_vehicle\",\"message\":\"CRASH_SAFETY_MODULE Not Supported\",\"sensors\":[]}";
		private static readonly string ActiveCruiseControlAccSystem = "{\"command\":\"connect_vehicle\",\"message\":\"ACTIVE_CRUISE_CONTROL Not Supported\",\"sensors\":[]}";
		private static readonly string AllAroundCameraTrsvcSystem = "{\"command\":\"connect_vehicle\",\"message\":\"ALL_AROUND_CAMERA_TRSVC Not Supported\",\"sensors\":[]}";
		private static readonly string AmplifierHiTopSystem = "{\"command\":\"connect_vehicle\",\"message\":\"AMPLIFIER_HI_TOP Not Supported\",\"sensors\":[]}";
		private static readonly string CameraBasedDriverAssistSystem = "{\"command\":\"connect_vehicle\",\"message\":\"CAMERA_BASED_DRIVER_ASSIST Not Supported\",\"sensors\":[]}";
		private static readonly string CentralGatewayModuleSystem = "{\"command\":\"connect_vehicle\",\"message\":\"CENTRAL_GATEWAY_MODULE Not Supported\",\"sensors\":[]}";
		private static readonly string ControllerZbe06System = "{\"command\":\"connect_vehicle\",\"message\":\"CONTROLLER_ZBE06 Not Supported\",\"sensors\":[]}";
		private static readonly string ElectroMechanicalPowerSteeringSystem = "{\"command\":\"connect_vehicle\",\"message\":\"ELECTROMECHANICAL_POWER_STEERING Not Supported\",\"sensors\":[]}";
		private static readonly string FrontalLightElectronicsLeft = "{\"command\":\"connect_vehicle\",\"message\":\"FRONTAL_LIGHT_ELECTRONICS_LEFT Not Supported\",\"sensors\":[]}";
		private static readonly string FrontalLightElectronicsRight = "{\"command\":\"connect_vehicle\",\"message\":\"FRONTAL_LIGHT_ELECTRONICS_RIGHT Not Supported\",\"sensors\":[]}";
		private static readonly string FunctionCenterRoofsystem = "{\"command\":\"connect_vehicle\",\"message\":\"FUNCTION_CENTER_ROOF_G11 Not Supported\",\"sensors\":[]}";
		private static readonly string HubHSystem = "{\"command\":\"connect_vehicle\",\"message\":\"HUB_H Not Supported\",\"sensors\":[]}";
		private static readonly string IntegratedAutomaticHeatingSystem = "{\"command\":\"connect_vehicle\",\"message\":\"INTEGRATED_AUTOMATIC_HEATING Not Supported\",\"sensors\":[]}";
		private static readonly string InstrumentClusterKOMBISystem = "{\"command\":\"connect_vehicle\",\"message\":\"INSTRUMENT_CLUSTER_KOMBI Not Supported\",\"sensors\":[]}";
		private static readonly string PowerControlModuleSystem = "{\"command\":\"connect_vehicle\",\"message\":\"POWER_CONTROL_MODULE Not Supported\",\"sensors\":[]}";
		private static readonly string SeatModuleDriverG11System = "{\"command\":\"connect_vehicle\",\"message\":\"SEAT_MODULE_DRIVER_G11 Not Supported\",\"sensors\":[]}";
		private static readonly string SeatModulePassengerG11System = "{\"command\":\"connect_vehicle\",\"message\":\"SEAT_MODULE_PASSENGER_G11 Not Supported\",\"sensors\":[]}";
		private static readonly string BodyDomainControllerBDCSystem = "{\"command\":\"connect_vehicle\",\"message\":\"BODY_DOMAIN_CONTROLLER_BDC Not Supported\",\"sensors\":[]}";

		/// <summary>
		/// Vehicle-wide DTC response that the constructor assigns to VehicleWideDtcsJson. Like the
		/// other DTC lists here, its first entry has an empty description.
		/// </summary>
		private static readonly string AllSystemsDTCList = "{\"command\": \"read_dtcs\",\"final_msg\": \"\",\"result\": \"true\",\"dtcs\": "
			 +"[{ \"description\": \"\",\"status\":\"\",\"standard\": true, \"system\":\"Vehicle\"}, "
			 +"{ \"description\": \"EBCM Electronic Controller - current data signal(s) out of self-test range\",\"status\":\"\",\"standard\": true, \"system\":\"Vehicle\"},"
			 +"{ \"description\": \"EBCM Electronic Controller - CAN C invalid data received from Main CPU\",\"status\":\"\",\"standard\": true, \"system\":\"Vehicle\"}, "
			 +"{ \"description\": \"Stop/Start Coordinator - frequency data signal(s) out of self-test range\",\"status\":\"\",\"standard\": true, \"system\":\"Vehicle\"}]}";

		/// <summary>
		/// DTC response that SetSystemDiagInfo uses only when ENHANCED_POWERTRAIN_B46 is selected.
		/// </summary>
		private static readonly string EnhancedPowertrainSystemDTCList = "{\"command\": \"read_dtcs\",\"final_msg\": \"\",\"result\": \"true\",\"dtcs\": "+
			"[{ \"description\": \"\",\"status\":\"\",\"standard\": true, \"system\":\"Engine\"}, "+
			"{ \"description\": \"Clutch Comfort Switch - No signal\",\"status\":\"\",\"standard\": true, \"system\":\"Engine\"}, "+
			"{ \"description\": \"Clutch Comfort Switch - frequency data signal(s) out of self-test range\",\"status\":\"\",\"standard\": true, \"system\":\"Engine\"}, "+
			"{ \"description\": \"Clutch Comfort Switch - multiple signals of the same type but different states received\",\"status\":\"\",\"standard\": true, \"system\":\"Engine\"}, "+
			"{ \"description\": \"Brake Pressure Sensor 1 - current data signal(s) out of self-test range\",\"status\":\"\",\"standard\": true, \"system\":\"Engine\"}, "+
			"{ \"description\": \"Engine Coolant Level - frequency data signal(s) out of self-test range\",\"status\":\"\",\"standard\": true, \"system\":\"Engine\"}, "+
			"{ \"description\": \"Oil Pressure Sensor - current data signal(s) out of self-test range\",\"status\":\"\",\"standard\": true, \"system\":\"Engine\"}]}";
		/// <summary>
		/// Default system DTC list, set by the constructor and again by SetSystemDiagInfo when the
		/// generic powertrain is selected.
		/// </summary>
		public static readonly string GenericPowertrainSystemDTCList = "{\"command\": \"read_dtcs\",\"final_msg\": \"\",\"result\": \"true\",\"dtcs\": "+
			"[{ \"description\": \"\",\"status\":\"\",\"standard\": true, \"system\":\"Engine\"}, "+
			"{ \"description\": \"Catalyst System Efficiency Below Threshold (Bank 1) - Multiple Owner Configuration Blocks\",\"status\":\"\",\"standard\": true, \"system\":\"Engine\"}, "+
			"{ \"description\": \"Catalyst System Efficiency Below Threshold (Bank 2) - Multiple Method Configuration Blocks\",\"status\":\"\",\"standard\": true, \"system\":\"Engine\"}]}";
		/// <summary>
		/// Used only for INSTRUMENT_CLUSTER_KOMBI, with every entry tagged as the instrument
		/// cluster system.
		/// </summary>
		public static readonly string IPCSystemDtcList = "{\"command\": \"read_dtcs\",\"final_msg\": \"\",\"result\": \"true\",\"dtcs\": "+
			"[{ \"description\": \"\",\"status\":\"\",\"standard\": true, \"system\":\"Instrument Cluster\"}, "+
			"{ \"description\": \"Instrument Cluster - Application SW\",\"status\":\"\",\"standard\": true, \"system\":\"Instrument Cluster\"}]}";
		/// <summary>
		/// Used only for ACTIVE_CRUISE_CONTROL_ACC, replacing the empty-list template for that
		/// system.
		/// </summary>
		public static readonly string ACCSystemDtcList = "{\"command\": \"read_dtcs\",\"final_msg\": \"\",\"result\": \"true\",\"dtcs\": "+
			"[{ \"description\": \"\",\"status\":\"\",\"standard\": true, \"system\":\"Active Cruise Control\"}, "+
			"{ \"description\": \"Instrument Cluster - Application SW\",\"status\":\"\",\"standard\": true, \"system\":\"Active Cruise Control\"}]}";

		/// <summary>
		/// On-board test response with empty monitor arrays, so ReadOnBoardTestInformation always
		/// reports no monitors.
		/// </summary>
		private static readonly string OnBoardTestInfo = "{\"command\":\"read_onboard_test_information\",\"final_msg\":\"\",\"result\":\"true\",\"im_monitors\":[],\"monitor_results\":[]}";

		/// <summary>
		/// Passes the make to the base class. It then seeds the system DTCs with the generic
		/// powertrain list, so DTC reads work before any system is selected.
		/// </summary>
		public DemoBmwVehicle() : base("BMW")
        {
			SystemDtcsJson = GenericPowertrainSystemDTCList;
			VehicleWideDtcsJson = AllSystemsDTCList;
			VehicleSettingsJson = VehicleSettingsResponseJson;
			// SetVehicleSettings is called once with the settings payload and once with the
			// system-list payload, in that order. Both documents reach the base class through the
			// same entry point.
			SetVehicleSettings(VehicleSettingsResponseJson);
			SetVehicleSettings(VehicleSystemListJson);
		}

		/// <summary>
		/// Builds the connect response for the named system and stores it in
		/// _connectVehicleResponse for later system-test calls. SystemName, SystemDtcsJson and
		/// LiveDataFrameInfoFileName are also updated as side effects.
		/// </summary>
		public override ConnectVehicleResponse SetSystemDiagInfo(string system) 
		{
			SystemName = system;
			// Defaults are assigned before the switch, so any case that leaves a value alone
			// inherits it. A name matching no case also gets the generic connect JSON, generic
			// frame file and generic powertrain parameters.
			string jsonFile = GenericConnectVehicleResponseJson;
			LiveDataFrameInfoFileName = "GenericPowertrainFrameData.json.gz";
			List<ResponseSensor> paramsForSystem = GenericPowertrainSystem();
			// Builds a per-system empty DTC response by replacing the placeholder with the system
			// name. For example, "Hub H" yields the template with "Hub H" in place of
			// ***SystemName***. Only the generic powertrain, enhanced powertrain, ACC and KOMBI
			// cases overwrite this.
			SystemDtcsJson = EmptyDTCList.Replace("***SystemName***", system);
			switch(SystemName)
			{
				case GENERIC_POWERTRAIN:
					SystemDtcsJson = GenericPowertrainSystemDTCList;
					LiveDataFrameInfoFileName = "GenericPowertrainFrameData.json.gz";
					break;
				case ENHANCED_POWERTRAIN_B46:
					jsonFile = EnhancedPowertrainSystem;
					SystemDtcsJson = EnhancedPowertrainSystemDTCList;
					paramsForSystem = DemoHardware.ParameterData.EnhancedPowertrainSystem();
					LiveDataFrameInfoFileName = "EnhancedPowertrainFrameData.json.gz";
					break;
				// Traced example: "ABS / DSC" takes the ABS_CANSystem message, the brake control
				// module parameters and "EBCMFrameData.json.gz". Its DTCs stay the empty template
				// carrying "ABS / DSC".
				case ABS_DSC:
					jsonFile = ABS_CANSystem;
					paramsForSystem = ElectronciBrakeControlModuleParameters();
					LiveDataFrameInfoFileName = "EBCMFrameData.json.gz";
					break;
				// Cases like this one change only the connect message. The sensor list therefore
				// remains GenericPowertrainSystem() and the frame file stays the generic
				// powertrain one.
				case GEAR_SELECTOR_SWITCH:
					jsonFile = GearSelectorSwitchSystem;
					break;
				case TRANSMISSION_6HP:
					jsonFile = TransmissionSystem;
					paramsForSystem = TransmissionControlModuleParameters();
					LiveDataFrameInfoFileName = "TransmissionControlModuleFrameData.json.gz";
					break;
				case CRASH_SAFETY_MODULE:
					jsonFile = CrashSafetyModuleSystem;
					break;
				case ACTIVE_CRUISE_CONTROL_ACC:
					SystemDtcsJson = ACCSystemDtcList;
					jsonFile = ActiveCruiseControlAccSystem;
					break;
				case ALL_AROUND_CAMERA_TRSVC:
					jsonFile = AllAroundCameraTrsvcSystem;
					break;
				case AMPLIFIER_HI_TOP:
					jsonFile = AmplifierHiTopSystem;
					break;
				case CAMERA_BASED_DRIVER_ASSIST:
					jsonFile = CameraBasedDriverAssistSystem;
					break;
				case CENTRAL_GATEWAY_MODULE:
					jsonFile = CentralGatewayModuleSystem;
					break;
				case CONTROLLER_ZBE06:
					jsonFile = ControllerZbe06System;
					break;
				case ELECTROMECHANICAL_POWER_STEERING:
					jsonFile = ElectroMechanicalPowerSteeringSystem;
					break;
				case FRONTAL_LIGHT_ELECTRONICS_LEFT:
					jsonFile = FrontalLightElectronicsLeft;
					break;
				case FRONTAL_LIGHT_ELECTRONICS_RIGHT:
					jsonFile = FrontalLightElectronicsRight;
					break;
				case FUNCTION_CENTER_ROOF_G11:
					jsonFile = FunctionCenterRoofsystem;
					break;
				case HUB_H:
					jsonFile = HubHSystem;
					break;
				case INTEGRATED_AUTOMATIC_HEATING:
					jsonFile = IntegratedAutomaticHeatingSystem;
					break;
				case INSTRUMENT_CLUSTER_KOMBI:
					SystemDtcsJson = IPCSystemDtcList;
					jsonFile = InstrumentClusterKOMBISystem;
					break;
				case POWER_CONTROL_MODULE:
					jsonFile = PowerControlModuleSystem;
					break;
				case SEAT_MODULE_DRIVER_G11:
					jsonFile = SeatModuleDriverG11System;
					break;
				case SEAT_MODULE_PASSENGER_G11:
					jsonFile = SeatModulePassengerG11System;
					break;
				case BODY_DOMAIN_CONTROLLER_BDC:
					jsonFile = BodyDomainControllerBDCSystem;
					break;
				// Reassigns the same default already set above, so this system behaves like an
				// unmatched name.
				case TELEMATIC_COMMUNICATION_BOX:
					jsonFile = GenericConnectVehicleResponseJson;
					break;
			}

			// Every per-system JSON in this class has an empty sensors array, so those systems
			// always take the first branch. The else branch is reached only when the deserialized
			// JSON already carries sensors.
			_connectVehicleResponse = JsonConvert.DeserializeObject<ConnectVehicleResponse>(jsonFile);
			if (_connectVehicleResponse.sensors.Count == 0)
			{
				// The list from ParameterData is used as-is. Its index values are not rewritten
				// here.
				_connectVehicleResponse.sensors = paramsForSystem;
			}
			else //Need to update the Indices of the sensor data
			{
				// Renumbers the existing sensors 0, 1, 2… as strings in list order. This
				// overwrites whatever index values the JSON carried.
				for (ushort index = 0; index < _connectVehicleResponse.sensors.Count; index++)
				{
					_connectVehicleResponse.sensors[index].index = index.ToString();
				}
			}
			return _connectVehicleResponse;
		}

		/// <summary>
		/// Deserializes the fixed on-board response on every call, so each caller gets a new
		/// JsonMonitorSet.
		/// </summary>
		public override JsonMonitorSet ReadOnBoardTestInformation()
		{
			return new JsonMonitorSet(JsonConvert.DeserializeObject<OnboardTestInformationResponse>(OnBoardTestInfo));
		}

		/// <summary>
		/// Parses indexString with Convert.ToInt32 and looks up system_tests on the stored connect
		/// response. SetSystemDiagInfo must have been called first, and a non-numeric or
		/// out-of-range index throws here before any task starts.
		/// </summary>
		public override ResponseStatus ActivateSystemTest(string indexString)
		{
			// The name is copied into a local as well as into _systemTestName. The delayed task
			// then reports the test that was requested, even if the field changes before it runs.
			string systemTestName = _systemTestName = _connectVehicleResponse.system_tests[Convert.ToInt32(indexString)].name;
			// Runs without being awaited. The caller receives SUCCESS immediately, and the actual
			// result arrives about three seconds later through ActivateSystemTestRespWrapper.
			Task.Run(async () =>
			{
				await Task.Delay(3000);
				// The result is "true" even though the message says execution is unsupported. The
				// outcome is carried only by final_msg.
				ResponseActivateSystemTest activateSystemTestResp = new ResponseActivateSystemTest
				{
					command = "activate_system_test",
					final_msg = "System Test " + systemTestName + " Execution not supported in Demo Mode",
					result = "true"
			};
				ActivateSystemTestRespWrapper(activateSystemTestResp);
			});
			return new ResponseStatus(ResponseCodes.SUCCESS);
		}

		/// <summary>
		/// Nothing is started for real, so there is nothing to stop, and SUCCESS is returned
		/// unconditionally.
		/// </summary>
		public override int DeactivateSystemTest()
		{
			return ResponseCodes.SUCCESS;
		}

		/// <summary>
		/// The input is ignored, and any selection is accepted.
		/// </summary>
		public override int SystemTestComboBoxSelectionUpdate(string input)
		{
			return ResponseCodes.SUCCESS;
		}

		/// <summary>
		/// The user input is discarded, and SUCCESS is returned for any command, including null.
		/// </summary>
		public override int SystemTestUserInputUpdate(SystemTestUserInputCommand input)
		{
			return ResponseCodes.SUCCESS;
		}

	}
}
