/*
 * Builds one vehicle-setting command from a setting key and value. The base gets no command, so
 * the expected reply name starts as null. The constructor sets it from whichever command the
 * switch picked.
 */
using JalvoRix.Shared;
using Newtonsoft.Json;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    public class AE_VehicleSettingsService : AE_BaseService<VehicleSettingsResponse>
    {
        public AE_VehicleSettingsService(string setting, string value, ScantoolClient _interface, ILogger logger) : base(null, _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
            // Keys match exactly and are case-sensitive. Each key selects one command class, which
            // is given the value.
            switch (setting)
            {
                case "set_vehicle_make":
                    Command = new SetVehicleMake(value);
                    break;
                case "set_vehicle_model":
                    Command = new SetVehicleModel(value);
                    break;
                case "set_vehicle_year":
                    Command = new SetVehicleYear(value);
                    break;
                case "set_engine_type":
                    Command = new SetVehicleEngineType(value);
                    break;
                case "set_transmission":
                    Command = new SetVehicleTransmission(value);
                    break;
                case "set_transfer_case":
                    Command = new SetVehicleTransferCase(value);
                    break;
                case "set_product_line":
                    Command = new SetVehicleProductLine(value);
                    break;
            }
            
            // This must come after the switch, because the base stored null for this string when
            // it received no command.
            _expectedResponseString = Command.Command;
        }
    }
}
