/*
 * Copies a default settings response into a JSON-serializable settings record. It holds the
 * interface, initialization and unit choices and the make and year lists, and the parameterless
 * constructor serves deserialization.
 */
using System;
using VehicleDiagnostics.BelroVio;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VehicleDiagnostics
{
    [JsonObject]
    public class JsonDeviceSettingsInfo
    {
        public string DiagnosticInterfaceVersion;
        public string ProtocolVersion;
        public string ScantoolVersion;
        public string InterfaceType;
        public List<string> InterfaceTypeList;
        public string InitializationType;        
        public List<string> InitializationTypeList;
        public string Units;
        public List<string> UnitsList;
        public List<string> MakeList;
        public List<string> YearList;

        public JsonDeviceSettingsInfo(DefaultSettingsResponse defaultSettingsResponse)
        {
            DiagnosticInterfaceVersion = defaultSettingsResponse.diagnostic_interface_version;
            ProtocolVersion = defaultSettingsResponse.protocol_version;
            ScantoolVersion = defaultSettingsResponse.scantool_version;
            InterfaceType = defaultSettingsResponse.interface_type;
            // The lists are assigned by reference, so this object and the response share the same
            // List instances.
            InterfaceTypeList = defaultSettingsResponse.interface_type_list;
            InitializationType = defaultSettingsResponse.initialization_type;
            InitializationTypeList = defaultSettingsResponse.initialization_type_list;
            Units = defaultSettingsResponse.units;
            UnitsList = defaultSettingsResponse.units_list;
            MakeList = defaultSettingsResponse.make_list;
            YearList = defaultSettingsResponse.year_list;

            // Reverses in place, which also reverses the response's year_list since both point to
            // one list; ["2019", "2020"] becomes ["2020", "2019"].
            YearList.Reverse();
        }

        public JsonDeviceSettingsInfo() { }
    }
}
