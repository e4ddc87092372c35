/*
 * A demo Chevrolet vehicle built from fixed json: the vehicle settings with its models, engines
 * and system groups, and the trouble codes of four systems. The constructor joins all four system
 * lists into the vehicle-wide json and applies the settings. SetSystemDiagInfo runs the base setup
 * for the chosen system, then sets that system's trouble codes; the other three systems besides
 * Generic Powertrain also get a parameter list and a live data frame file, and two of them static
 * parameter values.
 */
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.DemoDevice
{
	public class DemoChevyVehicle : DemoVehicleData
	{
		/// <summary>
		/// Matches the system name in the brakes group and in the brake module's json, so the
		/// switch can select it.
		/// </summary>
		public const string ELECTRONIC_BRAKE_CONTROL_MODULE = "Electronic Brake Control Module";

		/// <summary>
		/// Model, engine and system choices plus the selected vehicle; of the four choice lists
		/// only the engine type is marked used.
		/// </summary>
		private const string VehicleSettingsResponseJson = "{\"model_list\":[\"Camaro\",\"Colorado\",\"Cruze\",\"Equinox\",\"Impala\",\"Malibu\",\"Silverado 1500\",\"Suburban\",\"Tahoe\",\"Traverse\"],\"engine_type_used\":\"true\",\"engine_type_title\":\"Engine Type:\",\"engine_type_list\":[\"1.5L L4\",\"2.0L L4 Turbo\"],\"transmission_used\":\"false\",\"transmission_title\":\"\",\"transmission_list\":[\"All\"],\"product_line_used\":\"false\",\"product_line_title\":\"\",\"product_line_list\":[\"All\"],\"transfer_case_used\":\"false\",\"transfer_case_title\":\"\",\"transfer_case_list\":[\"All\"],\"system_list\":{\"engine_group\":[\"Generic Powertrain\",\"Enhanced Powertrain CAN\"],\"transmission_group\":[\"Transmission Control Module\"],\"brakes_group\":[\"Electronic Brake Control Module\"],\"safety_group\":[],\"tpms_group\":[],\"other_group\":[]},\"make\":\"Chevrolet\",\"model\":\"Malibu\",\"year\":\"2018\",\"engine\":\"1.5L L4\",\"product_line\":\"All\",\"transmission\":\"All\",\"transfer_case\":\"All\",\"system\":\"Enhanced Powertrain CAN\",\"vin\":\"1G1ZD5ST1JF164803\"}";

		/// <summary>
		/// Each system's json has a name, a status and a list of codes with their information
		/// lines; the freeze frame lists are all empty.
		/// </summary>
		private const string GenericPowertrainDtcs = "{\"system_name\":\"Generic Powertrain\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0171     System Too Lean (Bank 1)\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]},{\"title\":\"P0300     Random/Multiple Cylinder Misfire Detected\",\"information_list\":[\"Status: Pending\"],\"freeze_frame_list\":[]}]}";
		private const string EnhancedPowertrainDtcs = "{\"system_name\":\"Enhanced Powertrain CAN\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0101     Mass Air Flow Sensor Circuit Range/Performance\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: History Code\"],\"freeze_frame_list\":[]},{\"title\":\"P0171     System Too Lean (Bank 1)\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0300     Random/Multiple Cylinder Misfire Detected\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]}]}";
		private const string ElectronicBrakeControlModuleDtcs = "{\"system_name\":\"Electronic Brake Control Module\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"C0035     Left Front Wheel Speed Sensor Circuit\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"U0100     Lost Communication With ECM / PCM A\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: History Code\"],\"freeze_frame_list\":[]}]}";
		/// <summary>
		/// No codes: an empty list, with a status message in place of an empty status.
		/// </summary>
		private const string TransmissionControlModuleDtcs = "{\"system_name\":\"Transmission Control Module\",\"system_status\":\"No diagnostic codes retrieved\",\"dtc_list\":[]}";

		public DemoChevyVehicle() : base("Chevrolet")
		{
			// The four systems in the order generic, enhanced, brake, transmission, inside the
			// same {"systems":[...]} shape the per-system json uses.
			VehicleWideDtcsJson = "{\"systems\":[" + GenericPowertrainDtcs + "," + EnhancedPowertrainDtcs + "," + ElectronicBrakeControlModuleDtcs + "," + TransmissionControlModuleDtcs + "]}";
			VehicleSettingsJson = VehicleSettingsResponseJson;
			// The settings are both kept as text and applied through the base class.
			SetVehicleSettings(VehicleSettingsResponseJson);
		}

		public override ConnectVehicleResponse SetSystemDiagInfo(string system)
		{
			// Runs before the cases, so the values set below come after the base's setup; the
			// shared _connectVehicleResponse is what is returned.
			base.SetSystemDiagInfo(system);
			switch (system)
			{
				case GENERIC_POWERTRAIN:
					// Generic Powertrain gets only its codes; its sensors stay as the base left
					// them.
					SystemDtcsJson = "{\"systems\":[" + GenericPowertrainDtcs + "]}";
					break;
				case ENHANCED_POWERTRAIN_CAN:
					SystemDtcsJson = "{\"systems\":[" + EnhancedPowertrainDtcs + "]}";
					// Live parameters come first and the static ones are appended to the same
					// list.
					_connectVehicleResponse.sensors = DemoHardware.ParameterData.EnhancedPowertrainSystem();
					_connectVehicleResponse.sensors.AddRange(DemoHardware.ParameterData.EnhancedPowertrainStaticParameters());
					StaticSystemParameterValues = DemoHardware.ParameterData.EnhancedPowertrainStaticResponses();
					// Names a gzip-compressed json file of recorded frames used for this system's
					// demo live data.
					LiveDataFrameInfoFileName = "EnhancedPowertrainFrameData.json.gz";
					break;
				case ELECTRONIC_BRAKE_CONTROL_MODULE:
					SystemDtcsJson = "{\"systems\":[" + ElectronicBrakeControlModuleDtcs + "]}";
					_connectVehicleResponse.sensors = DemoHardware.ParameterData.ElectronciBrakeControlModuleParameters();
					_connectVehicleResponse.sensors.AddRange(DemoHardware.ParameterData.ElectronciBrakeControlModuleStaticParameters());
					StaticSystemParameterValues = DemoHardware.ParameterData.ElectronciBrakeControlModuleStaticResponses();
					LiveDataFrameInfoFileName = "EBCMFrameData.json.gz";
					break;
				case TRANSMISSION_CONTROL_MODULE:
					SystemDtcsJson = "{\"systems\":[" + TransmissionControlModuleDtcs + "]}";
					// Transmission gets live parameters only, with no static parameters or static
					// values.
					_connectVehicleResponse.sensors = DemoHardware.ParameterData.TransmissionControlModuleParameters();
					LiveDataFrameInfoFileName = "TransmissionControlModuleFrameData.json.gz";
					break;
			}
			// A system matching no case returns the response as the base setup left it.
			return _connectVehicleResponse;
		}
	}
}
