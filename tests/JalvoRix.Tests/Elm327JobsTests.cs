/*
 * Drives the ELM327 adapter's OBD-II jobs by sending page events through the shared app fixture,
 * parsing each JSON answer and waiting for pushed events. The last three tests use the client
 * class directly against the test's own adapter. Helpers replay the page's order of calls: account
 * info, device list and connect in Connect, then device init, vehicle info and connecting Generic
 * Powertrain in ConnectVehicle. The host's emulated adapter is shared across the "App" collection.
 * InitializeAsync copies its codes, freeze-frame code and voltage, and DisposeAsync puts them back
 * after stopping sensors, restoring English units and disconnecting. OpenAdapter wraps the own
 * adapter's streams in Link, which records what the client sends and can delay it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Devices;
using JalvoRix.Model.LiveData;
using Newtonsoft.Json.Linq;
using VehicleDiagnostics;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.Diag.Obd2;
using VehicleDiagnostics.Services.DiagServices;
using Xunit;

namespace JalvoRix.Tests
{
    // The OBD-II jobs on the ELM327 adapter, through the host as the page makes them, then the rules of reading its
    // answers. Each test leaves the app disconnected and the adapter's vehicle as it found it.
    [Collection("App")]
    public class Elm327JobsTests : IAsyncLifetime
    {
        /// <summary>
        /// Name of the pushed live-data event. Its Data is an array of values, each with a paramId
        /// and a text; SensorText and AssertNoSensorValues both wait on it.
        /// </summary>
        private const string Sensor = "vcomm_sensor_update_event";

        private readonly AppFixture app;
        /// <summary>
        /// A separate adapter instance that only the Elm327Client tests open, through OpenAdapter;
        /// DisposeAsync closes it. xUnit builds a new test class instance for each test, so each
        /// test gets a fresh one.
        /// </summary>
        private readonly Elm327Adapter ownAdapter = new Elm327Adapter("OBDII", "00:1D:A5:68:98:8C");
        /// <summary>
        /// Set only by OpenAdapter, so it stays null in every host-level test; DisposeAsync calls
        /// StopReading through ?. for that reason.
        /// </summary>
        private ELM327Client client;
        /// <summary>
        /// Copy of the host adapter's vehicle, taken before the test and written back afterwards.
        /// </summary>
        private string[] storedCodes;
        private string[] pendingCodes;
        private string freezeFrameDtc;
        private double batteryVoltage;

        public Elm327JobsTests(AppFixture app)
        {
            this.app = app;
        }

        public Task InitializeAsync()
        {
            // ToArray copies the lists, so tests that Clear and AddRange the live lists don't
            // change the copy.
            storedCodes = app.Host.Elm327.StoredCodes.ToArray();
            pendingCodes = app.Host.Elm327.PendingCodes.ToArray();
            freezeFrameDtc = app.Host.Elm327.FreezeFrameDtc;
            batteryVoltage = app.Host.Elm327.BatteryVoltage;
            return Task.CompletedTask;
        }

        // The page leaves live data and English units, and disconnects.
        public async Task DisposeAsync()
        {
            // Runs whether or not the test connected, and no answer is checked. Live data stops
            // first, then units go back to English, which the other tests' expected texts assume,
            // then the device disconnects.
            await Call("vcomm", "vcomm_stop_all_sensors");
            await Call("device_and_connection", "conn_set_parameter_units", "English");
            await Call("device_and_connection", "conn_disconnect_device");
            // The vehicle is restored only after the disconnect, with the contents replaced in
            // place rather than the list objects swapped.
            app.Host.Elm327.StoredCodes.Clear();
            app.Host.Elm327.StoredCodes.AddRange(storedCodes);
            app.Host.Elm327.PendingCodes.Clear();
            app.Host.Elm327.PendingCodes.AddRange(pendingCodes);
            app.Host.Elm327.FreezeFrameDtc = freezeFrameDtc;
            app.Host.Elm327.BatteryVoltage = batteryVoltage;
            // Not part of the copy: it is always reset to true, which is the state every other
            // test connects with.
            app.Host.Elm327.ClearConditionsCorrect = true;
            client?.StopReading();
            ownAdapter.Close();
        }

        [Fact]
        public async Task ConnectDevice_Elm327FromTheDeviceList_OpensItsLink()
        {
            JObject answer = await Connect();

            Assert.True((bool)answer["Result"]);
            Assert.True(app.Host.Elm327.IsConnected);
        }

        [Fact]
        public async Task DeviceInit_ReadsTheAdaptersSerialNumberAndInformation()
        {
            await Connect();

            JObject answer = await Call("device_and_connection", "conn_device_init");

            Assert.True((bool)answer["Result"]);
            Assert.Equal("1139A568988B", (string)answer["Data"]["SerialNumber"]);
            Assert.Equal("OBDIIr1.0", (string)answer["Data"]["ProtocolVersion"]);
        }

        [Fact]
        public async Task GetSettings_AnswersTheAdaptersFirmwareAndTheGenericMake()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");

            JObject answer = await Call("device_and_connection", "conn_get_settings");

            Assert.Equal("STN2255v5.6.19", (string)answer["Data"]["ScantoolVersion"]);
            Assert.Equal(new[] { "Generic OBD-II" }, answer["Data"]["MakeList"].Values<string>());
        }

        [Fact]
        public async Task SetParameterUnits_ChangesTheUnitsOfLiveValues()
        {
            await ConnectVehicle();
            // The sensor is activated before the unit switch, so each SensorText below needs a new
            // pushed value with the converted text.
            await Call("vcomm", "vcomm_activate_single_sensor", "70");

            Assert.True((bool)(await Call("device_and_connection", "conn_set_parameter_units", "Metric"))["Result"]);
            // Parameter 70 reads 22 in Metric and 71.6 in English: 22 × 1.8 + 32 = 71.6. This
            // shows the pushed value itself is converted, not just relabelled.
            await SensorText(70, "22");
            await Call("device_and_connection", "conn_set_parameter_units", "English");
            await SensorText(70, "71.6");
        }

        [Fact]
        public async Task SendQuestionResponse_IsTakenWhileConnected()
        {
            await Connect();

            Assert.True((bool)(await Call("device_and_connection", "conn_send_question_response", "yes"))["Result"]);
        }

        [Fact]
        public async Task GetBatteryVoltage_ReadsTheAdaptersVoltage()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");

            JObject answer = await Call("device_and_connection", "conn_get_battery_voltage");

            Assert.Equal("12.6V", (string)answer["Data"]);
        }

        [Fact]
        public async Task BatteryVoltageMonitoring_PushesTheAdaptersVoltage()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");
            // Set before monitoring starts, so the first pushed event must carry 13.9V rather than
            // the 12.6V that the plain read answers.
            app.Host.Elm327.BatteryVoltage = 13.9;

            await Call("device_and_connection", "conn_start_battery_voltage_monitoring");

            Assert.Equal("13.9V", (string)JObject.Parse(await app.WaitFor("conn_battery_voltage_event"))["Data"]);
            // Monitoring is stopped here because DisposeAsync doesn't stop it.
            await Call("device_and_connection", "conn_stop_battery_voltage_monitoring");
        }

        [Fact]
        public async Task GetVehicleInfo_ReadsTheVinFromTheVehicle()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");

            JObject answer = await Call("vehicle_identification", "vcomm_get_vehicle_info");

            Assert.Equal(app.Host.Elm327.Vin, (string)answer["Data"]["vin"]);
            Assert.Equal("Generic OBD-II", (string)answer["Data"]["make"]);
        }

        [Fact]
        public async Task GetVin_ReadsTheVehiclesVin_WhichTheScanRecordCarries()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");

            JObject answer = await Call("vehicle_identification", "vcomm_get_vin");

            Assert.Equal(app.Host.Elm327.Vin, (string)answer["Data"]);
            await Call("vcomm", "vcomm_connect_vehicle", "Generic Powertrain");
            await ReadCodes();
            // Here app.Call is also given the scan-record event's name, and the text it returns is
            // parsed as that record. A record posted after the codes were read must carry the VIN
            // that vcomm_get_vin answered.
            JObject record = JObject.Parse(await app.Call("vcomm", "vcomm_read_mil_information", string.Empty, "vcomm_post_dtc_scan_record_event"));
            Assert.Equal(app.Host.Elm327.Vin, (string)record["Data"]["vin"]);
        }

        [Fact]
        public async Task SetVin_TakesTheVehiclesVinAndRefusesAnother()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");

            Assert.True((bool)(await Call("vehicle_identification", "vcomm_set_vin", app.Host.Elm327.Vin))["Result"]);
            // A VIN that differs from the emulated vehicle's is refused, and the refusal still
            // carries the vehicle's own VIN in Data.vin.
            JObject other = await Call("vehicle_identification", "vcomm_set_vin", "1FTFW1ET5DFC10312");
            Assert.False((bool)other["Result"]);
            Assert.Equal(app.Host.Elm327.Vin, (string)other["Data"]["vin"]);
        }

        [Fact]
        public async Task SelectMakeAndYear_KeepTheGenericVehicle()
        {
            await Connect();

            Assert.Equal("Generic OBD-II", (string)(await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II"))["Data"]["make"]);
            Assert.Equal("2015", (string)(await Call("vehicle_identification", "vcomm_select_year", "2015"))["Data"]["year"]);
        }

        [Fact]
        public async Task ConnectVehicle_GenericPowertrain_AnswersTheSupportedSensors()
        {
            JObject answer = await ConnectVehicle();

            Assert.True((bool)answer["Result"]);
            // Ids are compared as ints. One id must be listed and one must be absent, so the list
            // is filtered to what the vehicle supports.
            Assert.Contains(12, answer["Data"]["sensors"].Select(sensor => (int)sensor["paramId"]));
            Assert.DoesNotContain(0x5C, answer["Data"]["sensors"].Select(sensor => (int)sensor["paramId"]));
        }

        [Fact]
        public async Task ConnectVehicle_ASystemOtherThanGenericPowertrain_IsNotSupported()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");

            // Any system name other than Generic Powertrain gets this error text.
            JObject answer = await Call("vcomm", "vcomm_connect_vehicle", "Transmission Control Module");

            Assert.False((bool)answer["Result"]);
            Assert.Equal("System Not Supported", (string)answer["ErrorMessage"]);
        }

        [Fact]
        public async Task DisconnectVehicle_EndsTheSessionAndItsLiveValues()
        {
            await ConnectVehicle();
            // vcomm_activate_sensors takes a JSON array of ids as a string;
            // vcomm_activate_single_sensor, used elsewhere, takes a bare number.
            await Call("vcomm", "vcomm_activate_sensors", "[12]");
            // Waiting for a first value proves the stream had started, so the silence checked
            // after the disconnect is caused by it.
            await SensorText(12);

            Assert.True((bool)(await Call("vcomm", "vcomm_disconnect_vehicle"))["Result"]);

            await AssertNoSensorValues();
        }

        [Fact]
        public async Task ReadDtcInformation_ReadsStoredPendingAndPermanentCodesWithTheFreezeFrameOfTheirHexCode()
        {
            await ConnectVehicle();

            JToken system = (await ReadCodes())["Data"][0];

            // Order matters: Assert.Equal compares the codes in the order the answer lists them.
            Assert.Equal(new[] { "P0A80", "P0171", "P0300", "P0420" }, Codes(system));
            JToken misfire = Code(system, "P0300");
            Assert.Equal("Random/Multiple Cylinder Misfire Detected", (string)misfire["troubleCode"]["description"]);
            // One code can carry combined status text; P0300 is both active and permanent here,
            // while P0420 is only pending.
            Assert.Equal("Active & Permanent", (string)misfire["troubleCode"]["status"]);
            Assert.Equal("Pending", (string)Code(system, "P0420")["troubleCode"]["status"]);
            // Single fails unless exactly one freeze frame comes back, and it belongs to P0A80.
            JToken frame = Code(system, "P0A80")["freezeFrames"].Single();
            Assert.Equal("Freeze Frame for DTC P0A80", (string)frame["title"]);
            Assert.Equal("700 rpm", (string)frame["parameterList"].Single(p => (string)p["name"] == "Engine RPM")["value"]);
        }

        [Fact]
        public async Task ReadMilInformation_AnswersTheMilAndPostsTheScanRecord()
        {
            await ConnectVehicle();
            await ReadCodes();

            JObject answer = await Call("vcomm", "vcomm_read_mil_information");

            Assert.Equal("On", (string)answer["Data"]["milStatus"]);
            Assert.Contains("Engine run time while MIL is activated", answer["Data"]["milInformation"].Select(item => (string)item["name"]));
            JObject record = JObject.Parse(await app.WaitFor("vcomm_post_dtc_scan_record_event"));
            Assert.Equal(app.Host.Elm327.Vin, (string)record["Data"]["vin"]);
            Assert.Equal("P0A80", (string)record["Data"]["systems"][0]["troubleCodes"][0]["troubleCode"]["code"]);
        }

        [Fact]
        public async Task ClearDtcInformation_ThenReadingAgainFindsNoCodesAndTheMilOff()
        {
            await ConnectVehicle();

            // The "all" argument clears every code. Re-reading afterwards must find none, and the
            // MIL off.
            JObject answer = await Call("vcomm", "vcomm_clear_dtc_information", "all");

            Assert.True((bool)answer["Result"]);
            JToken system = (await ReadCodes())["Data"][0];
            Assert.Empty(system["troubleCodes"]);
            Assert.Equal("No emissions related Diagnostic Trouble Codes present", (string)system["status"]);
            Assert.Equal("Off", (string)(await Call("vcomm", "vcomm_read_mil_information"))["Data"]["milStatus"]);
        }

        [Fact]
        public async Task RetrieveEmissionMonitors_AnswersTheMonitorsSinceCodesCleared()
        {
            await ConnectVehicle();

            JObject answer = await Call("vcomm", "vcomm_retrieve_emission_monitors");

            Assert.Equal("Complete", Monitor(answer["Data"]["Continuous"], "Misfire Monitoring"));
            Assert.Equal("Not Supported", Monitor(answer["Data"]["NonContinuous"], "Secondary Air System Monitoring"));
            Assert.Equal("Not Completed", Monitor(answer["Data"]["NonContinuous"], "Evaporative System Monitoring"));
        }

        [Fact]
        public async Task RetrieveEmissionMonitorsCycle_AnswersTheMonitorsOfThisDrivingCycle()
        {
            await ConnectVehicle();

            JObject answer = await Call("vcomm", "vcomm_retrieve_emission_monitors_cycle");

            Assert.True((bool)answer["Result"]);
            Assert.True((bool)(await Call("vcomm", "vcomm_emission_monitors_cycle_support"))["Data"]);
            Assert.Equal("Not Completed", Monitor(answer["Data"]["NonContinuous"], "EGR System Monitoring"));
            Assert.Equal("Not Supported", Monitor(answer["Data"]["NonContinuous"], "Heated Catalyst Monitoring"));
        }

        [Fact]
        public async Task RetrieveOnboardTestInformation_ReadsEveryTestOfEveryMonitor()
        {
            await ConnectVehicle();

            JToken results = (await Call("vcomm", "vcomm_retrieve_onboard_test_information"))["Data"]["OnboardTestResults"];

            // Exactly five results are expected. Indexes 1 and 2 are taken by position, so the
            // answer's order matters.
            Assert.Equal(5, results.Count());
            Assert.Equal("($01) Exhaust Gas Sensor Monitor Bank 1 – Sensor 1", (string)results[1]["TestId"]);
            // Value, Min, Max and Units are all compared as strings, the unit being the raw "$10".
            Assert.Equal(new[] { "82", "0", "200", "$10" }, new[] { "Value", "Min", "Max", "Units" }.Select(key => (string)results[1][key]));
            Assert.Equal("3358", (string)results[2]["Value"]);
        }

        [Fact]
        public async Task ActivateSensors_PushesTheirLiveValues()
        {
            await ConnectVehicle();

            Assert.True((bool)(await Call("vcomm", "vcomm_activate_sensors", "[12,13]"))["Result"]);

            // InvariantCulture makes the decimal point parse the same on any machine. The engine
            // speed must fall between 800 and 2200.
            Assert.InRange(double.Parse(await SensorText(12), System.Globalization.CultureInfo.InvariantCulture), 800, 2200);
            await SensorText(13);
        }

        [Fact]
        public async Task ActivateSingleSensor_PushesItsLiveValue()
        {
            await ConnectVehicle();

            Assert.True((bool)(await Call("vcomm", "vcomm_activate_single_sensor", "66"))["Result"]);

            Assert.Equal("12.6", await SensorText(66));
        }

        [Fact]
        public async Task DeactivateSensors_StopsTheirValues()
        {
            await ConnectVehicle();
            await Call("vcomm", "vcomm_activate_sensors", "[12,13]");
            await SensorText(12);

            // Sensor 13 is dropped through the single-sensor event and 12 through the list event,
            // so both routes must stop their values.
            await Call("vcomm", "vcomm_deactivate_single_sensor", "[13]");
            await Call("vcomm", "vcomm_deactivate_sensors", "[12]");

            await AssertNoSensorValues();
        }

        [Fact]
        public async Task PauseAndUnpauseSensors_StopAndRestartTheirValues()
        {
            await ConnectVehicle();
            await Call("vcomm", "vcomm_activate_sensors", "[12]");
            await SensorText(12);

            // While paused no update may arrive; after unpausing the same sensor, 12, must push
            // again without being reactivated.
            Assert.True((bool)(await Call("vcomm", "vcomm_pause_sensors"))["Result"]);
            await AssertNoSensorValues();
            Assert.True((bool)(await Call("vcomm", "vcomm_unpause_sensors"))["Result"]);
            await SensorText(12);
        }

        [Fact]
        public async Task StopAllSensors_StopsEveryValue()
        {
            await ConnectVehicle();
            await Call("vcomm", "vcomm_activate_sensors", "[12,13,70]");
            // Waiting for 70, the last of three, before stopping, so all three were likely
            // running.
            await SensorText(70);

            Assert.True((bool)(await Call("vcomm", "vcomm_stop_all_sensors"))["Result"]);

            await AssertNoSensorValues();
        }

        [Fact]
        public async Task CancelCurrentProcess_SendsTheAdapterNothingThatSpoilsTheNextAnswer()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");

            // Sent with app.Send, so no answer is parsed. The check is that the next battery read
            // still answers 12.6V.
            await app.Send("vcomm", "vcomm_cancel_current_process", string.Empty);

            Assert.Equal("12.6V", (string)(await Call("device_and_connection", "conn_get_battery_voltage"))["Data"]);
        }

        [Fact]
        public async Task DisconnectDevice_ClosesTheAdaptersLink()
        {
            await ConnectVehicle();

            Assert.True((bool)(await Call("device_and_connection", "conn_disconnect_device"))["Result"]);

            // Both the page's query and the emulated adapter must agree that the link is closed.
            Assert.False((bool)(await Call("device_and_connection", "conn_is_connected"))["Result"]);
            Assert.False(app.Host.Elm327.IsConnected);
        }

        [Fact]
        public async Task AdapterGoesAway_PushesConnectionLostOnce_AlsoAfterAReconnect()
        {
            // Connect, disconnect and connect again, then ConnectVehicle connects once more.
            // Several connections have been made before the link is lost, and only one loss event
            // may follow.
            await Connect();
            await Call("device_and_connection", "conn_disconnect_device");
            await Connect();
            await ConnectVehicle();
            await Call("vcomm", "vcomm_activate_sensors", "[12]");
            // Recording is started so the loss can be seen stopping it.
            await Call("live_data", "mod_trigger_live_data_recording", "2018 Generic Vehicle");
            // Everything logged before the unplug is skipped below, so only conn_lost_event lines
            // written after it are counted, and there must be exactly one.
            int before = app.Lines.Count;

            // The host's "#unplug" command takes the adapter away at its address.
            await app.Host.Dispatch("#unplug " + Host.Elm327Address);

            Assert.Contains("Lost the Bluetooth link", (string)JObject.Parse(await app.WaitFor("conn_lost_event"))["Data"]);
            Assert.Single(app.Lines.Skip(before), line => line.StartsWith("js notifyJS(\"conn_lost_event\"", StringComparison.Ordinal));
            Assert.False(Xamarin.Forms.DependencyService.Get<LiveDataManager>().IsRecording);
        }

        [Fact]
        public async Task GetVehicleInfo_AdapterGoneBeforeTheVehicleIsReached_AnswersTheLostLink()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");
            // Unplugged after device init but before any vehicle request, so the vehicle-info call
            // meets a dead link.
            await app.Host.Dispatch("#unplug " + Host.Elm327Address);

            JObject answer = await Call("vehicle_identification", "vcomm_get_vehicle_info");

            Assert.False((bool)answer["Result"]);
            Assert.Equal("Lost communications with vehicle interface", (string)answer["ErrorMessage"]);
        }

        // The rules of the adapter's answers.

        [Fact]
        public async Task ReadDtcInformation_CodesOverSeveralCanFrames_AreAllReadInOrder()
        {
            // Seven stored codes are more than one CAN frame carries, so the reader has to join
            // the frames in order.
            string[] codes = { "P0101", "P0A0F", "C0035", "B1A2B", "U0100", "P2BAD", "P0442" };
            app.Host.Elm327.StoredCodes.Clear();
            app.Host.Elm327.StoredCodes.AddRange(codes);
            app.Host.Elm327.PendingCodes.Clear();
            // A null freeze-frame code leaves the adapter without freeze-frame data, as the next
            // test relies on too.
            app.Host.Elm327.FreezeFrameDtc = null;
            await ConnectVehicle();

            // P0300 is expected after the seven although it is in neither list set here; pending
            // codes were cleared, so nothing else is added.
            Assert.Equal(codes.Append("P0300"), Codes((await ReadCodes())["Data"][0]));
        }

        [Fact]
        public async Task ReadDtcInformation_FreezeFrameNoData_ReadsTheCodesWithoutFreezeFrame()
        {
            app.Host.Elm327.FreezeFrameDtc = null;
            await ConnectVehicle();

            JToken system = (await ReadCodes())["Data"][0];

            Assert.True((bool)system["result"]);
            // Four codes are still read and the result is true, even though every code has an
            // empty freezeFrames list.
            Assert.Equal(4, system["troubleCodes"].Count());
            Assert.All(system["troubleCodes"], code => Assert.Empty(code["freezeFrames"]));
        }

        [Fact]
        public async Task ClearDtcInformation_RefusedByTheEcu_AnswersTheNegativeAnswerAndKeepsTheCodes()
        {
            // Set before connecting so the ECU refuses the clear; DisposeAsync sets it back to
            // true.
            app.Host.Elm327.ClearConditionsCorrect = false;
            await ConnectVehicle();

            JObject answer = await Call("vcomm", "vcomm_clear_dtc_information", "all");

            Assert.False((bool)answer["Result"]);
            Assert.Equal("Conditions Not Correct 0x22", (string)answer["ErrorMessage"]);
            // Besides the negative answer, the page is sent a message box titled Clear Codes.
            Assert.Equal("Clear Codes", (string)JObject.Parse(await app.WaitFor("vcomm_message_box_event"))["Data"]["title"]);
            // The refused clear leaves all four codes readable.
            Assert.Equal(4, (await ReadCodes())["Data"][0]["troubleCodes"].Count());
        }

        // Rule: the client sends the adapter the command and the value its caller asks for.
        [Fact]
        public async Task Elm327Client_SendsTheCommandAndValueAskedFor()
        {
            Link link = OpenAdapter();

            // A parameter with no value goes out as the bare AT command.
            await client.WriteConfigurationParameterAsync(ConfigurationParameters.WARM_RESET);
            // The value byte F1 is appended in hex, giving ATSRF1.
            await client.WriteConfigurationParameterAsync(ConfigurationParameters.RECV_ADDRESS, new byte[] { 0xF1 });
            // Mode 01, PID 00, then the 3 passed as the second argument, giving "01003".
            await client.ExecuteVcommServiceAsync(new DiagService(new ObdCommand(0x01, 0x00)), 3);

            // Link records each message exactly as the client sends it, terminators included.
            Assert.Equal(new[] { "ATWS\r\r", "ATSRF1\r\r", "01003\r" }, link.Sent);
            // OpenAdapter already started reading, so a second StartReading answers DEVICE_IN_USE.
            Assert.Equal(ResponseCodes.DEVICE_IN_USE, client.StartReading());
        }

        // Rule: with auto-detect, setting the protocol waits for an adapter that answers after 3 s.
        [Fact]
        public async Task Elm327Client_SetProtocolWithAutoDetect_WaitsForASlowAnswer()
        {
            // Link holds each message back 4500 ms, longer than 3 s, so the answer reaches the
            // client late. Success (0) shows the auto-detect wait is long enough.
            OpenAdapter().Delay = 4500;
            client.AutoDetectProtocol = true;

            Assert.Equal(0, await client.WriteConfigurationParameterAsync(ConfigurationParameters.SET_PROTOCOL, (byte)6));
        }

        // Rule: a read with one retry reads again once the first read has timed out.
        [Fact]
        public void Elm327Client_ReceiveWithOneRetry_ReadsAgainAfterATimeout()
        {
            OpenAdapter();
            // Not awaited: the adapter is asked for ATRV only 1500 ms in. The first 1000 ms read
            // times out with nothing, and the single retry (1000 to 2000 ms) is the only one that
            // can see the reply.
            Task.Delay(1500).ContinueWith(_ => client.TransmitCommand("ATRV"));

            Assert.Equal(0, client.ReceiveMessage(out string reply, 1000, 1));
            // Only the end of the reply is checked.
            Assert.EndsWith("12.6V", reply);
        }

        // The test's own adapter, as VehicleConnection opens one, behind a link that notes what the client sends.
        private Link OpenAdapter()
        {
            // Open returns the adapter's input and output streams as a tuple, which Link wraps.
            var (input, output) = ownAdapter.Open();
            var link = new Link(input, output);
            client = new ELM327Client(link);
            // Reading starts before the link is returned, so tests can send and receive at once.
            client.StartReading();
            return link;
        }

        // The page, signed in, lists the devices and connects the ELM327 from the list.
        private async Task<JObject> Connect()
        {
            // Account info is sent first, so the page is signed in before it lists the devices.
            await Call("settings", "mod_set_account_info", "{\"shopName\":\"Main Street Garage\",\"userId\":\"u-1001\",\"siteId\":\"s-17\"}");
            // Single fails the test unless the list holds exactly one device at the ELM327's
            // address.
            JToken device = (await Call("device_and_connection", "conn_get_devices"))["Data"].Single(d => (string)d["Address"] == Host.Elm327Address);
            Assert.Equal(0, (int)device["ObdType"]);
            // The whole device object from the list is passed back as the connect argument.
            return await Call("device_and_connection", "conn_connect_device", device.ToString());
        }

        // Connects the device, initialises it, reads the vehicle's identification and connects to Generic Powertrain.
        private async Task<JObject> ConnectVehicle()
        {
            await Connect();
            await Call("device_and_connection", "conn_device_init");
            await Call("vehicle_identification", "vcomm_get_vehicle_info");
            return await Call("vcomm", "vcomm_connect_vehicle", "Generic Powertrain");
        }

        private Task<JObject> ReadCodes()
        {
            // isVehicleWideScan false limits the read to the connected system; the answer's Data
            // is a list of systems.
            return Call("vcomm", "vcomm_read_dtc_information", "{\"isVehicleWideScan\":false}");
        }

        // The text of the next live value pushed for the parameter (the next one with that text, if given).
        private async Task<string> SensorText(int paramId, string text = null)
        {
            // Waits up to 10 s for an update holding a value for the parameter, and, when text is
            // given, with that exact text.
            string update = await app.WaitFor(Sensor, json => JObject.Parse(json)["Data"].Any(value => (int)value["paramId"] == paramId && (text == null || (string)value["text"] == text)), TimeSpan.FromSeconds(10));
            // The same update is parsed again, and the last matching value in it is returned.
            return (string)JObject.Parse(update)["Data"].Last(value => (int)value["paramId"] == paramId && (text == null || (string)value["text"] == text))["text"];
        }

        private async Task AssertNoSensorValues()
        {
            // A 200 ms pause lets updates already under way arrive before the silence check.
            await Task.Delay(200);
            await app.Send("device_and_connection", "conn_is_connected", string.Empty);
            // Passes only if WaitFor finds no sensor update within 500 ms and throws
            // TimeoutException.
            await Assert.ThrowsAsync<TimeoutException>(() => app.WaitFor(Sensor, timeout: TimeSpan.FromMilliseconds(500)));
        }

        private async Task<JObject> Call(string eventType, string eventName, string data = "")
        {
            // Every answer is parsed as one JSON object; data defaults to an empty string.
            return JObject.Parse(await app.Call(eventType, eventName, data));
        }

        private static string[] Codes(JToken system)
        {
            // Codes are kept in the answer's order, which the order-sensitive assertions need.
            return system["troubleCodes"].Select(code => (string)code["troubleCode"]["code"]).ToArray();
        }

        private static JToken Code(JToken system, string code)
        {
            // Single throws if the code is missing or appears more than once.
            return system["troubleCodes"].Single(c => (string)c["troubleCode"]["code"] == code);
        }

        private static string Monitor(JToken monitors, string title)
        {
            // Same rule for monitors: the title must appear exactly once in the given group.
            return (string)monitors.Single(monitor => (string)monitor["Title"] == title)["Status"];
        }

        // The serial link to the adapter: it notes each message sent and hands it on after Delay ms.
        private class Link : DeviceStream, IDeviceCommunications
        {
            /// <summary>
            /// Every message is recorded in the order sent, including delayed ones, before it is
            /// passed on.
            /// </summary>
            public readonly List<string> Sent = new List<string>();
            /// <summary>
            /// At 0, the default, messages pass straight through.
            /// </summary>
            public int Delay;

            public Link(Stream input, Stream output) : base(input, output)
            {
            }

            /// <summary>
            /// Declared with new, and Link lists IDeviceCommunications itself, so calls through
            /// that interface for this signature reach this version. A call typed as DeviceStream
            /// still reaches the base method.
            /// </summary>
            public new int TransmitData(string message)
            {
                Sent.Add(message);
                if (Delay == 0)
                {
                    return base.TransmitData(message);
                }
                // When delayed, the send runs later in the background, 0 is answered at once, and
                // the real send's result is dropped.
                Task.Delay(Delay).ContinueWith(_ => base.TransmitData(message));
                return 0;
            }
        }
    }
}
