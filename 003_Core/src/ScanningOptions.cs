/*
 * JSON flags that choose what a scan covers; they all start false because the constructor sets
 * nothing.
 */
using Newtonsoft.Json;

namespace VehicleDiagnostics
{
    [JsonObject]
    public class ScanningOptions
    {
        public bool isVehicleWideScan;
        public bool scanClearedCodes;
        public bool scanHistoryDtcs;
        public bool scanNotRanSinceCodesClearedDtcs;
        public bool readEnhancedFreezeFrame;

        public ScanningOptions()
        {
        }
    }
}
