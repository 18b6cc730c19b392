/*
 * Groups static app helpers: storing, finding and deleting credentials in the platform password
 * vault by service and user name, looking up localized strings, unsnapping the view, and an
 * internet check that can raise a toast through ApplicationNotifications. The vault methods create
 * a new PasswordVault on each call and keep no state. The resource loader is the only static
 * field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Security.Credentials;
using Windows.UI.Notifications;
using Windows.ApplicationModel.Resources;
using Windows.UI.ViewManagement;
using Windows.Networking.Connectivity;

namespace PSExpressUtilityComponent
{
    public sealed class ApplicationUtilsHelper
    {
        // access the localized resources
        private static ResourceLoader resourceLoader = new ResourceLoader();

        public static void StoreSecurePassword(String service, String username, String password)
        {
            PasswordVault passwordVault = new PasswordVault();
            PasswordCredential newPasswordCredential = new PasswordCredential(service, username, password);
            passwordVault.Add(newPasswordCredential);
        }

        public static void DeleteSecurePassword(String service, String username)
        {
            // A null username means any user, so the first credential listed for the service is
            // the one removed.
            Boolean testUserName = true;

            if (username == null)
            {
                testUserName = false;
            }

            PasswordVault passwordVault = new PasswordVault();

            try
            {
                // FindAllByResource throws when nothing is stored for the service; the catch only
                // logs it, so deleting a missing entry passes silently.
                IReadOnlyList<PasswordCredential> passwordCredentialList = passwordVault.FindAllByResource(service);
                if (passwordCredentialList != null)
                {
                    if (passwordCredentialList.Count > 0)
                    {
                        foreach (PasswordCredential passwordCredential in passwordCredentialList)
                        {
                            if (testUserName)
                            {
                                if (passwordCredential.UserName.Equals(username))
                                {
                                    passwordVault.Remove(passwordCredential);
                                    // At most one credential is removed; breaking right away also
                                    // stops iteration after the vault has changed.
                                    break;
                                }
                            }
                            else
                            {
                                passwordVault.Remove(passwordCredential);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("ApplicationUtils.DeleteSecurePassword: exception: " + ex.Message);
            }
        }

        public static String GetSecurePasswordForUserName(String service, String username)
        {
            String password = null;
            // As in DeleteSecurePassword, a null username selects the first credential found for
            // the service.
            Boolean testUserName = true;

            if (username == null)
            {
                testUserName = false;
            }

            PasswordVault passwordVault = new PasswordVault();

            try
            {
                IReadOnlyList<PasswordCredential> passwordCredentialList = passwordVault.FindAllByResource(service);
                if (passwordCredentialList != null)
                {
                    if (passwordCredentialList.Count > 0)
                    {
                        foreach (PasswordCredential passwordCredential in passwordCredentialList)
                        {
                            if (testUserName)
                            {
                                if (passwordCredential.UserName.Equals(username))
                                {
                                    // Credentials returned by FindAllByResource come without their
                                    // password until RetrievePassword loads it.
                                    passwordCredential.RetrievePassword();
                                    password = passwordCredential.Password;
                                    break;
                                }
                            }
                            else
                            {
                                passwordCredential.RetrievePassword();
                                password = passwordCredential.Password;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("ApplicationUtils.GetSecurePasswordForUserName: exception: " + ex.Message);
            }

            // Null means no credential matched, or the vault lookup threw.
            return password;
        }

        public static String GetStringFromResourcesForKey(String key)
        {
            // The parameterless ResourceLoader reads the app's default resource map and resolves
            // the key for the current language.
            return resourceLoader.GetString(key);
        }

        public static Boolean EnsureUnsnapped()
        {
            // Returns true when the view is not snapped; otherwise it returns whether TryUnsnap
            // succeeded, so true means the app is not snapped afterwards.
            if (ApplicationView.Value == ApplicationViewState.Snapped)
            {
                // If the app is not fullscreen, TryUnsnap will attempt to unsnap it.
                return ApplicationView.TryUnsnap();
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Uses the same connectivity test as ApplicationDeviceUtils.isNetworkUp. It can also show
        /// a toast when the connection is down.
        /// </summary>
        public static Boolean IsNetworkConnected(Boolean showNotification)
        {
            Boolean retVal = false;

            var connectionProfile = NetworkInformation.GetInternetConnectionProfile();
            if (connectionProfile != null)
            {
                NetworkConnectivityLevel connectivityLevel = connectionProfile.GetNetworkConnectivityLevel();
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

            if (!retVal)
            {
                if (showNotification == true)
                {
                    // The toast text is a fixed English string and is not loaded through
                    // resourceLoader.
                    PSExpressUtilityComponent.ApplicationNotifications.ShowSingleStringTextNotification("Internet connection is not available");
                }
            }

            return retVal;
        }
    }
}
