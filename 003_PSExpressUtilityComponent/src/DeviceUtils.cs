/*
 * Reports the device's host name and whether an internet connection profile exists, both through
 * the network information API.
 */
using Windows.Networking;
using Windows.Networking.Connectivity;

namespace PSExpressUtilityComponent
{
    public sealed class DeviceUtils
    {
        public static string GetDeviceName()
        {
            string returnValue = "unknown device";
            var hostNames = NetworkInformation.GetHostNames();

            foreach (var name in hostNames)
            {
                // The first domain-name host name wins; with none, the text unknown device is
                // returned.
                if (name.Type.Equals(HostNameType.DomainName))
                {
                    returnValue = name.DisplayName;
                    break;
                }
            }

            return returnValue;
        }

        public static bool isNetworkUp()
        {
            ConnectionProfile connectionProfile = NetworkInformation.GetInternetConnectionProfile();

            // Any internet profile counts as up, whatever its connectivity level.
            if (connectionProfile == null)
            {
                return false;
            }

            return true;
        }
    }
}
