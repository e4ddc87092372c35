/*
 * Reads the phone's platform, maker, OS version, model and name from Xamarin.Essentials DeviceInfo
 * on each access, through one shared instance.
 */
using Xamarin.Essentials;

namespace JalvoRix.Util
{
    /**
     * The phone the app runs on, as Xamarin.Essentials.DeviceInfo reports it.
     */
    public class HardwareInfo : IHardwareInfo
    {
        public static HardwareInfo Instance { get; } = new HardwareInfo();

        public string Platform { get { return DeviceInfo.Platform.ToString(); } }
        public string Manufacturer { get { return DeviceInfo.Manufacturer; } }
        public string VersionNumber { get { return DeviceInfo.VersionString; } }
        public string Model { get { return DeviceInfo.Model; } }
        public string DeviceName { get { return DeviceInfo.Name; } }

        public string Description
        {
            // Four fields joined by spaces in the order maker, model, platform, OS version.
            get { return $"{Manufacturer} {Model} {Platform} {VersionNumber}"; }
        }
    }
}
