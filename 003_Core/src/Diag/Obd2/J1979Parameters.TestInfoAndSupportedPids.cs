/*
 * Holds the lookup tables and parameter state for standard OBD-II data: names for monitor IDs and
 * mode $06 test IDs, flags for which PIDs the vehicle supports, and the sensor definitions built
 * from them. LoadMode06TestInfo fills both name dictionaries; before it runs, the two lookup
 * methods still answer with their defaults. Once a vehicle reports its supported PID numbers,
 * ParseSupportedPidNumbers sets the flags and oxygen-sensor layout, and ResetObdParameters puts
 * scalings, flags and layout back to their defaults.
 * GetObdSensorDefinitionsFromSupportedPidNumbers turns the same PID list into displayable sensor
 * definitions sorted by name. The class is static, so every caller shares one set of these values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO.Compression;

namespace VehicleDiagnostics.Diag.Obd2
{
    public static partial class J1979Parameters
    {
        public static void LoadMode06TestInfo()
        {
            // Each loader builds a new dictionary, so calling this again rebuilds the tables
            // instead of throwing on duplicate keys from Add.
            LoadObdMonitorIdNames();
            LoadMode06TestIdDescriptions();
        }

        public static void LoadMode06TestIdDescriptions()
        {
            Mode06TestIdDescriptions = new Dictionary<byte, string>();

            // IDs 0x0D through 0x7F are not listed here; GetMode06TestIdDescription answers them
            // by range. Every other unlisted ID falls back to the manufacturer default.
            Mode06TestIdDescriptions.Add(0x00, "ISO/SAE reserved");
            Mode06TestIdDescriptions.Add(0x01, "Rich to lean Index threshold voltage (constant)");
            Mode06TestIdDescriptions.Add(0x02, "Lean to rich Index threshold voltage (constant)");
            Mode06TestIdDescriptions.Add(0x03, "Low Index voltage for switch time calculation (constant)");
            Mode06TestIdDescriptions.Add(0x04, "High Index voltage for switch time calculation (constant)");
            Mode06TestIdDescriptions.Add(0x05, "Rich to lean Index switch time (calculated)");
            Mode06TestIdDescriptions.Add(0x06, "Lean to rich Index switch time (calculated)");
            Mode06TestIdDescriptions.Add(0x07, "Minimum Index voltage for test cycle (calculated)");
            Mode06TestIdDescriptions.Add(0x08, "Maximum Index voltage for test cycle (calculated)");
            Mode06TestIdDescriptions.Add(0x09, "Time between Index transitions (calculated)");
            Mode06TestIdDescriptions.Add(0x0A, "Sensor period (calculated)");
            Mode06TestIdDescriptions.Add(0x0B, "Misfire counts (Exponential Weighted Moving Average)");
            Mode06TestIdDescriptions.Add(0x0C, "Misfire counts for last/current driving cycles (calculated, rounded to an integer value)");
            Mode06TestIdDescriptions.Add(0xFF, "ISO/SAE reserved");
        }

        public static string GetMode06TestIdDescription(byte testId)
        {
            // This default applies to IDs that are neither listed nor in 0x0D–0x7F, which leaves
            // 0x80 through 0xFE. If the table was never loaded, every ID gets this default,
            // because the range check sits inside the null check.
            string description = "Manufacturer Defined Test Index";

            if (Mode06TestIdDescriptions != null)
            {
                if (Mode06TestIdDescriptions.ContainsKey(testId))
                {
                    description = Mode06TestIdDescriptions[testId];
                }
                else if ((testId >= 0x0D) && (testId <= 0x7F))
                {
                    description = "Reserved for future standardization";
                }
            }
            // Prefixes the ID as two uppercase hex digits. For example, 0x0B gives "($0B) Misfire
            // counts (Exponential Weighted Moving Average)", 0x80 gives "($80) Manufacturer
            // Defined Test Index" and 0x20 gives "($20) Reserved for future standardization".
            description = String.Format("(${0:X2}) {1}", testId, description);

            return description;
        }

        public static void LoadObdMonitorIdNames()
        {
            ObdMonitorIdNames = new Dictionary<byte, string>();

            // Entries at multiples of 0x20 name the supported-ID ranges. Gaps such as 0x11–0x1F or
            // 0x25–0x30 are not listed and read back as reserved.
            ObdMonitorIdNames.Add(0x00, "OBD Monitor IDs supported ($01 - $20)");

            ObdMonitorIdNames.Add(0x01, "Exhaust Gas Sensor Monitor Bank 1 – Sensor 1"); //J1979 specification.
            ObdMonitorIdNames.Add(0x02, "Exhaust Gas Sensor Monitor Bank 1 – Sensor 2");
            ObdMonitorIdNames.Add(0x03, "Exhaust Gas Sensor Monitor Bank 1 – Sensor 3");
            ObdMonitorIdNames.Add(0x04, "Exhaust Gas Sensor Monitor Bank 1 – Sensor 4");
            ObdMonitorIdNames.Add(0x05, "Exhaust Gas Sensor Monitor Bank 2 – Sensor 1");
            ObdMonitorIdNames.Add(0x06, "Exhaust Gas Sensor Monitor Bank 2 – Sensor 2");
            ObdMonitorIdNames.Add(0x07, "Exhaust Gas Sensor Monitor Bank 2 – Sensor 3");
            ObdMonitorIdNames.Add(0x08, "Exhaust Gas Sensor Monitor Bank 2 – Sensor 4");
            ObdMonitorIdNames.Add(0x09, "Exhaust Gas Sensor Monitor Bank 3 – Sensor 1");
            ObdMonitorIdNames.Add(0x0A, "Exhaust Gas Sensor Monitor Bank 3 – Sensor 2");
            ObdMonitorIdNames.Add(0x0B, "Exhaust Gas Sensor Monitor Bank 3 – Sensor 3");
            ObdMonitorIdNames.Add(0x0C, "Exhaust Gas Sensor Monitor Bank 3 – Sensor 4");
            ObdMonitorIdNames.Add(0x0D, "Exhaust Gas Sensor Monitor Bank 4 – Sensor 1");
            ObdMonitorIdNames.Add(0x0E, "Exhaust Gas Sensor Monitor Bank 4 – Sensor 2");
            ObdMonitorIdNames.Add(0x0F, "Exhaust Gas Sensor Monitor Bank 4 – Sensor 3");
            ObdMonitorIdNames.Add(0x10, "Exhaust Gas Sensor Monitor Bank 4 – Sensor 4");

            ObdMonitorIdNames.Add(0x20, "OBD Monitor IDs supported ($21 – $40)");

            ObdMonitorIdNames.Add(0x21, "Catalyst Monitor Bank 1");
            ObdMonitorIdNames.Add(0x22, "Catalyst Monitor Bank 2");
            ObdMonitorIdNames.Add(0x23, "Catalyst Monitor Bank 3");
            ObdMonitorIdNames.Add(0x24, "Catalyst Monitor Bank 4");
            ObdMonitorIdNames.Add(0x31, "EGR Monitor Bank 1");
            ObdMonitorIdNames.Add(0x32, "EGR Monitor Bank 2");
            ObdMonitorIdNames.Add(0x33, "EGR Monitor Bank 3");
            ObdMonitorIdNames.Add(0x34, "EGR Monitor Bank 4");
            ObdMonitorIdNames.Add(0x35, "VVT Monitor Bank 1");
            ObdMonitorIdNames.Add(0x36, "VVT Monitor Bank 2");
            ObdMonitorIdNames.Add(0x37, "VVT Monitor Bank 3");
            ObdMonitorIdNames.Add(0x38, "VVT Monitor Bank 4");
            ObdMonitorIdNames.Add(0x39, "EVAP Monitor (Cap Off / 0.150”)");
            ObdMonitorIdNames.Add(0x3A, "EVAP Monitor (0.090”)");
            ObdMonitorIdNames.Add(0x3B, "EVAP Monitor (0.040”)");
            ObdMonitorIdNames.Add(0x3C, "EVAP Monitor (0.020”)");
            ObdMonitorIdNames.Add(0x3D, "Purge Flow Monitor");

            ObdMonitorIdNames.Add(0x40, "OBD Monitor IDs supported($41 – $60)");

            ObdMonitorIdNames.Add(0x41, "Exhaust Gas Sensor Heater Monitor Bank 1 – Sensor 1");
            ObdMonitorIdNames.Add(0x42, "Exhaust Gas Sensor Heater Monitor Bank 1 – Sensor 2");
            ObdMonitorIdNames.Add(0x43, "Exhaust Gas Sensor Heater Monitor Bank 1 – Sensor 3");
            ObdMonitorIdNames.Add(0x44, "Exhaust Gas Sensor Heater Monitor Bank 1 – Sensor 4");
            ObdMonitorIdNames.Add(0x45, "Exhaust Gas Sensor Heater Monitor Bank 2 – Sensor 1");
            ObdMonitorIdNames.Add(0x46, "Exhaust Gas Sensor Heater Monitor Bank 2 – Sensor 2");
            ObdMonitorIdNames.Add(0x47, "Exhaust Gas Sensor Heater Monitor Bank 2 – Sensor 3");
            ObdMonitorIdNames.Add(0x48, "Exhaust Gas Sensor Heater Monitor Bank 2 – Sensor 4");
            ObdMonitorIdNames.Add(0x49, "Exhaust Gas Sensor Heater Monitor Bank 3 – Sensor 1");
            ObdMonitorIdNames.Add(0x4A, "Exhaust Gas Sensor Heater Monitor Bank 3 – Sensor 2");
            ObdMonitorIdNames.Add(0x4B, "Exhaust Gas Sensor Heater Monitor Bank 3 – Sensor 3");
            ObdMonitorIdNames.Add(0x4C, "Exhaust Gas Sensor Heater Monitor Bank 3 – Sensor 4");
            ObdMonitorIdNames.Add(0x4D, "Exhaust Gas Sensor Heater Monitor Bank 4 – Sensor 1");
            ObdMonitorIdNames.Add(0x4E, "Exhaust Gas Sensor Heater Monitor Bank 4 – Sensor 2");
            ObdMonitorIdNames.Add(0x4F, "Exhaust Gas Sensor Heater Monitor Bank 4 – Sensor 3");
            ObdMonitorIdNames.Add(0x50, "Exhaust Gas Sensor Heater Monitor Bank 4 – Sensor 4");

            ObdMonitorIdNames.Add(0x60, "OBD Monitor IDs supported ($61 – $80)");

            ObdMonitorIdNames.Add(0x61, "Heated Catalyst Monitor Bank 1");
            ObdMonitorIdNames.Add(0x62, "Heated Catalyst Monitor Bank 2");
            ObdMonitorIdNames.Add(0x63, "Heated Catalyst Monitor Bank 3");
            ObdMonitorIdNames.Add(0x64, "Heated Catalyst Monitor Bank 4");
            ObdMonitorIdNames.Add(0x71, "Secondary Air Monitor 1");
            ObdMonitorIdNames.Add(0x72, "Secondary Air Monitor 2");
            ObdMonitorIdNames.Add(0x73, "Secondary Air Monitor 3");
            ObdMonitorIdNames.Add(0x74, "Secondary Air Monitor 4");

            ObdMonitorIdNames.Add(0x80, "OBD Monitor IDs supported ($81 – $A0)");

            ObdMonitorIdNames.Add(0x81, "Fuel System Monitor Bank 1");
            ObdMonitorIdNames.Add(0x82, "Fuel System Monitor Bank 2");
            ObdMonitorIdNames.Add(0x83, "Fuel System Monitor Bank 3");
            ObdMonitorIdNames.Add(0x84, "Fuel System Monitor Bank 4");

            ObdMonitorIdNames.Add(0x85, "Boost Pressure Control Monitor Bank 1");
            ObdMonitorIdNames.Add(0x86, "Boost Pressure Control Monitor Bank 2");

            ObdMonitorIdNames.Add(0x90, "NOx Adsorber Monitor Bank 1");
            ObdMonitorIdNames.Add(0x91, "NOx Adsorber Monitor Bank 2");
            ObdMonitorIdNames.Add(0x98, "NOx Catalyst Monitor Bank 1");
            ObdMonitorIdNames.Add(0x99, "NOx Catalyst Monitor Bank 2");

            ObdMonitorIdNames.Add(0xA0, "OBD Monitor IDs supported ($A1 – $C0)");

            ObdMonitorIdNames.Add(0xA1, "Misfire Monitor General DataBytes");
            ObdMonitorIdNames.Add(0xA2, "Misfire Cylinder 1 DataBytes");
            ObdMonitorIdNames.Add(0xA3, "Misfire Cylinder 2 DataBytes");
            ObdMonitorIdNames.Add(0xA4, "Misfire Cylinder 3 DataBytes");
            ObdMonitorIdNames.Add(0xA5, "Misfire Cylinder 4 DataBytes");
            ObdMonitorIdNames.Add(0xA6, "Misfire Cylinder 5 DataBytes");
            ObdMonitorIdNames.Add(0xA7, "Misfire Cylinder 6 DataBytes");
            ObdMonitorIdNames.Add(0xA8, "Misfire Cylinder 7 DataBytes");
            ObdMonitorIdNames.Add(0xA9, "Misfire Cylinder 8 DataBytes");
            ObdMonitorIdNames.Add(0xAA, "Misfire Cylinder 9 DataBytes");
            ObdMonitorIdNames.Add(0xAB, "Misfire Cylinder 10 DataBytes");
            ObdMonitorIdNames.Add(0xAC, "Misfire Cylinder 11 DataBytes");
            ObdMonitorIdNames.Add(0xAD, "Misfire Cylinder 12 DataBytes");
            ObdMonitorIdNames.Add(0xAE, "Misfire Cylinder 13 DataBytes");
            ObdMonitorIdNames.Add(0xAF, "Misfire Cylinder 14 DataBytes");
            ObdMonitorIdNames.Add(0xB0, "Misfire Cylinder 15 DataBytes");
            ObdMonitorIdNames.Add(0xB1, "Misfire Cylinder 16 DataBytes");

            ObdMonitorIdNames.Add(0xB2, "PM Filter Monitor Bank 1");

            ObdMonitorIdNames.Add(0xC0, "OBD Monitor IDs supported ($C1 – $E0)");

            ObdMonitorIdNames.Add(0xE0, "OBD Monitor IDs supported ($E1 – $FF)");
        }

        public static string GetObdMonitorIdName(byte obdMidId)
        {
            // This default applies to unlisted IDs below 0xE1.
            string monitorIdName = "ISO/SAE reserved";

            // Unlike the mode $06 lookup, the range test runs even when the table was never
            // loaded, so 0xE1 through 0xFF still read as manufacturer defined. 0xE0 is listed, so
            // it gets its table name instead.
            if ((ObdMonitorIdNames != null) && (ObdMonitorIdNames.ContainsKey(obdMidId)))
            {
                monitorIdName = ObdMonitorIdNames[obdMidId];
            }
            else if ((obdMidId >= 0xE1) && (obdMidId <= 0xFF))
            {
                monitorIdName = "Manufacturer Defined CID";
            }
            // Examples: 0x21 gives "($21) Catalyst Monitor Bank 1", 0x25 gives "($25) ISO/SAE
            // reserved" and 0xE5 gives "($E5) Manufacturer Defined CID".
            monitorIdName = String.Format("(${0:X2}) {1}", obdMidId, monitorIdName);
            return monitorIdName;
        }

        public static void ParseSupportedPidNumbers(List<UInt16> supportedPidNumbers)
        {
            // Each flag is true only when that exact PID number is in the list. A null list throws
            // here.
            ObdPid13Supported = supportedPidNumbers.Contains(0x13);
            ObdPid1DSupported = supportedPidNumbers.Contains(0x1D);

            ObdPid21Supported = supportedPidNumbers.Contains(0x21);
            ObdPid30Supported = supportedPidNumbers.Contains(0x30);

            ObdPid41Supported = supportedPidNumbers.Contains(0x41);
            ObdPid4FSupported = supportedPidNumbers.Contains(0x4F);
            ObdPid50Supported = supportedPidNumbers.Contains(0x50);

            ObdPid31Supported = supportedPidNumbers.Contains(0x31);
            ObdPid4DSupported = supportedPidNumbers.Contains(0x4D);

            ObdPid1FSupported = supportedPidNumbers.Contains(0x1F);
            ObdPid4ESupported = supportedPidNumbers.Contains(0x4E);

            ObdPid1CSupported = supportedPidNumbers.Contains(0x1C);
            ObdPid5FSupported = supportedPidNumbers.Contains(0x5F);

            // Cycle monitor support depends on PID 0x41 alone.
            CycleMonitorsSupported = ObdPid41Supported;

            // PID 0x1D selects the four-bank layout; otherwise two banks are used.
            // SetO2SensorParameterNames runs after this assignment, so it sees the layout just
            // chosen.
            O2SensorConfig = ObdPid1DSupported ? O2SensorLayout.Four_Banks : O2SensorLayout.Two_Banks;
            SetO2SensorParameterNames();
        }

        /// <summary>
        /// Restores the scalings, PID flags and O2 layout to their defaults. It does not call
        /// SetO2SensorParameterNames.
        /// </summary>
        public static void ResetObdParameters()
        {
            // The maximum is close to 65535 times the scaling: 65535 × 30.5e-6 ≈ 1.9988, shown as
            // 1.999.
            EquivalenceRatioMinValue = 0.0f;
            EquivalenceRatioMaxValue = 1.999f;
            EquivalenceRatioScaling = (float)30.5e-6;

            MaxWideRangeO2SensorVoltage = 7.999f;
            MinWideRangeO2SensorVoltage = 0.0f;
            WideRangeO2SensorVoltageScaling = 0.000122f;

            // 0.00390625 is 1/256, so the range of −128 to 128 mA is 32768 steps of that size in
            // each direction.
            MinWideRangeO2SensorCurrentmA = -128.0f;
            MaxWideRangeO2SensorCurrentmA = 128.0f;
            WideRangeO2SensorCurrentScalingmA = 0.00390625f;

            // With a scaling of 1.0, the maximum of 255 equals the raw count itself.
            IntakeManifoldAbsolutePressueMax = 255;
            IntakeManifoldAbsolutePressueMin = 0;
            IntakeManifoldAbsolutePressueScaling = 1.0f;

            // 655.35 is exactly 65535 × 0.01.
            MassAirflowSensorMaxValue = 655.35f;
            MassAirflowSensorScaling = 0.01f;

            ObdPid13Supported = false;
            ObdPid1DSupported = false;
            ObdPid21Supported = false;
            ObdPid30Supported = false;
            ObdPid41Supported = false;
            ObdPid4FSupported = false;
            ObdPid50Supported = false;

            ObdPid31Supported = false;
            ObdPid4DSupported = false;

            ObdPid1FSupported = false;
            ObdPid4ESupported = false;

            ObdPid1CSupported = false;
            ObdPid5FSupported = false;

            CycleMonitorsSupported = false;

            // Two banks is also the layout ParseSupportedPidNumbers picks when PID 0x1D is absent.
            O2SensorConfig = O2SensorLayout.Two_Banks;
        }

        public static List<JsonSensorDefinition> GetObdSensorDefinitionsFromSupportedPidNumbers(List<UInt16> supportedPidNumbers)
        {
            List<JsonSensorDefinition> jsonDefinitions = new List<JsonSensorDefinition>();
            foreach (UInt16 loopPidNumber in supportedPidNumbers)
            {
                // Probes the PID itself and up to 15 variants at steps of 0x100, ending at PID +
                // 0xF00. For example, PID 0x0C checks 0x000C, 0x010C, 0x020C and so on.
                for(UInt16 sensorOffset = 0x0000; sensorOffset <= 0x0F00; sensorOffset += 0x100)
                {
                    UInt16 didNumber = (UInt16)(loopPidNumber + sensorOffset);
                    // The first offset missing from ParameterDefinitions ends probing for this
                    // PID: the else branch sets 0x1000, and the next step to 0x1100 passes 0x0F00.
                    // For PID 0x0C with 0x020C missing, 0x030C is never checked even if it is
                    // defined.
                    if (ParameterDefinitions.ContainsKey(didNumber))
                    {
                        ParameterInfo parameterInfo = ParameterDefinitions[didNumber];

                        // Definitions that aren't displayable are skipped, but probing continues
                        // to the next offset.
                        if (parameterInfo.IsDisplayable)
                        {
                            bool isGraphable = parameterInfo.IsGraphable;
                            string name = parameterInfo.DisplayText;
                            string unit_english = parameterInfo.ImperialUnits;
                            string unit_metric = parameterInfo.SIUnits;
                            float min = (float)parameterInfo.MinValue;
                            float max = (float)parameterInfo.MaxValue;
                            string group = parameterInfo.Category;

                            JsonSensorDefinition jsonDefinition = new JsonSensorDefinition()
                            {
                                name = name,
                                unit_english = unit_english,
                                unit_metric = unit_metric,
                                min = min,
                                max = max,
                                group = group,
                                paramId = parameterInfo.DidNumber,
                                isGraphable = isGraphable
                            };
                            jsonDefinitions.Add(jsonDefinition);
                        }
                    }
                    else
                    {
                        //we've run out of sensors to get. Go to next PID number.
                        sensorOffset = 0x1000;
                    }
                }
            }

            // Sorted by display name with string.CompareTo, which compares using the current
            // culture. A PID listed twice in the input yields its definitions twice.
            jsonDefinitions.Sort(delegate (JsonSensorDefinition x, JsonSensorDefinition y)
            {
                return x.name.CompareTo(y.name);
            });
            return jsonDefinitions;
        }
    }
}
