/*
 * Integer status codes: zero means success, negative values are general outcomes, and 0x100 upward
 * are Bluetooth and resource errors. Messages maps each code to display text.
 */
using System.Collections.Generic;

namespace JalvoRix.Shared.Util.GlobalResponses
{
    public static class GlobalResponseStatus
    {
        public const int SUCCESS = 0;
        public const int GENERAL_FAILURE = -1;
        public const int NO_DATA = -2;
        public const int BLUETOOTH_EXCEPTION = 0x100;
        public const int NOT_PAIRED = 0x101;
        public const int RESOURCE_NOT_AVAILABLE = 0x102;

        /// <summary>
        /// Using the indexer with a code not listed here throws KeyNotFoundException; TryGetValue
        /// avoids that.
        /// </summary>
        public static readonly Dictionary<int, string> Messages = new Dictionary<int, string>
        {
            { SUCCESS, "Success" },
            { GENERAL_FAILURE, "General Failure" },
            { NO_DATA, "No Data" },
            { BLUETOOTH_EXCEPTION, "Bluetooth Exception" },
            { NOT_PAIRED, "Not Paired" },
            { RESOURCE_NOT_AVAILABLE, "Resource Not Available" }
        };
    }
}
