// Stand-in for the Xamarin.Essentials package: Connectivity, read from the host's network
// interfaces that are up (Wi-Fi, and Ethernet as the phone's Wi-Fi; loopback does not count).
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                List<ConnectionProfile> profiles = new List<ConnectionProfile>();
                foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (network.OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }
                    ConnectionProfile profile;
                    switch (network.NetworkInterfaceType)
                    {
                        // The phone has no cable: the host's wired connection is the phone's Wi-Fi.
                        case NetworkInterfaceType.Wireless80211:
                        case NetworkInterfaceType.Ethernet:
                        case NetworkInterfaceType.GigabitEthernet:
                        case NetworkInterfaceType.FastEthernetT:
                        case NetworkInterfaceType.FastEthernetFx:
                        case NetworkInterfaceType.Ethernet3Megabit:
                            profile = ConnectionProfile.WiFi;
                            break;
                        case NetworkInterfaceType.Loopback:
                            continue;
                        default:
                            profile = ConnectionProfile.Unknown;
                            break;
                    }
                    if (!profiles.Contains(profile))
                    {
                        profiles.Add(profile);
                    }
                }
                return profiles;
            }
        }
    }

    public enum ConnectionProfile
    {
        Unknown,
        Ethernet,
        WiFi
    }
}
