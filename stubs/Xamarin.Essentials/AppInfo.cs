// Stand-in for the Xamarin.Essentials package: AppInfo. The phone reads the version from the app
// package; here the package is the host's entry assembly (its informational version, else its
// assembly version).
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>The version name, e.g. "1.3.4.8".</summary>
        public static string VersionString
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly();
                if (entry == null)
                {
                    return "1.0.0.0";
                }
                AssemblyInformationalVersionAttribute informational = entry.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                if (informational != null && !string.IsNullOrWhiteSpace(informational.InformationalVersion))
                {
                    // Build metadata ("+commit") is not part of a version name.
                    return informational.InformationalVersion.Split('+')[0];
                }
                Version version = entry.GetName().Version;
                return version == null ? "1.0.0.0" : version.ToString();
            }
        }

        /// <summary>The version code: the version name's digits, e.g. "1348" for "1.3.4.8".</summary>
        public static string BuildString
        {
            get { return VersionString.Replace(".", ""); }
        }
    }
}
