/*
 * Reads, writes and removes string values in the app's local settings store, which keeps them
 * across launches. A read falls back to the supplied default when the key is absent, or to null
 * through the one-argument overload.
 */
using System;
using Windows.Storage;

namespace PSExpressUtilityComponent
{
    public sealed class ApplicationSettings
    {
        public static String GetApplicationSettingsStringForKey(String keyValue)
        {
            return ApplicationSettings.GetApplicationSettingsStringForKey(keyValue, null);
        }

        public static String GetApplicationSettingsStringForKey(String keyValue, String defaultValue)
        {
            String value = defaultValue;

            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;

            if (localSettings.Values.ContainsKey(keyValue))
            {
                // If the key exists but the stored value is not a string, "as" gives null, and the
                // default is not used in that case.
                value = localSettings.Values[keyValue] as String;
            }

            return value;
        }

        public static void SetApplicationSettingsStringForKey(String keyValue, String value)
        {
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;

            // Assigning to an existing key replaces its previous value.
            localSettings.Values[keyValue] = value;
        }

        public static void RemoveApplicationSettingsStringUsingKey(String keyValue)
        {
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;

            localSettings.Values.Remove(keyValue);
        }
    }
}
