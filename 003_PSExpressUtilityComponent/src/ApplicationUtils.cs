using System;
using System.Linq;
using Windows.Foundation;
using Windows.Networking.Connectivity;
using Windows.Storage;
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
            ApplicationUtilsHelper.StoreSecurePassword(service, username, password);
            
        }

        // Retrieves a username and password from the password vault in string form, tokenized by ":::"
        // @param service: URL that the server lives on
        // @param username: username to search for on the password vault
        public static string GetSecurePasswordForUserName(String service)
        {
            return GetSecurePasswordForUserName(service, null);
        }

        // A null username takes the first credential stored for the service, whatever its user.
        public static string GetSecurePasswordForUserName(String service, String username)
        {
            // Null is the "not found" result, as callers test it.
            String result = null;
            try
            {
                // Any exception from the lookup is swallowed, not only a missing entry, and the
                // caller still gets null.
                result = ApplicationUtilsHelper.GetSecurePasswordForUserName(service, username);
            }
            catch (Exception e)
            {
                // Password wasn't found so return null
            }
            return result;
        }

        // Locates and deletes saved username and password keyed from service and username fields in password vault
        // @param service: URL that the server lives on
        // @param username: username to search for on the password vault
        public static void DeleteSecurePassword(String service)
        {
            DeleteSecurePassword(service, null);
        }

        public static void DeleteSecurePassword(String service, String username)
        {
            ApplicationUtilsHelper.DeleteSecurePassword(service, username);
        }

        public static string GetStringFromResourcesForKey(String key)
        {

            // The string is returned as the resource helper gives it, with no fallback applied
            // here.
            return ApplicationUtilsHelper.GetStringFromResourcesForKey(key);
        }

        public static bool IsNetworkConnected(bool showNotification)
        {
            var connects = ApplicationDeviceUtils.isNetworkUp();
            if (!connects)
            {
                // The notification only decides whether a popup is attempted; the return value is
                // the same either way.
                if(showNotification)
                    ShowPopup(GetStringFromResourcesForKey("GENERIC.NETERR"), GetStringFromResourcesForKey("CLIENT.RETURN_ERR_TEXT"));
            }
           return connects;
            
        }

        private static async void ShowPopup(String message, String title)
        {
            DebugHelper.LogAMessage("Displaying popup..."+message);
            var messageDialog = new MessageDialog(message, title);
            await messageDialog.ShowAsync();
        }
    }
} 
