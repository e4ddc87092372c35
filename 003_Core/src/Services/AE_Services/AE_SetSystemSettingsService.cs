/*
 * Builds a set-system-settings command that turns the watchdog off and the ack timeout on with
 * value 10.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using JalvoRix.Shared;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    //Set System Settings
    public class AE_SetSystemSettingsService : AE_BaseService<AE_Response>
    {
        public AE_SetSystemSettingsService(ScantoolClient _interface, ILogger logger = null)
            : base(null, _interface, logger) //send and receive service
        {
            List<SystemSettings> settings = new List<SystemSettings>();
            settings.Add(new SystemSettings() { field = "watchdog", value = "1", status = "off" });
            settings.Add(new SystemSettings() { field = "ack_timeout", value = "10", status = "on" });
            Command = new AE_SetSystemSettingsCmd(settings);
            // Must follow the Command assignment, since it reads the text of the command just
            // built.
            _expectedResponseString = Command.Command;
        }
    }
}
