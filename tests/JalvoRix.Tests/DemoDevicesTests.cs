/*
 * Drives the app end to end through the shared fixture, as the page would. Each test sets account
 * and settings, connects a demo device, selects a make and possibly a vehicle system. It then
 * makes named calls whose JSON answers carry Result, Data or ErrorMessage, and waits for pushed
 * events by name, optionally with a predicate and a timeout. Most tests disconnect the device at
 * the end, because the fixture and its connection are shared across the App collection. The last
 * few tests call the demo vehicle classes and the live data playback directly instead of going
 * through the fixture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VehicleDiagnostics;
using VehicleDiagnostics.BelroVio;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.DemoDevice;
using VehicleDiagnostics.DemoDevice.LiveData;
using Xunit;

namespace JalvoRix.Tests
{
    // The jobs on the Demo and Enhanced Demo devices (Ford, BMW, generic) as the page makes them, and the demo rules.
    [Collection("App")]
    public class DemoDevicesTests
    {
        /// <summary>
        /// Name of the pushed event whose Data.message carries system test display text;
        /// DisplayMessage reads it.
        /// </summary>
        private const string Display = "vcomm_system_test_update_display";
        /// <summary>
        /// Name of the pushed event whose Data is an array of sensor entries with paramId and text;
        /// SensorText reads it.
        /// </summary>
        private const string Sensor = "vcomm_sensor_update_event";

        private readonly AppFixture app;

        public DemoDevicesTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public async Task SelectModelYearEngineTransmissionTransferCaseProductLine_AreTheVehicleInfo()
        {
            await ConnectDemo("enhanced_demo");
            await Call("vehicle_identification", "vcomm_select_make", "Ford");

            // Each key serves twice: as the suffix of a vcomm_select_ call and as the field name
            // checked in the vehicle info.
            var choices = new Dictionary<string, string> { ["model"] = "Mustang", ["year"] = "2015", ["engine"] = "All", ["transmission"] = "All", ["transfer_case"] = "All", ["product_line"] = "All" };
            foreach (KeyValuePair<string, string> choice in choices)
            {
                Assert.True((bool)(await Call("vehicle_identification", "vcomm_select_" + choice.Key, choice.Value))["Result"]);
            }
            JToken info = (await Call("vehicle_identification", "vcomm_get_vehicle_info"))["Data"];

            Assert.All(choices, choice => Assert.Equal(choice.Value, (string)info[choice.Key]));
            // This group membership is what lets the next test connect to "4x4 Control CAN" on
            // Ford.
            Assert.Contains("4x4 Control CAN", info["system_list"]["other_group"].Values<string>());
            await Disconnect();
        }

        [Fact]
        public async Task ReadMilInformation_AfterTheSystemsCodes_IsOnAndStoresTheScan()
        {
            await ConnectSystem("Ford", "4x4 Control CAN");
            JObject codes = await Call("vcomm", "vcomm_read_dtc_information", "{\"isVehicleWideScan\":false}");

            JObject mil = await Call("vcomm", "vcomm_read_mil_information");

            // A system scan yields a single Data entry, and the codes are compared in the order
            // they are returned.
            Assert.Equal(new[] { "P1891-00", "P1820-00" }, codes["Data"].Single()["troubleCodes"].Select(code => (string)code["troubleCode"]["code"]));
            Assert.Equal("On", (string)mil["Data"]["milStatus"]);
            // The scan record event is awaited only after the MIL read, and its scanType names the
            // scanned system.
            JObject record = JObject.Parse(await app.WaitFor("vcomm_post_dtc_scan_record_event"));
            Assert.Equal("4x4 Control CAN", (string)record["Data"]["scanType"]);
            // The vehicle connection is dropped before the device disconnect.
            Assert.True((bool)(await Call("vcomm", "vcomm_disconnect_vehicle"))["Result"]);
            await Disconnect();
        }

        [Fact]
        public async Task ClearDtcInformation_All_ClearsEverySystemWithProgressAndARecord()
        {
            await ConnectDemo("demo");
            await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II");

            // The data "null" is passed for the clear, and the record awaited below names "Vehicle
            // Wide".
            Assert.True((bool)(await Call("vcomm", "vcomm_clear_dtc_information", "null"))["Result"]);
            // Progress is reported per system; the first progress event names Generic Powertrain.
            Assert.Equal("Generic Powertrain", (string)JObject.Parse(await app.WaitFor("vcomm_dtc_progress_event"))["Data"]["System"]);
            Assert.Equal("Vehicle Wide", (string)JObject.Parse(await app.WaitFor("vcomm_post_dtc_scan_record_event"))["Data"]["scanType"]);

            // A vehicle-wide read after the clear still returns one entry, but with no codes.
            JObject codes = await Call("vcomm", "vcomm_read_dtc_information", "{\"isVehicleWideScan\":true}");
            Assert.Empty(codes["Data"].Single()["troubleCodes"]);
            await Disconnect();
        }

        [Fact]
        public async Task RetrieveOnboardTestInformation_ReadsTheMonitorsAndTestResults()
        {
            await ConnectDemo("demo");
            await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II");

            // The answer splits monitors into Continuous and NonContinuous lists beside the
            // OnboardTestResults array.
            JToken tests = (await Call("vcomm", "vcomm_retrieve_onboard_test_information"))["Data"];

            Assert.Contains("Misfire Monitoring", tests["Continuous"].Select(monitor => (string)monitor["Title"]));
            Assert.Contains("Catalyst Monitoring", tests["NonContinuous"].Select(monitor => (string)monitor["Title"]));
            Assert.Equal("138", (string)tests["OnboardTestResults"][0]["Value"]);
            await Disconnect();
        }

        [Fact]
        public async Task ActivateSensors_PushesTheRecordedFrames_PauseHoldsThemUntilResumed()
        {
            await ConnectSystem("BMW", "Transmission 6HP");

            // The data is a JSON array of parameter ids; both 14 and 103 are activated.
            Assert.True((bool)(await Call("vcomm", "vcomm_activate_sensors", "[14,103]"))["Result"]);
            // The predicate skips any update without parameter 14; SensorText returns null for
            // those. The first value seen for 14 must be 750.
            Assert.Equal("750", SensorText(await app.WaitFor(Sensor, update => SensorText(update, 14) != null), 14));
            // A later frame reaching 775 shows the recorded frames advance.
            await app.WaitFor(Sensor, update => SensorText(update, 14) == "775");

            Assert.True((bool)(await Call("vcomm", "vcomm_pause_sensors"))["Result"]);
            await Task.Delay(300);
            // A page call made while paused; the next line expects no sensor push within 600 ms,
            // so the pause must hold across other traffic.
            await app.Send("device_and_connection", "conn_is_connected", string.Empty);
            // WaitFor throws TimeoutException when no matching event arrives in time.
            await Assert.ThrowsAsync<TimeoutException>(() => app.WaitFor(Sensor, timeout: TimeSpan.FromMilliseconds(600)));
            Assert.True((bool)(await Call("vcomm", "vcomm_unpause_sensors"))["Result"]);
            // Any of three values is accepted, because the frame shown right after resuming
            // depends on timing.
            Assert.Contains(SensorText(await app.WaitFor(Sensor, timeout: TimeSpan.FromSeconds(2)), 14), new[] { "775", "809", "851" });

            // One sensor is removed on its own before the stop-all call.
            Assert.True((bool)(await Call("vcomm", "vcomm_deactivate_single_sensor", "[103]"))["Result"]);
            Assert.True((bool)(await Call("vcomm", "vcomm_stop_all_sensors"))["Result"]);
            await Disconnect();
        }

        [Fact]
        public async Task Actuations_StartUpdateStop_AndTheOneThatDisablesItself()
        {
            await ConnectSystem("Ford", "Enhanced Powertrain CAN");

            // Actuation 0 takes On/Off values, and stop sends a null value.
            Assert.True((bool)(await Actuation("start", 0, "On"))["Result"]);
            Assert.True((bool)(await Actuation("update", 0, "Off"))["Result"]);
            Assert.True((bool)(await Actuation("stop", 0, null))["Result"]);
            // Once stopped, an update is refused with an error message instead of a Result.
            Assert.Equal("Actuation is not active", (string)(await Actuation("update", 0, "On"))["ErrorMessage"]);

            // Actuation 3 reports itself disabled through an event whose Data is its index.
            Assert.True((bool)(await Actuation("start", 3, "1000"))["Result"]);
            Assert.Equal(3, (int)JObject.Parse(await app.WaitFor("vcomm_disable_actuation_event"))["Data"]);
            // The result of actuation 5 is not checked; only the message box titled Success that
            // it triggers is.
            await Actuation("start", 5, "50.0");
            Assert.Equal("Success", (string)JObject.Parse(await app.WaitFor("vcomm_message_box_event"))["Data"]["title"]);

            Assert.True((bool)(await Call("vcomm", "vcomm_actuation_stop_all"))["Result"]);
            Assert.True((bool)(await Call("vcomm", "vcomm_stop_all_actuations_and_sensors"))["Result"]);
            await Disconnect();
        }

        [Fact]
        public async Task SystemTest_ComboboxSelection_ThenDeactivate_UpdatesTheDisplay()
        {
            await ConnectSystem("Ford", "Enhanced Powertrain CAN");

            // System test 8 answers with a combobox setup event listing its options; option 3 is
            // then chosen by index.
            Assert.True((bool)(await Call("vcomm", "vcomm_system_test_activate", "8"))["Result"]);
            JToken combobox = JObject.Parse(await app.WaitFor("vcomm_system_test_combobox_setup"))["Data"];
            Assert.Equal("Program Additional Key", (string)combobox["systemTestOptions"][3]);
            Assert.True((bool)(await Call("vcomm", "vcomm_system_test_combobox_selection", "3"))["Result"]);

            Assert.True((bool)(await Call("vcomm", "vcomm_system_test_deactivate"))["Result"]);
            // Deactivating yields two display messages, and they are awaited in this order.
            await app.WaitFor(Display, update => DisplayMessage(update) == "You have interrupted the system test.");
            await app.WaitFor(Display, update => DisplayMessage(update) == "System Test Cancelled by user.");
            await Disconnect();
        }

        [Fact]
        public async Task QuestionBox_PowerBalanceAsks_TheAnswerStartsTheGraphUntilDone()
        {
            await ConnectSystem("Ford", "Enhanced Powertrain CAN");

            // System test 10 asks a yes/no question through the message box event rather than
            // through the call's answer.
            await Call("vcomm", "vcomm_system_test_activate", "10");
            JToken question = JObject.Parse(await app.WaitFor("vcomm_message_box_event"))["Data"];
            Assert.Equal("yes_no_question_box", (string)question["command"]);
            Assert.Equal("Power Balance", (string)question["title"]);

            // the page call is done at once: the test goes on on its own until the user's Done
            await app.Send("device_and_connection", "conn_send_question_response", "yes").WaitAsync(TimeSpan.FromSeconds(10));
            // The graph setup carries six datapoint labels, and the display then lists six lines
            // joined by "<br>".
            Assert.Equal(6, JObject.Parse(await app.WaitFor("vcomm_system_test_system_graphing_setup"))["Data"]["datapoint_labels"].Count());
            string cylinders = DisplayMessage(await app.WaitFor(Display, update => DisplayMessage(update).Contains("<br>")));
            Assert.Equal(6, cylinders.Split("<br>").Length);

            // The done button ends the test, which then reports completion on the display.
            Assert.True((bool)(await Call("vcomm", "vcomm_system_test_user_input", "{\"text\":\"\",\"button\":\"done\"}"))["Result"]);
            await app.WaitFor(Display, update => DisplayMessage(update) == "Power Balance test completed.");
            await Disconnect();
        }

        [Fact]
        public async Task BatteryVoltageMonitoring_PushesTheVoltageUntilStopped()
        {
            await ConnectDemo("demo");
            await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II");

            // Voltage arrives as a pushed event. The wait allows 12 seconds, and the value must
            // fall in 11-15.
            Assert.True((bool)(await Call("device_and_connection", "conn_start_battery_voltage_monitoring"))["Result"]);
            JObject pushed = JObject.Parse(await app.WaitFor("conn_battery_voltage_event", timeout: TimeSpan.FromSeconds(12)));

            Assert.InRange((double)pushed["Data"], 11.0, 15.0);
            Assert.True((bool)(await Call("device_and_connection", "conn_stop_battery_voltage_monitoring"))["Result"]);
            await Disconnect();
        }

        [Fact]
        public async Task SelectMake_EnhancedGivesTheMakesVehicle_OtherMakesAndTheDemoGetGenericData()
        {
            // Built directly with an Enhanced device and a null second argument, so no fixture
            // call is involved.
            var enhanced = new DemoVehicleConnection(new ObdDevice { ObdType = ObdType.Enhanced }, null);
            var notes = new List<MessageResponse>();
            enhanced.OnDisplayMessageBox += notes.Add;

            // BMW has its own enhanced data, giving 24 systems and no notice.
            JsonVehicleSettings bmw = (await enhanced.SetMakeAsync("BMW")).jsonVehicleSettings;
            Assert.Equal(24, Systems(bmw).Count());
            Assert.Empty(notes);

            // Honda has no enhanced data, so it falls back to the generic powertrain and raises a
            // single notice.
            JsonVehicleSettings honda = (await enhanced.SetMakeAsync("Honda")).jsonVehicleSettings;
            Assert.Equal(new[] { "Generic Powertrain" }, Systems(honda));
            Assert.Contains("Honda only contains Generic OBD-II demo data", notes.Single().message);

            // A plain Obd device gives the generic model list even for BMW.
            var demo = new DemoVehicleConnection(new ObdDevice { ObdType = ObdType.Obd }, null);
            Assert.Equal(new[] { "Generic Vehicle" }, (await demo.SetMakeAsync("BMW")).jsonVehicleSettings.model_list);
        }

        [Fact]
        public void TroubleCodes_ListedBySystem_SystemScanReadsTheConnectedOne_VehicleWideAllOfThem()
        {
            var bmw = new DemoBmwVehicle();
            bmw.SetSystemDiagInfo(DemoBmwVehicle.ENHANCED_POWERTRAIN_B46);

            // A system scan returns the connected system's codes; a vehicle-wide scan returns one
            // "Vehicle" entry.
            JsonSystemTroubleCodes system = bmw.GetTroubleCodeInformation(new ScanningOptions { isVehicleWideScan = false }).Single();
            JsonSystemTroubleCodes vehicle = bmw.GetTroubleCodeInformation(new ScanningOptions { isVehicleWideScan = true }).Single();

            Assert.Equal("Engine", system.systemName);
            Assert.Equal(6, system.troubleCodes.Count);
            Assert.Equal("Vehicle", vehicle.systemName);
            Assert.Equal("EBCM Electronic Controller - current data signal(s) out of self-test range", vehicle.troubleCodes[0].troubleCode.description);
        }

        [Fact]
        public void ClearOneSystem_EmptiesItEverywhere_OtherSystemsKeepTheirCodesAndTheMil()
        {
            var chevy = new DemoChevyVehicle();
            chevy.SetSystemDiagInfo(DemoVehicleData.ENHANCED_POWERTRAIN_CAN);
            Assert.Equal("On", chevy.ReadMILInformation().milStatus);

            // With false, only the connected system is cleared, as the vehicle-wide read below
            // shows.
            chevy.ClearTroubleCodes(false);

            // Default ScanningOptions means a system scan, because isVehicleWideScan defaults to
            // false.
            Assert.Empty(chevy.GetTroubleCodeInformation(new ScanningOptions()).Single().troubleCodes);
            var vehicle = chevy.GetTroubleCodeInformation(new ScanningOptions { isVehicleWideScan = true });
            Assert.Empty(vehicle.Single(s => s.systemName == DemoVehicleData.ENHANCED_POWERTRAIN_CAN).troubleCodes);
            Assert.NotEmpty(vehicle.Single(s => s.systemName == DemoVehicleData.GENERIC_POWERTRAIN).troubleCodes);
            Assert.Equal("Off", chevy.ReadMILInformation().milStatus);
        }

        [Fact]
        public async Task DemoPlayback_PostsEachFrameAtItsTime_AndLoopsAfterTheLastOne()
        {
            var playback = new LiveDataDemoPlayback();
            // .Result blocks until the compressed frame file has loaded.
            Assert.True(playback.LoadLiveDataDemoData("EnhancedPowertrainFrameData.json.gz").Result);
            // Keeps the elapsed time at which each timestamp was first shown. TryAdd keeps later
            // loops from overwriting it.
            var firstShown = new Dictionary<double, long>();
            var looped = new TaskCompletionSource<long>();
            var clock = Stopwatch.StartNew();
            playback.OnFramePostEvent += (sender, frame) =>
            {
                // The lock guards the dictionary, since frames may be posted from another thread.
                lock (firstShown)
                {
                    // The loop is detected when timestamp 250 comes again after any frame past
                    // 9000 has been seen.
                    if (frame.timestamp == 250 && firstShown.Keys.Any(timestamp => timestamp > 9000))
                    {
                        looped.TrySetResult(clock.ElapsedMilliseconds);
                    }
                    firstShown.TryAdd(frame.timestamp, clock.ElapsedMilliseconds);
                }
            };

            // Not awaited, so frames can be watched while playback runs.
            playback.StartPlaybackAsync();
            // A 13-second cap makes a missing loop fail the test instead of hanging it.
            Task finished = await Task.WhenAny(looped.Task, Task.Delay(13000));
            playback.StopPlayback();

            Assert.Same(looped.Task, finished);
            // A frame may come at most 250 ms early. For example, frame 5000 must arrive at 4750
            // ms or later.
            Assert.All(firstShown, frame => Assert.True(frame.Value >= frame.Key - 250, "frame " + frame.Key + " came at " + frame.Value + " ms"));
            // Ordering by arrival time must give the same sequence as ordering by timestamp.
            Assert.Equal(firstShown.Keys.OrderBy(timestamp => timestamp), firstShown.OrderBy(frame => frame.Value).Select(frame => frame.Key));
            // The first frame's second showing must fall between 10 and 12 seconds after the
            // start.
            Assert.InRange(await looped.Task, 10000, 12000);
        }

        private static IEnumerable<string> Systems(JsonVehicleSettings settings)
        {
            // Turns system_list into a JObject and flattens each group's string values into one
            // sequence of system names.
            return JObject.FromObject(settings.system_list).Values().SelectMany(group => group.Values<string>());
        }

        private static string SensorText(string update, int paramId)
        {
            // Returns null when the update holds no entry for paramId, which lets callers use it
            // as a filter.
            return (string)JObject.Parse(update)["Data"].FirstOrDefault(sensor => (int)sensor["paramId"] == paramId)?["text"];
        }

        private static string DisplayMessage(string update)
        {
            // A missing message becomes an empty string, so the callers' equality and Contains
            // checks need no null test.
            return (string)JObject.Parse(update)["Data"]["message"] ?? string.Empty;
        }

        private Task<JObject> Actuation(string action, int index, string value)
        {
            // Sends {"index":..,"value":..}; a null value is written as JSON null.
            return Call("vcomm", "vcomm_actuation_" + action, new JObject { ["index"] = index, ["value"] = value }.ToString());
        }

        // The page connects the device, selects the make and connects to the vehicle system.
        private async Task ConnectSystem(string make, string system)
        {
            await ConnectDemo("enhanced_demo");
            await Call("vehicle_identification", "vcomm_select_make", make);
            Assert.True((bool)(await Call("vcomm", "vcomm_connect_vehicle", system))["Result"]);
        }

        // The page, signed in, lists the devices with the demo ones and connects the one at the address.
        private async Task ConnectDemo(string address)
        {
            await Call("settings", "mod_set_account_info", "{\"shopName\":\"Main Street Garage\",\"userId\":\"u-1001\",\"siteId\":\"s-17\"}");
            await Call("settings", "mod_set_diagnostics_settings", "{\"showDemoDevices\":true,\"parameterUnits\":\"English\"}");
            // Single throws unless exactly one listed device has this address.
            JToken device = (await Call("device_and_connection", "conn_get_devices"))["Data"].Single(d => (string)d["Address"] == address);
            Assert.True((bool)(await Call("device_and_connection", "conn_connect_device", device.ToString()))["Result"]);
        }

        private Task Disconnect()
        {
            return Call("device_and_connection", "conn_disconnect_device");
        }

        private async Task<JObject> Call(string eventType, string eventName, string data = "")
        {
            // The fixture returns each answer as text, which is parsed so tests can read Result,
            // Data and ErrorMessage.
            return JObject.Parse(await app.Call(eventType, eventName, data));
        }
    }
}
