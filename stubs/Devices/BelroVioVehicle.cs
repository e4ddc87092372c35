// Stand-in for the vehicle behind the BelroVio VCI (see BelroVioVci.cs) and for the VCI's vehicle database:
// one 2013 Ford F-150 with its control modules (engine, transmission, ABS, airbag), their trouble codes, freeze
// frames, emission monitors, live values, actuators and system tests, and the make/product line/model/engine/
// transmission/transfer case table whose lists each choice narrows. The airbag module sits behind a secure gateway.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Devices
{
    internal enum BelroVioUnit
    {
        None,
        Temperature,
        Speed,
        Distance,
        Pressure
    }

    /// <summary>A live value a system reports, in English units; States makes it a state sensor.</summary>
    internal class BelroVioSensor
    {
        public string Name;
        public string UnitEnglish;
        public string UnitMetric;
        public double Min;
        public double Max;
        public string Group;
        public BelroVioUnit Kind;
        public int Decimals;
        public string[] States;
        public Func<double> Read;

        public string Limit(double value, bool metric) => Format(metric ? BelroVioVehicle.ToMetric(Kind, value) : value);

        public string Unit(bool metric) => metric ? UnitMetric : UnitEnglish;

        /// <summary>The text and number the VCI reports for a value.</summary>
        public (string text, string number) Report(double value, bool metric)
        {
            if (States != null)
            {
                int state = (int)value;
                return (States[state], state.ToString(CultureInfo.InvariantCulture));
            }
            string number = Format(metric ? BelroVioVehicle.ToMetric(Kind, value) : value);
            return (number, number);
        }

        private string Format(double value) => value.ToString("F" + Decimals, CultureInfo.InvariantCulture);
    }

    internal class BelroVioDtc
    {
        public string Code;
        public string Symptom;
        public string Description;
        public bool Emission;
        public bool Stored;
        public bool Pending;
        public bool History;
        public bool Permanent;
        public int Occurrences;
        /// <summary>OBD-II freeze frame: the values of these sensors when the code was set.</summary>
        public List<(BelroVioSensor sensor, double value)> FreezeFrame = new List<(BelroVioSensor, double)>();
        /// <summary>Manufacturer freeze frame, read on request ("name:value").</summary>
        public List<string> EnhancedFreezeFrame = new List<string>();
    }

    /// <summary>A control module of the vehicle.</summary>
    internal class BelroVioModule
    {
        public string Name;
        public bool Emission;
        public List<BelroVioDtc> Codes = new List<BelroVioDtc>();
        public List<string> Identification = new List<string>();
    }

    internal class BelroVioActuation
    {
        public string Name;
        public string Unit;
        public string Instructions;
        public string[] Values;
        /// <summary>Seconds after which the module ends the actuation by itself (0: runs until stopped).</summary>
        public double Seconds;
        public Action<string> Apply;
    }

    internal class BelroVioSystemTest
    {
        public string Name;
        public string Instructions;
        public bool Next;
        public bool Done;
        public bool Graphing;
        public string Caption;
        public string[] Options;
        public string Measure;
        public string MeasureUnit;
        /// <summary>Measured value for the chosen option at a step of the test.</summary>
        public Func<int, int, double> Measured;
        public string Question;
    }

    /// <summary>A system as the VCI offers it: a module seen through the OBD-II or the manufacturer protocol.</summary>
    internal class BelroVioSystem
    {
        public string Name;
        public BelroVioModule Module;
        public bool Generic;
        /// <summary>The module words its code titles "CODE nnn: description" rather than "P0000  description".</summary>
        public bool ColonTitles;
        public bool EnhancedFreezeFrames;
        public bool HistoryCodes;
        public string Protocol;
        public int MaxActiveSensors = 8;
        /// <summary>The VCI reaches the module only after unlocking the secure gateway through the app (ISS).</summary>
        public bool SecureGateway;
        public List<BelroVioSensor> Sensors = new List<BelroVioSensor>();
        public List<BelroVioActuation> Actuations = new List<BelroVioActuation>();
        public List<BelroVioSystemTest> Tests = new List<BelroVioSystemTest>();
    }

    /// <summary>One vehicle configuration of the VCI's database.</summary>
    internal class BelroVioConfig
    {
        public string Make, ProductLine, Model, Engine, Transmission, TransferCase;

        public BelroVioConfig(string make, string productLine, string model, string engine, string transmission, string transferCase)
        {
            Make = make;
            ProductLine = productLine;
            Model = model;
            Engine = engine;
            Transmission = transmission;
            TransferCase = transferCase;
        }

        public string this[int field] =>
            new[] { Make, ProductLine, Model, Engine, Transmission, TransferCase }[field];
    }

    internal static class BelroVioDatabase
    {
        public const string Generic = "Generic OBD-II";
        public const string NotSelected = "Not Selected";

        /// <summary>Field order of a choice: a choice resets the ones after it and narrows their lists.</summary>
        public const int Make = 0, ProductLine = 1, Model = 2, Engine = 3, Transmission = 4, TransferCase = 5;

        public static readonly List<string> Makes = new List<string> { Generic, "Ford", "Toyota" };

        public static readonly List<string> Years = Enumerable.Range(2008, 13).Select(y => y.ToString(CultureInfo.InvariantCulture)).ToList();

        public static readonly BelroVioConfig[] Configs =
        {
            new BelroVioConfig("Ford", "Truck", "F-150", "3.5L V6 Turbo", "6-Speed Automatic", "2WD"),
            new BelroVioConfig("Ford", "Truck", "F-150", "3.5L V6 Turbo", "6-Speed Automatic", "4WD Electronic Shift"),
            new BelroVioConfig("Ford", "Truck", "F-150", "5.0L V8", "6-Speed Automatic", "2WD"),
            new BelroVioConfig("Ford", "Truck", "F-150", "5.0L V8", "6-Speed Automatic", "4WD Electronic Shift"),
            new BelroVioConfig("Ford", "Car", "Focus", "2.0L L4", "5-Speed Manual", ""),
            new BelroVioConfig("Ford", "Car", "Focus", "2.0L L4", "6-Speed Automatic", ""),
            new BelroVioConfig("Toyota", "", "Camry", "2.5L L4", "6-Speed Automatic", ""),
            new BelroVioConfig("Toyota", "", "Camry", "3.5L V6", "6-Speed Automatic", ""),
            new BelroVioConfig("Toyota", "", "Tacoma", "2.7L L4", "5-Speed Manual", "2WD"),
            new BelroVioConfig("Toyota", "", "Tacoma", "2.7L L4", "4-Speed Automatic", "4WD"),
            new BelroVioConfig("Toyota", "", "Tacoma", "4.0L V6", "6-Speed Manual", "4WD"),
            new BelroVioConfig("Toyota", "", "Tacoma", "4.0L V6", "5-Speed Automatic", "2WD"),
            new BelroVioConfig("Toyota", "", "Tacoma", "4.0L V6", "5-Speed Automatic", "4WD"),
        };

        /// <summary>World manufacturer identifiers (first three VIN characters) the VCI decodes.</summary>
        public static readonly Dictionary<string, (string make, string productLine)> Manufacturers = new Dictionary<string, (string, string)>
        {
            { "1FT", ("Ford", "Truck") },
            { "1FA", ("Ford", "Car") },
            { "3FA", ("Ford", "Car") },
            { "4T1", ("Toyota", "") },
            { "5TF", ("Toyota", "") },
            { "3TM", ("Toyota", "") },
        };

        /// <summary>The values a field can take given the choices made before it.</summary>
        public static List<string> Choices(int field, string[] chosen)
        {
            return Configs
                .Where(c => Enumerable.Range(0, field).All(f => chosen[f] == null || c[f] == chosen[f]))
                .Select(c => c[field])
                .Where(v => v != string.Empty)
                .Distinct()
                .ToList();
        }

        /// <summary>Model year of a VIN (10th character), or null.</summary>
        public static string Year(string vin)
        {
            // Only the years 2008 through 2020 decode here and any other character gives null; the
            // standard VIN year code keeps going past L (M for 2021 and on) and reuses each letter
            // every 30 years, so a real decoder also needs other parts of the VIN to pick the
            // year.
            const string codes = "89ABCDEFGHJKL";
            int index = codes.IndexOf(vin[9]);
            return index < 0 ? null : (2008 + index).ToString(CultureInfo.InvariantCulture);
        }

        public static bool IsValidVin(string vin)
        {
            return vin != null && vin.Length == 17 && vin.All(c => char.IsLetterOrDigit(c) && c < 128 && "IOQ".IndexOf(c) < 0);
        }
    }

    /// <summary>The vehicle plugged into the VCI. Its state outlives the Bluetooth sessions.</summary>
    internal class BelroVioVehicle
    {
        public const string Vin = "1FTFW1EF6DFC10312";
        public const string Make = "Ford", ProductLine = "Truck", Model = "F-150", Year = "2013";
        public const string Engine = "5.0L V8", Transmission = "6-Speed Automatic", TransferCase = "4WD Electronic Shift";

        public bool EngineRunning;

        public string CoolingFan = "Off";
        public bool FuelPump;
        public bool ShiftSolenoidA;
        public bool AbsPump;

        public readonly BelroVioModule Ecm, Tcm, Abs, Rcm;
        public readonly List<BelroVioSystem> Systems = new List<BelroVioSystem>();

        public double MilesWithMil = 125, MinutesWithMil = 95, MilesSinceClear = 3210;
        public int WarmUpsSinceClear = 42;
        public bool MonitorsComplete = true;

        private readonly DateTime _start = DateTime.UtcNow;

        /// <summary>Seconds since the vehicle was plugged in: live values follow it.</summary>
        public double T => (DateTime.UtcNow - _start).TotalSeconds;

        public double BatteryVoltage => EngineRunning
            ? 14.2 + 0.05 * Math.Sin(T / 3)
            : 12.5 + 0.03 * Math.Sin(T / 7) - (FuelPump ? 0.2 : 0) - (AbsPump ? 0.6 : 0);

        public bool MilOn => Ecm.Codes.Any(c => c.Emission && c.Stored);

        public static double ToMetric(BelroVioUnit kind, double value)
        {
            switch (kind)
            {
                case BelroVioUnit.Temperature: return (value - 32) / 1.8;
                case BelroVioUnit.Speed:
                case BelroVioUnit.Distance: return value * 1.609344;
                case BelroVioUnit.Pressure: return value * 6.894757;
                default: return value;
            }
        }

        public BelroVioVehicle()
        {
            Ecm = new BelroVioModule { Name = "Engine Control Module", Emission = true };
            Tcm = new BelroVioModule { Name = "Transmission Control Module" };
            Abs = new BelroVioModule { Name = "Anti-Lock Brake Module" };
            Rcm = new BelroVioModule { Name = "Restraints Control Module" };

            var rpm = Sensor("Engine RPM", "RPM", "RPM", 0, 8000, "Engine", BelroVioUnit.None, 0,
                () => EngineRunning ? 715 + 20 * Math.Sin(T * 1.7) + (CoolingFan == "High" ? 25 : 0) : 0);
            var speed = Sensor("Vehicle Speed", "MPH", "km/h", 0, 158, "Vehicle", BelroVioUnit.Speed, 0, () => 0);
            var coolant = Sensor("Engine Coolant Temperature", "°F", "°C", -40, 419, "Engine", BelroVioUnit.Temperature, 0,
                () => EngineRunning ? 196 + 3 * Math.Sin(T / 15) - (CoolingFan == "Off" ? 0 : 4) : 72 + 0.5 * Math.Sin(T / 30));
            var load = Sensor("Calculated Load Value", "%", "%", 0, 100, "Engine", BelroVioUnit.None, 1,
                () => EngineRunning ? 19 + 1.5 * Math.Sin(T * 0.9) : 0);
            var intake = Sensor("Intake Air Temperature", "°F", "°C", -40, 419, "Engine", BelroVioUnit.Temperature, 0, () => 75 + Math.Sin(T / 20));
            var voltage = Sensor("Control Module Voltage", "V", "V", 0, 65.5, "Electrical", BelroVioUnit.None, 2, () => BatteryVoltage);
            var fuelSystem = State("Fuel System 1 Status", "Fuel", new[] { "Not Available", "Open Loop", "Closed Loop" }, () => EngineRunning ? 2 : 1);
            var trim = Sensor("Short Term Fuel Trim Bank 1", "%", "%", -100, 99.2, "Fuel", BelroVioUnit.None, 1,
                () => EngineRunning ? 1.5 * Math.Sin(T * 2) : 0);

            Ecm.Identification.AddRange(new[] { "Part Number:DL3A-12A650-ACB", "Software Version:DL3A-14C204-AB", "Hardware Version:DL3A-12B684-AA", "Bus Address:7E0" });
            Tcm.Identification.AddRange(new[] { "Part Number:DL3P-7Z369-BA", "Software Version:DL3P-14C337-AD", "Bus Address:7E1" });
            Abs.Identification.AddRange(new[] { "Part Number:DL34-2C219-AG", "Software Version:DL34-14C036-AB", "Bus Address:760" });
            Rcm.Identification.AddRange(new[] { "Part Number:DL3T-14B321-AC", "Software Version:DL3T-14C028-AA", "Bus Address:737" });

            var misfire = new BelroVioDtc
            {
                Code = "P0301", Description = "Cylinder 1 Misfire Detected", Emission = true, Stored = true, Permanent = true, Occurrences = 3
            };
            misfire.FreezeFrame.AddRange(new[] { (fuelSystem, 2.0), (load, 32.5), (coolant, 194.0), (trim, -3.1), (rpm, 1825.0), (speed, 38.0) });
            misfire.EnhancedFreezeFrame.AddRange(new[] { "Misfire Count Cylinder 1:47", "Misfire Count Cylinder 5:2", "Odometer At Fault:41822 mi", "Ignition Cycles Since Fault:6" });
            Ecm.Codes.Add(misfire);
            Ecm.Codes.Add(new BelroVioDtc { Code = "P0420", Description = "Catalyst System Efficiency Below Threshold (Bank 1)", Emission = true, Pending = true, Occurrences = 1 });
            Ecm.Codes.Add(new BelroVioDtc { Code = "P1450", Description = "Unable To Bleed Up Fuel Tank Vacuum", Stored = true, Occurrences = 2 });
            Ecm.Codes.Add(new BelroVioDtc { Code = "P0171", Description = "System Too Lean (Bank 1)", Emission = true, History = true, Occurrences = 1 });
            Tcm.Codes.Add(new BelroVioDtc { Code = "628", Description = "Torque Converter Clutch Slip Excessive", Stored = true, Occurrences = 4 });
            Abs.Codes.Add(new BelroVioDtc { Code = "C0035", Symptom = "1C", Description = "Left Front Wheel Speed Sensor Circuit Voltage Out Of Range", Stored = true, Occurrences = 1 });

            var generic = new BelroVioSystem { Name = "Generic Powertrain", Module = Ecm, Generic = true, Protocol = "CAN 11bit 500K" };
            generic.Sensors.AddRange(new[] { rpm, speed, coolant, load, intake, voltage, fuelSystem, trim });

            var engine = new BelroVioSystem { Name = "Engine", Module = Ecm, EnhancedFreezeFrames = true, HistoryCodes = true, Protocol = "CAN 11bit 500K" };
            engine.Sensors.AddRange(new[]
            {
                rpm, coolant,
                Sensor("Throttle Position", "%", "%", 0, 100, "Engine", BelroVioUnit.None, 1, () => EngineRunning ? 14.1 + 0.3 * Math.Sin(T) : 12.9),
                Sensor("Battery Voltage", "V", "V", 0, 20, "Electrical", BelroVioUnit.None, 2, () => BatteryVoltage),
                State("Cooling Fan Command", "Engine", new[] { "Off", "Low", "High" }, () => Array.IndexOf(new[] { "Off", "Low", "High" }, CoolingFan)),
                State("Fuel Pump Relay", "Fuel", new[] { "Off", "On" }, () => EngineRunning || FuelPump ? 1 : 0),
                Sensor("Fuel Rail Pressure", "psi", "kPa", 0, 100, "Fuel", BelroVioUnit.Pressure, 1,
                    () => EngineRunning ? 56 + 0.8 * Math.Sin(T * 1.1) : (FuelPump ? 55 : 38)),
            });
            engine.Actuations.Add(new BelroVioActuation
            {
                Name = "Cooling Fan", Unit = "", Values = new[] { "Off", "Low", "High" },
                Instructions = "Key on. The cooling fan runs at the selected speed until the actuation is stopped.",
                Apply = v => CoolingFan = v
            });
            engine.Actuations.Add(new BelroVioActuation
            {
                Name = "Fuel Pump Relay", Unit = "", Values = new[] { "Off", "On" }, Seconds = 4,
                Instructions = "Key on, engine off. The fuel pump runs for 4 seconds.",
                Apply = v => FuelPump = v == "On"
            });
            engine.Tests.Add(new BelroVioSystemTest
            {
                Name = "Cylinder Power Balance", Instructions = "Engine running at idle. Select a cylinder to disable.",
                Done = true, Graphing = true, Caption = "Select a cylinder",
                Options = Enumerable.Range(1, 8).Select(n => "Cylinder " + n).ToArray(),
                Measure = "RPM drop", MeasureUnit = "RPM",
                Measured = (option, step) => (option == 0 ? 12 : 80 + 2 * option) + step % 3,
                Question = "Did the engine idle become rougher while the cylinder was disabled?"
            });

            var transmission = new BelroVioSystem { Name = "Transmission", Module = Tcm, ColonTitles = true, Protocol = "CAN 11bit 500K" };
            transmission.Sensors.AddRange(new[]
            {
                Sensor("Transmission Fluid Temperature", "°F", "°C", -40, 419, "Transmission", BelroVioUnit.Temperature, 0,
                    () => EngineRunning ? 150 + 2 * Math.Sin(T / 25) : 70),
                State("Transmission Range", "Transmission", new[] { "Park", "Reverse", "Neutral", "Drive" }, () => 0),
                Sensor("Turbine Shaft Speed", "RPM", "RPM", 0, 8000, "Transmission", BelroVioUnit.None, 0,
                    () => EngineRunning ? 690 + 15 * Math.Sin(T * 1.7) : 0),
                Sensor("Output Shaft Speed", "RPM", "RPM", 0, 8000, "Transmission", BelroVioUnit.None, 0, () => 0),
                State("Shift Solenoid A", "Transmission", new[] { "Off", "On" }, () => ShiftSolenoidA ? 1 : 0),
            });
            transmission.Actuations.Add(new BelroVioActuation
            {
                Name = "Shift Solenoid A", Unit = "", Values = new[] { "Off", "On" },
                Instructions = "Key on, engine off, range in Park.",
                Apply = v => ShiftSolenoidA = v == "On"
            });
            transmission.Tests.Add(new BelroVioSystemTest
            {
                Name = "Shift Solenoid Test", Instructions = "Key on, engine off. Select a solenoid and press Next.",
                Next = true, Done = true, Caption = "Select a solenoid",
                Options = new[] { "Shift Solenoid A", "Shift Solenoid B", "Shift Solenoid C", "TCC Solenoid" },
                Measure = "Solenoid current", MeasureUnit = "A",
                Measured = (option, step) => 0.82 + 0.03 * option + 0.01 * step,
                Question = "Did you hear the solenoid click?"
            });

            var abs = new BelroVioSystem { Name = "ABS", Module = Abs, Protocol = "CAN 11bit 500K" };
            abs.Sensors.AddRange(new[]
            {
                Sensor("Left Front Wheel Speed", "MPH", "km/h", 0, 158, "Brakes", BelroVioUnit.Speed, 1, () => 0),
                Sensor("Right Front Wheel Speed", "MPH", "km/h", 0, 158, "Brakes", BelroVioUnit.Speed, 1, () => 0),
                State("Brake Pedal Switch", "Brakes", new[] { "Released", "Applied" }, () => 0),
                State("ABS Pump Motor", "Brakes", new[] { "Off", "On" }, () => AbsPump ? 1 : 0),
            });
            abs.Actuations.Add(new BelroVioActuation
            {
                Name = "ABS Pump Motor", Unit = "", Values = new[] { "Off", "On" }, Seconds = 3,
                Instructions = "Key on, engine off. The pump motor runs for 3 seconds.",
                Apply = v => AbsPump = v == "On"
            });
            abs.Tests.Add(new BelroVioSystemTest
            {
                Name = "ABS Service Bleed", Instructions = "Key on, engine off. Press the brake pedal firmly during the test.",
                Next = true, Done = true, Caption = "Select a brake circuit",
                Options = new[] { "Left Front", "Right Front", "Left Rear", "Right Rear" },
                Measure = "Pump run time", MeasureUnit = "s",
                Measured = (option, step) => 0.5 * step,
                Question = "Is the brake pedal firm?"
            });

            var airbag = new BelroVioSystem { Name = "Airbag", Module = Rcm, Protocol = "CAN 11bit 500K", SecureGateway = true };
            airbag.Sensors.AddRange(new[]
            {
                State("Driver Seat Belt Buckle", "Restraints", new[] { "Unbuckled", "Buckled" }, () => 1),
                State("Passenger Occupant Classification", "Restraints", new[] { "Empty", "Child", "Adult" }, () => 0),
                State("Airbag Warning Lamp", "Restraints", new[] { "Off", "On" }, () => Rcm.Codes.Any(c => c.Stored) ? 1 : 0),
            });

            Systems.AddRange(new[] { generic, engine, transmission, abs, airbag });
        }

        /// <summary>The system group lists the VCI gives for a choice of make and model.</summary>
        public static Dictionary<string, List<string>> SystemGroups(string make, string model)
        {
            bool enhanced = make != BelroVioDatabase.Generic && model != null;
            return new Dictionary<string, List<string>>
            {
                { "engine_group", enhanced ? new List<string> { "Generic Powertrain", "Engine" } : new List<string> { "Generic Powertrain" } },
                { "transmission_group", enhanced ? new List<string> { "Transmission" } : new List<string>() },
                { "brakes_group", enhanced ? new List<string> { "ABS" } : new List<string>() },
                { "safety_group", enhanced ? new List<string> { "Airbag" } : new List<string>() },
                { "tpms_group", new List<string>() },
                { "other_group", new List<string>() },
            };
        }

        /// <summary>Does the system answer when the VCI talks to it as the chosen vehicle?</summary>
        public bool Answers(BelroVioSystem system, string make, string model)
        {
            return system.Generic || (make == Make && model == Model);
        }

        /// <summary>Clears a module's codes as a clear request does; permanent codes stay.</summary>
        public void Clear(BelroVioModule module)
        {
            // Each code keeps its freeze frame, enhanced freeze frame and occurrence count after
            // this clear. On a real vehicle, an OBD-II mode $04 clear also erases the freeze frame
            // data along with the stored and pending codes.
            foreach (var code in module.Codes)
            {
                code.Stored = false;
                code.Pending = false;
                code.History = false;
            }
            if (module.Emission)
            {
                MilesWithMil = 0;
                MinutesWithMil = 0;
                MilesSinceClear = 0;
                WarmUpsSinceClear = 0;
                MonitorsComplete = false;
            }
        }

        private static BelroVioSensor Sensor(string name, string english, string metric, double min, double max, string group,
            BelroVioUnit kind, int decimals, Func<double> read)
        {
            return new BelroVioSensor
            {
                Name = name, UnitEnglish = english, UnitMetric = metric, Min = min, Max = max, Group = group,
                Kind = kind, Decimals = decimals, Read = read
            };
        }

        private static BelroVioSensor State(string name, string group, string[] states, Func<double> read)
        {
            return new BelroVioSensor
            {
                Name = name, UnitEnglish = "State", UnitMetric = "State", Min = 0, Max = states.Length - 1, Group = group,
                States = states, Read = read
            };
        }
    }
}
