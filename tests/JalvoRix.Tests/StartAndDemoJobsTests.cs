/*
 * Checks how the app starts and runs each job on the demo devices, calling the host's page
 * handlers the way the page does and parsing every JSON answer. Most tests build their state from
 * the start with ConnectDemo, which stores an account, turns the demo devices on, finds the device
 * by address in the device list and connects it. Vehicle tests then select the make and set the
 * VIN, in that order, before they connect to a system or read codes. Device and Addresses pick
 * entries out of the device list by Address, and progress events are awaited with filters on their
 * Data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalvoRix.Tests
{
    // The start of the app and the jobs on the demo devices, through the host as the page makes them.
    [Collection("App")]
    public class StartAndDemoJobsTests
    {
        /// <summary>
        /// VIN set on the demo vehicle and expected back from vcomm_get_vin.
        /// </summary>
        private const string Vin = "1FTFW1ET5DFC10312";

        private readonly AppFixture app;

        public StartAndDemoJobsTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void Start_ShowsTheMainPageWithTheWebApp()
        {
            // Compares only the first two printed lines: the main page shown, then the web app
            // loaded from the Android asset folder.
            Assert.Equal(new[] { "page JalvoRix.Views.MainPage", "url file:///android_asset/index.html" }, app.Lines.Take(2));
        }

        [Fact]
        public async Task SetDiagnosticsSettings_ShowDemoDevices_AddsThemToTheDeviceList()
        {
            // Switched off first, so the list is checked without the demo entries before they are
            // turned on.
            await SetShowDemoDevices(false);
            Assert.DoesNotContain("demo", Addresses(await Call("device_and_connection", "conn_get_devices")));

            // The settings call answers Result true, and the demo address then appears in the
            // list.
            Assert.True((bool)(await SetShowDemoDevices(true))["Result"]);
            Assert.Contains("demo", Addresses(await Call("device_and_connection", "conn_get_devices")));
        }

        [Fact]
        public async Task GetDevices_ListsThePairedAdaptersAndTheDemoDevicesWithNicknames()
        {
            await SetShowDemoDevices(true);

            JToken devices = (await Call("device_and_connection", "conn_get_devices"))["Data"];

            // The two demo devices are listed by their own addresses, each with a nickname.
            Assert.Equal("Demo", (string)Device(devices, "demo")["Nickname"]);
            Assert.Equal("Enhanced Demo", (string)Device(devices, "enhanced_demo")["Nickname"]);
            // The two paired adapters report different ObdType values, 0 and 1.
            Assert.Equal(0, (int)Device(devices, Host.Elm327Address)["ObdType"]);
            Assert.Equal(1, (int)Device(devices, Host.VciAddress)["ObdType"]);
        }

        [Fact]
        public async Task RenameDevice_GivesTheDeviceItsNickname()
        {
            // The device is sent with its address, its name and the new nickname.
            string device = new JObject { ["Address"] = Host.Elm327Address, ["Name"] = Host.Elm327Name, ["Nickname"] = "Bay 3 scanner" }.ToString();

            Assert.True((bool)(await Call("device_and_connection", "conn_rename_device", device))["Result"]);
            JToken devices = (await Call("device_and_connection", "conn_get_devices"))["Data"];
            // The list read afterwards shows the nickname on the device with that address.
            Assert.Equal("Bay 3 scanner", (string)Device(devices, Host.Elm327Address)["Nickname"]);
        }

        [Fact]
        public async Task ConnectDevice_Demo_Connects()
        {
            JObject answer = await ConnectDemo("demo");

            Assert.True((bool)answer["Result"]);
        }

        [Fact]
        public async Task IsConnected_AfterConnecting_IsTrue()
        {
            await ConnectDemo("demo");

            Assert.True((bool)(await Call("device_and_connection", "conn_is_connected"))["Result"]);
        }

        [Fact]
        public async Task DeviceInit_ReadsTheDevice()
        {
            await ConnectDemo("demo");

            JObject answer = await Call("device_and_connection", "conn_device_init");

            Assert.True((bool)answer["Result"]);
            // A device read through init has a serial number that is neither null nor empty.
            Assert.False(string.IsNullOrEmpty((string)answer["Data"]["SerialNumber"]));
        }

        [Fact]
        public async Task GetSettings_ReadsTheDeviceSettings()
        {
            await ConnectDemo("demo");

            JObject answer = await Call("device_and_connection", "conn_get_settings");

            Assert.True((bool)answer["Result"]);
            // The device settings' MakeList includes the make the vehicle tests select.
            Assert.Contains("Generic OBD-II", answer["Data"]["MakeList"].Values<string>());
        }

        [Fact]
        public async Task GetBatteryVoltage_ReadsTheVehiclesBattery()
        {
            await ConnectDemo("demo");
            // The make is selected first, since the voltage is read from the vehicle.
            await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II");

            JObject answer = await Call("device_and_connection", "conn_get_battery_voltage");

            // Accepts any reading from 11 to 15 volts.
            Assert.InRange((double)answer["Data"], 11.0, 15.0);
        }

        [Fact]
        public async Task SelectMake_SelectsTheVehicle()
        {
            await ConnectDemo("demo");

            JObject answer = await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II");

            Assert.Equal("Generic OBD-II", (string)answer["Data"]["make"]);
        }

        [Fact]
        public async Task SetVin_SetsTheVehiclesVin()
        {
            await ConnectDemo("demo");
            await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II");

            JObject answer = await Call("vehicle_identification", "vcomm_set_vin", Vin);

            // The answer echoes the VIN that was set.
            Assert.Equal(Vin, (string)answer["Data"]["vin"]);
        }

        [Fact]
        public async Task GetVin_ReadsTheVinSet()
        {
            await ConnectDemo("demo");
            await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II");
            await Call("vehicle_identification", "vcomm_set_vin", Vin);

            JObject answer = await Call("vehicle_identification", "vcomm_get_vin");

            Assert.Equal(Vin, (string)answer["Data"]);
        }

        [Fact]
        public async Task ConnectVehicle_GenericPowertrain_ConnectsWithProgress()
        {
            await ConnectDemo("demo");
            await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II");

            // Generic Powertrain is the system connected on the generic make; the answer's sensors
            // list must not be empty.
            JObject answer = await Call("vcomm", "vcomm_connect_vehicle", "Generic Powertrain");

            Assert.True((bool)answer["Result"]);
            Assert.NotEmpty(answer["Data"]["sensors"]);
            // Waits for a progress event whose Data is 91%, one of the steps the demo connect
            // reports.
            await app.WaitFor("vcomm_connect_to_system_progress_event", progress => (string)JObject.Parse(progress)["Data"] == "91%");
        }

        [Fact]
        public async Task ReadDtcInformation_ReadsTheCodesOfTheConnectedSystem()
        {
            await ConnectDemo("demo");
            await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II");
            await Call("vcomm", "vcomm_connect_vehicle", "Generic Powertrain");

            JObject answer = await Call("vcomm", "vcomm_read_dtc_information", "{\"isVehicleWideScan\":false}");

            Assert.Contains("P0420", answer["Data"][0]["troubleCodes"].Select(code => (string)code["troubleCode"]["code"]));
        }

        [Fact]
        public async Task ReadDtcInformation_EnhancedDemo_ScansEverySystemWithProgress()
        {
            await ConnectDemo("enhanced_demo");
            // The enhanced demo with this make scans several systems, which the vehicle-wide scan
            // walks through.
            await Call("vehicle_identification", "vcomm_select_make", "Chevrolet");

            JObject answer = await Call("vcomm", "vcomm_read_dtc_information", "{\"isVehicleWideScan\":true}");

            Assert.Contains("Transmission Control Module", answer["Data"].Select(system => (string)system["systemName"]));
            // A progress event names each system as it is scanned; the wait is for the
            // transmission module's event.
            await app.WaitFor("vcomm_dtc_progress_event", progress => (string)JObject.Parse(progress)["Data"]["System"] == "Transmission Control Module");
        }

        [Fact]
        public async Task DisconnectDevice_EndsTheConnection()
        {
            await ConnectDemo("demo");

            JObject answer = await Call("device_and_connection", "conn_disconnect_device");

            Assert.True((bool)answer["Result"]);
            // After the disconnect, the connected check answers Result false.
            Assert.False((bool)(await Call("device_and_connection", "conn_is_connected"))["Result"]);
        }

        [Theory]
        [InlineData("device_and_connection", "conn_get_settings")]
        [InlineData("device_and_connection", "conn_get_battery_voltage")]
        [InlineData("vehicle_identification", "vcomm_set_vin")]
        public async Task DeviceJobs_WithNoDeviceConnected_AnswerThatTheyFailed(string eventType, string eventName)
        {
            // Disconnected first, so no device is connected. All three jobs get the VIN as data
            // and each must still answer Result false.
            await Call("device_and_connection", "conn_disconnect_device");

            Assert.False((bool)(await Call(eventType, eventName, Vin))["Result"]);
        }

        [Fact]
        public async Task GetAppVersion_AnswersTheVersion()
        {
            JObject answer = await Call("settings", "mod_get_app_version");

            // The version is three dot-separated numbers, such as 1.2.3.
            Assert.Matches(@"^\d+\.\d+\.\d+$", (string)answer["Data"]);
        }

        [Fact]
        public async Task PageCall_OfAnUnknownEventType_IsIgnored()
        {
            // An unknown event type gets no answer, so waiting for one must time out after 200 ms.
            await app.Send("no_such_type", "mod_get_app_version", string.Empty);

            await Assert.ThrowsAsync<TimeoutException>(() => app.WaitFor("mod_get_app_version", timeout: TimeSpan.FromMilliseconds(200)));
        }

        // The page, signed in, lists the devices with the demo ones and connects the one at the address.
        private async Task<JObject> ConnectDemo(string address)
        {
            // Stores the account before connecting, as the page does once signed in.
            await Call("settings", "mod_set_account_info", "{\"shopName\":\"Main Street Garage\",\"userId\":\"u-1001\",\"siteId\":\"s-17\"}");
            await SetShowDemoDevices(true);
            // Single throws if the address is missing from the list or listed twice.
            JToken device = Device((await Call("device_and_connection", "conn_get_devices"))["Data"], address);
            return await Call("device_and_connection", "conn_connect_device", device.ToString());
        }

        private Task<JObject> SetShowDemoDevices(bool show)
        {
            return Call("settings", "mod_set_diagnostics_settings", new JObject { ["showDemoDevices"] = show, ["parameterUnits"] = "English" }.ToString());
        }

        private async Task<JObject> Call(string eventType, string eventName, string data = "")
        {
            // The host answers with a JSON string, parsed here for the assertions.
            return JObject.Parse(await app.Call(eventType, eventName, data));
        }

        private static string[] Addresses(JObject devices)
        {
            // Address of each entry in the answer's Data array.
            return devices["Data"].Select(device => (string)device["Address"]).ToArray();
        }

        private static JToken Device(JToken devices, string address)
        {
            // Finds the one entry with this address; Single fails the test if there is none or
            // more than one.
            return devices.Single(device => (string)device["Address"] == address);
        }
    }
}
