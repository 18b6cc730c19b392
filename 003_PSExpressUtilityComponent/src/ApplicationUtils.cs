using System;
using System.Linq;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Networking.Connectivity;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Popups;

namespace PSExpressUtilityComponent
{
    /// <summary>
    /// Static helpers for the app's credentials, network checks, localized strings and popups.
    /// </summary>
    public sealed class ApplicationUtils
    {

        /// <summary>
        /// Unconditional: callers can treat the view as usable, no snapping check is made.
        /// </summary>
        public static bool EnsureUnsnapped()
        {
            return true;
        }


        // Stores a username and password into the password vault
        // @param service: URL that the server lives on
        // @param username: username to be stored on the password vault
        // @param password: password to be stored on the password vault
        public static void StoreSecurePassword(String service, String username, String password)
        {
            SecurePasswordUtils.SaveUsernameAndPassword(service, username, password);
            
        }

        // Retrieves a username and password from the password vault in string form, tokenized by ":::"
        // @param service: URL that the server lives on
        // @param username: username to search for on the password vault
        public static string GetSecurePasswordForUserName(String service, String username)
        {
            // Empty string is the "not found" result, so callers must test for empty rather than
            // null.
            String result = String.Empty;
            try
            {
                // Any exception from the lookup is swallowed, not only a missing entry, and the
                // caller still gets empty.
                result = SecurePasswordUtils.GetPasswordForUsername(service, username);
            }
            catch (Exception e)
            {
                // Password wasn't found so return an empty string
            }
            return result;
        }

        // Locates and deletes saved username and password keyed from service and username fields in password vault
        // @param service: URL that the server lives on
        // @param username: username to search for on the password vault
        public static void DeleteSecurePassword(String service, String username)
        {
            // Arguments go to the vault helper as username first, then service, the reverse of
            // this method's own order.
            SecurePasswordUtils.DeleteUsernameAndPasswordForService(username, service);
        }

        public static string GetStringFromResourcesForKey(String key)
        {

            // The string is returned as the resource helper gives it, with no fallback applied
            // here.
            string result = ResourceHelper.Instance.ResourceMapStringForKey(key);
            
            return result;
        }

        public static bool IsNetworkConnected(bool showNotification)
        {
            var connects = NetworkConnectivityInfo.NetworkConnectionState();
            // Only the OFFLINE state counts as disconnected; every other state reports connected.
            if (connects == NetworkConnectState.OFFLINE)
            {
                // The notification only decides whether a popup is attempted; the return value is
                // the same either way.
                if(showNotification)
                    ShowPopup(ResourceHelper.Instance.ResourceMapStringForKey("GENERIC.NETERR"), ResourceHelper.Instance.ResourceMapStringForKey("CLIENT.RETURN_ERR_TEXT"));
            }
           return connects != NetworkConnectState.OFFLINE;
            
        }

        private static void ShowPopup(String message, String title)
        {
            DebugHelper.LogAMessage("Displaying popup..."+message);
            // The dialog is built but never shown, so the only visible effect is the log line.
            var messageDialog = new MessageDialog(message, title);
        }
    }
} 
