// Stands in for Xamarin.Essentials' AppInfo and DeviceInfo. AppInfo reads the app's assembly (the assembly of
// the running Xamarin.Forms Application): VersionString is its version's major.minor.build (Android's version
// name), BuildString its revision (Android's version code). DeviceInfo describes this machine as the Android
// phone the app runs on: Platform Android, Idiom Phone, the machine's maker, model, name and OS version.
using System;
using System.IO;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString
        {
            get
            {
                Version version = AppAssembly.GetName().Version;
                return version.Major + "." + version.Minor + "." + Math.Max(version.Build, 0);
            }
        }

        public static string BuildString
        {
            get { return Math.Max(AppAssembly.GetName().Version.Revision, 0).ToString(); }
        }

        internal static Assembly AppAssembly
        {
            get { return Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly(); }
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Only Android and iOS are defined here, while Xamarin.Essentials' DevicePlatform also
        /// offers others, such as UWP and Unknown.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string name;

        private DeviceIdiom(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Only Phone is defined here, while Xamarin.Essentials' DeviceIdiom also has Tablet,
        /// Desktop, TV, Watch and Unknown.
        /// </summary>
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public bool Equals(DeviceIdiom other) => name == other.name;

        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);

        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static string Manufacturer => ReadMachineInfo("sys_vendor");

        public static string Model => ReadMachineInfo("product_name");

        public static string Name => Environment.MachineName;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        private static string ReadMachineInfo(string name)
        {
            try
            {
                return File.ReadAllText(Path.Combine("/sys/class/dmi/id", name)).Trim();
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }
    }
}
