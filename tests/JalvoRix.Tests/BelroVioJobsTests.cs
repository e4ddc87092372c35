/*
 * Drives the enhanced-diagnostics page calls through AppFixture, one event type and name with text
 * or JSON data per call, then checks the JSON answer or events the app pushes afterwards. The
 * private helpers at the end build the page's usual order of steps: Connect signs in and connects
 * the host's VCI, and ConnectSystem then sets the VIN and connects to one vehicle system.
 * InitializeAsync and DisposeAsync bracket every test, because all tests share the one app and its
 * VCI through the "App" collection. The rule tests further down bypass the page and run the AE_
 * services against a second VCI opened by OpenVci. Every wait relies on AppFixture looking only at
 * events pushed since the latest page call.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Devices;
using Newtonsoft.Json.Linq;
using VehicleDiagnostics;
using VehicleDiagnostics.BelroVio;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.Services.AE_Services;
using Xunit;

namespace JalvoRix.Tests
{
    // The enhanced-diagnostics jobs on the BelroVio VCI (the 2013 Ford F-150 behind it), through the host as the page
    // makes them, then the rules they rest on. Each test leaves the app disconnected and the VCI on a truck as new.
    [Collection("App")]
    public class BelroVioJobsTests : IAsyncLifetime
    {
        /// <summary>
        /// The 17-character VIN the host's truck reports; the VIN tests compare against it and
        /// ConnectSystem selects the truck with it.
        /// </summary>
        private const string Vin = "1FTFW1EF6DFC10312";
        /// <summary>
        /// Names of pushed events that WaitFor compares by exact equality, so they must match the
        /// names the app uses.
        /// </summary>
        private const string Sensor = "vcomm_sensor_update_event";
        private const string Display = "vcomm_system_test_update_display";

        /// <summary>
        /// The one fixture shared by every test in the collection, so whatever a test changes
        /// carries into the next test unless DisposeAsync undoes it.
        /// </summary>
        private readonly AppFixture app;
        /// <summary>
        /// A VCI separate from app.Host.Vci, with its own name and address, so the rule tests can
        /// talk to it directly while the app's own connection is left alone; xUnit creates a new
        /// test-class instance for each test, so each test gets a fresh one.
        /// </summary>
        private readonly BelroVioVci ownVci = new BelroVioVci("BelroVio VCI", "00:04:3E:5A:21:7D");
        /// <summary>
        /// The client from the latest OpenVci call; it stays null in tests that never call OpenVci,
        /// which is why DisposeAsync uses ?. on it.
        /// </summary>
        private AE_Client ownClient;

        public BelroVioJobsTests(AppFixture app)
        {
            this.app = app;
        }

        // The page starts with no live data.
        public Task InitializeAsync()
        {
            // Send rather than Call: the task completes once the app has handled the call, with no
            // wait for an answer event.
            return app.Send("vcomm", "vcomm_stop_all_sensors", string.Empty);
        }

        /// <summary>
        /// Sensors are stopped while the device is still connected, then the device is
        /// disconnected, and only after that is the host's VCI moved to another vehicle and the
        /// test's own VCI stopped and closed.
        /// </summary>
        public async Task DisposeAsync()
        {
            await Call("vcomm", "vcomm_stop_all_sensors");
            await Call("device_and_connection", "conn_disconnect_device");
            app.Host.Vci.PlugIntoAnotherVehicle();
            ownClient?.StopReading();
            ownVci.Close();
        }

        /// <summary>
        /// Checks both the answer's Result and the host's view of the link, so an answer that
        /// claims success while no link opened still fails.
        /// </summary>
        [Fact]
        public async Task ConnectDevice_Vci_OpensItsLink()
        {
            Assert.True((bool)(await Connect())["Result"]);
            Assert.True(app.Host.Vci.IsConnected);
        }

        [Fact]
        public async Task DeviceInit_ReadsTheVcisSerialNumberAndProtocol()
        {
            await Connect();

            // conn_device_init answers with the VCI's serial number and protocol version in Data.
            JToken data = Data(await Call("device_and_connection", "conn_device_init"));

            // The log tests below use this serial again, as the name vci_BV5A217C.log.
            Assert.Equal("BV5A217C", (string)data["SerialNumber"]);
            Assert.Equal("2.1", (string)data["ProtocolVersion"]);
        }

        [Fact]
        public async Task AuthorizeDevice_IsRefusedByTheVci()
        {
            await Connect();

            // The licence key goes as plain text data; the VCI refuses it, so the answer's Result
            // is false.
            Assert.False((bool)(await Call("device_and_connection", "conn_authorize_device", "licence-key"))["Result"]);
        }

        [Fact]
        public async Task DeauthorizeDevice_IsRefusedByTheVci()
        {
            await Connect();

            Assert.False((bool)(await Call("device_and_connection", "conn_deauthorize_device", "licence-key"))["Result"]);
        }

        [Fact]
        public async Task GetSettings_ReadsTheVcisVersionsAndMakes()
        {
            await Connect();

            JToken data = Data(await Call("device_and_connection", "conn_get_settings"));

            Assert.Equal("3.2.7", (string)data["ScantoolVersion"]);
            // The make list is compared in the order the VCI gives it.
            Assert.Equal(new[] { "Generic OBD-II", "Ford", "Toyota" }, data["MakeList"].Values<string>());
        }

        [Fact]
        public async Task SetParameterUnits_Metric_GivesDistancesInKilometres()
        {
            // The MIL information comes from a connected system, so the test connects Generic
            // Powertrain before changing units.
            await ConnectSystem("Generic Powertrain");

            // Units are set after connecting, and the MIL read that follows reports distances in
            // "km".
            Assert.True((bool)(await Call("device_and_connection", "conn_set_parameter_units", "Metric"))["Result"]);
            JToken mil = Data(await Call("vcomm", "vcomm_read_mil_information"));
            // The item is picked by its name, not its position in the list.
            Assert.Equal("km", (string)mil["milInformation"].First(i => (string)i["name"] == "Distance Traveled Since Codes Cleared")["units"]);
        }

        [Fact]
        public async Task GetBatteryVoltage_ReadsTheTrucksBattery()
        {
            await Connect();

            // Data holds the voltage as a number; the range allows for a reading that varies from
            // call to call.
            Assert.InRange((double)Data(await Call("device_and_connection", "conn_get_battery_voltage")), 12.5, 13.2);
        }

        [Fact]
        public async Task BatteryVoltageMonitoring_PushesTheVoltageUntilStopped()
        {
            await Connect();

            // The start call is answered first and the voltage then comes as separate
            // conn_battery_voltage_event pushes; stopping before the assertion means a value
            // outside the range still leaves monitoring off.
            await Call("device_and_connection", "conn_start_battery_voltage_monitoring");
            JObject pushed = JObject.Parse(await app.WaitFor("conn_battery_voltage_event", timeout: TimeSpan.FromSeconds(10)));
            await Call("device_and_connection", "conn_stop_battery_voltage_monitoring");

            Assert.InRange((double)pushed["Data"], 12.5, 13.2);
        }

        [Fact]
        public async Task RetrieveVciLogFiles_AnswersTheVcisLogOfTheSession()
        {
            await Connect();
            // Device init runs first so that the VCI's log holds the init command and the serial
            // that names the file.
            await Call("device_and_connection", "conn_device_init");

            JToken log = Data(await Call("device_and_connection", "conn_retrieve_vci_log_files"));

            Assert.Equal("vci_BV5A217C.log", (string)log["filename"]);
            // The log holds the init command as the VCI received it, written after "RX".
            Assert.Contains("RX {\"command\":\"init\"}", (string)log["filedata"]);
        }

        [Fact]
        public async Task SaveVciLogFiles_SavesTheLogAndHandsItToAViewer()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");

            Assert.True((bool)(await Call("device_and_connection", "conn_save_vci_log_files"))["Result"]);

            // AppDataDirectory lies under the fresh temp folder AppFixture set up, and the file is
            // named after the VCI's serial.
            string path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "vci_BV5A217C.log");
            Assert.Contains("RX {\"command\":\"init\"}", File.ReadAllText(path));
        }

        [Fact]
        public async Task ClearVciLogFiles_EmptiesTheVcisLog()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");

            Assert.True((bool)(await Call("device_and_connection", "conn_clear_vci_log_files"))["Result"]);

            // After clearing, a new retrieve shows no init entry, even though the VCI keeps
            // logging later commands.
            Assert.DoesNotContain("\"init\"", (string)Data(await Call("device_and_connection", "conn_retrieve_vci_log_files"))["filedata"]);
        }

        [Fact]
        public async Task SelectMake_ListsItsModelsAndOnlyTheGenericSystem()
        {
            await Connect();

            // Choosing a make lists its two models, and at this point the engine group holds only
            // Generic Powertrain.
            JToken data = Data(await Select("make", "Ford"));

            Assert.Equal(new[] { "F-150", "Focus" }, data["model_list"].Values<string>());
            Assert.Equal(new[] { "Generic Powertrain" }, data["system_list"]["engine_group"].Values<string>());
        }

        [Fact]
        public async Task SetVin_SelectsTheVehicleItDecodes()
        {
            await Connect();

            // The app decodes the VIN into make, model and year and echoes the VIN back, so the
            // answer shows which vehicle was selected.
            JToken data = Data(await Call("vehicle_identification", "vcomm_set_vin", Vin));

            // All four fields are compared as one sequence, so a mismatch shows all of them
            // together.
            Assert.Equal(new[] { "Ford", "F-150", "2013", Vin }, new[] { "make", "model", "year", "vin" }.Select(field => (string)data[field]));
        }

        [Fact]
        public async Task GetVin_ReadsTheTrucksVin()
        {
            await Connect();

            Assert.Equal(Vin, (string)Data(await Call("vehicle_identification", "vcomm_get_vin")));
        }

        [Fact]
        public async Task GetVehicleInfo_ReadsTheVinAndSelectsTheTruck()
        {
            await Connect();

            // The VIN is read from the truck, not passed in as data, and the model in the answer
            // shows the truck was selected from it.
            JToken data = Data(await Call("vehicle_identification", "vcomm_get_vehicle_info"));

            Assert.Equal(Vin, (string)data["vin"]);
            Assert.Equal("F-150", (string)data["model"]);
        }

        [Fact]
        public async Task ConnectVehicle_Engine_ConnectsWithProgress()
        {
            // ConnectSystem connects the device, sets the VIN and then connects to the named
            // system.
            JObject answer = await ConnectSystem("Engine");

            Assert.True((bool)answer["Result"]);
            // A successful connect answers with the system tests that system offers, which the
            // system-test cases below start by index.
            Assert.Contains("Cylinder Power Balance", answer["Data"]["system_tests"].Select(test => (string)test["name"]));
            // Several progress events arrive during the connect; the predicate skips past the
            // earlier ones to the final "3 of 3%".
            await app.WaitFor("vcomm_connect_to_system_progress_event", progress => (string)JObject.Parse(progress)["Data"] == "3 of 3%");
        }

        [Fact]
        public async Task ReadDtcInformation_AllSystems_ScansEachWithProgressAndFreezeFrames()
        {
            await Connect();
            // A vehicle-wide scan covers the systems of the vehicle selected by the VIN, so the
            // VIN is set before scanning.
            await Call("vehicle_identification", "vcomm_set_vin", Vin);

            // The scan options go as JSON; readEnhancedFreezeFrame asks for the enhanced freeze
            // frames checked below.
            JToken systems = Data(await ReadDtcs("{\"isVehicleWideScan\":true,\"readEnhancedFreezeFrame\":true}"));

            // Systems come back in scan order, and all five are in the answer.
            Assert.Equal(new[] { "Generic Powertrain", "Engine", "Transmission", "ABS", "Airbag" }, systems.Select(system => (string)system["systemName"]));
            // Engine's P0301 carries an enhanced freeze frame, while Generic Powertrain's P0301
            // carries standard parameter values such as "1825 RPM".
            Assert.Equal("Enhanced Freeze Frame", (string)Code(systems, "Engine", "P0301")["freezeFrames"][0]["title"]);
            Assert.Contains("1825 RPM", Code(systems, "Generic Powertrain", "P0301")["freezeFrames"][0]["parameterList"].Select(p => (string)p["value"]));
            // Progress is reported per system; an event naming Airbag, the last of the five, shows
            // the progress reached the end.
            await app.WaitFor("vcomm_dtc_progress_event", progress => (string)JObject.Parse(progress)["Data"]["System"] == "Airbag");
        }

        [Fact]
        public async Task ReadDtcInformation_CurrentSystem_ReadsTheConnectedOneAsOneOfOne()
        {
            await ConnectSystem("Generic Powertrain");

            // With isVehicleWideScan false, only the connected system is read.
            JToken systems = Data(await ReadDtcs("{\"isVehicleWideScan\":false}"));

            Assert.Equal("Generic Powertrain", (string)systems.Single()["systemName"]);
            // The connected system reports one code of each status, in this order.
            Assert.Equal(new[] { "Stored", "Permanent", "Pending" }, systems[0]["troubleCodes"].Select(code => (string)code["troubleCode"]["status"]));
            JObject progress = JObject.Parse(await app.WaitFor("vcomm_dtc_progress_event"));
            // MaxIndex 1 is the "one of one" in the test's name: a single system scanned.
            Assert.Equal(1, (int)progress["Data"]["MaxIndex"]);
        }

        [Fact]
        public async Task ReadMilInformation_ReadsTheMilAndPostsTheScanRecord()
        {
            await ConnectSystem("Generic Powertrain");
            // A DTC scan of the connected system comes first; the record awaited after the MIL
            // read carries both the VIN and the MIL values.
            await ReadDtcs("{\"isVehicleWideScan\":false}");

            JObject answer = await Call("vcomm", "vcomm_read_mil_information");

            Assert.Equal("ON", (string)Data(answer)["milStatus"]);
            JObject record = JObject.Parse(await app.WaitFor("vcomm_post_dtc_scan_record_event"));
            Assert.Equal(Vin, (string)record["Data"]["vin"]);
            Assert.Equal("ON", (string)record["Data"]["milValues"]["milStatus"]);
        }

        [Fact]
        public async Task ClearDtcInformation_CurrentSystem_ClearsItAndPostsTheClearRecord()
        {
            await ConnectSystem("ABS");

            // "current" clears only the connected system, here ABS.
            Assert.True((bool)(await Call("vcomm", "vcomm_clear_dtc_information", "current"))["Result"]);

            // The clear record's scanType names the system that was cleared.
            Assert.Equal("ABS", (string)JObject.Parse(await app.WaitFor("vcomm_post_dtc_scan_record_event"))["Data"]["scanType"]);
            // Reading the same system again finds no codes.
            Assert.Empty(Data(await ReadDtcs("{\"isVehicleWideScan\":false}"))[0]["troubleCodes"]);
        }

        [Fact]
        public async Task ClearDtcInformation_All_ClearsEverySystemButPermanentCodes()
        {
            await Connect();
            await Call("vehicle_identification", "vcomm_set_vin", Vin);

            // "all" clears every system of the vehicle selected by the VIN.
            Assert.True((bool)(await Call("vcomm", "vcomm_clear_dtc_information", "all"))["Result"]);

            JToken systems = Data(await ReadDtcs("{\"isVehicleWideScan\":true}"));
            // Across every system only P0301 remains, which by the test's name is the permanent
            // code that clearing cannot remove.
            Assert.Equal(new[] { "P0301" }, systems.SelectMany(system => system["troubleCodes"]).Select(code => (string)code["troubleCode"]["code"]));
        }

        [Fact]
        public async Task ClearDtcInformation_AllWithTheEngineRunning_IsPartialAndKeepsTheEngineCodes()
        {
            await Connect();
            await Call("vehicle_identification", "vcomm_set_vin", Vin);
            // EngineRunning is set directly on the host's VCI, not through a page call, and it
            // must be set before the clear.
            app.Host.Vci.EngineRunning = true;

            JObject answer = await Call("vcomm", "vcomm_clear_dtc_information", "all");

            // With the engine running, the clear reports failure with this message, yet systems
            // such as Transmission are still cleared while Engine keeps its codes.
            Assert.False((bool)answer["Result"]);
            Assert.Equal("Unable to clear Emissions Related Systems", (string)answer["ErrorMessage"]);
            JToken systems = Data(await ReadDtcs("{\"isVehicleWideScan\":true}"));
            Assert.NotEmpty(systems.Single(system => (string)system["systemName"] == "Engine")["troubleCodes"]);
            Assert.Empty(systems.Single(system => (string)system["systemName"] == "Transmission")["troubleCodes"]);
        }

        [Fact]
        public async Task RetrieveOnboardTestInformation_ReadsMonitorsAndTestResults()
        {
            await ConnectSystem("Generic Powertrain");

            JToken data = Data(await Call("vcomm", "vcomm_retrieve_onboard_test_information"));

            // Monitors are found by Title; the heated catalyst monitor is one the truck does not
            // support.
            Assert.Equal("Not Supported", (string)data["NonContinuous"].First(m => (string)m["Title"] == "Heated Catalyst Monitor")["Status"]);
            // The first test result's id is compared as the exact text the answer gives.
            Assert.Equal("$21", (string)data["OnboardTestResults"][0]["TestId"]);
        }

        [Fact]
        public async Task RetrieveOnboardTestInformation_NoSystemConnected_SaysItIsForGenericPowertrain()
        {
            await Connect();

            // With no system connected, the answer's error names Generic Powertrain as the only
            // system that has this information.
            JObject answer = await Call("vcomm", "vcomm_retrieve_onboard_test_information");

            Assert.Equal("Emissions Information only available for Generic Powertrain system", (string)answer["ErrorMessage"]);
        }

        [Fact]
        public async Task RetrieveO2TestResults_ReadsEachSensorsResults()
        {
            await ConnectSystem("Generic Powertrain");

            JToken data = Data(await Call("vcomm", "vcomm_retrieve_o2_test_results"));

            // One list per O2 sensor, four in all, with each value written with its unit as text.
            Assert.Equal(4, data.Count());
            Assert.Equal("0.072 s", (string)data[0].First(item => (string)item["name"] == "Rich to Lean Sensor Switch Time")["value"]);
        }

        [Fact]
        public async Task RetrieveFuelSystemStatus_ReadsOpenLoopWithTheEngineOff()
        {
            await ConnectSystem("Generic Powertrain");

            JToken data = Data(await Call("vcomm", "vcomm_retrieve_fuel_system_status"));

            // EngineRunning is not set in this test, so the truck reports Open Loop.
            Assert.Equal("Open Loop", (string)data[0]["value"]);
        }

        [Fact]
        public async Task RetrieveModuleInformation_ReadsTheConnectedModule()
        {
            await ConnectSystem("Engine");

            JToken data = Data(await Call("vcomm", "vcomm_retrieve_module_information"));

            Assert.Equal(Vin, (string)data["VIN"]);
            // ModuleInfoList holds one list per module, and the part number is found by item name.
            Assert.Equal("DL3A-12A650-ACB", (string)data["ModuleInfoList"][0].First(item => (string)item["name"] == "Part Number")["value"]);
        }

        [Fact]
        public async Task ActivateSensors_PushesTheirDefinitionsThenTheirValues()
        {
            await ConnectSystem("Engine");

            // Sensor indexes go as a JSON array; the answer comes first, then a definitions event,
            // then value events.
            Assert.True((bool)(await Call("vcomm", "vcomm_activate_sensors", "[0,3]"))["Result"]);

            JObject definitions = JObject.Parse(await app.WaitFor("vcomm_update_sensor_infomation"));
            // Definitions come in the order of the indexes that were asked for.
            Assert.Equal(new[] { "Engine RPM", "Battery Voltage" }, definitions["Data"].Select(sensor => (string)sensor["name"]));
            // Engine RPM reads "0" because this test leaves the engine off.
            Assert.Equal("0", (string)(await Value(0))["text"]);
        }

        [Fact]
        public async Task ActivateSingleSensor_PushesItsDefinition()
        {
            await ConnectSystem("Engine");

            // A single sensor takes a bare index such as "2", not an array.
            Assert.True((bool)(await Call("vcomm", "vcomm_activate_single_sensor", "2"))["Result"]);

            Assert.Equal("Throttle Position", (string)JObject.Parse(await app.WaitFor("vcomm_update_sensor_infomation"))["Data"][0]["name"]);
        }

        [Fact]
        public async Task DeactivateSensors_StopsTheirValues()
        {
            // By the time this returns, at least one RPM value has arrived, so a later silence
            // shows the values stopped rather than never started.
            await ActivateRunningEngineRpm();

            Assert.True((bool)(await Call("vcomm", "vcomm_deactivate_sensors", "[0]"))["Result"]);

            await AssertNoSensorValues();
        }

        [Fact]
        public async Task StopAllSensors_StopsTheValues()
        {
            await ActivateRunningEngineRpm();

            Assert.True((bool)(await Call("vcomm", "vcomm_stop_all_sensors"))["Result"]);

            await AssertNoSensorValues();
        }

        [Fact]
        public async Task PauseSensors_HoldsTheValuesUntilUnpaused()
        {
            await ActivateRunningEngineRpm();

            // After pausing, no values arrive; after unpausing, Value waits for the next RPM value
            // pushed after the unpause call started and throws a TimeoutException after the
            // default 30 seconds if none comes.
            Assert.True((bool)(await Call("vcomm", "vcomm_pause_sensors"))["Result"]);
            await AssertNoSensorValues();

            Assert.True((bool)(await Call("vcomm", "vcomm_unpause_sensors"))["Result"]);
            await Value(0);
        }

        [Fact]
        public async Task ActuationStart_RunsTheActuator()
        {
            await ConnectSystem("Engine");

            // Actuation data is JSON with the actuator's index and the value to drive it to.
            Assert.True((bool)(await Actuation("start", "{\"index\":0,\"value\":\"High\"}"))["Result"]);

            // Sensor 4 is activated after starting the actuation so the driven output can be read
            // back as "High".
            await Call("vcomm", "vcomm_activate_single_sensor", "4");
            Assert.Equal("High", (string)(await Value(4))["text"]);
        }

        [Fact]
        public async Task ActuationUpdate_ChangesARunningActuation()
        {
            await ConnectSystem("Engine");
            await Actuation("start", "{\"index\":0,\"value\":\"Low\"}");

            Assert.True((bool)(await Actuation("update", "{\"index\":0,\"value\":\"High\"}"))["Result"]);
        }

        [Fact]
        public async Task ActuationStop_EndsTheActuation()
        {
            await ConnectSystem("Engine");
            await Actuation("start", "{\"index\":0,\"value\":\"Low\"}");

            Assert.True((bool)(await Actuation("stop", "{\"index\":0}"))["Result"]);
            // Once index 0 has stopped, an update to it fails, which shows the stop took effect.
            Assert.False((bool)(await Actuation("update", "{\"index\":0,\"value\":\"High\"}"))["Result"]);
        }

        [Fact]
        public async Task ActuationStopAll_EndsEveryActuation()
        {
            await ConnectSystem("Engine");
            await Actuation("start", "{\"index\":0,\"value\":\"Low\"}");

            Assert.True((bool)(await Actuation("stop_all", string.Empty))["Result"]);
            // After stop_all, stopping index 0 again fails, which shows no actuation was left
            // running.
            Assert.False((bool)(await Actuation("stop", "{\"index\":0}"))["Result"]);
        }

        [Fact]
        public async Task StopAllActuationsAndSensors_EndsBoth()
        {
            await ActivateRunningEngineRpm();
            await Actuation("start", "{\"index\":0,\"value\":\"Low\"}");

            // One call ends both the running actuation and the RPM values, as the two checks after
            // it show.
            Assert.True((bool)(await Call("vcomm", "vcomm_stop_all_actuations_and_sensors"))["Result"]);

            Assert.False((bool)(await Actuation("stop", "{\"index\":0}"))["Result"]);
            await AssertNoSensorValues();
        }

        [Fact]
        public async Task SystemTestActivate_SetsUpItsGraphAndChoices()
        {
            await ConnectSystem("Engine");

            // Starting system test "0" on Engine pushes a graph setup and then a choice list, each
            // as its own event.
            Assert.True((bool)(await Call("vcomm", "vcomm_system_test_activate", "0"))["Result"]);

            Assert.Equal("RPM", (string)JObject.Parse(await app.WaitFor("vcomm_system_test_system_graphing_setup"))["Data"]["yaxis_label"]);
            JToken combobox = JObject.Parse(await app.WaitFor("vcomm_system_test_combobox_setup"))["Data"];
            Assert.Equal("Select a cylinder", (string)combobox["caption"]);
            // The choice list carries a caption and eight options.
            Assert.Equal(8, combobox["systemTestOptions"].Count());
        }

        [Fact]
        public async Task SystemTestComboBoxSelection_IsShown()
        {
            await StartShiftSolenoidTest();

            // Choosing option "1" is echoed in the system test display as Shift Solenoid B.
            Assert.True((bool)(await Call("vcomm", "vcomm_system_test_combobox_selection", "1"))["Result"]);

            await WaitForDisplay("Selected: Shift Solenoid B. Press Next to start.");
        }

        [Fact]
        public async Task SystemTestUserInput_NextRunsTheTest_AndTheQuestionIsAnsweredThroughSendQuestionResponse()
        {
            await StartShiftSolenoidTest();
            await Call("vcomm", "vcomm_system_test_combobox_selection", "1");

            // User input is JSON with a button and text; "next" runs the test, which then asks a
            // yes/no question through a message box event.
            Assert.True((bool)(await Call("vcomm", "vcomm_system_test_user_input", "{\"button\":\"next\",\"text\":\"\"}"))["Result"]);
            JObject question = JObject.Parse(await app.WaitFor("vcomm_message_box_event", timeout: TimeSpan.FromSeconds(10)));
            Assert.Equal("yes_no_question_box", (string)question["Data"]["command"]);

            // Answering "0" through conn_send_question_response shows up in the completed display
            // as "answer Yes".
            Assert.True((bool)(await Call("device_and_connection", "conn_send_question_response", "0"))["Result"]);
            await WaitForDisplay("completed. Shift Solenoid B: Solenoid current 0.90 A, answer Yes.");
        }

        [Fact]
        public async Task SystemTestDeactivate_StopsTheTest()
        {
            await StartShiftSolenoidTest();

            // Deactivating ends a test that was set up but not yet run, and the display says the
            // user stopped it.
            Assert.True((bool)(await Call("vcomm", "vcomm_system_test_deactivate"))["Result"]);

            await WaitForDisplay("System test stopped by the user.");
        }

        [Fact]
        public async Task MessageBox_AVehicleThatDoesNotAnswer_IsShownAsAConnectionFailure()
        {
            await Connect();
            // The Toyota Camry does not answer, so connecting to it fails and a message box
            // follows with the failure's title.
            await Select("make", "Toyota");
            await Select("model", "Camry");

            Assert.False((bool)(await Call("vcomm", "vcomm_connect_vehicle", "Engine"))["Result"]);

            JObject message = JObject.Parse(await app.WaitFor("vcomm_message_box_event"));
            Assert.Equal("Vehicle Connection Failed", (string)message["Data"]["title"]);
        }

        [Fact]
        public async Task CancelCurrentProcess_EndsAVehicleWideScanEarly()
        {
            await Connect();
            await Call("vehicle_identification", "vcomm_set_vin", Vin);
            // The scan is started without awaiting it, so the cancel can go out while it runs; it
            // is awaited only at the end.
            Task<string> scan = app.Call("vcomm", "vcomm_read_dtc_information", "{\"isVehicleWideScan\":true}");
            // The first progress event shows the scan is running before the cancel is sent.
            await app.WaitFor("vcomm_dtc_progress_event");

            // The wait for the scan's answer looks from the latest call on, so it still finds an
            // answer that is pushed after this call starts.
            await app.Send("vcomm", "vcomm_cancel_current_process", string.Empty);

            // Between one and four of the five systems: at least the one whose progress was seen,
            // but not all of them.
            Assert.InRange(Data(JObject.Parse(await scan)).Count(), 1, 4);
        }

        [Fact]
        public async Task DisconnectVehicle_LeavesTheSystem()
        {
            await ConnectSystem("Generic Powertrain");

            Assert.True((bool)(await Call("vcomm", "vcomm_disconnect_vehicle"))["Result"]);

            // After leaving the system, a read of the current system fails.
            Assert.False((bool)(await ReadDtcs("{\"isVehicleWideScan\":false}"))["Result"]);
        }

        [Fact]
        public async Task DisconnectDevice_ClosesTheLink()
        {
            await Connect();

            Assert.True((bool)(await Call("device_and_connection", "conn_disconnect_device"))["Result"]);

            // The host's VCI shows the link was closed, not just that the answer said so.
            Assert.False(app.Host.Vci.IsConnected);
        }

        [Fact]
        public async Task VciGoesAway_PushesConnectionLost()
        {
            await Connect();

            // Host commands go through the same Dispatch as page calls; this one unplugs the VCI
            // at its address while it is connected.
            await app.Host.Dispatch("#unplug " + Host.VciAddress);

            // The app pushes the loss on its own, and its Data text contains "Lost".
            Assert.Contains("Lost", (string)JObject.Parse(await app.WaitFor("conn_lost_event"))["Data"]);
        }

        // Rule: a service takes only the reply named as it waits for (passing over others), and the VCI's unknown_command.
        [Fact]
        public async Task AeService_TakesOnlyTheReplyItWaitsFor()
        {
            // These services run on the test's own VCI, with no page call involved.
            AE_Client client = OpenVci();
            var setUnits = new AE_Service(new SetUnitsCommand("Metric"), client, null);
            // The set-units timeout is shortened to 300 so the expected failure comes quickly.
            setUnits.Command.Timeout = 300;

            // The unknown command gives 274 from the VCI's unknown_command reply; the plain
            // service on set-units gives 273 within its 300 timeout, while AE_ConfigurationService
            // with the same command gives 0, so which reply counts as the answer depends on the
            // service class.
            Assert.Equal(274, await new AE_Service(new AE_Command("no_such_command"), client, null).ExecuteServiceAsync());
            Assert.Equal(273, await setUnits.ExecuteServiceAsync());
            Assert.Equal(0, await new AE_ConfigurationService(new SetUnitsCommand("Metric"), client).ExecuteServiceAsync());
        }

        // Rule: a service of several send-receive cycles runs each of them once, before it returns.
        [Fact]
        public async Task AeService_SendReceiveMultiple_RunsItsCyclesBeforeItReturns()
        {
            // Two heart_beat cycles, 100 apart, each waiting up to 1000 for its reply.
            var heartBeat = new AE_Service(new AE_Command("heart_beat", 1000), OpenVci(), null, ServiceType.SEND_RECEIVE_MULTIPLE) { NumServiceCycles = 2, CycleTime = 100 };
            int replies = 0;
            // ResponseEvent fires once per reply; checking for two right after the await shows
            // both cycles finished before ExecuteServiceAsync returned.
            heartBeat.ResponseEvent += (sender, reply) => replies++;

            Assert.Equal(0, await heartBeat.ExecuteServiceAsync());
            Assert.Equal(2, replies);
        }

        // Rule: a service reads again past one reply that is not its own, not past every one; a receive-only service
        // without a command reads the same way.
        [Fact]
        public async Task AeService_RepliesNotItsOwn_AreReadAgainOnce()
        {
            AE_Client client = OpenVci();
            // Three heart_beat commands are sent straight through the client, so their replies are
            // already waiting when the services below start reading.
            for (int i = 0; i < 3; i++)
            {
                client.TransmitMessage(new AE_Command("heart_beat").CommandJson);
            }

            // Trace: the retrieve_vin service reads reply 1, which is not its own, reads once
            // more, meets reply 2 and fails with ERR_INVALID_RESPONSE; the service with no command
            // reads reply 3, reads once more and finds the buffer empty.
            Assert.Equal(ResponseCodes.ERR_INVALID_RESPONSE, await new AE_Service(new AE_Command("retrieve_vin", 1000), client, null, ServiceType.RECEIVE_ONLY).ExecuteServiceAsync());
            Assert.Equal(ResponseCodes.ERR_BUFFER_EMPTY, await new AE_Service(null, client, null, ServiceType.RECEIVE_ONLY).ExecuteServiceAsync());
        }

        // Rule: while the VCI reports progress, connecting to a system waits past the command's timeout.
        [Fact]
        public async Task ConnectToVehicleService_ProgressExtendsTheWaitPastTheTimeout()
        {
            AE_Client client = OpenVci();
            // The make is set first, since connecting to Generic Powertrain needs a vehicle chosen
            // on this VCI.
            await new AE_VehicleSettingsService("set_vehicle_make", "Generic OBD-II", client, null).ExecuteServiceAsync();
            var withProgress = new AE_ConnectToVehicleService("Generic Powertrain", client);
            var plain = new AE_Service(new ConnectVehicleCommand("Generic Powertrain"), client, null);
            // Both get the same shortened timeout of 200; only the service that follows progress
            // gets 0, while the plain one gives 273.
            withProgress.Command.Timeout = plain.Command.Timeout = 200;

            Assert.Equal(0, await withProgress.ExecuteServiceAsync());
            Assert.Equal(273, await plain.ExecuteServiceAsync());
        }

        // Rule: a scan's answer converts whole: a system without a status, a freeze-frame value holding a colon.
        [Fact]
        public void ReadTroubleCodesService_ConvertsASystemWithoutStatusAndValuesWithColons()
        {
            // Response is set directly, so no VCI exchange takes place and ProcessResponse
            // converts only this text. ABS has no system_status and Engine's is empty; "Time Since
            // Engine Start:00:12:30" splits at its first colon, so the value keeps "00:12:30"
            // whole.
            var service = new AE_ReadTroubleCodesService(new ScanningOptions(), OpenVci()) { Response = "{\"command\":\"retrieve_dtcs\",\"result\":\"true\",\"systems\":["
                + "{\"system_name\":\"ABS\",\"dtc_list\":[]},{\"system_name\":\"Engine\",\"system_status\":\"\",\"dtc_list\":[{\"title\":\"P0301  Cylinder 1 Misfire Detected\","
                + "\"information_list\":[\"Status:Stored\"],\"freeze_frame_list\":[{\"title\":\"Freeze Frame\",\"sensor_list\":[\"Time Since Engine Start:00:12:30\"]}]}]}]}" };

            service.ProcessResponse();

            Assert.Equal(string.Empty, service.JsonSystemTroubleCodeList[0].status);
            Assert.Equal("00:12:30", service.JsonSystemTroubleCodeList[1].troubleCodes[0].freezeFrames[0].parameterList[0].value);
        }

        // Rule: module information the VCI could not give is a failure, not an empty success.
        [Fact]
        public void RetrieveModuleInformationService_AFailedAnswer_IsAFailure()
        {
            var service = new AE_RetrieveModuleInformationService(new RetrieveModuleInformationCommand(), OpenVci())
            {
                Response = "{\"command\":\"retrieve_module_information\",\"result\":\"false\"}"
            };

            service.ProcessResponse();

            // The answer's "result":"false" turns into Result -1.
            Assert.Equal(-1, service.Result);
        }

        // Rule: a command's index goes to the VCI under the field the protocol names.
        [Fact]
        public void Commands_SendTheirIndexUnderTheProtocolsField()
        {
            // DisableActuationCommand(3) sends 3 as actuation_index, while the combobox selection
            // sends its Index as "index".
            Assert.Equal(3, (int)JObject.Parse(new DisableActuationCommand(3).CommandJson)["actuation_index"]);
            Assert.Equal(7, (int)JObject.Parse(new SystemTestComboboxSelection { Index = 7 }.CommandJson)["index"]);
        }

        // Rule: the values of several active sensors reach the page together, not one sensor at a time.
        [Fact]
        public async Task SensorUpdates_OfThreeSensors_ArePushedTogether()
        {
            await ConnectSystem("Generic Powertrain");

            // Three sensors are activated together, and a single update event must carry values
            // for all three.
            await Call("vcomm", "vcomm_activate_sensors", "[0,3,7]");

            JObject values = JObject.Parse(await app.WaitFor(Sensor));
            // The ids are sorted before comparing, since their order inside an update is not
            // checked.
            Assert.Equal(new[] { 0, 3, 7 }, values["Data"].Select(value => (int)value["paramId"]).OrderBy(id => id));
        }

        // The page signs in and connects the VCI from the device list.
        private async Task<JObject> Connect()
        {
            // Account information is set before connecting, as the page does when it signs in.
            await Call("settings", "mod_set_account_info", "{\"shopName\":\"Main Street Garage\",\"userId\":\"u-1001\",\"siteId\":\"s-17\"}");
            // Address and name come from the host's constants, so the connect reaches the host's
            // VCI.
            return await Call("device_and_connection", "conn_connect_device",
                new JObject { ["Address"] = Host.VciAddress, ["Name"] = Host.VciName, ["ObdType"] = 1, ["ConnectMethod"] = 1 }.ToString());
        }

        private async Task<JObject> ConnectSystem(string system)
        {
            await Connect();
            // The VIN is set before connecting to a system, so the truck is the selected vehicle.
            await Call("vehicle_identification", "vcomm_set_vin", Vin);
            return await Call("vcomm", "vcomm_connect_vehicle", system);
        }

        private async Task ActivateRunningEngineRpm()
        {
            // The engine is set running before connecting, and DisposeAsync moves the VCI to
            // another vehicle afterwards.
            app.Host.Vci.EngineRunning = true;
            await ConnectSystem("Engine");
            await Call("vcomm", "vcomm_activate_sensors", "[0]");
            // Waiting for a first value ensures values were flowing before any stop or pause is
            // checked.
            await Value(0);
        }

        // The value of the sensor in the next values pushed with it.
        private async Task<JToken> Value(int paramId)
        {
            // The predicate skips updates that lack this sensor, and First then picks its entry
            // out of the update that has it.
            JObject values = JObject.Parse(await app.WaitFor(Sensor, update => JObject.Parse(update)["Data"].Any(value => (int)value["paramId"] == paramId)));
            return values["Data"].First(value => (int)value["paramId"] == paramId);
        }

        // No sensor value reaches the page for a while, once what was under way has arrived.
        private async Task AssertNoSensorValues()
        {
            // The 150 delay lets values that are already under way arrive; the conn_is_connected
            // call then moves the wait's starting point past them, so only values pushed within
            // the next 500 ms count.
            await Task.Delay(150);
            await app.Send("device_and_connection", "conn_is_connected", string.Empty);
            await Assert.ThrowsAsync<TimeoutException>(() => app.WaitFor(Sensor, timeout: TimeSpan.FromMilliseconds(500)));
        }

        private async Task StartShiftSolenoidTest()
        {
            // The shift solenoid test is test "0" on Transmission, and it is ready once its choice
            // list arrives.
            await ConnectSystem("Transmission");
            await Call("vcomm", "vcomm_system_test_activate", "0");
            await app.WaitFor("vcomm_system_test_combobox_setup");
        }

        private Task<string> WaitForDisplay(string text)
        {
            // Display messages are matched by substring, with a 10-second limit for tests that run
            // in steps.
            return app.WaitFor(Display, update => ((string)JObject.Parse(update)["Data"]["message"]).Contains(text), TimeSpan.FromSeconds(10));
        }

        private Task<JObject> Select(string field, string value)
        {
            // Builds vcomm_select_make or vcomm_select_model from the field name.
            return Call("vehicle_identification", "vcomm_select_" + field, value);
        }

        private Task<JObject> ReadDtcs(string options)
        {
            return Call("vcomm", "vcomm_read_dtc_information", options);
        }

        private Task<JObject> Actuation(string action, string data)
        {
            return Call("vcomm", "vcomm_actuation_" + action, data);
        }

        // A client of the test's own VCI, as AE_VehicleConnection opens one.
        private AE_Client OpenVci()
        {
            // Open gives the VCI's two streams; reading starts before any service runs so that
            // replies are collected, and the client is kept for DisposeAsync to stop.
            var (input, output) = ownVci.Open();
            ownClient = new AE_Client(new DeviceStream(input, output));
            ownClient.StartReading();
            return ownClient;
        }

        private static JToken Code(JToken systems, string system, string code)
        {
            // Single fails when the system is missing or appears twice, and First fails when the
            // code is missing, so the test fails there instead of on a null.
            return systems.Single(s => (string)s["systemName"] == system)["troubleCodes"].First(c => (string)c["troubleCode"]["code"] == code);
        }

        private static JToken Data(JObject answer)
        {
            return answer["Data"];
        }

        private async Task<JObject> Call(string eventType, string eventName, string data = "")
        {
            // The answer is awaited under the same event name as the call and parsed into a
            // JObject.
            return JObject.Parse(await app.Call(eventType, eventName, data));
        }
    }
}
