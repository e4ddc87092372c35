/*
 * Supplies demo data for one make on top of the generic demo vehicle: fixed settings with its
 * model, engine and system lists, and canned trouble codes for three systems. The constructor lets
 * the base apply the generic settings first, then overwrites them with this make's settings.
 * Selecting a system also goes through the base first, which resets everything to the generic
 * response. The switch then swaps in this make's codes, parameters, actuations and recorded
 * live-data file for the systems it knows.
 */
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.DemoDevice
{
	public class DemoToyotaVehicle : DemoVehicleData
	{
		private const string VehicleSettingsResponseJson = "{\"model_list\":[\"4Runner\",\"Avalon\",\"Camry\",\"Corolla\",\"Highlander\",\"Prius\",\"RAV4\",\"Sienna\",\"Tacoma\",\"Tundra\"],\"engine_type_used\":\"true\",\"engine_type_title\":\"Engine Type:\",\"engine_type_list\":[\"2.5L L4\",\"3.5L V6\"],\"transmission_used\":\"false\",\"transmission_title\":\"\",\"transmission_list\":[\"All\"],\"product_line_used\":\"false\",\"product_line_title\":\"\",\"product_line_list\":[\"All\"],\"transfer_case_used\":\"false\",\"transfer_case_title\":\"\",\"transfer_case_list\":[\"All\"],\"system_list\":{\"engine_group\":[\"Generic Powertrain\",\"Enhanced Powertrain CAN\"],\"transmission_group\":[\"Transmission Control Module\"],\"brakes_group\":[],\"safety_group\":[],\"tpms_group\":[],\"other_group\":[]},\"make\":\"Toyota\",\"model\":\"Camry\",\"year\":\"2018\",\"engine\":\"2.5L L4\",\"product_line\":\"All\",\"transmission\":\"All\",\"transfer_case\":\"All\",\"system\":\"Enhanced Powertrain CAN\",\"vin\":\"4T1B11HK9JU581294\"}";

		private const string GenericPowertrainDtcs = "{\"system_name\":\"Generic Powertrain\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0420     Catalyst System Efficiency Below Threshold (Bank 1)\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]},{\"title\":\"P0441     Evaporative Emission Control System Incorrect Purge Flow\",\"information_list\":[\"Status: Pending\"],\"freeze_frame_list\":[]}]}";
		private const string EnhancedPowertrainDtcs = "{\"system_name\":\"Enhanced Powertrain CAN\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0011     Camshaft Position Timing Over-Advanced or System Performance (Bank 1)\",\"information_list\":[\"Status: History Code\"],\"freeze_frame_list\":[]},{\"title\":\"P0420     Catalyst System Efficiency Below Threshold (Bank 1)\",\"information_list\":[\"Status: Current Code\"],\"freeze_frame_list\":[]},{\"title\":\"P0441     Evaporative Emission Control System Incorrect Purge Flow\",\"information_list\":[\"Status: Current Code\"],\"freeze_frame_list\":[]}]}";
		private const string TransmissionControlModuleDtcs = "{\"system_name\":\"Transmission Control Module\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0750     Shift Solenoid A Malfunction\",\"information_list\":[\"Status: History Code\"],\"freeze_frame_list\":[]}]}";

		public DemoToyotaVehicle() : base("Toyota")
		{
			// The vehicle-wide scan reads all three system objects from one "systems" array, so a
			// code reported by two systems, such as P0420, shows up under each of them.
			VehicleWideDtcsJson = "{\"systems\":[" + GenericPowertrainDtcs + "," + EnhancedPowertrainDtcs + "," + TransmissionControlModuleDtcs + "]}";
			VehicleSettingsJson = VehicleSettingsResponseJson;
			// This runs again because the base constructor already applied the generic settings.
			// With Replace handling, model_list ends up holding only the ten models here rather
			// than the generic entry plus these ten.
			SetVehicleSettings(VehicleSettingsResponseJson);
		}

		public override ConnectVehicleResponse SetSystemDiagInfo(string system)
		{
			// The base call must come first. It rebuilds _connectVehicleResponse from the generic
			// JSON and resets the codes and frame file, which the cases below then overwrite.
			base.SetSystemDiagInfo(system);
			switch (system)
			{
				case GENERIC_POWERTRAIN:
					// This replaces the base's generic code list with this make's two
					// generic-powertrain codes; the generic sensors and frame file stay as the
					// base set them.
					SystemDtcsJson = "{\"systems\":[" + GenericPowertrainDtcs + "]}";
					break;
				case ENHANCED_POWERTRAIN_CAN:
					SystemDtcsJson = "{\"systems\":[" + EnhancedPowertrainDtcs + "]}";
					_connectVehicleResponse.sensors = DemoHardware.ParameterData.EnhancedPowertrainSystem();
					_connectVehicleResponse.actuations = DemoHardware.ActuationData.EnhancedPowertrain();
					LiveDataFrameInfoFileName = "EnhancedPowertrainFrameData.json.gz";
					break;
				case TRANSMISSION_CONTROL_MODULE:
					// Only the sensors change here, so actuations stay as the empty list from the
					// generic response. A system not named in any case keeps the base's empty code
					// list carrying its name.
					SystemDtcsJson = "{\"systems\":[" + TransmissionControlModuleDtcs + "]}";
					_connectVehicleResponse.sensors = DemoHardware.ParameterData.TransmissionControlModuleParameters();
					LiveDataFrameInfoFileName = "TransmissionControlModuleFrameData.json.gz";
					break;
			}
			return _connectVehicleResponse;
		}
	}
}
