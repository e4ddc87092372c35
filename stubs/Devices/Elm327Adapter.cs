// Stand-in for an ELM327 Bluetooth OBD-II adapter (ELM327 / STN "OBDLink" type) plugged into one vehicle.
// It answers the AT and ST commands ELM327Client sends and the OBD-II requests (modes 01 02 03 04 06 07 09 0A)
// of a simulated vehicle on CAN 11-bit 500 kbaud (ISO 15765-4, protocol 6), from the vehicle's state:
// VIN, live values that change over time, stored/pending/permanent codes, MIL, freeze frame, monitors and
// mode 06 results. Every answer ends with the '>' prompt; long answers come as ISO-TP multi-frame lines.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Devices
{
    public class Elm327Adapter : SimulatedDevice
    {
        private const int EcuHeader = 0x7E8;
        private const byte SupportedNonContinuousMonitors = 0xE5; // catalyst, EVAP, O2 sensor, O2 heater, EGR

        // adapter settings (AT commands)
        private bool _echo;
        private bool _lineFeeds;
        private bool _spaces;
        private bool _headers;
        private char _protocol;
        private bool _protocolFound;
        private uint _canMask;
        private uint _canFilter;

        // vehicle state
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private double _clearedAt;
        private int _distanceSinceClearKm = 1520;
        private int _minutesSinceClear = 2880;
        private int _warmUpsSinceClear = 37;
        private int _distanceWithMilKm = 48;
        private int _minutesWithMil = 95;
        private byte _monitorsIncomplete = 0x04;
        private readonly Dictionary<int, byte[]> _freezeFrame;

        private static readonly int[] SupportedPids =
        {
            0x01, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x13,
            0x14, 0x15, 0x18, 0x19, 0x1C, 0x1F, 0x21, 0x2F, 0x30, 0x31, 0x33, 0x41, 0x42, 0x46, 0x4D, 0x4E, 0x51
        };

        private static readonly int[] SupportedInfoTypes = { 0x02 };

        // mode 06: OBDMID -> test records (TID, UASID, value, min, max)
        private static readonly Dictionary<int, int[][]> MonitorTests = new Dictionary<int, int[][]>
        {
            { 0x01, new[] { new[] { 0x05, 0x10, 0x0048, 0x0000, 0x00C8 }, new[] { 0x06, 0x10, 0x0052, 0x0000, 0x00C8 } } },
            { 0x02, new[] { new[] { 0x07, 0x0A, 0x0D1E, 0x0000, 0x1388 } } },
            { 0x21, new[] { new[] { 0x80, 0x24, 0x0233, 0x0000, 0x0400 } } },
            { 0x41, new[] { new[] { 0x81, 0x0B, 0x00A2, 0x0000, 0x0190 } } },
        };

        /// <summary>The vehicle's identification number (mode 09 info type 02).</summary>
        public string Vin { get; set; } = "1M8GDM9AXKP042788";

        /// <summary>Battery voltage the adapter measures (ATRV) and the ECU reports (PID 42).</summary>
        public double BatteryVoltage { get; set; } = 12.6;

        /// <summary>Confirmed codes (mode 03); any of them turns the MIL on.</summary>
        public List<string> StoredCodes { get; } = new List<string> { "P0A80", "P0171", "P0300" };

        /// <summary>Pending codes (mode 07).</summary>
        public List<string> PendingCodes { get; } = new List<string> { "P0420" };

        /// <summary>Permanent codes (mode 0A); mode 04 leaves them.</summary>
        public List<string> PermanentCodes { get; } = new List<string> { "P0300" };

        /// <summary>The code the freeze frame was stored for; null when the vehicle holds no freeze frame (mode 02).</summary>
        public string FreezeFrameDtc { get; set; } = "P0A80";

        /// <summary>False makes the ECU refuse mode 04 with 7F 04 22 (conditions not correct), as ECUs do while the engine runs.</summary>
        public bool ClearConditionsCorrect { get; set; } = true;

        /// <summary>True makes the adapter hang: it takes commands and answers nothing.</summary>
        public bool Silent { get; set; }

        public Elm327Adapter(string name, string address)
            : base(name, address, "\r")
        {
            ResetSettings();
            _freezeFrame = new Dictionary<int, byte[]>
            {
                { 0x03, new byte[] { 0x02, 0x00 } },
                { 0x04, new byte[] { 0x5A } },
                { 0x05, new byte[] { 0x7B } },
                { 0x06, new byte[] { 0x9A } },
                { 0x07, new byte[] { 0x94 } },
                { 0x08, new byte[] { 0x84 } },
                { 0x09, new byte[] { 0x88 } },
                { 0x0B, new byte[] { 0x23 } },
                { 0x0C, new byte[] { 0x0A, 0xF0 } },
                { 0x0D, new byte[] { 0x00 } },
                { 0x0E, new byte[] { 0x8C } },
                { 0x0F, new byte[] { 0x46 } },
                { 0x11, new byte[] { 0x26 } },
            };
        }

        protected override void OnOpen()
        {
            // Opening the Bluetooth link resets every AT setting here. On an ELM327 the settings
            // last until ATZ, ATWS, ATD or power loss, whoever connects.
            ResetSettings();
        }

        protected override void OnMessage(string message)
        {
            string command = message.Replace(" ", "").ToUpperInvariant();
            if (command.Length == 0 || Silent)
            {
                return;
            }

            string echo = _echo ? message + Eol() : string.Empty;
            List<string> lines = command.StartsWith("AT", StringComparison.Ordinal) ? AtCommand(command.Substring(2))
                : command.StartsWith("ST", StringComparison.Ordinal) ? StCommand(command.Substring(2))
                : ObdRequest(command);

            Send(echo + string.Join(Eol(), lines) + Eol() + Eol() + ">");
        }

        private string Eol() => _lineFeeds ? "\r\n" : "\r";

        private void ResetSettings()
        {
            _echo = true;
            _lineFeeds = false;
            _spaces = true;
            _headers = false;
            // Every reset returns the protocol to automatic ('0'). The ELM327 instead stores the
            // ATSP protocol as its new default, so after ATSP6 an ATZ or ATD still leaves protocol
            // 6.
            _protocol = '0';
            _protocolFound = false;
            _canMask = 0;
            _canFilter = 0;
        }

        #region AT and ST commands

        private List<string> AtCommand(string at)
        {
            string answer = "OK";
            switch (at)
            {
                case "Z":
                case "WS":
                    ResetSettings();
                    answer = "ELM327 v1.5";
                    break;
                case "D":
                    ResetSettings();
                    break;
                case "E0": _echo = false; break;
                case "E1": _echo = true; break;
                case "L0": _lineFeeds = false; break;
                case "L1": _lineFeeds = true; break;
                case "S0": _spaces = false; break;
                case "S1": _spaces = true; break;
                case "H0": _headers = false; break;
                case "H1": _headers = true; break;
                // ATPPS is only acknowledged with OK here. The ELM327 prints its table of
                // programmable parameters.
                case "PPS": break;
                case "RV":
                    answer = BatteryVoltage.ToString("0.0", CultureInfo.InvariantCulture) + "V";
                    break;
                default:
                    if (at.StartsWith("SP", StringComparison.Ordinal) && (at.Length == 3 || (at.Length == 4 && at[2] == 'A')) && IsHex(at.Substring(2)))
                    {
                        _protocol = at[2];
                        _protocolFound = false;
                    }
                    else if (at.StartsWith("CM", StringComparison.Ordinal) && at.Length <= 10 && IsHex(at.Substring(2)))
                    {
                        // Any one to eight hex digits are taken as the mask here. The ELM327 takes
                        // three or eight digits and answers ? to other lengths.
                        _canMask = Convert.ToUInt32(at.Substring(2), 16);
                    }
                    else if (at.StartsWith("CF", StringComparison.Ordinal) && at.Length <= 10 && IsHex(at.Substring(2)))
                    {
                        // As with ATCM, any one to eight hex digits set the filter here, where the
                        // ELM327 takes only three or eight.
                        _canFilter = Convert.ToUInt32(at.Substring(2), 16);
                    }
                    else if (!(at.StartsWith("ST", StringComparison.Ordinal) && IsHex(at.Substring(2))) && at != "AT0" && at != "AT1" && at != "AT2")
                    {
                        // ATST with a hex value and ATAT0/1/2 never reach this line, so they are
                        // answered OK but change nothing. The adapter keeps no answer timeout or
                        // adaptive timing and answers at once. On the ELM327 these commands set
                        // how long it waits for ECU answers.
                        answer = "?";
                    }
                    break;
            }
            return new List<string> { answer };
        }

        private List<string> StCommand(string st)
        {
            string digits = new string(Address.Where(Uri.IsHexDigit).ToArray());
            switch (st)
            {
                case "I": return new List<string> { "STN2255 v5.6.19" };
                case "SN": return new List<string> { "1139" + digits.Substring(Math.Max(0, digits.Length - 8)) };
                case "MFR": return new List<string> { "OBD Solutions LLC" };
                case "DI": return new List<string> { Name + " r1.0" };
                default: return new List<string> { "?" };
            }
        }

        #endregion

        #region OBD requests

        private List<string> ObdRequest(string request)
        {
            if (!IsHex(request) || request.Length < 2)
            {
                return new List<string> { "?" };
            }
            if (request.Length % 2 == 1)
            {
                request = request.Substring(0, request.Length - 1); // trailing digit: number of answers to wait for
            }

            var prefix = new List<string>();
            if (_protocol != '6' && !_protocolFound)
            {
                if (_protocol == '0' || _protocol == 'A')
                {
                    prefix.Add("SEARCHING...");
                    _protocolFound = true;
                }
                else
                {
                    return new List<string> { ("345".IndexOf(_protocol) >= 0) ? "BUS INIT: ...ERROR" : ("89".IndexOf(_protocol) >= 0) ? "CAN ERROR" : "NO DATA" };
                }
            }

            byte[] bytes = Enumerable.Range(0, request.Length / 2).Select(i => Convert.ToByte(request.Substring(i * 2, 2), 16)).ToArray();
            byte[] answer = ((EcuHeader & _canMask) == (_canFilter & _canMask)) ? VehicleAnswer(bytes) : null;

            prefix.AddRange(answer == null ? new List<string> { "NO DATA" } : CanFrames(answer));
            return prefix;
        }

        /// <summary>The ECU's answer to one request, or null when it does not answer.</summary>
        private byte[] VehicleAnswer(byte[] request)
        {
            byte mode = request[0];
            byte positive = (byte)(0x40 + mode);
            switch (mode)
            {
                case 0x01:
                    if (request.Length == 2)
                    {
                        byte[] data = CurrentValue(request[1]);
                        return data == null ? null : Concat(new byte[] { positive, request[1] }, data);
                    }
                    return null;
                case 0x02:
                    if (request.Length == 3 && request[2] == 0x00 && FreezeFrameDtc != null)
                    {
                        byte[] data = FreezeFrameValue(request[1]);
                        return data == null ? null : Concat(new byte[] { positive, request[1], request[2] }, data);
                    }
                    return null;
                case 0x03:
                    return (request.Length == 1) ? CodesAnswer(positive, StoredCodes) : null;
                case 0x07:
                    return (request.Length == 1) ? CodesAnswer(positive, PendingCodes) : null;
                case 0x0A:
                    return (request.Length == 1) ? CodesAnswer(positive, PermanentCodes) : null;
                case 0x04:
                    if (request.Length != 1)
                    {
                        return null;
                    }
                    if (!ClearConditionsCorrect)
                    {
                        return new byte[] { 0x7F, 0x04, 0x22 };
                    }
                    // Mode 04 clears the stored and pending codes, the freeze frame and the
                    // since-clear counters, but not the mode 06 results in MonitorTests, which are
                    // static and stay as they were. On a real ECU, mode 04 also resets the
                    // on-board test results.
                    ClearDiagnosticInformation();
                    return new byte[] { positive };
                case 0x06:
                    if (request.Length == 2)
                    {
                        byte[] data = TestResults(request[1]);
                        return data == null ? null : Concat(new byte[] { positive }, data);
                    }
                    return null;
                case 0x09:
                    if (request.Length == 2)
                    {
                        byte[] data = (request[1] == 0x02) ? Concat(new byte[] { 0x01 }, Encoding.ASCII.GetBytes(Vin))
                            : (request[1] % 0x20 == 0) ? SupportBitmap(SupportedInfoTypes, request[1]) : null;
                        return data == null ? null : Concat(new byte[] { positive, request[1] }, data);
                    }
                    return null;
                default:
                    return null;
            }
        }

        private byte[] CurrentValue(int pid)
        {
            if (pid % 0x20 == 0)
            {
                return SupportBitmap(SupportedPids, pid);
            }
            if (!SupportedPids.Contains(pid))
            {
                return null;
            }

            double t = _clock.Elapsed.TotalSeconds;
            double wave = 0.5 + 0.5 * Math.Sin(2 * Math.PI * t / 30);
            double rpm = 800 + 1400 * wave;
            double speed = Math.Max(0, (rpm - 1000) / 20);
            double load = 20 + 30 * wave;
            bool mil = StoredCodes.Count > 0;
            int sinceClear = (int)(t - _clearedAt);

            switch (pid)
            {
                case 0x01:
                    return new byte[] { (byte)((mil ? 0x80 : 0x00) | Math.Min(StoredCodes.Count, 0x7F)), 0x07, SupportedNonContinuousMonitors, _monitorsIncomplete };
                case 0x03: return new byte[] { 0x02, 0x00 };
                case 0x04: return new[] { Percent(load) };
                case 0x05: return new[] { (byte)(Math.Min(90, 60 + t) + 40) };
                case 0x06: return new[] { Trim(2 * Math.Sin(t)) };
                case 0x07: return new[] { Trim(6.2) };
                case 0x08: return new[] { Trim(-1.5 * Math.Sin(t)) };
                case 0x09: return new[] { Trim(3.1) };
                case 0x0B: return new[] { (byte)(30 + 50 * load / 100) };
                case 0x0C: return Word(rpm * 4);
                case 0x0D: return new[] { (byte)speed };
                case 0x0E: return new[] { (byte)((10 + 15 * wave + 64) * 2) };
                case 0x0F: return new[] { (byte)(25 + 3 * wave + 40) };
                case 0x10: return Word(rpm * load / 1000 * 100);
                case 0x11: return new[] { Percent(12 + 25 * wave) };
                case 0x13: return new byte[] { 0x33 };
                case 0x14:
                case 0x18: return new[] { (byte)((0.45 + 0.4 * Math.Sin(3 * t)) * 200), Trim(2 * Math.Sin(t)) };
                case 0x15:
                case 0x19: return new byte[] { (byte)(0.65 * 200), 0xFF };
                case 0x1C: return new byte[] { 0x01 };
                case 0x1F: return Word(t);
                case 0x21: return Word(mil ? _distanceWithMilKm + t / 36 : 0);
                case 0x2F: return new[] { Percent(62 - t * 0.01) };
                case 0x30: return new[] { (byte)_warmUpsSinceClear };
                case 0x31: return Word(_distanceSinceClearKm + sinceClear / 36);
                case 0x33: return new byte[] { 101 };
                case 0x41: return new byte[] { 0x00, 0x07, SupportedNonContinuousMonitors, (byte)(_monitorsIncomplete | 0x80) };
                case 0x42: return Word(BatteryVoltage * 1000);
                case 0x46: return new byte[] { 22 + 40 };
                case 0x4D: return Word(mil ? _minutesWithMil + t / 60 : 0);
                case 0x4E: return Word(_minutesSinceClear + sinceClear / 60);
                case 0x51: return new byte[] { 0x01 };
                default: return null;
            }
        }

        private byte[] FreezeFrameValue(int pid)
        {
            if (pid % 0x20 == 0)
            {
                return SupportBitmap(_freezeFrame.Keys.Concat(new[] { 0x02 }), pid);
            }
            if (pid == 0x02)
            {
                return EncodeDtc(FreezeFrameDtc);
            }
            return _freezeFrame.TryGetValue(pid, out byte[] value) ? value : null;
        }

        private byte[] TestResults(int mid)
        {
            if (mid % 0x20 == 0)
            {
                byte[] bitmap = SupportBitmap(MonitorTests.Keys, mid);
                return bitmap == null ? null : Concat(new[] { (byte)mid }, bitmap);
            }
            if (!MonitorTests.TryGetValue(mid, out int[][] tests))
            {
                return null;
            }
            var data = new List<byte>();
            foreach (int[] test in tests)
            {
                data.Add((byte)mid);
                data.Add((byte)test[0]);
                data.Add((byte)test[1]);
                data.AddRange(Word(test[2]));
                data.AddRange(Word(test[3]));
                data.AddRange(Word(test[4]));
            }
            return data.ToArray();
        }

        private static byte[] CodesAnswer(byte positive, List<string> codes)
        {
            var data = new List<byte> { positive, (byte)codes.Count };
            foreach (string code in codes)
            {
                data.AddRange(EncodeDtc(code));
            }
            return data.ToArray();
        }

        private void ClearDiagnosticInformation()
        {
            StoredCodes.Clear();
            PendingCodes.Clear();
            FreezeFrameDtc = null;
            _clearedAt = _clock.Elapsed.TotalSeconds;
            _distanceSinceClearKm = 0;
            _minutesSinceClear = 0;
            _warmUpsSinceClear = 0;
            _distanceWithMilKm = 0;
            _minutesWithMil = 0;
            _monitorsIncomplete = SupportedNonContinuousMonitors;
        }

        /// <summary>The 4 bytes telling which of the 32 ids after <paramref name="baseId"/> are supported; null if the base id itself is not.</summary>
        private static byte[] SupportBitmap(IEnumerable<int> supported, int baseId)
        {
            var ids = supported.ToList();
            if (baseId != 0 && !ids.Any(id => id > baseId))
            {
                return null;
            }
            uint bits = 0;
            foreach (int id in ids)
            {
                if (id > baseId && id <= baseId + 0x20)
                {
                    bits |= 1u << (0x20 - (id - baseId));
                }
            }
            if (ids.Any(id => id > baseId + 0x20))
            {
                bits |= 1;
            }
            return new[] { (byte)(bits >> 24), (byte)(bits >> 16), (byte)(bits >> 8), (byte)bits };
        }

        private static byte[] EncodeDtc(string code)
        {
            int system = "PCBU".IndexOf(char.ToUpperInvariant(code[0]));
            int value = Convert.ToInt32(code.Substring(1), 16);
            return new[] { (byte)((system << 6) | (value >> 8)), (byte)value };
        }

        #endregion

        #region CAN formatting

        /// <summary>The lines the ELM327 prints for one ECU answer: one frame, or the byte count and numbered
        /// ISO-TP frames (headers off), or each CAN frame with its header and PCI bytes (headers on).</summary>
        private List<string> CanFrames(byte[] data)
        {
            var lines = new List<string>();
            string header = EcuHeader.ToString("X3");
            if (data.Length <= 7)
            {
                lines.Add(_headers ? Hex(header, new[] { (byte)data.Length }.Concat(data)) : Hex(null, data));
                return lines;
            }

            if (!_headers)
            {
                lines.Add(data.Length.ToString("X3"));
            }
            int index = 0;
            for (int frame = 0; index < data.Length; frame++)
            {
                int count = Math.Min(frame == 0 ? 6 : 7, data.Length - index);
                IEnumerable<byte> bytes = data.Skip(index).Take(count);
                index += count;
                if (_headers)
                {
                    byte[] pci = (frame == 0) ? new[] { (byte)(0x10 | (data.Length >> 8)), (byte)data.Length } : new[] { (byte)(0x20 | (frame & 0x0F)) };
                    lines.Add(Hex(header, pci.Concat(bytes)));
                }
                else
                {
                    lines.Add((frame & 0x0F).ToString("X") + ":" + (_spaces ? " " : "") + Hex(null, bytes));
                }
            }
            return lines;
        }

        private string Hex(string header, IEnumerable<byte> bytes)
        {
            var parts = new List<string>();
            if (header != null)
            {
                parts.Add(header);
            }
            parts.AddRange(bytes.Select(b => b.ToString("X2")));
            return string.Join(_spaces ? " " : "", parts);
        }

        #endregion

        private static bool IsHex(string text) => text.Length > 0 && text.All(Uri.IsHexDigit);

        private static byte Percent(double percent) => (byte)Math.Max(0, Math.Min(255, percent * 255 / 100));

        private static byte Trim(double percent) => (byte)Math.Max(0, Math.Min(255, (percent + 100) * 128 / 100));

        private static byte[] Word(double value)
        {
            int word = (int)Math.Max(0, Math.Min(0xFFFF, value));
            return new[] { (byte)(word >> 8), (byte)word };
        }

        private static byte[] Concat(byte[] first, byte[] second) => first.Concat(second).ToArray();
    }
}
