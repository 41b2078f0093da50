// Stand-in for the Xamarin.Essentials package: DeviceInfo of the host "phone", which runs the
// app's Android code: Platform is Android, the model is the host machine.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android in this stub, whatever the host runs on, unlike Xamarin.Essentials, which
        /// reports the platform the app really runs on.
        /// </summary>
        public static DevicePlatform Platform
        {
            get { return DevicePlatform.Android; }
        }

        public static string Model
        {
            get { return Environment.MachineName; }
        }

        public static string Manufacturer
        {
            get { return "Host"; }
        }

        /// <summary>The operating system's version.</summary>
        public static string VersionString
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }
    }

    /// <summary>
    /// Only Android and iOS exist here; the library's struct also names other platforms, such as
    /// UWP.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) { return string.Equals(name, other.name, StringComparison.Ordinal); }
        public override bool Equals(object obj) { return obj is DevicePlatform other && Equals(other); }
        public override int GetHashCode() { return name == null ? 0 : name.GetHashCode(); }
        public override string ToString() { return name ?? string.Empty; }
        public static bool operator ==(DevicePlatform left, DevicePlatform right) { return left.Equals(right); }
        public static bool operator !=(DevicePlatform left, DevicePlatform right) { return !left.Equals(right); }
    }
}
