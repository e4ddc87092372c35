/*
 * Groups several small JSON services, each pairing one fixed command with a reply type. Most keep
 * the base checks. The init and offline-count services override ConvertResponse to deserialize
 * only, so their Result is not taken from the reply's result field. The system-test service sends
 * without waiting for a reply. The configuration service accepts any command but expects the reply
 * to be named "command_result".
 */
using JalvoRix.Shared;
using Newtonsoft.Json;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    public class AE_DeviceInitService : AE_BaseService<DeviceInformationResponse>
    {
        public AE_DeviceInitService(ScantoolClient _interface, ILogger logger = null) : base(new InitCommand(), _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
        }

        protected override void ConvertResponse()
        {
            // Deserializes only. Unlike the base, Result is not set from the result field here.
            ConvertedResponse = JsonConvert.DeserializeObject<DeviceInformationResponse>(Response);
        }
    }

    public class AE_ActivateSystemTestService : AE_BaseService<AE_Response>
    {

        /// <summary>
        /// SEND_ONLY, so this service passes the test index in the command and does not wait for a
        /// reply.
        /// </summary>
        public AE_ActivateSystemTestService(ushort systemTestIndex, ScantoolClient _interface, ILogger logger = null) : base(new ActivateSystemTestCommand(systemTestIndex), _interface, logger, VehicleDiagnostics.ServiceType.SEND_ONLY)
        {
        }
    }

    public class AE_RetrieveOfflineUseCountService : AE_BaseService<OfflineCountResp>
    {
        public AE_RetrieveOfflineUseCountService(ScantoolClient _interface, ILogger logger = null) : base(new RetrieveOfflineCount(), _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
        }
        protected override void ConvertResponse()
        {
            // Same as the init service: this fills ConvertedResponse and leaves Result as the
            // earlier steps set it.
            ConvertedResponse = JsonConvert.DeserializeObject<OfflineCountResp>(Response);
        }
    }

    public class AE_RetrieveSerialNumberService : AE_BaseService<SerialNumberResponse>
    {
        public AE_RetrieveSerialNumberService(ScantoolClient _interface, ILogger logger = null) : base(new RetrieveSerialNumber(), _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {

        }
    }

    public class AE_ConfigurationService : AE_Service
    {
        public AE_ConfigurationService(ICommand command, ScantoolClient _interface, ILogger logger = null) : base(command, _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
            // Replaces the name the base took from the command, so any reply named
            // "command_result" passes validation.
            _expectedResponseString = "command_result";
        }
    }

    public class AE_DefaultSettingsService : AE_BaseService<DefaultSettingsResponse>
    {
        public AE_DefaultSettingsService(ScantoolClient _interface, ILogger logger = null) : base(new DefaultSettingsCommand(), _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
        }
    }
}
