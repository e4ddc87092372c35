/*
 * Read-only device description exposed as five string properties.
 */
namespace JalvoRix.Util
{
    public interface IHardwareInfo
    {
        string Platform { get; }
        string Manufacturer { get; }
        string VersionNumber { get; }
        string Model { get; }
        string DeviceName { get; }
    }
}
