/*
 * Turns raw diagnostic trouble code strings into their lettered form and keeps a table of
 * descriptions for those codes. The static constructor runs LoadJ2012DtcInfo once, and it reads a
 * gzip-compressed JSON list embedded in the assembly. If any step of that throws,
 * LoadLocalJ2012DtcInfo fills the table from a short built-in list instead. Keys are
 * five-character codes such as P0301, the same form ParseDtcNumber returns, so its output can be
 * used directly as a lookup key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;

namespace VehicleDiagnostics.Diag.Obd2
{
    public static class J2012Conversions
    {
        /// <summary>
        /// Each loader assigns a fresh dictionary, so the table is replaced as a whole and never
        /// merged.
        /// </summary>
        public static Dictionary<string, string> J2012DtcDescriptions; //Key is DTC, value is description.
        /// <summary>
        /// By the end of type initialization, the table holds either the resource list or the
        /// built-in list.
        /// </summary>
        static J2012Conversions()
        {
            LoadJ2012DtcInfo();
        }
        /// <summary>
        /// Replaces the first hex digit of a raw code with a letter and digit. For example, "0301"
        /// becomes "P0301", "4420" becomes "C0420" and "C123" becomes "U0123".
        /// </summary>
        public static string ParseDtcNumber(string dtcNumber)
        {
            // A non-hex first character makes Int32.Parse throw FormatException, and an empty
            // string makes Substring throw.
            int engineTypeInt = Int32.Parse(dtcNumber.Substring(0, 1), NumberStyles.HexNumber);
            string dtcPrefix = "";

            // The top two bits of the digit pick the letter P, C, B or U, and the low two bits
            // give the next digit. For example, 0xA is binary 1010, which gives B2. All sixteen
            // values are covered, so the prefix is never left empty.
            switch (engineTypeInt)
            {
                case 0: dtcPrefix = "P0"; break;
                case 1: dtcPrefix = "P1"; break;
                case 2: dtcPrefix = "P2"; break;
                case 3: dtcPrefix = "P3"; break;
                case 4: dtcPrefix = "C0"; break;
                case 5: dtcPrefix = "C1"; break;
                case 6: dtcPrefix = "C2"; break;
                case 7: dtcPrefix = "C3"; break;
                case 8: dtcPrefix = "B0"; break;
                case 9: dtcPrefix = "B1"; break;
                case 0xA: dtcPrefix = "B2"; break;
                case 0xB: dtcPrefix = "B3"; break;
                case 0xC: dtcPrefix = "U0"; break;
                case 0xD: dtcPrefix = "U1"; break;
                case 0xE: dtcPrefix = "U2"; break;
                case 0xF: dtcPrefix = "U3"; break;
            }

            // Only the first character is replaced, so the remaining characters pass through
            // unchanged.
            dtcNumber = dtcPrefix + dtcNumber.Substring(1);

            return dtcNumber;
        }

        /// <summary>
        /// This is the fallback table, which is used when the embedded resource cannot be loaded.
        /// </summary>
        public static void LoadLocalJ2012DtcInfo()
        {
            J2012DtcDescriptions = new Dictionary<string, string>();
            // The keys run through P0000 to P0060 in hex order, 97 entries in all. Add throws on a
            // duplicate key, so any new line needs a code not already present.
            J2012DtcDescriptions.Add("P0000", "ISO / SAE Reserved");
            J2012DtcDescriptions.Add("P0001", "Fuel Volume Regulator Control Circuit/Open");
            J2012DtcDescriptions.Add("P0002", "Fuel Volume Regulator Control Circuit Range/Performance");
            J2012DtcDescriptions.Add("P0003", "Fuel Volume Regulator Control Circuit Low");
            J2012DtcDescriptions.Add("P0004", "Fuel Volume Regulator Control Circuit High");
            J2012DtcDescriptions.Add("P0005", "Fuel Shutoff Valve \"A\" Control Circuit/Open");
            J2012DtcDescriptions.Add("P0006", "Fuel Shutoff Valve \"A\" Control Circuit Low");
            J2012DtcDescriptions.Add("P0007", "Fuel Shutoff Valve \"A\" Control Circuit High");
            J2012DtcDescriptions.Add("P0008", "Engine Position System Performance Bank 1");
            J2012DtcDescriptions.Add("P0009", "Engine Position System Performance Bank 2");
            J2012DtcDescriptions.Add("P000A", "\"A\" Camshaft Position Slow Response Bank 1");
            J2012DtcDescriptions.Add("P000B", "\"B\" Camshaft Position Slow Response Bank 1");
            J2012DtcDescriptions.Add("P000C", "\"A\" Camshaft Position Slow Response Bank 2");
            J2012DtcDescriptions.Add("P000D", "\"B\" Camshaft Position Slow Response Bank 2");
            J2012DtcDescriptions.Add("P000E", "Fuel Volume Regulator Control Exceeded Learning Limit");
            J2012DtcDescriptions.Add("P000F", "Fuel System Over Pressure Relief Valve Activated");
            J2012DtcDescriptions.Add("P0010", "\"A\" Camshaft Position Actuator Circuit / Open Bank 1");
            J2012DtcDescriptions.Add("P0011", "\"A\" Camshaft Position - Timing Over-Advanced or System Performance Bank 1");
            J2012DtcDescriptions.Add("P0012", "\"A\" Camshaft Position - Timing Over-Retarded Bank 1");
            J2012DtcDescriptions.Add("P0013", "\"B\" Camshaft Position - Actuator Circuit/Open Bank 1");
            J2012DtcDescriptions.Add("P0014", "\"B\" Camshaft Position - Timing Over-Advanced or System Performance Bank 1");
            J2012DtcDescriptions.Add("P0015", "\"B\" Camshaft Position - Timing Over-Retarded Bank 1");
            J2012DtcDescriptions.Add("P0016", "Crankshaft Position - Camshaft Position Correlation Bank 1 Sensor A");
            J2012DtcDescriptions.Add("P0017", "Crankshaft Position - Camshaft Position Correlation Bank 1 Sensor B");
            J2012DtcDescriptions.Add("P0018", "Crankshaft Position - Camshaft Position Correlation Bank 2 Sensor A");
            J2012DtcDescriptions.Add("P0019", "Crankshaft Position - Camshaft Position Correlation Bank 2 Sensor B");
            J2012DtcDescriptions.Add("P001A", "\"A\" Camshaft Profile Control Circuit/Open Bank 1");
            J2012DtcDescriptions.Add("P001B", "\"A\" Camshaft Profile Control Circuit Low Bank 1");
            J2012DtcDescriptions.Add("P001C", "\"A\" Camshaft Profile Control Circuit High Bank 1");
            J2012DtcDescriptions.Add("P001D", "\"A\" Camshaft Profile Control Circuit/Open Bank 2");
            J2012DtcDescriptions.Add("P001E", "\"A\" Camshaft Profile Control Circuit Low Bank 2");
            J2012DtcDescriptions.Add("P001F", "\"A\" Camshaft Profile Control Circuit High Bank 2");
            J2012DtcDescriptions.Add("P0020", "\"A\" Camshaft Position Actuator Circuit/Open Bank 2 ");
            J2012DtcDescriptions.Add("P0021", "\"A\" Camshaft Position - Timing Over-Advanced or System Performance Bank 2");
            J2012DtcDescriptions.Add("P0022", "\"A\" Camshaft Position - Timing Over-Retarded Bank 2");
            J2012DtcDescriptions.Add("P0023", "\"B\" Camshaft Position - Actuator Circuit/Open Bank 2");
            J2012DtcDescriptions.Add("P0024", "\"B\" Camshaft Position - Timing Over-Advanced or System Performance Bank 2");
            J2012DtcDescriptions.Add("P0025", "\"B\" Camshaft Position - Timing Over-Retarded Bank 2");
            J2012DtcDescriptions.Add("P0026", "Intake Valve Control Solenoid Circuit Range/Performance Bank 1");
            J2012DtcDescriptions.Add("P0027", "Exhaust Valve Control Solenoid Circuit Range/Performance Bank 1");
            J2012DtcDescriptions.Add("P0028", "Intake Valve Control Solenoid Circuit Range/Performance Bank 2");
            J2012DtcDescriptions.Add("P0029", "Exhaust Valve Control Solenoid Circuit Range/Performance Bank 2");
            J2012DtcDescriptions.Add("P002A", "\"B\" Camshaft Profile Control Circuit/Open Bank 1");
            J2012DtcDescriptions.Add("P002B", "\"B\" Camshaft Profile Control Circuit Low Bank 1");
            J2012DtcDescriptions.Add("P002C", "\"B\" Camshaft Profile Control Circuit High Bank 1");
            J2012DtcDescriptions.Add("P002D", "\"B\" Camshaft Profile Control Circuit/Open Bank 2");
            J2012DtcDescriptions.Add("P002E", "\"B\" Camshaft Profile Control Circuit Low Bank 2");
            J2012DtcDescriptions.Add("P002F", "\"B\" Camshaft Profile Control Circuit High Bank 2");
            J2012DtcDescriptions.Add("P0030", "HO2S Heater Control Circuit Bank 1 Sensor 1");
            J2012DtcDescriptions.Add("P0031", "HO2S Heater Control Circuit Low Bank 1 Sensor 1");
            J2012DtcDescriptions.Add("P0032", "HO2S Heater Control Circuit High Bank 1 Sensor 1");
            J2012DtcDescriptions.Add("P0033", "Turbocharger/Supercharger Bypass Valve Control Circuit");
            J2012DtcDescriptions.Add("P0034", "Turbocharger/Supercharger Bypass Valve Control Circuit Low");
            J2012DtcDescriptions.Add("P0035", "Turbocharger/Supercharger Bypass Valve Control Circuit High");
            J2012DtcDescriptions.Add("P0036", "HO2S Heater Control Circuit Bank 1 Sensor 2");
            J2012DtcDescriptions.Add("P0037", "HO2S Heater Control Circuit Low Bank 1 Sensor 2");
            J2012DtcDescriptions.Add("P0038", "HO2S Heater Control Circuit High Bank 1 Sensor 2");
            J2012DtcDescriptions.Add("P0039", "Turbocharger/Supercharger Bypass Valve Control Circuit Range/Performance");
            J2012DtcDescriptions.Add("P003A", "Turbocharger/Supercharger Boost Control \"A\" Position Exceeded Learning Limit");
            J2012DtcDescriptions.Add("P003B", "Turbocharger/Supercharger Boost Control \"B\" Position Exceeded Learning Limit");
            J2012DtcDescriptions.Add("P003C", "\"A\" Camshaft Profile Control Performance/Stuck Off Bank 1");
            J2012DtcDescriptions.Add("P003D", "\"A\" Camshaft Profile Control Stuck On Bank 1");
            J2012DtcDescriptions.Add("P003E", "\"A\" Camshaft Profile Control Performance/Stuck Off Bank 2");
            J2012DtcDescriptions.Add("P003F", "\"A\" Camshaft Profile Control Stuck On Bank 2");
            J2012DtcDescriptions.Add("P0040", "O2 Sensor Signals Swapped Bank 1 Sensor 1/Bank 2 Sensor 1");
            J2012DtcDescriptions.Add("P0041", "O2 Sensor Signals Swapped Bank 1 Sensor 2/Bank 2 Sensor 2");
            J2012DtcDescriptions.Add("P0042", "HO2S Heater Control Circuit Bank 1 Sensor 3");
            J2012DtcDescriptions.Add("P0043", "HO2S Heater Control Circuit Low Bank 1 Sensor 3");
            J2012DtcDescriptions.Add("P0044", "HO2S Heater Control Circuit High Bank 1 Sensor 3");
            J2012DtcDescriptions.Add("P0045", "Turbocharger/Supercharger Boost Control \"A\" Circuit/Open");
            J2012DtcDescriptions.Add("P0046", "Turbocharger/Supercharger Boost Control \"A\" Circuit Range/Performance");
            J2012DtcDescriptions.Add("P0047", "Turbocharger/Supercharger Boost Control \"A\" Circuit Low");
            J2012DtcDescriptions.Add("P0048", "Turbocharger/Supercharger Boost Control \"A\" Circuit High");
            J2012DtcDescriptions.Add("P0049", "Turbocharger/Supercharger Turbine Overspeed");
            J2012DtcDescriptions.Add("P004A", "Turbocharger/Supercharger Boost Control \"B\" Circuit/Open");
            J2012DtcDescriptions.Add("P004B", "Turbocharger/Supercharger Boost Control \"B\" Circuit Range/Performance");
            J2012DtcDescriptions.Add("P004C", "Turbocharger/Supercharger Boost Control \"B\" Circuit Low");
            J2012DtcDescriptions.Add("P004D", "Turbocharger/Supercharger Boost Control \"B\" Circuit High");
            J2012DtcDescriptions.Add("P004E", "Turbocharger/Supercharger Boost Control \"A\" Circuit Intermittent/Errati");
            J2012DtcDescriptions.Add("P004F", "Turbocharger/Supercharger Boost Control \"B\" Circuit Intermittent/Erratic");
            J2012DtcDescriptions.Add("P0050", "HO2S Heater Control Circuit Bank 2 Sensor 1");
            J2012DtcDescriptions.Add("P0051", "HO2S Heater Control Circuit Low Bank 2 Sensor 1");
            J2012DtcDescriptions.Add("P0052", "HO2S Heater Control Circuit High Bank 2 Sensor 1");
            J2012DtcDescriptions.Add("P0053", "HO2S Heater Resistance Bank 1 Sensor 1");
            J2012DtcDescriptions.Add("P0054", "HO2S Heater Resistance Bank 1 Sensor 2");
            J2012DtcDescriptions.Add("P0055", "HO2S Heater Resistance Bank 1 Sensor 3");
            J2012DtcDescriptions.Add("P0056", "HO2S Heater Control Circuit Bank 2 Sensor 2");
            J2012DtcDescriptions.Add("P0057", "HO2S Heater Control Circuit Low Bank 2 Sensor 2");
            J2012DtcDescriptions.Add("P0058", "HO2S Heater Control Circuit High Bank 2 Sensor 2");
            J2012DtcDescriptions.Add("P0059", "HO2S Heater Resistance Bank 2 Sensor 1");
            J2012DtcDescriptions.Add("P005A", "\"B\" Camshaft Profile Control Performance/Stuck Off Bank 1");
            J2012DtcDescriptions.Add("P005B", "\"B\" Camshaft Profile Control Stuck On Bank 1");
            J2012DtcDescriptions.Add("P005C", "\"B\" Camshaft Profile Control Performance/Stuck Off Bank 2");
            J2012DtcDescriptions.Add("P005D", "\"B\" Camshaft Profile Control Stuck On Bank 2");
            J2012DtcDescriptions.Add("P005E", "Turbocharger/Supercharger Boost Control \"B\" Supply Voltage Circuit Low");
            J2012DtcDescriptions.Add("P005F", "Turbocharger/Supercharger Boost Control \"B\" Supply Voltage Circuit High");
            J2012DtcDescriptions.Add("P0060", "HO2S Heater Resistance Bank 2 Sensor 2");
        }

        /// <summary>
        /// If any exception occurs during the load, the catch at the end swaps in the built-in
        /// list.
        /// </summary>
        public static void LoadJ2012DtcInfo()
        {
            JsonJ2012Dtcs jsonJ2012Dtcs;
            Assembly assembly = typeof(J2012Conversions).Assembly;
            try
            {
                string[] names = assembly.GetManifestResourceNames();
                // The name must match the embedded resource exactly. A missing resource ends in an
                // exception and therefore the fallback.
                using (Stream resource = assembly.GetManifestResourceStream("VehicleDiagnostics.DiagosticProtocols.J2012.J2012Dtcs.json.gz"))
                {
                    using (GZipStream decompressionStream = new GZipStream(resource, CompressionMode.Decompress))
                    {
                        using (StreamReader reader = new StreamReader(decompressionStream))
                        {
                            // The whole file is read into memory, and carriage returns and line
                            // feeds are removed before it is deserialized.
                            jsonJ2012Dtcs = JsonConvert.DeserializeObject<JsonJ2012Dtcs>(reader.ReadToEnd().Replace("\r", "").Replace("\n", ""));
                        }
                    }
                }


                // The dictionary is created only after deserialization succeeds, and a half-filled
                // one is discarded by the fallback, which assigns its own.
                J2012DtcDescriptions = new Dictionary<string, string>();
                foreach (JsonJ2012Dtc loopDtcDescription in jsonJ2012Dtcs.DTCList)
                {
                    // A duplicate code here throws, and the whole table then comes from the
                    // fallback list.
                    J2012DtcDescriptions.Add(loopDtcDescription.code, loopDtcDescription.description);
                }
            }
            catch
            {
                // Every failure is caught here, so the constructor never throws and the table is
                // always assigned.
                LoadLocalJ2012DtcInfo();

            }
        }
    }
}
