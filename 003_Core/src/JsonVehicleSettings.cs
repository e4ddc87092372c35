/*
 * Flattens a vehicle settings response into a JSON record. It carries the chosen year, make, model
 * and other selections, the titles and option lists for each selectable component, and flags
 * telling which components apply. The parameterless constructor serves deserialization.
 */
using System.Collections.Generic;
using VehicleDiagnostics.BelroVio;
using Newtonsoft.Json;

namespace VehicleDiagnostics
{
    [JsonObject]
    public class JsonVehicleSettings
    {
        public string year;
        public string make;
        public string model;
        public string engine;
        public string product_line;
        public string transmission;
        public string transfer_case;
        public string system;
        public string vin;
        public string transfer_case_title;
        public string engine_type_title;
        public string transmission_title;
        public string product_line_title;
        public bool engine_type_used;
        public bool transmission_used;
        public bool product_line_used;
        public bool transfer_case_used;
        public List<string> engine_type_list;
        public List<string> transmission_list;
        public List<string> product_line_list;
        public List<string> transfer_case_list;
        public List<string> model_list;
        public ResponseSystemList system_list;

        public JsonVehicleSettings() { }

        /// <summary>
        /// A null response leaves every string and list field null and every flag false, the same
        /// as the parameterless constructor.
        /// </summary>
        public JsonVehicleSettings(VehicleSettingsResponse vehicleSettingsResponse)
        {
            if (vehicleSettingsResponse != null)
            {
                year = vehicleSettingsResponse.year;
                make = vehicleSettingsResponse.make;
                model = vehicleSettingsResponse.model;
                engine = vehicleSettingsResponse.engine;
                product_line = vehicleSettingsResponse.product_line;
                transmission = vehicleSettingsResponse.transmission;
                transfer_case = vehicleSettingsResponse.transfer_case;
                system = vehicleSettingsResponse.system;
                vin = vehicleSettingsResponse.vin;
                transfer_case_title = vehicleSettingsResponse.transfer_case_title;
                engine_type_title = vehicleSettingsResponse.engine_type_title;
                transmission_title = vehicleSettingsResponse.transmission_title;
                product_line_title = vehicleSettingsResponse.product_line_title;
                // Lists and the system list are assigned by reference, so changes made through
                // this object show in the response and the other way round.
                engine_type_list = vehicleSettingsResponse.engine_type_list;
                transmission_list = vehicleSettingsResponse.transmission_list;
                product_line_list = vehicleSettingsResponse.product_line_list;
                transfer_case_list = vehicleSettingsResponse.transfer_case_list;
                model_list = vehicleSettingsResponse.model_list;
                system_list = vehicleSettingsResponse.system_list;
                // The response's Use members map onto the _used fields: UseEngine sets
                // engine_type_used, UseTransmission sets transmission_used, and so on, so the JSON
                // names differ from the source names.
                engine_type_used = vehicleSettingsResponse.UseEngine;
                transmission_used = vehicleSettingsResponse.UseTransmission;
                product_line_used = vehicleSettingsResponse.UseProductLine;
                transfer_case_used = vehicleSettingsResponse.UseTransferCase;
            }
        }
    }
}
