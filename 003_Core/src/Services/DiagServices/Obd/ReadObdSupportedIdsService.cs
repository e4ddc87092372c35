using System;
using System.Collections.Generic;
using VehicleDiagnostics.Diag.Obd2;
using static VehicleDiagnostics.Diag.Obd2.J1979Parameters;
using static JalvoRix.Shared.Util.Conversion;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    using JalvoRix.Shared;

    /// <summary>
    /// Read OBD supported IDs service
    /// </summary>
    public class ReadObdSupportedIdsService : BaseObdParameterService<List<ushort>>
    {
        /// <summary>
        /// signals if next discovery PID is supported
        /// </summary>
        public bool IsNextDiscoveryPidSupported;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadObdSupportedIdsService"/> class.
        /// </summary>
        /// <param name="mode">OBD Mode Byte</param>
        /// <param name="pid">OBD pid to request</param>
        /// <param name="subFunction">nullable sub function for request</param>
        /// <param name="logger">generic ilog</param>
        public ReadObdSupportedIdsService(byte mode, byte pid, byte? subFunction = null, ILogger logger = null)
            : base(mode, pid, subFunction, logger, 6000)
        {
            this.ConvertedResponse = new List<ushort>();
        }

        /// <summary>
        /// Converts the response.
        /// </summary>
        protected override void ConvertResponse()
        {
            uint supportedIds = 0;

            this.ConvertedResponse = new List<ushort>();

            foreach (var vresponse in this.VcommResponses)
            {
                // Null or short responses are skipped instead of failing the whole result. Four
                // bitmap bytes must follow the data index.
                if (vresponse.DataBytes == null)
                {
                    continue;
                }

                if (vresponse.DataBytes.Length < 4 + this._startDataIndex)
                {
                    continue;
                }

                // Reverses the bytes in place inside the response, so converting the same
                // responses twice reads them back in wire order. On a little-endian host this
                // makes the first data byte the most significant.
                Array.Reverse(vresponse.DataBytes, this._startDataIndex, 4);
                var supported = BitConverter.ToUInt32(vresponse.DataBytes, this._startDataIndex);
                // ORing merges bitmaps from several responses, so a PID counts as supported if any
                // reply lists it.
                supportedIds |= supported;
            }

            // Bit 0 marks the next discovery PID. It is reported through the flag and removed from
            // the list, and the flag is never reset here.
            if ((supportedIds & 0x01) == 0x01)
            {
                this.IsNextDiscoveryPidSupported = true;
                supportedIds &= 0xFFFFFFFE;
            }

            for (var i = 0; i < 32; i++)
            {
                var check = (uint) Math.Pow(2, i);

                if ((supportedIds & check) == check)
                {
                    // Bit 31 maps to the first PID after the request. For PID 0x00, bytes 80 00 00
                    // 01 give PID 0x01 and set the flag.
                    ushort pid = (ushort)(this.PidNumber + (32 - i));

                    this.ConvertedResponse.Add(pid);
                }
            }
        }
    }
}
