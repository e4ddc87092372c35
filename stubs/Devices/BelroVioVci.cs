// Stand-in for the BelroVio VCI, the enhanced-diagnostics Bluetooth adapter the app drives through AE_Client and
// the AE services. It reads one UTF-8 JSON command per "\r\n"-terminated line, answers each awaited command with one
// line carrying "command" and "result", and sends progress, sensor, actuation, system test and message box lines of
// its own while it works on the simulated vehicle (BelroVioVehicle.cs). It keeps its own log of the session. It is the
// licence judge of the device authorisation and refuses every auth and deauth. Connecting to a system behind a
// secure gateway, it asks the app (iss_* lines) for its AutoAuth account, login and the gateway's unlock, and goes
// on only when the answers are right.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class BelroVioVci : SimulatedDevice
    {
        private const string ProtocolVersion = "2.1";
        private const string InterfaceVersion = "1.4.0";
        private const string ScantoolVersion = "3.2.7";
        private const string InterfaceType = "Auto Detect";
        private const string InitializationType = "OBD-II Compliant";

        private BelroVioVehicle _vehicle = new BelroVioVehicle();
        private readonly StringBuilder _log = new StringBuilder();
        private readonly string _serial;
        private readonly string _key;

        private CancellationTokenSource _session;
        private string[] _chosen;
        private string _year;
        private string _vin;
        private bool _metric;
        private BelroVioSystem _connected;
        private readonly List<int> _activeSensors = new List<int>();
        private int _nextSensor;
        private bool _sensorsPaused;
        private readonly Dictionary<int, DateTime?> _actuations = new Dictionary<int, DateTime?>();
        private CancellationTokenSource _process;
        private RunningTest _test;
        private Channel<JObject> _issAnswers;

        public BelroVioVci(string name, string address) : base(name, address, "\r\n")
        {
            string hex = new string((address ?? string.Empty).Where(Uri.IsHexDigit).ToArray()).ToUpperInvariant().PadLeft(6, '0');
            _serial = "BV" + hex.Substring(hex.Length - 6);
            using (var sha = SHA256.Create())
            {
                _key = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(_serial))).Substring(0, 32);
            }
        }

        /// <summary>The engine of the simulated vehicle runs (by default the key is on and the engine off).</summary>
        public bool EngineRunning
        {
            get => _vehicle.EngineRunning;
            set => _vehicle.EngineRunning = value;
        }

        /// <summary>The VCI is plugged into another vehicle of the same kind, with its codes and monitors as new.</summary>
        public void PlugIntoAnotherVehicle()
        {
            lock (this)
            {
                _vehicle = new BelroVioVehicle();
            }
        }

        protected override void OnOpen()
        {
            lock (this)
            {
                _session = new CancellationTokenSource();
                _chosen = new string[6];
                _year = null;
                _vin = null;
                _metric = false;
                StopActuations();
                _connected = null;
                _activeSensors.Clear();
                _sensorsPaused = false;
                _process = null;
                _test = null;
                _issAnswers = Channel.CreateUnbounded<JObject>();
                var token = _session.Token;
                Task.Run(() => Pump(token));
            }
        }

        protected override void OnClose()
        {
            lock (this)
            {
                _session?.Cancel();
                _process?.Cancel();
                _test?.Cancel.Cancel();
            }
        }

        protected override void OnMessage(string message)
        {
            JObject request = null;
            try
            {
                request = JObject.Parse(message);
            }
            catch (JsonException)
            {
            }
            string command = (string)request?["command"];
            if (command != "ping" && command != "retrieve_vehicle_battery_voltage")
            {
                Log("RX " + message);
            }

            switch (command)
            {
                case "heart_beat":
                    Post("heart_beat", new { result = "true" });
                    break;
                case "init":
                    Post("init", new { result = "false", key = _key, serial_number = _serial, protocol_version = ProtocolVersion });
                    break;
                case "retrieve_offline_count":
                    Post("retrieve_offline_count", new { result = "true", count = "0" });
                    break;
                case "auth":
                case "deauth":
                    Post(command, new { result = "false" });
                    break;
                case "default_settings":
                    Post("default_settings", DefaultSettings());
                    break;
                case "set_system_settings":
                    Post("set_system_settings", new { result = "true" });
                    break;
                case "set_units":
                    SetUnits((string)request["units"]);
                    break;
                case "set_vehicle_make":
                    Choose(command, BelroVioDatabase.Make, (string)request["make"]);
                    break;
                case "set_product_line":
                    Choose(command, BelroVioDatabase.ProductLine, (string)request["product_line"]);
                    break;
                case "set_vehicle_model":
                    Choose(command, BelroVioDatabase.Model, (string)request["model"]);
                    break;
                case "set_vehicle_year":
                    Choose(command, -1, (string)request["year"]);
                    break;
                case "set_engine_type":
                    Choose(command, BelroVioDatabase.Engine, (string)request["engine"]);
                    break;
                case "set_transmission":
                    Choose(command, BelroVioDatabase.Transmission, (string)request["transmission"]);
                    break;
                case "set_transfer_case":
                    Choose(command, BelroVioDatabase.TransferCase, (string)request["transfer_case"]);
                    break;
                case "set_vin":
                    SetVin((string)request["vin"]);
                    break;
                case "retrieve_vin":
                    Post("retrieve_vin", VinSettings(true, VehicleChoice(), BelroVioVehicle.Year, BelroVioVehicle.Vin));
                    break;
                case "retrieve_vehicle_battery_voltage":
                    Post("retrieve_vehicle_battery_voltage", new { result = "true", value = Decimal(_vehicle.BatteryVoltage, 2) }, false);
                    break;
                case "embedded_system_command":
                    EmbeddedSystemCommand((string)request["system_command"]);
                    break;
                case "retrieve_logfile":
                    Post("retrieve_logfile", new
                    {
                        result = "true",
                        filename = "vci_" + _serial + ".log",
                        filedata = Encoding.UTF8.GetBytes(_log.ToString()).Select(b => b.ToString("X2")).ToArray()
                    }, false);
                    break;
                case "connect_to_vehicle":
                    ConnectToVehicle((string)request["system"]);
                    break;
                case "disconnect_from_vehicle":
                    Disconnect("Disconnected from vehicle");
                    Post("disconnect_from_vehicle", new { result = "true" });
                    break;
                case "retrieve_dtcs":
                    RetrieveDtcs(request);
                    break;
                case "clear_dtcs":
                    ClearDtcs((string)request["systems"]);
                    break;
                case "retrieve_mil_info":
                    Post("retrieve_mil_info", new { result = MilInformation() });
                    break;
                case "retrieve_onboardtest_information":
                    OnboardTestInformation();
                    break;
                case "retrieve_o2_test_results":
                    O2TestResults();
                    break;
                case "retrieve_in_performance_tracking":
                    Post(command, new { result = InPerformanceTracking() });
                    break;
                case "retrieve_fuel_system_status":
                    Post(command, new { result = FuelSystemStatus() });
                    break;
                case "retrieve_module_information":
                    Post(command, new { result = ModuleInformation() });
                    break;
                case "activate_sensor":
                    ActivateSensors(request["sensors"]);
                    break;
                case "deactivate_sensor":
                    foreach (int index in Indexes(request["sensors"]))
                    {
                        _activeSensors.Remove(index);
                    }
                    Post(command, new { result = Flag(_connected != null) });
                    break;
                case "stop_all_sensors":
                    _activeSensors.Clear();
                    Post(command, new { result = "true" });
                    break;
                case "pause_sensors":
                    _sensorsPaused = true;
                    Post(command, new { result = "true" });
                    break;
                case "unpause_sensors":
                    _sensorsPaused = false;
                    break;
                case "activate_actuation":
                case "update_actuation":
                case "deactivate_actuation":
                    Actuate(command, (string)request["actuation_index"], (string)request["value"]);
                    break;
                case "stop_all_actuations":
                    StopActuations();
                    Post(command, new { result = "true" });
                    break;
                case "activate_system_test":
                    ActivateSystemTest((string)request["system_test_index"]);
                    break;
                case "system_test_user_input":
                    _test?.Inputs.Writer.TryWrite(("button", ((string)request["button"] ?? string.Empty).ToLowerInvariant(), (string)request["text"]));
                    break;
                case "system_test_combobox_selection":
                    _test?.Inputs.Writer.TryWrite(("combobox", (string)request["index"], null));
                    break;
                case "message_box_response":
                    _test?.Inputs.Writer.TryWrite(("answer", (string)request["value"], null));
                    break;
                case "deactivate_system_test":
                    StopTest("System test stopped by the user.");
                    Post(command, new { result = "true" });
                    break;
                case "interrupt_current_process":
                    Interrupt();
                    break;
                case "ping":
                    break;
                default:
                    if (command == null || !command.StartsWith("iss_", StringComparison.Ordinal))
                    {
                        Post("unknown_command", new { result = "false", message = "Unrecognized Command" });
                    }
                    else
                    {
                        _issAnswers.Writer.TryWrite(request);
                    }
                    break;
            }
        }

        #region Messages

        /// <summary>Sends one line: the command, then the fields of the given object.</summary>
        private void Post(string command, object fields, bool log = true)
        {
            var line = new JObject { ["command"] = command };
            foreach (var property in (fields as JObject ?? JObject.FromObject(fields)).Properties())
            {
                line[property.Name] = property.Value;
            }
            string text = line.ToString(Formatting.None);
            if (log)
            {
                Log("TX " + text);
            }
            Send(text + "\r\n");
        }

        private void Log(string line)
        {
            lock (_log)
            {
                _log.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)).Append(' ').Append(line).Append('\n');
            }
        }

        private void EmbeddedSystemCommand(string systemCommand)
        {
            bool clear = systemCommand == "clear_logs";
            if (clear)
            {
                lock (_log)
                {
                    _log.Clear();
                }
            }
            Post("embedded_system_command", new { result = Flag(clear), system_command = systemCommand });
        }

        private static string Flag(bool value) => value ? "true" : "false";

        private static string Decimal(double value, int decimals) => value.ToString("F" + decimals, CultureInfo.InvariantCulture);

        private static async Task<bool> Wait(int milliseconds, CancellationToken token)
        {
            try
            {
                await Task.Delay(milliseconds, token);
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        #endregion

        #region Vehicle settings

        private string[] VehicleChoice() => new[]
        {
            BelroVioVehicle.Make, BelroVioVehicle.ProductLine, BelroVioVehicle.Model,
            BelroVioVehicle.Engine, BelroVioVehicle.Transmission, BelroVioVehicle.TransferCase
        };

        private void Choose(string command, int field, string value)
        {
            bool ok;
            if (field < 0)
            {
                ok = value != null && BelroVioDatabase.Years.Contains(value) && _chosen[BelroVioDatabase.Make] != null;
                if (ok)
                {
                    _year = value;
                }
            }
            else
            {
                var choices = field == BelroVioDatabase.Make ? BelroVioDatabase.Makes : Lists(_chosen)[field];
                ok = value != null && choices.Contains(value);
                if (ok)
                {
                    _chosen[field] = value;
                    for (int f = field + 1; f < _chosen.Length; f++)
                    {
                        _chosen[f] = null;
                    }
                    if (field == BelroVioDatabase.Make)
                    {
                        _year = null;
                    }
                }
            }
            Post(command, Settings(ok, _chosen, _year, _vin));
        }

        private void SetVin(string vin)
        {
            vin = vin?.ToUpperInvariant();
            bool ok = BelroVioDatabase.IsValidVin(vin);
            if (ok)
            {
                _vin = vin;
                if (vin == BelroVioVehicle.Vin)
                {
                    _chosen = VehicleChoice();
                }
                else if (BelroVioDatabase.Manufacturers.TryGetValue(vin.Substring(0, 3), out var maker) && maker.make != _chosen[BelroVioDatabase.Make])
                {
                    _chosen = new string[6];
                    _chosen[BelroVioDatabase.Make] = maker.make;
                    _chosen[BelroVioDatabase.ProductLine] = maker.productLine == string.Empty ? null : maker.productLine;
                }
                _year = BelroVioDatabase.Year(vin) ?? _year;
            }
            Post("retrieve_vin", VinSettings(ok, _chosen, _year, _vin));
        }

        private void SetUnits(string units)
        {
            bool ok = units == "English" || units == "Metric";
            if (ok)
            {
                _metric = units == "Metric";
            }
            Post("command_result", new { result = Flag(ok) });
        }

        private static List<string>[] Lists(string[] chosen)
        {
            return Enumerable.Range(0, 6)
                .Select(f => chosen[BelroVioDatabase.Make] == null ? new List<string>() : BelroVioDatabase.Choices(f, chosen))
                .ToArray();
        }

        private JObject Settings(bool ok, string[] chosen, string year, string vin)
        {
            var lists = Lists(chosen);
            string Value(int field) => chosen[field] ?? BelroVioDatabase.NotSelected;
            return new JObject
            {
                ["result"] = Flag(ok),
                ["year"] = year ?? BelroVioDatabase.NotSelected,
                ["make"] = Value(BelroVioDatabase.Make),
                ["model"] = Value(BelroVioDatabase.Model),
                ["engine"] = Value(BelroVioDatabase.Engine),
                ["product_line"] = Value(BelroVioDatabase.ProductLine),
                ["transmission"] = Value(BelroVioDatabase.Transmission),
                ["transfer_case"] = Value(BelroVioDatabase.TransferCase),
                ["system"] = _connected?.Name ?? string.Empty,
                ["vin"] = vin ?? string.Empty,
                ["engine_type_used"] = Flag(lists[BelroVioDatabase.Engine].Count > 0),
                ["transmission_used"] = Flag(lists[BelroVioDatabase.Transmission].Count > 0),
                ["product_line_used"] = Flag(lists[BelroVioDatabase.ProductLine].Count > 0),
                ["transfer_case_used"] = Flag(lists[BelroVioDatabase.TransferCase].Count > 0),
                ["transfer_case_title"] = "Transfer Case",
                ["engine_type_title"] = "Engine",
                ["transmission_title"] = "Transmission",
                ["product_line_title"] = "Product Line",
                ["engine_type_list"] = new JArray(lists[BelroVioDatabase.Engine]),
                ["transmission_list"] = new JArray(lists[BelroVioDatabase.Transmission]),
                ["product_line_list"] = new JArray(lists[BelroVioDatabase.ProductLine]),
                ["transfer_case_list"] = new JArray(lists[BelroVioDatabase.TransferCase]),
                ["model_list"] = new JArray(lists[BelroVioDatabase.Model]),
                ["system_list"] = JObject.FromObject(BelroVioVehicle.SystemGroups(chosen[BelroVioDatabase.Make], chosen[BelroVioDatabase.Model]))
            };
        }

        private JObject VinSettings(bool ok, string[] chosen, string year, string vin)
        {
            var settings = Settings(ok, chosen, year, vin);
            settings["protocol_version"] = ProtocolVersion;
            settings["diagnostic_interface_version"] = InterfaceVersion;
            settings["serial_number"] = _serial;
            settings["scantool_version"] = ScantoolVersion;
            settings["units"] = _metric ? "Metric" : "English";
            settings["interface_type"] = InterfaceType;
            settings["initialization_type"] = InitializationType;
            return settings;
        }

        private JObject DefaultSettings()
        {
            var settings = VinSettings(true, _chosen, _year, _vin);
            settings["units_list"] = new JArray("English", "Metric");
            settings["interface_type_list"] = new JArray(InterfaceType, "CAN", "J1850 PWM", "J1850 VPW", "ISO 9141-2", "KWP2000");
            settings["initialization_type_list"] = new JArray(InitializationType, "Manufacturer Specific");
            settings["year_list"] = new JArray(BelroVioDatabase.Years);
            settings["make_list"] = new JArray(BelroVioDatabase.Makes);
            return settings;
        }

        #endregion

        #region Vehicle connection

        /// <summary>The systems of the chosen vehicle, in list order.</summary>
        private List<BelroVioSystem> ChosenSystems()
        {
            if (_chosen[BelroVioDatabase.Make] == null)
            {
                return new List<BelroVioSystem>();
            }
            var names = BelroVioVehicle.SystemGroups(_chosen[BelroVioDatabase.Make], _chosen[BelroVioDatabase.Model]).Values.SelectMany(g => g).ToList();
            return _vehicle.Systems.Where(s => names.Contains(s.Name)).ToList();
        }

        private bool Answers(BelroVioSystem system) =>
            _vehicle.Answers(system, _chosen[BelroVioDatabase.Make], _chosen[BelroVioDatabase.Model]);

        private CancellationToken StartProcess()
        {
            _process?.Cancel();
            _process = new CancellationTokenSource();
            return _process.Token;
        }

        private void EndProcess(CancellationToken token)
        {
            if (_process != null && _process.Token == token)
            {
                _process = null;
            }
        }

        private void ConnectToVehicle(string name)
        {
            var system = ChosenSystems().FirstOrDefault(s => s.Name == name);
            if (system == null)
            {
                string reason = _chosen[BelroVioDatabase.Make] == null ? "No vehicle selected" : "System " + name + " is not available for the selected vehicle";
                Post("connect_to_vehicle", new { result = "false", message = reason });
                return;
            }
            Disconnect("Connecting to another system");
            var token = StartProcess();
            Task.Run(() => ConnectAsync(system, token));
        }

        private async Task ConnectAsync(BelroVioSystem system, CancellationToken token)
        {
            string notify = system.Generic ? "obdii_notify_update" : "enhanced_system_notify_update";
            lock (this)
            {
                Post("display_please_wait", new { result = "true", display = "true", msg = "Establishing communications with " + system.Name });
                Post(notify, new { display_window = "1" });
            }
            const int steps = 3;
            bool done = true;
            for (int step = 1; done && step <= steps; step++)
            {
                done = await Wait(150, token);
                lock (this)
                {
                    if (done)
                    {
                        Post("autodetect_progress_update", new { status_update = "1", cur_index = step.ToString(CultureInfo.InvariantCulture), max_index = steps.ToString(CultureInfo.InvariantCulture) });
                    }
                }
            }
            string locked = done && system.SecureGateway && Answers(system) ? await UnlockGatewayAsync(system, token) : null;
            done = done && !token.IsCancellationRequested;
            lock (this)
            {
                EndProcess(token);
                Post(notify, new { display_window = "0" });
                Post("display_please_wait", new { result = "true", display = "false", msg = string.Empty });
                if (!done)
                {
                    Post("connect_to_vehicle", new { result = "false", message = "Connection interrupted by the user" });
                }
                else if (locked != null)
                {
                    Post("connect_to_vehicle", new { result = "false", message = locked });
                }
                else if (!Answers(system))
                {
                    Post("display_message_box", new { title = "Vehicle Connection", message = "Communications could not be established with the controller. Check the connection and the vehicle selection." });
                    Post("connect_to_vehicle", new { result = "false", message = "Communications could not be established with the controller" });
                }
                else
                {
                    _connected = system;
                    Post("connect_to_vehicle", ConnectReply(system));
                }
            }
        }

        private JObject ConnectReply(BelroVioSystem system)
        {
            return new JObject
            {
                ["result"] = "true",
                ["message"] = "Connected to " + system.Name,
                ["max_active_sensor_limit"] = system.MaxActiveSensors,
                ["sensors"] = new JArray(system.Sensors.Select(s => SensorDefinition(s, null))),
                ["actuations"] = JArray.FromObject(system.Actuations.Select(a => new { name = a.Name, unit = a.Unit, instructions = a.Instructions, values = a.Values })),
                ["system_test_section_label"] = "Special Function",
                ["system_tests"] = JArray.FromObject(system.Tests.Select(t => new
                {
                    name = t.Name,
                    instructions = t.Instructions,
                    supports_next_button = t.Next,
                    supports_back_button = false,
                    supports_done_button = t.Done,
                    supports_graphing = t.Graphing,
                    supports_text_input = false
                })),
                ["supported_enhanced_freezeframes"] = Flag(system.EnhancedFreezeFrames),
                ["supported_requesting_cleared_codes"] = "false",
                ["supported_requesting_history_codes"] = Flag(system.HistoryCodes),
                ["supported_requesting_nrscc"] = "false"
            };
        }

        /// <summary>Sends an ISS line to the app and waits for the app's answer to it (null: the process ended).</summary>
        private async Task<JObject> AskAsync(string command, object fields, CancellationToken token)
        {
            lock (this)
            {
                while (_issAnswers.Reader.TryRead(out _))
                {
                }
                Post(command, fields ?? new { });
            }
            try
            {
                JObject answer;
                do
                {
                    answer = await _issAnswers.Reader.ReadAsync(token);
                }
                while ((string)answer["command"] != command);
                return answer;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        private static bool Accepted(JObject answer) => (string)answer?["result"] == "true";

        /// <summary>Unlocks the secure gateway in front of a system with the app's AutoAuth account: null, or why it stays locked.</summary>
        private async Task<string> UnlockGatewayAsync(BelroVioSystem system, CancellationToken token)
        {
            if (!Accepted(await AskAsync("iss_user_info_present", null, token)))
            {
                return "Secure gateway: no AutoAuth account is set";
            }
            if (!Accepted(await AskAsync("iss_are_we_logged_in", null, token)) && !Accepted(await AskAsync("iss_login", null, token)))
            {
                return "Secure gateway: AutoAuth login failed";
            }
            string oemID = _chosen[BelroVioDatabase.Make];
            string ecuSN = system.Module.Identification[0].Split(':')[1];
            var init = await AskAsync("iss_authenticate_init", new
            {
                data = JsonConvert.SerializeObject(new { oemID, ecuSN, policyType = "unlock", vin = BelroVioVehicle.Vin, toolSerial = _serial })
            }, token);
            if (!Accepted(init))
            {
                return "Secure gateway: the unlock could not be initiated";
            }
            var session = JObject.Parse((string)init["data"]);
            string ecuChallenge = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            var request = await AskAsync("iss_authenticate_request", new
            {
                data = JsonConvert.SerializeObject(new { oemID, ecuChallenge, sessionID = (string)session["sessionID"], toolSerial = _serial })
            }, token);
            string expected = Convert.ToHexString(HMACSHA256.HashData(Convert.FromHexString((string)session["oemBuffer"]), Convert.FromHexString(ecuChallenge)));
            string response = Accepted(request) ? (string)JObject.Parse((string)request["data"])["sgwChallengeResponse"] : null;
            return string.Equals(response, expected, StringComparison.OrdinalIgnoreCase) ? null : "Secure gateway: the module refused the unlock";
        }

        /// <summary>Leaves the connected system: its sensors, actuations and system test stop.</summary>
        private void Disconnect(string reason)
        {
            StopTest(reason);
            StopActuations();
            _activeSensors.Clear();
            _sensorsPaused = false;
            _connected = null;
        }

        private void Interrupt()
        {
            bool interrupted = _process != null || _test != null;
            _process?.Cancel();
            StopTest("System test interrupted by the user.");
            Post("interrupt_current_process", new { result = Flag(interrupted) });
        }

        #endregion

        #region Trouble codes

        /// <summary>The systems a "current"/"all" request covers, or null when it can't be served.</summary>
        private List<BelroVioSystem> Targets(string systems)
        {
            if (systems == "all")
            {
                var all = ChosenSystems();
                return all.Count > 0 ? all : null;
            }
            return (systems == "current" && _connected != null) ? new List<BelroVioSystem> { _connected } : null;
        }

        private void RetrieveDtcs(JObject request)
        {
            var targets = Targets((string)request["systems"]);
            if (targets == null)
            {
                Post("retrieve_dtcs", new { result = "false", systems = new object[0] });
                return;
            }
            bool enhancedFreezeFrame = (string)request["enhanced_freeze_frame"] == "true";
            bool history = (string)request["dtc_status_history"] == "true";
            var token = StartProcess();
            Task.Run(() => RetrieveDtcsAsync(targets, enhancedFreezeFrame, history, token));
        }

        private async Task RetrieveDtcsAsync(List<BelroVioSystem> targets, bool enhancedFreezeFrame, bool history, CancellationToken token)
        {
            var systems = new JArray();
            for (int i = 0; i < targets.Count; i++)
            {
                var system = targets[i];
                if (!await Wait(150, token))
                {
                    break;
                }
                bool readFreezeFrames;
                lock (this)
                {
                    Post("dtc_progress_update", new { result = "true", system = system.Name, cur_index = (i + 1).ToString(CultureInfo.InvariantCulture), max_index = targets.Count.ToString(CultureInfo.InvariantCulture) });
                    readFreezeFrames = enhancedFreezeFrame && system.EnhancedFreezeFrames && Answers(system) && system.Module.Codes.Any(c => c.Stored);
                    if (readFreezeFrames)
                    {
                        Post("freezeframe_notify_update", new { display_window = "1" });
                    }
                }
                if (readFreezeFrames)
                {
                    bool read = await Wait(300, token);
                    lock (this)
                    {
                        Post("freezeframe_notify_update", new { display_window = "0" });
                    }
                    if (!read)
                    {
                        break;
                    }
                }
                lock (this)
                {
                    systems.Add(SystemCodes(system, readFreezeFrames, history));
                }
            }
            lock (this)
            {
                EndProcess(token);
                Post("retrieve_dtcs", new { result = "true", systems });
            }
        }

        private JObject SystemCodes(BelroVioSystem system, bool enhancedFreezeFrame, bool history)
        {
            if (!Answers(system))
            {
                return new JObject
                {
                    ["system_name"] = system.Name,
                    ["system_status"] = "No response from module",
                    ["error"] = "No response from module",
                    ["dtc_list"] = new JArray()
                };
            }
            var list = new JArray();
            foreach (var code in system.Module.Codes.Where(c => !system.Generic || c.Emission))
            {
                var statuses = new List<string>();
                if (code.Stored)
                {
                    statuses.Add("Stored");
                }
                if (code.Pending)
                {
                    statuses.Add("Pending");
                }
                if (code.History && history && !system.Generic)
                {
                    statuses.Add("History");
                }
                if (code.Permanent && system.Generic)
                {
                    statuses.Add("Permanent");
                }
                foreach (string status in system.Generic ? statuses : statuses.Take(1))
                {
                    string title = system.ColonTitles
                        ? "CODE " + code.Code + ": " + code.Description
                        : code.Code + (code.Symptom != null ? " " + code.Symptom : string.Empty) + "  " + code.Description;
                    var information = new List<string> { "Status:" + status };
                    if (!system.Generic)
                    {
                        information.Add("Occurrences:" + code.Occurrences.ToString(CultureInfo.InvariantCulture));
                    }
                    var freezeFrames = new JArray();
                    if (system.Generic && status == "Stored" && code.FreezeFrame.Count > 0)
                    {
                        freezeFrames.Add(new JObject
                        {
                            ["title"] = "Freeze Frame",
                            ["sensor_list"] = new JArray(code.FreezeFrame.Select(f => f.sensor.Name + ":" + FreezeFrameValue(f.sensor, f.value)))
                        });
                    }
                    if (enhancedFreezeFrame && status == "Stored" && code.EnhancedFreezeFrame.Count > 0)
                    {
                        freezeFrames.Add(new JObject { ["title"] = "Enhanced Freeze Frame", ["sensor_list"] = new JArray(code.EnhancedFreezeFrame) });
                    }
                    list.Add(new JObject
                    {
                        ["title"] = title,
                        ["information_list"] = new JArray(information),
                        ["freeze_frame_list"] = freezeFrames
                    });
                }
            }
            return new JObject
            {
                ["system_name"] = system.Name,
                ["system_status"] = list.Count == 0 ? "No Diagnostic Codes Retrieved" : string.Empty,
                ["error"] = string.Empty,
                ["dtc_list"] = list
            };
        }

        private string FreezeFrameValue(BelroVioSensor sensor, double value)
        {
            string text = sensor.Report(value, _metric).text;
            return sensor.States != null ? text : text + " " + sensor.Unit(_metric);
        }

        private void ClearDtcs(string systems)
        {
            var targets = Targets(systems);
            if (targets == null)
            {
                Post("clear_dtcs", new { result = "false" });
                return;
            }
            var token = StartProcess();
            Task.Run(() => ClearDtcsAsync(targets, token));
        }

        private async Task ClearDtcsAsync(List<BelroVioSystem> targets, CancellationToken token)
        {
            bool cleared = false, refused = false, done = true;
            for (int i = 0; done && i < targets.Count; i++)
            {
                done = await Wait(120, token);
                lock (this)
                {
                    if (!done)
                    {
                        break;
                    }
                    var system = targets[i];
                    Post("dtc_progress_update", new { result = "true", system = system.Name, cur_index = (i + 1).ToString(CultureInfo.InvariantCulture), max_index = targets.Count.ToString(CultureInfo.InvariantCulture) });
                    if (!Answers(system))
                    {
                        continue;
                    }
                    if (system.Module.Emission && _vehicle.EngineRunning)
                    {
                        refused = true;
                    }
                    else
                    {
                        _vehicle.Clear(system.Module);
                        cleared = true;
                    }
                }
            }
            lock (this)
            {
                EndProcess(token);
                if (refused)
                {
                    Post("display_message_box", new { title = "Clear Codes", message = "Unable to clear Emissions Related Systems while the engine is running. Turn the engine off with the key on and clear the codes again." });
                }
                Post("clear_dtcs", new { result = Flag(done && cleared) });
            }
        }

        #endregion

        #region Emissions information

        private bool GenericConnected => _connected != null && _connected.Generic && Answers(_connected);

        private JArray MilInformation()
        {
            if (_connected == null)
            {
                return new JArray();
            }
            string distanceUnit = _metric ? "km" : "miles";
            string Distance(double miles) => Decimal(_metric ? miles * 1.609344 : miles, 0);
            return JArray.FromObject(new[]
            {
                new { name = "MIL Status", value = _vehicle.MilOn ? "ON" : "OFF", units = string.Empty },
                new { name = "Number of Emission Related DTCs", value = _vehicle.Ecm.Codes.Count(c => c.Emission && c.Stored).ToString(CultureInfo.InvariantCulture), units = string.Empty },
                new { name = "Distance Traveled While MIL is Activated", value = Distance(_vehicle.MilesWithMil), units = distanceUnit },
                new { name = "Engine Run Time While MIL is Activated", value = Decimal(_vehicle.MinutesWithMil, 0), units = "min" },
                new { name = "Distance Traveled Since Codes Cleared", value = Distance(_vehicle.MilesSinceClear), units = distanceUnit },
                new { name = "Warm-ups Since Codes Cleared", value = _vehicle.WarmUpsSinceClear.ToString(CultureInfo.InvariantCulture), units = string.Empty }
            });
        }

        private void OnboardTestInformation()
        {
            if (!GenericConnected)
            {
                Post("retrieve_onboardtest_information", new { result = "false" });
                return;
            }
            var monitors = new[]
            {
                ("Misfire Monitor", true, true), ("Fuel System Monitor", true, true), ("Comprehensive Component Monitor", true, true),
                ("Catalyst Monitor", false, true), ("Heated Catalyst Monitor", false, false), ("Evaporative System Monitor", false, true),
                ("Secondary Air System Monitor", false, false), ("Oxygen Sensor Monitor", false, true),
                ("Oxygen Sensor Heater Monitor", false, true), ("EGR System Monitor", false, true)
            };
            bool ran = _vehicle.MonitorsComplete;
            var results = new[]
            {
                new { tid = "$21", cid = "$01", value = Decimal(ran ? 0.742 : 0, 3), min = "0.000", max = "0.650", units = "ratio" },
                new { tid = "$01", cid = "$11", value = Decimal(ran ? 0.072 : 0, 3), min = "0.000", max = "0.150", units = "s" },
                new { tid = "$01", cid = "$21", value = Decimal(ran ? 0.068 : 0, 3), min = "0.000", max = "0.150", units = "s" },
                new { tid = "$31", cid = "$01", value = Decimal(ran ? 12.4 : 0, 1), min = "8.0", max = "60.0", units = "%" }
            };
            Post("retrieve_onboardtest_information", new
            {
                result = "true",
                im_monitors = monitors.Select(m => new
                {
                    title = m.Item1,
                    status = !m.Item3 ? "Not Supported" : (m.Item2 || ran) ? "Complete" : "Incomplete"
                }),
                monitor_results = results
            });
        }

        private void O2TestResults()
        {
            if (!GenericConnected)
            {
                Post("retrieve_o2_test_results", new { result = "false" });
                return;
            }
            object Sensor(double switchTime, double offset) => new[]
            {
                new { name = "Rich to Lean Sensor Threshold Voltage", value = "0.450 V" },
                new { name = "Lean to Rich Sensor Threshold Voltage", value = "0.450 V" },
                new { name = "Minimum Sensor Voltage for Test Cycle", value = Decimal(0.065 + offset, 3) + " V" },
                new { name = "Maximum Sensor Voltage for Test Cycle", value = Decimal(0.885 - offset, 3) + " V" },
                new { name = "Rich to Lean Sensor Switch Time", value = Decimal(switchTime, 3) + " s" },
                new { name = "Lean to Rich Sensor Switch Time", value = Decimal(switchTime + 0.016, 3) + " s" }
            };
            Post("retrieve_o2_test_results", new
            {
                result = "true",
                B1S1 = Sensor(0.072, 0),
                B1S2 = Sensor(0.120, 0.2),
                B2S1 = Sensor(0.068, 0.01),
                B2S2 = Sensor(0.116, 0.21)
            });
        }

        private JObject InPerformanceTracking()
        {
            if (!GenericConnected)
            {
                return new JObject();
            }
            return JObject.FromObject(new Dictionary<string, string>
            {
                { "OBD Monitoring Conditions Encountered", "245" },
                { "Ignition Cycles", "612" },
                { "Catalyst Monitor Completions Bank 1", "58" },
                { "Catalyst Monitor Conditions Encountered Bank 1", "245" },
                { "O2 Sensor Monitor Completions Bank 1", "61" },
                { "O2 Sensor Monitor Conditions Encountered Bank 1", "245" },
                { "EVAP Monitor Completions", "27" },
                { "EVAP Monitor Conditions Encountered", "245" }
            });
        }

        private JArray FuelSystemStatus()
        {
            if (!GenericConnected)
            {
                return new JArray();
            }
            string status = _vehicle.EngineRunning ? "Closed Loop" : "Open Loop";
            return JArray.FromObject(new[]
            {
                new { name = "Fuel System 1 Status", value = status },
                new { name = "Fuel System 2 Status", value = status }
            });
        }

        private JObject ModuleInformation()
        {
            if (_connected == null || !Answers(_connected))
            {
                return new JObject();
            }
            var information = new JObject
            {
                ["Make"] = _chosen[BelroVioDatabase.Make] ?? BelroVioDatabase.NotSelected,
                ["Model"] = _chosen[BelroVioDatabase.Model] ?? BelroVioDatabase.NotSelected,
                ["Year"] = _year ?? BelroVioDatabase.NotSelected,
                ["VIN"] = BelroVioVehicle.Vin,
                ["OBD-II Type"] = "OBD-II (California ARB)",
                ["Interface Type"] = _connected.Protocol
            };
            if (_connected.Generic)
            {
                information["ECM #7E8: Engine"] = JArray.FromObject(new[]
                {
                    new Dictionary<string, string[]> { { "Calibration ID", new[] { "DL3A-14C204-AB" } } },
                    new Dictionary<string, string[]> { { "Calibration Verification Number", new[] { "9A3F21C7" } } },
                    new Dictionary<string, string[]> { { "ECU Name", new[] { "ECM-EngineControl" } } }
                });
            }
            else
            {
                information[_connected.Module.Name] = new JArray(_connected.Module.Identification);
            }
            return information;
        }

        #endregion

        #region Sensors and actuations

        private JObject SensorDefinition(BelroVioSensor sensor, int? index)
        {
            var definition = new JObject
            {
                ["name"] = sensor.Name,
                ["unit_english"] = sensor.UnitEnglish,
                ["unit_metric"] = sensor.UnitMetric,
                ["min"] = sensor.States != null ? Decimal(sensor.Min, 0) : sensor.Limit(sensor.Min, _metric),
                ["max"] = sensor.States != null ? Decimal(sensor.Max, 0) : sensor.Limit(sensor.Max, _metric),
                ["group"] = sensor.Group
            };
            if (index != null)
            {
                definition["index"] = index.Value.ToString(CultureInfo.InvariantCulture);
            }
            return definition;
        }

        private static List<int> Indexes(JToken list)
        {
            var indexes = new List<int>();
            foreach (var item in list ?? new JArray())
            {
                indexes.Add(int.TryParse((string)item, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) ? index : -1);
            }
            return indexes;
        }

        private void ActivateSensors(JToken list)
        {
            var indexes = Indexes(list);
            var added = indexes.Where(i => !_activeSensors.Contains(i)).Distinct().ToList();
            bool ok = _connected != null
                && indexes.All(i => i >= 0 && i < _connected.Sensors.Count)
                && _activeSensors.Count + added.Count <= _connected.MaxActiveSensors;
            Post("activate_sensor", new { result = Flag(ok) });
            if (ok && added.Count > 0)
            {
                _activeSensors.AddRange(added);
                Post("update_sensor_information", new { sensors = new JArray(added.Select(i => SensorDefinition(_connected.Sensors[i], i))) });
            }
        }

        private void Actuate(string command, string indexText, string value)
        {
            int index = int.TryParse(indexText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : -1;
            var actuation = (_connected != null && index >= 0 && index < _connected.Actuations.Count) ? _connected.Actuations[index] : null;
            bool active = _actuations.ContainsKey(index);
            bool ok = actuation != null;
            if (ok && command == "deactivate_actuation")
            {
                ok = active;
                if (ok)
                {
                    actuation.Apply(actuation.Values[0]);
                    _actuations.Remove(index);
                }
            }
            else if (ok)
            {
                ok = actuation.Values.Contains(value) && (active == (command == "update_actuation"));
                if (ok)
                {
                    actuation.Apply(value);
                    if (!active)
                    {
                        _actuations[index] = actuation.Seconds > 0 ? DateTime.UtcNow.AddSeconds(actuation.Seconds) : (DateTime?)null;
                    }
                }
            }
            Post(command, new { result = Flag(ok) });
        }

        private void StopActuations()
        {
            foreach (int index in _actuations.Keys.ToList())
            {
                var actuation = _connected?.Actuations[index];
                actuation?.Apply(actuation.Values[0]);
            }
            _actuations.Clear();
        }

        /// <summary>Sends the values of the active sensors one at a time and ends the actuations whose time is up.</summary>
        private async Task Pump(CancellationToken token)
        {
            while (await Wait(50, token) && IsConnected)
            {
                lock (this)
                {
                    foreach (var ended in _actuations.Where(a => a.Value <= DateTime.UtcNow).Select(a => a.Key).ToList())
                    {
                        var actuation = _connected.Actuations[ended];
                        actuation.Apply(actuation.Values[0]);
                        _actuations.Remove(ended);
                        Post("disable_actuation", new { actuation_index = ended.ToString(CultureInfo.InvariantCulture) });
                    }
                    if (_connected != null && _activeSensors.Count > 0 && !_sensorsPaused)
                    {
                        int index = _activeSensors[_nextSensor++ % _activeSensors.Count];
                        var sensor = _connected.Sensors[index];
                        var (text, number) = sensor.Report(sensor.Read(), _metric);
                        Post("update_sensor_value", new { sensors = new[] { new { index = index.ToString(CultureInfo.InvariantCulture), text, number } } }, false);
                    }
                }
            }
        }

        #endregion

        #region System tests

        private class RunningTest
        {
            public BelroVioSystemTest Test;
            public readonly CancellationTokenSource Cancel = new CancellationTokenSource();
            public readonly Channel<(string kind, string value, string text)> Inputs = Channel.CreateUnbounded<(string, string, string)>();
        }

        private void ActivateSystemTest(string indexText)
        {
            int index = int.TryParse(indexText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : -1;
            StopTest("System test stopped: another test was started.");
            if (_connected == null || index < 0 || index >= _connected.Tests.Count)
            {
                Post("activate_system_test", new { result = "false", final_msg = "System test not available for this system." });
                return;
            }
            var run = new RunningTest { Test = _connected.Tests[index] };
            _test = run;
            Task.Run(() => RunTestAsync(run));
        }

        /// <summary>Ends the running system test early: its final activate_system_test line says why.</summary>
        private void StopTest(string reason)
        {
            if (_test != null)
            {
                _test.Cancel.Cancel();
                _test = null;
                Post("activate_system_test", new { result = "false", final_msg = reason });
            }
        }

        /// <summary>Sends a line of a system test while it still runs.</summary>
        private bool TestPost(RunningTest run, string command, object fields)
        {
            lock (this)
            {
                if (_test != run)
                {
                    return false;
                }
                Post(command, fields);
                return true;
            }
        }

        private bool Display(RunningTest run, int index, string message) =>
            TestPost(run, "update_system_test_display", new { message, index = index.ToString(CultureInfo.InvariantCulture) });

        private static async Task<(string kind, string value, string text)?> Input(RunningTest run)
        {
            try
            {
                return await run.Inputs.Reader.ReadAsync(run.Cancel.Token);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        private async Task RunTestAsync(RunningTest run)
        {
            var test = run.Test;
            Display(run, -2, string.Empty);
            Display(run, 0, test.Name);
            Display(run, 1, test.Instructions);
            if (test.Graphing)
            {
                TestPost(run, "setup_system_test_graphing", new { xaxis_label = "Time", yaxis_label = test.MeasureUnit, datapoint_labels = new[] { test.Measure } });
            }
            TestPost(run, "system_test_combobox_setup", new { result = "true", caption = test.Caption });
            foreach (string option in test.Options)
            {
                TestPost(run, "system_test_combobox_add_string", new { result = "true", new_string = option });
            }
            TestPost(run, "system_test_combobox_display", new { result = "true" });
            Display(run, 2, test.Caption + (test.Next ? ", then press Next." : "."));

            int chosen = -1;
            while (true)
            {
                var input = await Input(run);
                if (input == null)
                {
                    return;
                }
                var (kind, value, text) = input.Value;
                if (kind == "combobox" && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int option) && option >= 0 && option < test.Options.Length)
                {
                    chosen = option;
                    Display(run, 2, "Selected: " + test.Options[option] + (test.Next ? ". Press Next to start." : "."));
                    if (!test.Next)
                    {
                        break;
                    }
                }
                else if (kind == "button" && value == "next")
                {
                    chosen = Math.Max(chosen, 0);
                    break;
                }
                else if (kind == "button" && value == "done")
                {
                    lock (this)
                    {
                        StopTest("System test: " + test.Name + " ended before it ran.");
                    }
                    return;
                }
            }

            Display(run, 2, test.Options[chosen] + ": testing");
            double measured = 0;
            for (int step = 1; step <= 5; step++)
            {
                if (!await Wait(500, run.Cancel.Token))
                {
                    return;
                }
                measured = test.Measured(chosen, step);
                Display(run, 3, test.Measure + ": " + Decimal(measured, 2) + " " + test.MeasureUnit);
            }

            TestPost(run, "display_question_box", new { title = test.Name, message = test.Question });
            string answer = null;
            while (answer == null)
            {
                var input = await Input(run);
                if (input == null)
                {
                    return;
                }
                if (input.Value.kind == "answer")
                {
                    answer = input.Value.value ?? string.Empty;
                }
            }
            bool yes = new[] { "0", "yes", "ok", "true" }.Contains(answer.ToLowerInvariant());
            Display(run, 4, "Answer: " + (yes ? "Yes" : "No"));

            lock (this)
            {
                if (_test == run)
                {
                    _test = null;
                    Post("activate_system_test", new
                    {
                        result = "true",
                        final_msg = "System test: " + test.Name + " completed. " + test.Options[chosen] + ": " + test.Measure + " " +
                            Decimal(measured, 2) + " " + test.MeasureUnit + ", answer " + (yes ? "Yes" : "No") + ". \nPress the Done Button to exit this test."
                    });
                }
            }
        }

        #endregion
    }
}
