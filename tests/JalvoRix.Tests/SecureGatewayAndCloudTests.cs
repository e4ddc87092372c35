/*
 * Drives the secure gateway sign-in, the cloud uploads and the network status through the page
 * calls the host dispatches, as xUnit tests that share the App collection fixture. Each test
 * instance makes its own user id. ConnectVci stores that id as the signed-in account, and Uploads
 * uses it to pick this test's entries out of the host's shared upload list. InitializeAsync forces
 * the connectivity override online before every test. DisposeAsync sends the disconnect and sets
 * the override back to null afterwards. The helpers parse the host's string answers so assertions
 * can read the Result, Data and ErrorMessage fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AndroidHost;
using JalvoRix.Model;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace JalvoRix.Tests
{
    // The secure gateway (AutoAuth), the cloud uploads and the network status, through the host as the page makes them,
    // with the host's AutoAuth and cloud stand-ins. The phone is online unless a test says otherwise; each test ends the
    // device session it started.
    [Collection("App")]
    public class SecureGatewayAndCloudTests : IAsyncLifetime
    {
        /// <summary>
        /// VIN that ConnectVci sets on the vehicle; the VCI log upload test expects the cloud entry
        /// to carry it.
        /// </summary>
        private const string Vin = "1FTFW1EF6DFC10312";

        /// <summary>
        /// xUnit hands the same fixture instance to every class in the App collection, so the host,
        /// its printed lines and its upload records are shared between them.
        /// </summary>
        private readonly AppFixture app;
        /// <summary>
        /// xUnit builds a new class instance for each test, so this id is unique per test and lets
        /// Uploads and the pending-file check ignore what other tests left behind.
        /// </summary>
        private readonly string userId = "u-" + Guid.NewGuid().ToString("N");

        public SecureGatewayAndCloudTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Runs before every test, so a network switched off by an earlier test is back online
        /// here.
        /// </summary>
        public Task InitializeAsync()
        {
            Connectivity.Override = NetworkAccess.Internet;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses Send, so the test does not read an answer; the override is reset only after the
        /// disconnect has been sent.
        /// </summary>
        public async Task DisposeAsync()
        {
            await app.Send("device_and_connection", "conn_disconnect_device", string.Empty);
            Connectivity.Override = null;
        }

        /// <summary>
        /// Looked up on every access through DependencyService, which gives the tests the instance
        /// registered there.
        /// </summary>
        private static SecureGatewayManager Gateway
        {
            get { return DependencyService.Get<SecureGatewayManager>(); }
        }

        /// <summary>
        /// Folder under the app data directory where uploads made offline are kept; the offline
        /// test looks for this test's user id in its files.
        /// </summary>
        private static string Pending
        {
            get { return Path.Combine(FileSystem.AppDataDirectory, "PendingUploads"); }
        }

        [Fact]
        public async Task VerifyAccountInfo_TrueForTheAccount_FalseWithTheServersTextForAWrongPassword()
        {
            // With the host account's own password the answer's Result is true.
            Assert.True((bool)(await Verify(Host.AutoAuthPassword))["Result"]);

            JObject wrong = await Verify("not-the-password");
            Assert.False((bool)wrong["Result"]);
            // For the wrong password, ErrorMessage carries the server's text as it came.
            Assert.Equal("Incorrect username or password.", (string)wrong["ErrorMessage"]);
        }

        [Fact]
        public async Task ConnectVehicle_BehindTheSecureGateway_UnlocksItThroughAutoAuth()
        {
            // Logging out first means the vehicle connect has to sign in again with the ISS
            // account stored on the next line.
            await Gateway.AutoAuthLogout();
            await SetIssAccount(Host.AutoAuthPassword);

            JObject answer = await ConnectVci("Airbag");

            Assert.True((bool)answer["Result"]);
            // The module-present event shows the connect went through the gateway path, and
            // IsLoggedIn then shows the AutoAuth login succeeded.
            await app.WaitFor("secure_gateway_module_is_present");
            Assert.True(Gateway.IsLoggedIn);
        }

        [Fact]
        public async Task ConnectVehicle_BehindTheSecureGateway_AServerErrorShowsTheMessageBox()
        {
            await Gateway.AutoAuthLogout();
            // A wrong stored password makes the gateway login inside the vehicle connect fail.
            await SetIssAccount("not-the-password");

            JObject answer = await ConnectVci("Airbag");

            Assert.False((bool)answer["Result"]);
            // The filter skips message boxes from other causes, so the one read here is the server
            // error box, whose message is the server's text.
            JObject box = JObject.Parse(await app.WaitFor("vcomm_message_box_event", e => e.Contains("Secure Gateway Server Error")));
            Assert.Equal("Incorrect username or password.", (string)box["Data"]["message"]);
        }

        [Fact]
        public async Task UploadVciLogFiles_TheFilesReachTheCloudAndTheVciLogIsCleared()
        {
            // Connecting records commands such as set_vin in the VCI log, which the upload then
            // carries.
            await ConnectVci("Engine");

            Assert.True((bool)(await Call("device_and_connection", "conn_upload_vci_log_files"))["Result"]);

            // Single fails if this user has no vci_log_ upload or has more than one.
            JObject upload = Uploads("vci_log_").Single();
            Assert.Equal(Vin, (string)upload["vin"]);
            // filedata is a JSON array of numbers; each one is cast to a byte and the bytes are
            // decoded as UTF-8 to find the set_vin entry.
            Assert.Contains("set_vin", Encoding.UTF8.GetString(upload["logFiles"]["filedata"].Select(b => (byte)b).ToArray()));
            // Reading the log back after the upload shows set_vin is gone, so the log was cleared.
            string log = (string)(await Call("device_and_connection", "conn_retrieve_vci_log_files"))["Data"]["filedata"];
            Assert.DoesNotContain("set_vin", log);
        }

        [Fact]
        public async Task UploadVciLogFiles_Offline_SucceedsAndKeepsThemPendingUntilTheNetworkComesBack()
        {
            await ConnectVci("Engine");
            // Host command that takes the phone offline.
            await app.Host.Dispatch("#network off");

            JObject answer = await Call("device_and_connection", "conn_upload_vci_log_files");

            // The page still gets Result true: nothing reaches the cloud, and the upload is
            // written to the pending folder instead.
            Assert.True((bool)answer["Result"]);
            Assert.Empty(Uploads("vci_log_"));
            Assert.Contains(Directory.GetFiles(Pending), f => File.ReadAllText(f).Contains(userId));

            // Coming back online takes both steps, the override and the changed event the page
            // sends, before the pending upload is sent and its file removed.
            Connectivity.Override = NetworkAccess.Internet;
            await app.Send("network_connectivity", "mod_on_network_connectivity_changed_event", string.Empty);
            Assert.Single(Uploads("vci_log_"));
            Assert.Empty(Directory.GetFiles(Pending));
        }

        [Fact]
        public async Task Session_ConnectAndDisconnect_UploadsItsSessionLog()
        {
            await ConnectVci("Engine");

            await app.Send("device_and_connection", "conn_disconnect_device", string.Empty);

            // Action names in the order they were recorded: the device connect first, the system
            // connect from vcomm_connect_vehicle somewhere after it, and the disconnect last.
            string[] actions = Uploads("session_log_").Single()["sessionLog"]["actions"].Select(a => (string)a["actionName"]).ToArray();
            Assert.Equal("connect_to_device", actions.First());
            Assert.Contains("connect_to_system", actions);
            Assert.Equal("disconnect_from_device", actions.Last());
        }

        [Fact]
        public async Task NetworkConnectivity_AnswersTheStatusAndPushesEachChange()
        {
            // Called with the change event's own name, the handler answers the current status,
            // which is online here because InitializeAsync set it.
            JObject answer = await Call("network_connectivity", "mod_on_network_connectivity_changed_event");
            Assert.True((bool)answer["Data"]["connected"]);

            await app.Host.Dispatch("#network off");
            // The filter skips pushes that still say connected, so the first offline push is read;
            // its networkAccess is the name of a NetworkAccess value.
            JObject pushed = JObject.Parse(await app.WaitFor("mod_on_network_connectivity_changed_event", e => !e.Contains("\"connected\":true")));
            Assert.Equal("None", (string)pushed["Data"]["networkAccess"]);
        }

        [Fact]
        public async Task TokenRefreshTimer_RefreshesTheTokenBeforeItsLeaseEnds()
        {
            await SetIssAccount(Host.AutoAuthPassword);
            await Gateway.AutoAuthLogout();
            // The server now grants 10 second leases, so a refreshed lease can be told apart from
            // the one-second lease set below.
            app.Host.AutoAuth.ExpiresIn = 10;
            try
            {
                await Gateway.AutoAuthLogin(Host.AutoAuthUsername, Host.AutoAuthPassword);
                // Moving the lease end one second ahead makes a refresh due. The loop then polls
                // every 100 ms, 30 rounds or 3 seconds at most, until more than 5 seconds remain,
                // which only a new 10 second lease gives.
                Gateway.LeaseExpiringTime = DateTime.Now.AddSeconds(1);

                for (int i = 0; i < 30 && Gateway.RemainingLeaseTimeSeconds < 5; i++)
                {
                    await Task.Delay(100);
                }
                Assert.True(Gateway.RemainingLeaseTimeSeconds > 5);
            }
            finally
            {
                // Puts back a 3600 second lease for later tests and logs out even if the assertion
                // failed.
                app.Host.AutoAuth.ExpiresIn = 3600;
                await Gateway.AutoAuthLogout();
            }
        }

        [Fact]
        public async Task Refresh_WhenTheServerCannotBeReached_AnswersAnError()
        {
            await Gateway.AutoAuthLogout();
            await Gateway.AutoAuthLogin(Host.AutoAuthUsername, Host.AutoAuthPassword);
            // Loopback port 1 is set after the login, so only the refresh request is sent to an
            // address that cannot be reached.
            Preferences.Set(SecureGatewayManager.URL_KEY, "http://127.0.0.1:1");
            try
            {
                Assert.Equal(0, (await Gateway.AutoAuthRefresh()).errorCode);
            }
            finally
            {
                // Restores the host's AutoAuth URL so later logins reach the server again.
                Preferences.Set(SecureGatewayManager.URL_KEY, app.Host.AutoAuth.Url);
                await Gateway.AutoAuthLogout();
            }
        }

        private Task<JObject> Verify(string password)
        {
            // Sends the host account's username with the given password as the page's verify
            // request.
            return Call("secure_gateway", "secure_gateway_verify_account_info",
                new JObject { ["auto_auth_username"] = Host.AutoAuthUsername, ["auto_auth_password"] = password }.ToString());
        }

        private Task<JObject> SetIssAccount(string password)
        {
            // Stores the ISS credentials together with the demo devices shown and English units; a
            // null password stores an empty username and an empty password.
            return Call("settings", "mod_set_diagnostics_settings", new JObject
            {
                ["showDemoDevices"] = true, ["parameterUnits"] = "English",
                ["issUsername"] = password == null ? string.Empty : Host.AutoAuthUsername, ["issPassword"] = password ?? string.Empty
            }.ToString());
        }

        // The page ends the session before, signs in, connects the VCI, sets the truck's VIN and connects to the system.
        private async Task<JObject> ConnectVci(string system)
        {
            await Call("device_and_connection", "conn_disconnect_device");
            // Stores this test's userId as the account, so the uploads made in the session carry
            // it.
            await Call("settings", "mod_set_account_info", new JObject { ["shopName"] = "Main Street Garage", ["userId"] = userId, ["siteId"] = "s-17" }.ToString());
            // The host's VCI is connected with ObdType 1 and ConnectMethod 1.
            await Call("device_and_connection", "conn_connect_device",
                new JObject { ["Address"] = Host.VciAddress, ["Name"] = Host.VciName, ["ObdType"] = 1, ["ConnectMethod"] = 1 }.ToString());
            await Call("vehicle_identification", "vcomm_set_vin", Vin);
            // Returns the vehicle connect answer for the named system; the gateway tests use
            // Airbag.
            return await Call("vcomm", "vcomm_connect_vehicle", system);
        }

        // What reached the cloud for this test's account, by kind (file name prefix).
        private JObject[] Uploads(string kind)
        {
            // Upload keys are file names. An entry is kept when its userId, or sessionLog.userId
            // for a session log, equals this test's id; for example, a session_log_ entry has no
            // top-level userId, so the second lookup is used.
            return app.Host.Cloud.Uploads.Where(u => u.Key.StartsWith(kind, StringComparison.Ordinal)).Select(u => JObject.Parse(u.Value))
                .Where(u => (string)(u["userId"] ?? u["sessionLog"]["userId"]) == userId).ToArray();
        }

        private async Task<JObject> Call(string eventType, string eventName, string data = "")
        {
            // The host answers with a JSON string, which is parsed here for the assertions.
            return JObject.Parse(await app.Call(eventType, eventName, data));
        }
    }
}
