/*
 * Reports whether the device has full internet access right now, and returns the name the device
 * shows to peers during proximity discovery; both are stateless static reads of platform APIs.
 */
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Networking.Connectivity;


namespace PSExpressUtilityComponent
{
    public sealed class ApplicationDeviceUtils
    {
        public static Boolean isNetworkUp()
        {
            Boolean retVal = false;

            // A null profile means no connection is serving as the internet route, so the result
            // stays false.
            var connectionProfile = NetworkInformation.GetInternetConnectionProfile();
            if (connectionProfile != null)
            {
                NetworkConnectivityLevel connectivityLevel = connectionProfile.GetNetworkConnectivityLevel();
                // Only full InternetAccess counts; LocalAccess, ConstrainedInternetAccess and None
                // all give false.
                if (connectivityLevel == NetworkConnectivityLevel.InternetAccess)
                {
                    retVal = true;
                }
                else
                {
                    // Access is constrained, restricted, or non-existent
                    retVal = false;
                }
            }
            else
            {
                // redundant - but making sure value is false
                retVal = false;
            }
            return retVal;
        }

        public static String GetDeviceName()
        {
            return Windows.Networking.Proximity.PeerFinder.DisplayName;
        }
    }
}
