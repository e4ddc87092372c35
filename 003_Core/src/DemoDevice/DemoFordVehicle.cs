/*
 * Simulates a vehicle diagnostic device for one make in demo mode, serving canned JSON for vehicle
 * settings, trouble codes and per-system connect data, and faking system tests with timed
 * background callbacks. The constructor loads the settings and the vehicle-wide code list.
 * SetSystemDiagInfo must run before ActivateSystemTest, because it stores the connect response
 * whose system_tests list the test index is checked against. Tests report back only through
 * inherited wrapper methods, usually after Task.Delay pauses. The Power Balance test loops on a
 * background task until one of two flags is set, either by SystemTestUserInputUpdate or by
 * DeactivateSystemTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VehicleDiagnostics;
using VehicleDiagnostics.BelroVio;
using Newtonsoft.Json;
using System.IO.Compression;
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics.DemoDevice
{
    /// <summary>
    /// Demo vehicle that supplies fixed responses for one make and decides, by test name, how each
    /// system test is simulated; all device I/O is replaced by constants and delays.
    /// </summary>
    class DemoFordVehicle : DemoVehicleData
    {
        /// <summary>
        /// Settings response passed to SetVehicleSettings in the constructor: the model list, which
        /// selector fields are used (only engine type is marked "true"), the systems grouped by
        /// category, and the currently selected vehicle.
        /// </summary>
        private const string VehicleSettingsResponseJson = "{\"model_list\":[\"Aerostar\",\"Aspire\",\"Bronco\",\"Club Wagon\",\"CMax\",\"CMax Energi\",\"CMax Hybrid\",\"Contour\",\"Crown Victoria\",\"Econoline\",\"ECOSport\",\"Edge\",\"Escape\",\"Escape Hybrid\",\"Escort\",\"Excursion (Gas)\",\"Expedition\",\"Explorer\",\"Explorer Sport / SportTrac\",\"Five Hundred\",\"F150\",\"F150 (Heritage Edition)\",\"F250 (Gas)\",\"F350 (Gas)\",\"F450 (Gas)\",\"F550 (Gas)\",\"F650\",\"F750\",\"F800\",\"Fiesta\",\"Flex\",\"Focus 1.8L Diesel\",\"Focus 1.0L / 2.xL 2V/4V\",\"Focus 2.3L\",\"Focus Electric\",\"Ford GT\",\"FreeStar\",\"FreeStyle\",\"FSeries\",\"Fusion\",\"Fusion HEV\",\"Motor Home / Bus\",\"SuperDuty 3.9L\",\"SuperDuty 5.4L / 6.2L\",\"SuperDuty 6.8L\",\"Mustang\",\"PowerStroke 6.0L\",\"PowerStroke 6.4L\",\"PowerStroke 6.7L\",\"PowerStroke 7.3L\",\"Probe\",\"Ranger\",\"Taurus\",\"Taurus 3.4L SHO\",\"Taurus X\",\"Thunderbird\",\"Transit\",\"Transit Connect\",\"UPS (P32)\",\"Windstar\"],\"engine_type_used\":\"true\",\"engine_type_title\":\"Engine Type:\",\"engine_type_list\":[\"All\"],\"transmission_used\":\"false\",\"transmission_title\":\"\",\"transmission_list\":[\"All\"],\"product_line_used\":\"false\",\"product_line_title\":\"\",\"product_line_list\":[\"All\"],\"transfer_case_used\":\"false\",\"transfer_case_title\":\"\",\"transfer_case_list\":[\"All\"],\"system_list\":{\"engine_group\":[\"Generic Powertrain\",\"Auxiliary Fuel Control\",\"Enhanced Powertrain CAN\"],\"transmission_group\":[],\"brakes_group\":[\"Anti-Lock Brake\",\"Anti-Lock Brake/Traction Control CAN\"],\"safety_group\":[\"Airbag\"],\"tpms_group\":[],\"other_group\":[\"GEM / Central Timer\",\"Remote Anti-Theft Personality\",\"Park Aid\",\"4x4 Control CAN\",\"Instrument Cluster CAN\"]},\"make\":\"Ford\",\"model\":\"F150\",\"year\":\"2017\",\"engine\":\"All\",\"product_line\":\"All\",\"transmission\":\"All\",\"transfer_case\":\"All\",\"system\":\"Enhanced Powertrain CAN\",\"vin\":\"1FTFW1RG0HFA53626\"}";
        /// <summary>
        /// Code list across every system, assigned to VehicleWideDtcsJson in the constructor;
        /// systems with no codes carry a status text such as "No response from module" and an empty
        /// dtc_list.
        /// </summary>
        private const string VehicleWideDtcJsonList = "{\"systems\":[{\"system_name\":\"Generic Powertrain\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0013     Exhaust Camshaft Position Actuator Circuit / Open (Bank 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Pending\"],\"freeze_frame_list\":[]},{\"title\":\"P0171     System Too Lean (Bank 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]},{\"title\":\"P0174     System Too Lean (Bank 2)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]},{\"title\":\"P0300     Random/Multiple Cylinder Misfire Detected\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]},{\"title\":\"P0316     Engine Misfire Detected on Startup (First 1000 Revolutions)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]}]},{\"system_name\":\"Enhanced Powertrain CAN\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0171     System Too Lean (Bank 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0174     System Too Lean (Bank 2)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0300     Random/Multiple Cylinder Misfire Detected\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0316     Engine Misfire Detected on Startup (First 1000 Revolutions)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P2195     Oxygen Sensor Signal Biased/Stuck Lean (Bank 1 Sensor 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Module: Manufacturer Specific\",\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P2197     Oxygen Sensor Signal Biased/Stuck Lean (Bank 2 Sensor 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Module: Manufacturer Specific\",\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]}]},{\"system_name\":\"Auxiliary Fuel Control\",\"system_status\":\"No diagnostic codes retrieved\",\"dtc_list\":[]},{\"system_name\":\"4x4 Control CAN\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P1891     Transfer Case Contact Plate Ground Return Open Circuit\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Module: Manufacturer Specific\",\"Symptom: 00: - - -\",\"Status: History Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P1820     Transfer Case Clockwise Shift Relay Coil Circuit Failure\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: History Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]}]},{\"system_name\":\"Anti-Lock Brake\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"U0100     Lost Communication With ECM / PCM A\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: History Code\"],\"freeze_frame_list\":[]}]},{\"system_name\":\"Anti-Lock Brake/Traction Control CAN\",\"system_status\":\"No response from module\",\"dtc_list\":[]},{\"system_name\":\"Airbag\",\"system_status\":\"No diagnostic codes retrieved\",\"dtc_list\":[]},{\"system_name\":\"Instrument Cluster CAN\",\"system_status\":\"No diagnostic codes retrieved\",\"dtc_list\":[]},{\"system_name\":\"Park Aid\",\"system_status\":\"No response from module\",\"dtc_list\":[]},{\"system_name\":\"Remote Anti-Theft Personality\",\"system_status\":\"No response from module\",\"dtc_list\":[]},{\"system_name\":\"GEM / Central Timer\",\"system_status\":\"No diagnostic codes retrieved\",\"dtc_list\":[]}]}";
        /// <summary>
        /// Default per-system code list used by SetSystemDiagInfo for any system its switch does
        /// not match; it holds only the Generic Powertrain entry.
        /// </summary>
        private const string GenericDTCJsonList = "{\"systems\":[{\"system_name\":\"Generic Powertrain\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0013     Exhaust Camshaft Position Actuator Circuit / Open (Bank 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Pending\"],\"freeze_frame_list\":[]},{\"title\":\"P0171     System Too Lean (Bank 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]},{\"title\":\"P0174     System Too Lean (Bank 2)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]},{\"title\":\"P0300     Random/Multiple Cylinder Misfire Detected\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]},{\"title\":\"P0316     Engine Misfire Detected on Startup (First 1000 Revolutions)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Stored\"],\"freeze_frame_list\":[]}]}]}";
        /// <summary>
        /// Code list for the enhanced powertrain case: the same generic codes with enhanced-style
        /// status texts, plus the system's own codes including two manufacturer-specific ones.
        /// </summary>
        private const string EnhancedDTCList = "{\"systems\":[{\"system_name\":\"Generic Powertrain\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0013     Exhaust Camshaft Position Actuator Circuit / Open (Bank 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: History Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0171     System Too Lean (Bank 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0174     System Too Lean (Bank 2)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0300     Random/Multiple Cylinder Misfire Detected\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0316     Engine Misfire Detected on Startup (First 1000 Revolutions)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]}]},{\"system_name\":\"Enhanced Powertrain CAN\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0171     System Too Lean (Bank 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0174     System Too Lean (Bank 2)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0300     Random/Multiple Cylinder Misfire Detected\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P0316     Engine Misfire Detected on Startup (First 1000 Revolutions)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P2195     Oxygen Sensor Signal Biased/Stuck Lean (Bank 1 Sensor 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Module: Manufacturer Specific\",\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P2197     Oxygen Sensor Signal Biased/Stuck Lean (Bank 2 Sensor 1)\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Module: Manufacturer Specific\",\"Symptom: 00: - - -\",\"Status: Current Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]}]}]}";
        /// <summary>
        /// Code list for the 4x4 case, holding that single system and its two history codes.
        /// </summary>
        private const string FourXFourDTCJsonList = "{\"systems\":[{\"system_name\":\"4x4 Control CAN\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P1891     Transfer Case Contact Plate Ground Return Open Circuit\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Module: Manufacturer Specific\",\"Symptom: 00: - - -\",\"Status: History Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]},{\"title\":\"P1820     Transfer Case Clockwise Shift Relay Coil Circuit Failure\",\"dtc_code\":\"\",\"dtc_description\":\"\",\"information_list\":[\"Symptom: 00: - - -\",\"Status: History Code, Test Failed Since Code Clear\"],\"freeze_frame_list\":[]}]}]}";
        /// <summary>
        /// Connect response for the enhanced powertrain case; its sensors array is empty and is
        /// replaced after deserializing. It lists the Power Balance, KOEO and PATS Key Programming
        /// tests that ActivateSystemTest matches by name, so those flows can only start when this
        /// response is active.
        /// </summary>
        private const string EnhancedSystemData = "{\"message\":\"\",\"max_active_sensor_limit\":\"-1\",\"supported_enhanced_freezeframes\":\"true\",\"supported_requesting_cleared_codes\":\"false\",\"supported_requesting_history_codes\":\"false\",\"sensors\":[],\"actuations\":[{\"name\":\"Anti-Theft Indicator Lamp Control\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"Off\",\"On\"]},{\"name\":\"Anti-Theft RF Enable and Transmit Command\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"Off\",\"On\"]},{\"name\":\"EGR Valve Duty Cycle\",\"unit\":\"%\",\"instructions\":\"\",\"values\":[\"0.0\",\"10.0\",\"20.0\",\"30.0\",\"40.0\",\"50.0\",\"60.0\",\"70.0\",\"80.0\",\"90.0\",\"100.0\"]},{\"name\":\"Engine RPM Desired\",\"unit\":\"RPM\",\"instructions\":\"Vehicle must be on and idling\",\"values\":[\"500\",\"750\",\"1000\",\"1250\",\"1500\",\"1750\",\"2000\",\"2250\",\"2500\",\"2750\",\"3000\",\"3250\",\"3500\",\"3750\",\"4000\",\"4250\",\"4500\",\"4750\",\"5000\"]},{\"name\":\"Evaporative Emission Canister Vent Valve\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"Off\",\"On\"]},{\"name\":\"Evaporative Emission Vapor Management Valve\",\"unit\":\"%\",\"instructions\":\"\",\"values\":[\"0.0\",\"10.0\",\"20.0\",\"30.0\",\"40.0\",\"50.0\",\"60.0\",\"70.0\",\"80.0\",\"90.0\",\"100.0\"]},{\"name\":\"Fuel Pump\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"Off\",\"On\"]},{\"name\":\"Gear\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"1st\",\"2nd\",\"3rd\",\"4th\",\"5th\",\"6th\"]},{\"name\":\"Intake Manifold Runner Control\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"Off\",\"On\"]},{\"name\":\"Line Pressure Control Desired\",\"unit\":\"PSI\",\"instructions\":\"\",\"values\":[\"25\",\"50\",\"75\",\"100\",\"125\",\"150\",\"175\",\"200\",\"225\",\"250\",\"275\",\"300\"]},{\"name\":\"Shift Solenoid 1 Commanded\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"Off\",\"On\"]},{\"name\":\"Shift Solenoid 2 Commanded\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"Off\",\"On\"]},{\"name\":\"Spark Advance\",\"unit\":\"%\",\"instructions\":\"Requires engine running\",\"values\":[\"0.0\",\"5.0\",\"10.0\",\"15.0\",\"20.0\",\"25.0\",\"30.0\",\"35.0\",\"40.0\",\"45.0\",\"50.0\",\"55.0\",\"60.0\",\"65.0\",\"70.0\",\"75.0\",\"80.0\",\"85.0\",\"90.0\",\"95.0\",\"100.0\"]},{\"name\":\"Torque Convertor Clutch\",\"unit\":\"%\",\"instructions\":\"\",\"values\":[\"0.0\",\"10.0\",\"20.0\",\"30.0\",\"40.0\",\"50.0\",\"60.0\",\"70.0\",\"80.0\",\"90.0\",\"100.0\"]},{\"name\":\"Torque Convertor Clutch\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"Off\",\"On\"]}],\"system_tests\":[{\"name\":\"Key On Engine Off (KOEO)\",\"instructions\":\"A functional test of the powertrain control module performed on demand with the key on and the engine off. This test will perform checks on certain Index and actuator circuits. A fault must be present at the time of testing for the KOEO Self-Test to detect the fault.\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"false\",\"supports_text_input\":\"false\",\"supports_graphing\":\"false\"},{\"name\":\"Key On Engine Running (KOER)\",\"instructions\":\"A functional test of the powertrain control module performed on demand with the key on engine running and vehicle stopped. A check of certain inputs and outputs is made during operating conditions and at normal temperature. The brake pedal position, transmission control and power steering switch tests are part of KOER On-Demand Self-Test and are performed during this operation if applicable. Some vehicles require three inputs to be performed at the start of the test. First, turn the steering wheel atleast 15 degrees and re-center, then press the brake pedal, finally press either the OverDrive or 4x4 button.\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"false\",\"supports_text_input\":\"false\",\"supports_graphing\":\"false\"},{\"name\":\"KAM Memory Reset\",\"instructions\":\"This performs a KAM memory reset. The vehicle must be turned off in order to perform this function.\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"false\",\"supports_text_input\":\"false\",\"supports_graphing\":\"false\"},{\"name\":\"Outputs Off\",\"instructions\":\"This sends a request to turn all outputs off.\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"false\",\"supports_text_input\":\"false\",\"supports_graphing\":\"false\"},{\"name\":\"Outputs On\",\"instructions\":\"This sends a request to turn all outputs on. (Except fans and injectors)\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"false\",\"supports_text_input\":\"false\",\"supports_graphing\":\"false\"},{\"name\":\"Low Speed Fan\",\"instructions\":\"This sends a request to turn the low speed on. Engine must not be running.\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"false\",\"supports_text_input\":\"false\",\"supports_graphing\":\"false\"},{\"name\":\"High Speed Fan\",\"instructions\":\"This sends a request to turn the high speed on. Engine must not be running.\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"false\",\"supports_text_input\":\"false\",\"supports_graphing\":\"false\"},{\"name\":\"EVAP Bay Test\",\"instructions\":\"This performs series of tests used in determining an EVAP system's 0.040\\\" performance. Fuel level must be between 15% and 85%. This test does not work with EOBD, JOBD, diesel, natural gas, or propane applications. Note: This test will not detect small 0.020\\\" leaks. This test may create DTCs in the course of this test's operation; ignore these DTCs.\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"false\",\"supports_text_input\":\"false\",\"supports_graphing\":\"false\"},{\"name\":\"PATS Key Programming\",\"instructions\":\"This will allow you to program, erase, and enable key programming. Spare Key Programming requires the master key in the ignition before the operation is started. Any operation will require Security Access to begin. Security Access will take ten minutes to complete. To select a function, use the Next (>) and Back (<) buttons. Select Done when your choice is selected.\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"true\",\"supports_text_input\":\"true\",\"supports_graphing\":\"false\"},{\"name\":\"Remote Transmitter Programming Instructions (Non-Focus Models)\",\"instructions\":\"1) The vehicle must be electronically unlocked before entering program mode using the remote transmitter, keyless entry keypad (if equipped) or door lock control switch while the driver door is open. 2) Turn the key from OFF to RUN 8 times within 10 seconds, with the eighth turn ending in RUN. If the module has successully entered program mode, it will lock and then unlock all doors. 3) Within 20 seconds, press any button on a remote transmitter, and the doors will lock and then unlock to confirm that each remote transmitter has been programmed. Repeat this step for each remote transmitter. If the door locks do not respond for any remote transmitter, wait several seconds and press the button again. If the door locks still fail to respond, refer to the Ford Service Guides. Exiting the programming mode is accomplished if one of the following occurs: The key transitions to the OFF position or 20 seconds have passed since entering programming mode or since the last remote transmitter was programmed. \",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"false\",\"supports_text_input\":\"false\",\"supports_graphing\":\"false\"},{\"name\":\"Power Balance\",\"instructions\":\"This performs a power balance function on gas or Powerstroke vehicles. What this means is you are actually watching each individual cylinder's contribution.While the vehicle is running, the RPM deviation for each cylinder is shown to help identify combustion problems in specific cylinders. To operate this function ensure that the vehicle is at operating temperatures. Then allow the vehicle to run for a brief period of time while running this function. In the case of a cylinder failing to contribute, the crank speed will decelerate after combustion takes place. The offending cylinder will display a downward trend in the graph indicating the misfiring cylinder. In the case of a misfiring diesel that is over-fueling, you may witness an increase in cylinder contriubtion, which would be represented by a signifcant spike in the graph. Click Done to stop.\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"true\",\"supports_text_input\":\"false\",\"supports_graphing\":\"true\"}]}";
        /// <summary>
        /// Connect response for the 4x4 case; neither of its two tests matches a name in
        /// ActivateSystemTest, so both fall through to the generic not-supported reply.
        /// </summary>
        private const string FourXFourSystemData = "{\"message\":\"\",\"max_active_sensor_limit\":\"-1\",\"supported_enhanced_freezeframes\":\"true\",\"supported_requesting_cleared_codes\":\"false\",\"supported_requesting_history_codes\":\"false\",\"sensors\":[],\"actuations\":[{\"name\":\"Clockwise Relay Control\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"Off\",\"On\"]},{\"name\":\"Intergrated Wheel Ends Solenoid\",\"unit\":\"\",\"instructions\":\"\",\"values\":[\"Off\",\"On\"]},{\"name\":\"PWM Output Control Command #1\",\"unit\":\"%\",\"instructions\":\"\",\"values\":[\"0\",\"10\",\"20\",\"30\",\"40\",\"50\",\"60\",\"70\",\"80\",\"90\",\"100\"]}],\"system_tests\":[{\"name\":\"System Self Test\",\"instructions\":\"Run the current systems self test. This reports the OnDemand DTCs only. Use the DTC tab to report Continous Mode DTCs.\",\"supports_next_button\":\"false\",\"supports_back_button\":\"false\",\"supports_done_button\":\"false\",\"supports_text_input\":\"false\",\"supports_graphing\":\"false\"},{\"name\":\"As Built\",\"instructions\":\"This procedure should be performed when you are installing a module for the first time. The 16 byte As Built data is required to start.\",\"supports_next_button\":\"true\",\"supports_back_button\":\"true\",\"supports_done_button\":\"true\",\"supports_text_input\":\"true\",\"supports_graphing\":\"false\"}]}";

        /// <summary>
        /// Set by a "done" button press; ends the power balance loop and causes the completion
        /// message to be sent.
        /// </summary>
        private bool _powerBalanceTestDone;
        /// <summary>
        /// Set by DeactivateSystemTest; ends the power balance loop without sending the completion
        /// message.
        /// </summary>
        private bool _powerBalanceTestCancelled;
        /// <summary>
        /// Holds the options last shown for PATS Key Programming; created here so it is never null
        /// before that test runs, then rebuilt on each run.
        /// </summary>
        protected SystemTestComboBox _systemTestCombobox;

        /// <summary>
        /// Passes the make name to the base class, then loads the vehicle-wide codes and the
        /// vehicle settings from the constants above.
        /// </summary>
        public DemoFordVehicle() : base("Ford")
        {
            _systemTestCombobox = new SystemTestComboBox();

            VehicleWideDtcsJson = VehicleWideDtcJsonList;

            SetVehicleSettings(VehicleSettingsResponseJson);
        }

        //
        // Specific to a particular make since diagnostic systems could be the same, but the test are not
        //
        public override ConnectVehicleResponse SetSystemDiagInfo(string system)
        {
            // Stored on the instance so later calls work against the chosen system.
            SystemName = system;

            // Generic defaults are set first and only replaced by a matching case, so any unknown
            // system name still gets a complete response, code list and sensor set.
            string VehicleConnectResponse = GenericConnectVehicleResponseJson;
            var ResponseDTCListJson = GenericDTCJsonList;

            // Both the frame data file and the sensor list keep these generic values in the 4x4
            // case, because that case replaces only the connect JSON and the code list.
            LiveDataFrameInfoFileName = "GenericPowertrainFrameDataOne.json.gz";
            var sensorList = DemoHardware.ParameterData.GenericPowertrainSystemOne();

            // Cases compare exact strings against constants of the base class; a system name that
            // differs in case or spacing falls back to the generic data.
            switch (SystemName)
            {
                case (DemoVehicleData.ENHANCED_POWERTRAIN_CAN):

                    VehicleConnectResponse = EnhancedSystemData;
                    ResponseDTCListJson = EnhancedDTCList;
                    sensorList = DemoHardware.ParameterData.EnhancedPowertrainSystem();
                    LiveDataFrameInfoFileName = "EnhancedPowertrainFrameData.json.gz";

                    break;

                case DemoFordVehicle.FOUR_BY_FOUR_CONTROL_SYSTEM:

                    VehicleConnectResponse = FourXFourSystemData;
                    ResponseDTCListJson = FourXFourDTCJsonList;

                    break;
            }

            // The deserialized response is kept in the inherited field because ActivateSystemTest
            // reads its system_tests list to validate and name the chosen test.
            _connectVehicleResponse = JsonConvert.DeserializeObject<ConnectVehicleResponse>(VehicleConnectResponse);
            // Overwrites the sensors parsed from JSON, which are empty arrays in this file's
            // constants, with the list built from the demo parameter data.
            _connectVehicleResponse.sensors = sensorList;

            // The code list is set together with the connect response, so the two always describe
            // the same system.
            SystemDtcsJson = ResponseDTCListJson;

            return _connectVehicleResponse;
        }

         //
         // Specific to a particular use case since make/system system tests
         // are specific
         //
        public override ResponseStatus ActivateSystemTest(string indexString)
        {
            // The index arrives as text; a non-numeric value makes Convert.ToInt32 throw a
            // FormatException rather than return an error status.
            int index = Convert.ToInt32(indexString);

            // The null check comes before the Count read, so calling this before SetSystemDiagInfo
            // returns RESOURCE_NOT_AVAILABLE instead of failing; negative and too-large indexes
            // are rejected the same way.
            if (index < 0 || _connectVehicleResponse == null || index >= _connectVehicleResponse.system_tests.Count)
            {
                return new ResponseStatus(ResponseCodes.RESOURCE_NOT_AVAILABLE, "Invalid system test selected");
            }

            // Tests are chosen by exact name, so renaming a test in the JSON constants routes it
            // to the generic not-supported path at the end.
            if (_connectVehicleResponse.system_tests[index].name == "Power Balance")
            {
                // Power Balance answers SUCCESS at once; the test itself starts only after the
                // question box is answered.
                startPowerBalanceTest();
                return new ResponseStatus(ResponseCodes.SUCCESS, "");
            }

            // KOEO is faked as two timed steps: after 5 s a display update carrying a sample code
            // text, and after another 5 s a final result of "true", so the caller sees progress
            // about 10 s before completion.
            if (_connectVehicleResponse.system_tests[index].name == "Key On Engine Off (KOEO)")
            {
                // The task is not awaited, so this method returns before either message is sent
                // and any exception inside the task goes unobserved.
                Task.Run(async () =>
                {
                    await Task.Delay(5000);

                    ResponseUpdateSystemTestDisplay updateSystemTestResp = new ResponseUpdateSystemTestDisplay
                    {
                        command = "update_system_test_display",
                        index = indexString,
                        message = "B1213 At Some Time Since Last Clear The Ignition Has Been Switched On With Less Than 2 Keys Stored. or Anti-Theft Number Of Programmed Keys Is Below Minimum. or Passenger Seatbelt Buckle Pretensioner Deployment Control"
                    };

                    // The display update echoes the caller's original index string so the receiver
                    // can match it to the running test.
                    UpdateSystemTestRespWrapper(updateSystemTestResp);

                    await Task.Delay(5000);

                    ResponseActivateSystemTest respActivateSystemTest = new ResponseActivateSystemTest
                    {
                        command = "activate_system_test",
                        final_msg = "",
                        result = "true"
                    };

                    ActivateSystemTestRespWrapper(respActivateSystemTest);
                });

                return new ResponseStatus(ResponseCodes.SUCCESS, "");
            }

            // PATS Key Programming shows an option list; the user's choice comes back through
            // SystemTestComboBoxSelectionUpdate, which finishes the flow.
            if (_connectVehicleResponse.system_tests[index].name == "PATS Key Programming")
            {                
                Task.Run(async () =>
                {
                    // A fresh box on every run keeps options from earlier runs from piling up in
                    // systemTestOptions.
                    _systemTestCombobox = new SystemTestComboBox();
                    _systemTestCombobox.caption = "";
                    _systemTestCombobox.systemTestOptions.Add("Ignition Key Code Erase and Program");
                    _systemTestCombobox.systemTestOptions.Add("Enable Customer Spare Programming");
                    _systemTestCombobox.systemTestOptions.Add("Disable Customer Spare Programming");
                    _systemTestCombobox.systemTestOptions.Add("Program Additional Key");
                    _systemTestCombobox.systemTestOptions.Add("Exit");

                    // The inner task waits 2 s before showing the box, giving the caller time to
                    // handle the SUCCESS reply first.
                    await Task.Run(async () =>
                    {
                        await Task.Delay(2000);

                        ActivateSystemTestDisplayComboboxWrapper(_systemTestCombobox);

                    });

                });

                return new ResponseStatus(ResponseCodes.SUCCESS, "");
            }
            
            // Fallback for every other test: after 5 s a final message with no result value
            // reports that execution is not supported.
            Task.Run(async () =>
            {
                await Task.Delay(5000);

                ResponseActivateSystemTest respActivateSystemTest = new ResponseActivateSystemTest
                {
                    command = "activate_system_test",
                    final_msg = "Execution not supported in Demo Mode"
                };

                ActivateSystemTestRespWrapper(respActivateSystemTest);
            });

            // The immediate status already names the test, while the delayed message carries only
            // the generic text.
            return new ResponseStatus(ResponseCodes.SUCCESS, "System Test " + _connectVehicleResponse.system_tests[index].name + " Execution not supported in Demo Mode");
        }

        /// <summary>
        /// Ignores which option was picked; any selection leads, 5 s later, to a final message
        /// reporting that security access was denied, which ends the PATS flow.
        /// </summary>
        public override int SystemTestComboBoxSelectionUpdate(string input)
        {
            // Runs in the background so the method can return SUCCESS before the final message is
            // sent.
            Task.Run(async () =>
            {
                await Task.Delay(5000);

                ResponseActivateSystemTest respActivateSystemTest = new ResponseActivateSystemTest
                {
                    command = "activate_system_test",
                    final_msg = "Test Failed: The vehicle denied security access. Try repeating the operation."
                };

                this.ActivateSystemTestRespWrapper(respActivateSystemTest);
            });

            return ResponseCodes.SUCCESS;
        }

        /// <summary>
        /// Stops the power balance loop through the cancel flag and, after 1 s, sends a message
        /// whose command is deactivate_system_test through the same wrapper used for activation
        /// replies.
        /// </summary>
        public override int DeactivateSystemTest()
        {
            Task.Run(async () =>
            {
                // The flag is set inside the task, so the loop stops only once this task has
                // started; the loop then exits at its next check without sending the completion
                // message.
                _powerBalanceTestCancelled = true;

                await Task.Delay(1000);

                ResponseActivateSystemTest respActivateSystemTest = new ResponseActivateSystemTest
                {
                    command = "deactivate_system_test",
                    final_msg = "System Test Cancelled by user."
                };

                this.ActivateSystemTestRespWrapper(respActivateSystemTest);
            });

            return ResponseCodes.SUCCESS;
        }

        /// <summary>
        /// Only the button text is read; a "done" press in any letter case finishes Power Balance,
        /// and other buttons change nothing but still return SUCCESS.
        /// </summary>
        public override int SystemTestUserInputUpdate(SystemTestUserInputCommand input)
        {
            if (input.button.ToLower() == "done")
            {
                _powerBalanceTestDone = true;
            }

            return ResponseCodes.SUCCESS;
        }

        /// <summary>
        /// Entry point of the Power Balance flow: ask the question, then run the loop once an
        /// answer arrives.
        /// </summary>
        private void startPowerBalanceTest()
        {
            // Both flags are reset before the question box appears so that a stop from an earlier
            // run cannot end the new loop on its first check.
            _powerBalanceTestDone = false;
            _powerBalanceTestCancelled = false;

            // The question says 6 cylinders, matching the six graph labels and the six values
            // produced per pass of the loop.
            DisplayQuestionBoxWrapper(new MessageResponse
            {
                message_type = "display_question_box",
                title = "Power Balance",
                message = "The power balance of all 6 cylinders will be shown. Is the engine running at operating temperature?"
            }, receivedPowerBalanceCylinderAnswer);
        }

        /// <summary>
        /// Any answer starts the test, since the text is never inspected; a 500 ms pause comes
        /// before the loop begins.
        /// </summary>
        private void receivedPowerBalanceCylinderAnswer(string answer)
        {
            Task.Run(async () =>
            {
                await Task.Delay(500);
                await this.ExecutePowerBalanceSystemTest();
            });
        }

        /// <summary>
        /// Produces live power balance data: sets up a six-series graph, then about every 100 ms
        /// builds one value per cylinder and sends them together until done or cancelled.
        /// </summary>
        private async Task ExecutePowerBalanceSystemTest()
        {
            List<string> systemTestResponseMessageList = new List<string>();
            // Index "-2" marks an initializing update, so the helper call below only empties the
            // shared message list; this response is not sent.
            ResponseUpdateSystemTestDisplay updateSystemTestResp = new ResponseUpdateSystemTestDisplay { command = "update_system_test_display", index = "-2", message = "" };
            getPowerbalanceRespString(systemTestResponseMessageList, updateSystemTestResp);

            // The labels give the order of the values on each line, so cylinder index 0 maps to
            // "Cylinder 1" and index 3 to "Cylinder 4".
            SetupSystemTestGraphingWrapper(JsonConvert.SerializeObject(new ResponseSystemTestGraphingSetup
            {
                command = "setup_system_test_graphing",
                xaxis_label = "Time",
                yaxis_label = "RPM Deviation",
                datapoint_labels = new List<string>() { "Cylinder 1", "Cylinder 2", "Cylinder 3", "Cylinder 4", "Cylinder 5", "Cylinder 6" }
            }));

            // Both flags are written from other callbacks; the loop rechecks them only between
            // passes, so a stop takes effect after at most one more pass and delay.
            while (!_powerBalanceTestDone && !_powerBalanceTestCancelled)
            {
                for (int cylinder = 0; cylinder < 6; cylinder++)
                {
                    // Each value is a random deviation from -15 to 15 inclusive; for index 3 it is
                    // shifted down by 40 to between -55 and -25, so "Cylinder 4" always trends low
                    // on the graph.
                    updateSystemTestResp = new ResponseUpdateSystemTestDisplay
                    {
                        command = "update_system_test_display",
                        index = cylinder.ToString(),
                        message = (rand.Next(-15, 16) - ((cylinder == 3) ? 40 : 0)).ToString()
                    };
                    // The helper records this cylinder's value and rewrites the response message
                    // to hold all values collected so far.
                    getPowerbalanceRespString(systemTestResponseMessageList, updateSystemTestResp);
                }

                // Only the last response of the pass is sent; because the helper rewrote its
                // message, it carries all six values, for example
                // "4<br>-12<br>0<br>-47<br>9<br>-3", though its own index is "5".
                UpdatePowerBalanceTestWrapper(updateSystemTestResp);
                await Task.Delay(100);
            }

            // A cancelled run exits here silently, because DeactivateSystemTest sends its own
            // final message.
            if (_powerBalanceTestDone)
            {
                ActivateSystemTestRespWrapper(new ResponseActivateSystemTest
                {
                    command = "activate_system_test",
                    final_msg = "Power Balance test completed.",
                    result = "true"
                });
            }
        }

        /// <summary>
        /// Maintains one message per cylinder in the shared list and replaces the response message
        /// with the whole list joined by "&lt;br&gt;", so one update can show every cylinder.
        /// </summary>
        private string getPowerbalanceRespString(List<string> _systemTestResponseMessageList, ResponseUpdateSystemTestDisplay updateSystemTestResp)
        {
            // "-2" is checked as text before parsing; any other index must be a valid integer or
            // Int32.Parse throws.
            if (updateSystemTestResp.index.Equals("-2"))
            {
                // Clear the list if the test is being initialized.
                _systemTestResponseMessageList.Clear();
            }
            else
            {
                var index = Int32.Parse(updateSystemTestResp.index);
                // On the first pass the list is empty, so indexes 0 to 5 each append and the list
                // reaches 6 entries; on later passes every index is at most 5 and replaces its own
                // entry in place.
                if (index <= _systemTestResponseMessageList.Count - 1)
                {
                    _systemTestResponseMessageList[index] = updateSystemTestResp.message;
                }
                else
                {
                    // Appending puts the value at the end whatever the index is, so positions
                    // match cylinders only while indexes arrive in order 0, 1, 2 and so on, as the
                    // loop sends them.
                    _systemTestResponseMessageList.Add(updateSystemTestResp.message);
                }
            }

            // With the list "3" and "-7", the message becomes "3<br>-7"; after the "-2" reset the
            // list is empty and the message becomes an empty string.
            updateSystemTestResp.message = string.Join("<br>", _systemTestResponseMessageList);

            // Returns the same joined text that was just written into the response's message.
            return string.Join("<br>", _systemTestResponseMessageList);
        }
    }
}
