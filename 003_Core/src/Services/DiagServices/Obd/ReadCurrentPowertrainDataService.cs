using System.Collections.Generic;
using VehicleDiagnostics.Diag.Obd2;
using static JalvoRix.Shared.Util.Conversion;
using static VehicleDiagnostics.Diag.Obd2.J1979Conversions;
using static VehicleDiagnostics.Diag.Obd2.J1979Parameters;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    using JalvoRix.Shared;

    /// <summary>
    /// Read powertrain data service OBD mode 01
    /// </summary>
    public class ReadCurrentPowertrainDataService : BaseObdParameterService<List<JsonSensorUpdate>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadCurrentPowertrainDataService"/> class.
        /// </summary>
        /// <param name="mode">OBD Mode Byte</param>
        /// <param name="pidNumber">OBD Pid Number</param>
        /// <param name="subFunction">nullable sub function for request</param>
        /// <param name="logger">generic ilog</param>
        public ReadCurrentPowertrainDataService(byte mode, byte pidNumber, byte? subFunction = null, ILogger logger = null)
            : base(mode, pidNumber, subFunction, logger)
        {
            // Placeholders are created for each value PidInfo lists for this PID, or one for the
            // PID itself, so ConvertedResponse has entries before any response arrives.
            this.ConvertedResponse = new List<JsonSensorUpdate>();

            var pid = (ushort)pidNumber;

            if (J1979Parameters.PidInfo.ContainsKey(pid))
            {
                foreach (var tempValue in J1979Parameters.PidInfo[pid])
                {
                    this.ConvertedResponse.Add(new JsonSensorUpdate(tempValue));
                }
            }
            else
            {
                this.ConvertedResponse.Add(new JsonSensorUpdate(pid));
            }
        }

        #region Overridden Methods

        /// <summary>
        /// Converts the response.
        /// </summary>
        protected override void ConvertResponse()
        {
            if (this.VcommResponses.Count > 0)
            {
                // This replaces the placeholders wholesale, and a failed parse can leave the list
                // shorter or empty. With no responses the placeholders stay.
                this.ConvertedResponse = this.ParseObdParameter(this.VcommResponses[0]);
            }
        }

        #endregion
    }
}
