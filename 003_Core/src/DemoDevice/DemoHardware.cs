/*
 * Holds fixed, in-code tables of sensor descriptions, identification readings and actuation tests.
 * Every method is static, takes no arguments and builds a new list of literal objects on each
 * call, so the methods share no state and can be called in any order. ParameterData returns
 * ResponseSensor entries, each with an index string, a name, English and metric unit labels, min
 * and max as strings, and a group label. Two of its methods have companion methods that return
 * JsonSensorUpdate readings whose paramId numbers match the index strings of the paired
 * description list. ActuationData returns ResponseActuation entries, each a name, an instructions
 * text and a list of value strings.
 */
using System;
using System.Collections.Generic;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.DemoDevice
{
    /// <summary>
    /// DemoHardware has no fields, and its data is reached through the static methods of its two
    /// nested classes, so no instance is needed to read any table.
    /// </summary>
    class DemoHardware
    {
        /// <summary>
        /// The constructor is empty, so creating an instance sets nothing up and does not change
        /// what the nested methods return.
        /// </summary>
        public DemoHardware()
        {

        }

        /// <summary>
        /// Nested tables of sensor descriptions and static readings. The methods do not call each
        /// other. A description list and a response list are linked only where an index string
        /// equals a paramId number, as in EnhancedPowertrainStaticParameters and
        /// EnhancedPowertrainStaticResponses.
        /// </summary>
        public class ParameterData
        {
            /// <summary>
            /// Returns a one-item list. The entry's group string is the value a consumer sees if it
            /// groups by ResponseSensor.group, and that string differs from this method's name.
            /// </summary>
            public static List<ResponseSensor> AntiLockBrakeSystem()
            {
                // index, min and max are all strings, so any numeric range check has to parse them
                // first. Here "0" and "12000" give a span of 12000 RPM.
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "12", name = "Engine RPM", unit_english = "RPM", unit_metric = "RPM", min = "0", max = "12000", group = "Electronic Brake Control Module - Mando"}
                };
                // A new list is built on every call, so a caller can add to it or remove from it
                // without changing what the next call returns.
                return sensorList;
            }
            /// <summary>
            /// One voltage entry at index "2048", ranging from 0 to 12 V.
            /// </summary>
            public static List<ResponseSensor> AutoLightSystem()
            {
                // The English and metric units are both "V", so switching display units leaves
                // this entry unchanged.
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "2048", name = "Auto List Sensor Outputs", unit_english = "V", unit_metric = "V", min = "0", max = "12", group = "Auto Light System"}
                };
                return sensorList;
            }
            /// <summary>
            /// Three voltage channels with consecutive indexes "2049" to "2051", each ranging from
            /// 0 to 25.5 V.
            /// </summary>
            public static List<ResponseSensor> ElectronicPowerSteeringSystem()
            {
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "2049", name = "ADVT1", unit_english = "V", unit_metric = "V", min = "0", max = "25.5", group = "Electronic Power Steering"},
                    new ResponseSensor(){index = "2050", name = "ADVT2", unit_english = "V", unit_metric = "V", min = "0", max = "25.5", group = "Electronic Power Steering"},
                    new ResponseSensor(){index = "2051", name = "Battery Voltage", unit_english = "V", unit_metric = "V", min = "0", max = "25.5", group = "Electronic Power Steering"}
                };
                return sensorList;
            }
            /// <summary>
            /// Twelve generic powertrain sensors, listed in no index order (7, 16, 6, 1, ...).
            /// Index strings sort as text, so "16" comes before "6" unless they are parsed to
            /// numbers before sorting.
            /// </summary>
            public static List<ResponseSensor> GenericPowertrainSystemOne()
            {
                // Unit pairs differ per entry: Vehicle Speed uses MPH or km/h, and Coolant
                // Temperature uses F or C. Each entry carries one min and max pair whichever unit
                // is chosen, such as "-40.0" to "300.0" for coolant.
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "7", name = "Vehicle Speed", unit_english = "MPH", unit_metric = "km/h", min = "0.0", max = "158.0", group = "Engine Control"},
                    new ResponseSensor(){index = "16", name = "Fuel Rail Pressure", unit_english = "psig", unit_metric = "kPaG", min = "0.0", max = "95025.75", group = "Fuel Metering"},
                    new ResponseSensor(){index = "6", name = "Engine RPM", unit_english = "RPM", unit_metric = "RPM", min = "0.0", max = "9000.0", group = "Engine Control"},
                    new ResponseSensor(){index = "1", name = "Coolant Temperature", unit_english = "F", unit_metric = "C", min = "-40.0", max = "300.0", group = "Engine Control"},
                    new ResponseSensor(){index = "5", name = "Intake Manifold Absolute Pressure", unit_english = "in.hg", unit_metric = "kPaA", min = "0.0", max = "45.0", group = "Air Metering"},
                    new ResponseSensor(){index = "25", name = "Relative Throttle Position", unit_english = "%", unit_metric = "%", min = "0.0", max = "100.0", group = "Fuel Metering"},
                    new ResponseSensor(){index = "2", name = "Short Term Fuel Trim Bank One", unit_english = "%", unit_metric = "%", min = "-100.0", max = "99.2", group = "Fuel Metering"},
                    new ResponseSensor(){index = "3", name = "Long Term Fuel Trim Bank One", unit_english = "%", unit_metric = "%", min = "-100.0", max = "99.2", group = "Fuel Metering"},
                    new ResponseSensor(){index = "19", name = "Evaporative System Vapor Pressure", unit_english = "inH2O", unit_metric = "Pa", min = "-16384.0", max = "16382.0", group = "EVAP System"},
                    new ResponseSensor(){index = "4", name = "Fuel Pressure", unit_english = "psig", unit_metric = "kPaG", min = "0.0", max = "110.93", group = "Fuel Metering"},
                    new ResponseSensor(){index = "8", name = "Ignition Timing Advance for #1", unit_english = "deg", unit_metric = "deg", min = "-64.0", max = "63.5", group = "Misfire"},
                    new ResponseSensor(){index = "9", name = "Intake Air Temperature", unit_english = "F", unit_metric = "C", min = "-40.0", max = "200.0", group = "Air Metering"}
                };
                // Returns all twelve entries in the order they are written above.
                return sensorList;
            }
            /// <summary>
            /// Twelve enhanced powertrain sensors, all in the group "Diagnostic Data". Their
            /// indexes run from "51" to "499" but are not sorted.
            /// </summary>
            public static List<ResponseSensor> EnhancedPowertrainSystem()
            {
                // The metric speed unit here is "KPH", where GenericPowertrainSystemOne uses
                // "km/h". Unit strings are not normalized across lists, so code that matches units
                // by text has to accept both forms.
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "494", name = "Vehicle Speed", unit_english = "MPH", unit_metric = "KPH", min = "0.0", max = "85.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "51", name = "Brake Pedal Position Sensor", unit_english = "%", unit_metric = "%", min = "0.0", max = "100.00", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "55", name = "Calculated Air Flow", unit_english = "lb/min", unit_metric = "gm/s", min = "0.0", max = "67.74", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "91", name = "Crankshaft Position Sensor", unit_english = "RPM", unit_metric = "RPM", min = "0.0", max = "8000.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "185", name = "Engine Load", unit_english = "%", unit_metric = "%", min = "0.0", max = "100.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "195", name = "Engine Speed - RPM", unit_english = "RPM", unit_metric = "RPM", min = "0.0", max = "6000.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "205", name = "Exhaust Camshaft Position", unit_english = "Deg", unit_metric = "Deg", min = "0.0", max = "51.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "225", name = "Fuel Economy", unit_english = "Gallon/hr", unit_metric = "Liter/hr", min = "0.0", max = "33.7", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "249", name = "Fuel Pressure Sensor", unit_english = "PSI", unit_metric = "kPa", min = "0.0", max = "111.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "341", name = "Injector Duty Cycle", unit_english = "ms", unit_metric = "ms", min = "0.0", max = "984.6", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "499", name = "Wide Open Throttle", unit_english = "Bit", unit_metric = "Bit", min = "0.0", max = "1.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "487", name = "Total Misfire", unit_english = "Counts", unit_metric = "Counts", min = "0.0", max = "255.0", group = "Diagnostic Data"}
                };
                return sensorList;
            }
            /// <summary>
            /// Ten sensors. Indexes "4", "6", "7" and "25" also appear in
            /// GenericPowertrainSystemOne with the same names, but the max differs for "6" (6000.0
            /// here against 9000.0) and for "7" (85.0 against 158.0). The two lists therefore
            /// cannot be merged by index without choosing one range.
            /// </summary>
            public static List<ResponseSensor> GenericPowertrainSystem()
            {
                // The "%" unit does not cap the range: Absolute Load Value runs up to "25700.0". A
                // display has to take its scale from max rather than assume 100.
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "0", name = "Calculated Load", unit_english = "%", unit_metric = "%", min = "0.0", max = "100.0", group = "Air Metering"},
                    new ResponseSensor(){index = "4", name = "Fuel Pressure", unit_english = "psig", unit_metric = "kPaG", min = "0.0", max = "110.93", group = "Fuel Metering"},
                    new ResponseSensor(){index = "6", name = "Engine RPM", unit_english = "RPM", unit_metric = "RPM", min = "0.0", max = "6000.0", group = "Engine Control"},
                    new ResponseSensor(){index = "7", name = "Vehicle Speed", unit_english = "MPH", unit_metric = "km/h", min = "0.0", max = "85.0", group = "Engine Control"},
                    new ResponseSensor(){index = "10", name = "Air Flow Rate From Mass Air Flow Sensor", unit_english = "lb/min", unit_metric = "gm/s", min = "0", max = "86.7", group = "Air Metering"},
                    new ResponseSensor(){index = "11", name = "Absolute Throttle Position", unit_english = "%", unit_metric = "%", min = "0.0", max = "100.0", group = "Air Metering"},
                    new ResponseSensor(){index = "17", name = "Commanded Evaporative Purge", unit_english = "%", unit_metric = "%", min = "0.0", max = "100.00", group = "EVAP System"},
                    new ResponseSensor(){index = "23", name = "Absolute Load Value", unit_english = "%", unit_metric = "%", min = "0.0", max = "25700.0", group = "Air Metering"},
                    new ResponseSensor(){index = "25", name = "Relative Throttle Position", unit_english = "%", unit_metric = "%", min = "0.0", max = "100.0", group = "Fuel Metering"},
                    new ResponseSensor(){index = "30", name = "Commanded Throttle Actuator Control", unit_english = "%", unit_metric = "%", min = "0.0", max = "100.0", group = "Fuel Metering"}
                };
                // Returns the ten entries in written order, which happens to be ascending by
                // numeric index.
                return sensorList;
            }
            /// <summary>
            /// Six transmission-module sensors. Index values such as "5" and "13" are reused by
            /// other lists for other quantities ("5" is manifold pressure in
            /// GenericPowertrainSystemOne, "13" is a wheel speed in
            /// ElectronciBrakeControlModuleParameters). An index therefore identifies a sensor only
            /// together with the list it came from.
            /// </summary>
            public static List<ResponseSensor> TransmissionControlModuleParameters()
            {
                // Brake Pedal Switch uses the unit "Bit" with a range of 0 to 1, a two-state
                // value. Engine Torque is the only entry in this list with a negative minimum,
                // -2000.0.
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "103", name = "Vehicle Speed", unit_english = "MPH", unit_metric = "KPH", min = "0.0", max = "158.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "13", name = "Engine Coolant Temperature", unit_english = "F", unit_metric = "C", min = "-40.0", max = "250.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "14", name = "Engine Speed", unit_english = "RPM", unit_metric = "RPM", min = "0.0", max = "6000.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "15", name = "Engine Torque", unit_english = "ft-lbs", unit_metric = "Nm", min = "-2000.0", max = "2000.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "27", name = "Ignition Voltage", unit_english = "V", unit_metric = "V", min = "0", max = "20.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "5", name = "Brake Pedal Switch", unit_english = "Bit", unit_metric = "Bit", min = "0.0", max = "1.0", group = "Diagnostic Data"}
                };
                return sensorList;
            }
            /// <summary>
            /// Twelve identification entries. Their indexes match the paramId values of
            /// EnhancedPowertrainStaticResponses one for one, though in a different order. A sensor
            /// added here without a matching paramId there has no reading in that list.
            /// </summary>
            public static List<ResponseSensor> EnhancedPowertrainStaticParameters()
            {
                // Part-number ranges end at 4294967296.0, which is 2^32, so any 32-bit unsigned
                // value up to 4294967295 lies within min and max.
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "509", name = "Base Model Part Number", unit_english = "Dec", unit_metric = "Dec", min = "0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "510", name = "Calibration History Buffer", unit_english = "Bit", unit_metric = "Bit", min = "0.0", max = "1.0", group = "Identification Data"},
                    new ResponseSensor(){index = "511", name = "Calibration Part Number History 01", unit_english = "Dec", unit_metric = "Dec", min = "0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "512", name = "Calibration Part Number History 02", unit_english = "Dec", unit_metric = "Dec", min = "0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "521", name = "Calibration Verification Number History 01", unit_english = "HEX", unit_metric = "HEX", min = "0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "522", name = "Calibration Verification Number History 02", unit_english = "HEX", unit_metric = "HEX", min = "0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "531", name = "End Model Part Number", unit_english = "Dec", unit_metric = "Dec", min = "0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "532", name = "Engine Calibration Part Number History 01", unit_english = "Dec", unit_metric = "Dec", min = "0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "552", name = "Number Of Calibration History Events Stored", unit_english = "Counts", unit_metric = "Counts", min = "0.0", max = "255.00", group = "Identification Data"},
                    new ResponseSensor(){index = "533", name = "Engine Calibration Part Number History 01 Counter", unit_english = "Counts", unit_metric = "Counts", min = "0.0", max = "255.00", group = "Identification Data"},
                    new ResponseSensor(){index = "553", name = "Software Module 01 Identifier", unit_english = "Dec", unit_metric = "Dec", min = "-0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "554", name = "Software Module 02 Identifier", unit_english = "Dec", unit_metric = "Dec", min = "0.0", max = "4294967296.0", group = "Identification Data"}
                };
                return sensorList;
            }
            /// <summary>
            /// Fixed readings for EnhancedPowertrainStaticParameters. Each JsonSensorUpdate carries
            /// paramId (the number form of that list's index string), a display text and a numeric
            /// value, and every entry has timestamp 32.
            /// </summary>
            public static List<JsonSensorUpdate> EnhancedPowertrainStaticResponses()
            {
                // For "Dec" entries, text is the number written out, as with 12655629. For "HEX"
                // entries, text is the number in eight hex digits: "000019CD" is 1*4096 + 9*256 +
                // 12*16 + 13 = 6605. For paramId 510, text is a word and number is 0, so text and
                // number do not always convert into each other.
                List<JsonSensorUpdate> sensorList = new List<JsonSensorUpdate>()
                {
                    new JsonSensorUpdate(){paramId = 552, text = "10", number = 10, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 553, text = "12667190", number = 12667190, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 554, text = "12673033", number = 12673033, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 509, text = "12655629", number = 12655629, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 510, text = "Unlocked", number = 0, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 511, text = "12673018", number = 12673018, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 512, text = "4294967295", number = 4294967295, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 521, text = "000019CD", number = 6605, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 522, text = "0000FFFF", number = 65535, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 531, text = "12667189", number = 12667189, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 532, text = "12673018", number = 12673018, timestamp = 32},
                    new JsonSensorUpdate(){paramId = 533, text = "1", number = 1, timestamp = 32}
                };
                // The paramId order starts at 552 and differs from the parameter list, so readings
                // have to be matched to sensors by id, not by position.
                return sensorList;
            }
            /// <summary>
            /// Twelve brake-module sensors in rising index order from 0 to 35, with gaps such as 1,
            /// 2 and 6. Index "0" is a real sensor, so it cannot double as an "unset" marker.
            /// </summary>
            public static List<ResponseSensor> ElectronciBrakeControlModuleParameters()
            {
                // All four wheel-speed entries share MPH or KPH and a range of 0 to 70.00.
                // Steering Column Position spans -650.0 to 650.0 Deg, symmetric around zero.
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "0", name = "ABS Pump Motor Voltage", unit_english = "V", unit_metric = "V", min = "0.0", max = "20", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "3", name = "Brake Booster Pump Motor", unit_english = "Bit", unit_metric = "Bit", min = "0.0", max = "1.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "4", name = "Brake Booster Vacuum Sensor", unit_english = "PSI", unit_metric = "kPa", min = "0.0", max = "76.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "5", name = "Brake Booster Vacuum Sensor Supply", unit_english = "V", unit_metric = "V", min = "0.0", max = "5.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "7", name = "Intake Manifold Absolute Pressure", unit_english = "in.hg", unit_metric = "kPaA", min = "0.0", max = "45.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "8", name = "Brake Pedal Position Sensor", unit_english = "Bit", unit_metric = "Bit", min = "0.0", max = "1.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "13", name = "Left Front Wheel Speed Sensor", unit_english = "MPH", unit_metric = "KPH", min = "0.0", max = "70.00", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "16", name = "Left Rear Wheel Speed Sensor", unit_english = "MPH", unit_metric = "KPH", min = "0.0", max = "70.00", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "22", name = "Right Front Wheel Speed", unit_english = "MPH", unit_metric = "KPH", min = "0.0", max = "70.00", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "25", name = "Right Rear Wheel Speed", unit_english = "MPH", unit_metric = "KPH", min = "0.0", max = "70.00", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "28", name = "Steering Column Position", unit_english = "Deg", unit_metric = "Deg", min = "-650.0", max = "650.0", group = "Diagnostic Data"},
                    new ResponseSensor(){index = "35", name = "Yaw Rate Signal - Volts", unit_english = "V", unit_metric = "V", min = "0.0", max = "5.0", group = "Diagnostic Data"}
                };
                // Returns the twelve entries in ascending index order.
                return sensorList;
            }
            /// <summary>
            /// Sixteen identification entries with indexes 36 to 55, where 44 to 47 are absent.
            /// Each index has a reading with the same paramId in
            /// ElectronciBrakeControlModuleStaticResponses.
            /// </summary>
            public static List<ResponseSensor> ElectronciBrakeControlModuleStaticParameters()
            {
                // The unit string tells how a reading is shown. "ASCII" entries top out at
                // 65535.0, which is two bytes. "Mask" entries top out at 7.00, which is three
                // bits. "HEX" entries top out at 255.0 or 65535.0 depending on their width.
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "36", name = "Base Model Part Number", unit_english = "Dec", unit_metric = "Dec", min = "0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "37", name = "Base Model Part Number Alpha Code", unit_english = "ASCII", unit_metric = "ASCII", min = "0.0", max = "65535.0", group = "Identification Data"},
                    new ResponseSensor(){index = "38", name = "Boot Software Part Number", unit_english = "Dec", unit_metric = "Dec", min = "0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "39", name = "Diagnostic Data Identifier", unit_english = "HEX", unit_metric = "HEX", min = "0.0", max = "65535.0", group = "Identification Data"},
                    new ResponseSensor(){index = "40", name = "End Model Part Number", unit_english = "Dec", unit_metric = "Dec", min = "0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "41", name = "End Model Part Number Alpha Code", unit_english = "ASCII", unit_metric = "ASCII", min = "0.0", max = "65535.0", group = "Identification Data"},
                    new ResponseSensor(){index = "42", name = "GMLAN Identification Data - Bus 1 Type", unit_english = "Mask", unit_metric = "Mask", min = "0.0", max = "7.00", group = "Identification Data"},
                    new ResponseSensor(){index = "43", name = "GMLAN Identification Data - Bus 2 Type", unit_english = "Mask", unit_metric = "Mask", min = "0.0", max = "7.00", group = "Identification Data"},
                    new ResponseSensor(){index = "48", name = "Manufacturer Enable Counter", unit_english = "Counts", unit_metric = "Counts", min = "0.0", max = "255.00", group = "Identification Data"},
                    new ResponseSensor(){index = "49", name = "Module Diagnostic Address", unit_english = "HEX", unit_metric = "HEX", min = "0.0", max = "255.00", group = "Identification Data"},
                    new ResponseSensor(){index = "50", name = "Software Module 01 Identifier", unit_english = "Dec", unit_metric = "Dec", min = "-0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "51", name = "Software Module 01 Identifier Alpha Code", unit_english = "ASCII", unit_metric = "ASCII", min = "0.0", max = "65535.0", group = "Identification Data"},
                    new ResponseSensor(){index = "52", name = "Software Module 02 Identifier", unit_english = "Dec", unit_metric = "Dec", min = "-0.0", max = "4294967296.0", group = "Identification Data"},
                    new ResponseSensor(){index = "53", name = "Software Module 02 Identifier Alpha Code", unit_english = "ASCII", unit_metric = "ASCII", min = "0.0", max = "65535.0", group = "Identification Data"},
                    new ResponseSensor(){index = "54", name = "Software Part Number Alpha Code", unit_english = "ASCII", unit_metric = "ASCII", min = "0.0", max = "65535.0", group = "Identification Data"},
                    new ResponseSensor(){index = "55", name = "System Code", unit_english = "HEX", unit_metric = "HEX", min = "0.0", max = "255.0", group = "Identification Data"}
                };
                // Returns all sixteen entries in written order.
                return sensorList;
            }
            /// <summary>
            /// Fixed readings for the brake module's identification entries, all with timestamp 27
            /// and listed in the same id order as ElectronciBrakeControlModuleStaticParameters.
            /// </summary>
            public static List<JsonSensorUpdate> ElectronciBrakeControlModuleStaticResponses()
            {
                // ASCII entries pack their characters into number: "AA" is two 0x41 bytes, so
                // 0x4141 = 16705. HEX entries write number in hex digits: paramId 39 gives (54 *
                // 256) + 130 = 13954 = 0x3682, shown as "3682". Likewise paramId 49 shows 40 as
                // "28", and paramId 55 shows 54 as "36". The Mask entries 42 and 43 map numbers 2
                // and 3 to bus names in text.
                List<JsonSensorUpdate> sensorList = new List<JsonSensorUpdate>()
                {
                    new JsonSensorUpdate(){paramId = 36, text = "23231817", number = 23231817, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 37, text = "AA", number = 0x4141, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 38, text = "22782490", number = 22782490, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 39, text = "3682", number = (54 * 256) + 130, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 40, text = "84136206", number = 84136206, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 41, text = "AA", number = 0x4141, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 42, text = "High Speed CAN Bus", number = 2, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 43, text = "Chassis Expansion CAN Bus", number = 3, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 48, text = "23231817", number = 23231817, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 49, text = "28", number = 40, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 50, text = "23231818", number = 23231818, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 51, text = "AA", number = 0x4141, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 52, text = "23347217", number = 23347217, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 53, text = "AA", number = 0x4141, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 54, text = "AA", number = 0x4141, timestamp = 27},
                    new JsonSensorUpdate(){paramId = 55, text = "36", number = 54, timestamp = 27}
                };
                // Returns the sixteen readings. A caller must not assume text parses back to
                // number, as the ASCII and mask entries show.
                return sensorList;
            }
            /// <summary>
            /// Two seat-weight entries at indexes "2052" and "2053", which follow on from the
            /// power-steering indexes ending at "2051".
            /// </summary>
            public static List<ResponseSensor> SeatWeightSensorSystem()
            {
                // Weight is labelled lbs or kgs but has a single 0 to 255 range. Ignition voltage
                // uses the same 0 to 25.5 V range as the power-steering channels.
                List<ResponseSensor> sensorList = new List<ResponseSensor>()
                {
                    new ResponseSensor(){index = "2052", name = "Average Total Weight", unit_english = "lbs", unit_metric = "kgs", min = "0", max = "255", group = "Seat Weight Sensor System"},
                    new ResponseSensor(){index = "2053", name = "Ignition Voltage", unit_english = "V", unit_metric = "V", min = "0", max = "25.5", group = "Seat Weight Sensor System"}
                };
                // Returns both entries in index order.
                return sensorList;
            }
        }

        /// <summary>
        /// Tables of actuation tests. Each ResponseActuation is described by a name, an
        /// instructions text, a unit string and a list of value strings.
        /// </summary>
        public class ActuationData
        {
            /// <summary>
            /// Nineteen tests. unit is an empty string on every entry, and instructions is empty
            /// only for All Injector Deactivation, so code that shows instructions has to handle an
            /// empty string.
            /// </summary>
            public static List<ResponseActuation> EnhancedPowertrain()
            {
                // Each values list holds one to six strings. The one-item lists hold only
                // "Enable", most two-item lists are an "Off", "On" pair in that order, and
                // Injector Deativation is the longest, with six cylinder choices.
                List<ResponseActuation> actuationList = new List<ResponseActuation>()
                {
                    new ResponseActuation(){name = "Active Control Engine Mount", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "Front Solenoid ON", "Rear Solenoid ON" } },
                    new ResponseActuation(){name = "Air Bypass Valve Solenoid", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "Off", "On" } },
                    new ResponseActuation(){name = "Air Conditioner Clutch", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "Off", "On" } },
                    new ResponseActuation(){name = "All Cylinder Deactivation System", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "Enable" } },
                    new ResponseActuation(){name = "All Injector Deactivation", unit = "", instructions = "", values = new List<string>() { "Enable" } },
                    new ResponseActuation(){name = "Cylinder Stop Solenoid", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "Off", "On" } },
                    new ResponseActuation(){name = "EGR Solenoid Valve", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral and the engine coolant temperature needs to be between 85C - 100C.", values = new List<string>() { "Enable" } },
                    new ResponseActuation(){name = "EVAP Test", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral. Fuel Tank Pressure -34 to 45 [mmHg]. PCS Duty Cycle <= 20%", values = new List<string>() { "PCS [Valve Closed/Solenoid Off] - VSV [Valve Open/Solenoid Off]", "PCS [Valve Closed/Solenoid Off] - VSV [Valve Closed/Solenoid On]", "PCS [Valve Open/Solenoid On] - VSV [Valve Open/Solenoid Off]", "PCS [Valve Open/Solenoid On] - VSV [Valve Closed/Solenoid On]" } },
                    new ResponseActuation(){name = "Fuel Pump", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral and engine RPMs less than 1200rpm.", values = new List<string>() { "Off", "On" } },
                    new ResponseActuation(){name = "Injector Deativation", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral and engine RPMs less than 1200rpm. The engine coolant temperature needs to be between 85c - 100c.", values = new List<string>() { "Cylinder #1", "Cylinder #2", "Cylinder #3", "Cylinder #4", "Cylinder #5", "Cylinder #6" } },
                    new ResponseActuation(){name = "Purge Control Solenoid Valve", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "Off", "On" } },
                    new ResponseActuation(){name = "Radiator Fan", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral and air conditioner switch set to off.", values = new List<string>() { "Off", "On" } },
                    new ResponseActuation(){name = "Shutter Valve Solenoid", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "Off", "On" } },
                    new ResponseActuation(){name = "Turbo Charger Boost Control Solenoid", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "VFT 0% - Off", "VFT 100% - On" } },
                    new ResponseActuation(){name = "Variable Cylinder Management", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral, ETC between 75C - 100C and Engine RPM between 2000-3500", values = new List<string>() { "Cylinder 3", "Cylinder 4", "Cylinder 6" } },
                    new ResponseActuation(){name = "Variable Speed Fuel Pump", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral. For FLR in the On position the engine must be at 0rpm. For the FLR in the Off position the engine must be less than 1200rpm.", values = new List<string>() { "FLR - On / FPC - High Speed", "FLR - On / FPC - Off", "FLR - Off / FPC - High Speed", "FLR - Off / FPC - Off" } },
                    new ResponseActuation(){name = "Vent Shut Valve", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "Off", "On" } },
                    new ResponseActuation(){name = "VTC Valve", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "BDTC 0 deg", "BDTC 25 deg", " BDTC 50 deg", "Control at pre-determined duty" } },
                    new ResponseActuation(){name = "Waste Gate Solenoid", unit = "", instructions = "TEST CONDITIONS: Vehicle must be in park or neutral.", values = new List<string>() { "WGS 0% - Off", "WGS 100% - On" } }
                };
                // A new list is built on each call, so edits a caller makes to the entries or
                // their values lists do not reach later calls.
                return actuationList;
            }
        }
    }
}
