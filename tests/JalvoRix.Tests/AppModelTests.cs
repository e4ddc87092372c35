using System;
using System.IO;
using JalvoRix.JSCOM;
using JalvoRix.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VehicleDiagnostics;
using VehicleDiagnostics.DemoDevice;
using VehicleDiagnostics.Defines;
using Xunit;

namespace JalvoRix.Tests
{
    public class AppModelTests
    {
        [Fact]
        public void ResponseString_SendsJsonDataAsJson_AndOtherDataAsString()
        {
            var withJson = JObject.Parse(JavaScriptHandle.GetResponseString(new JsonResponse("{\"vin\":\"1FTFW1ET5DFC10312\"}")));
            var withText = JObject.Parse(JavaScriptHandle.GetResponseString(new JsonResponse(0) { Data = "VIN not read" }));

            Assert.True((bool)withJson["Result"]);
            Assert.Equal("1FTFW1ET5DFC10312", (string)withJson["Data"]["vin"]);
            Assert.Equal("VIN not read", (string)withText["Data"]);
        }

        [Fact]
        public void DemoDevice_AsThePageSendsItBack_OpensADemoConnection()
        {
            string pageDevice = JavaScriptHandle.GetDemoDevices()[1].ToJson();

            var obdDevice = JsonObdDevice.GetObdDeviceFromJsonDevice(JsonConvert.DeserializeObject<JsonObdDevice>(pageDevice));

            Assert.True(obdDevice.IsDemoDevice);
            Assert.Equal(ObdType.Enhanced, obdDevice.ObdType);
            Assert.IsType<DemoVehicleConnection>(VehicleInterfaceFactory.GetInterface(obdDevice, null));
        }

        [Fact]
        public void BluetoothDevice_PassesOnTheTransportItsConnectionOpened()
        {
            var transport = new DeviceStream(new MemoryStream(), new MemoryStream());
            var device = new JsonObdDevice("00:11:22:33:44:55", "OBDII", ObdType.Obd, ConnectionType.BLUETOOTH) { DeviceCommunications = transport };

            var obdDevice = JsonObdDevice.GetObdDeviceFromJsonDevice(device);

            Assert.False(obdDevice.IsDemoDevice);
            Assert.Same(transport, obdDevice.DeviceCommunications);
        }

        [Fact]
        public void Settings_KeepNicknameAndLastConnectDateByAddress()
        {
            string address = Guid.NewGuid().ToString();

            Assert.Equal("OBDII", Settings.Instance.GetDeviceNickName(address, "OBDII"));
            Settings.Instance.SetDeviceNickName(address, "Shop adapter");
            string connectDate = Settings.Instance.SetLastConnectDate(address);

            Assert.Equal("Shop adapter", Settings.Instance.GetDeviceNickName(address, "OBDII"));
            Assert.Equal(connectDate, Settings.Instance.GetLastConnectDate(address));
            Assert.NotEqual(string.Empty, connectDate);
        }
    }
}
