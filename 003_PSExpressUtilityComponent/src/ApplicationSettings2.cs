/*
 * Reads, writes and removes string values in the app's local settings store, keyed by string;
 * reads fall back to a default when the key is absent.
 */
using Windows.Storage;

namespace PSExpressUtilityComponent
{
    public sealed class ApplicationSettings2
    {
        public static string GetApplicationSettingsStringForKey(string keyValue)
        {
            // The one-argument form passes null as the default, so a missing key yields null.
            return GetApplicationSettingsStringForKey(keyValue, null);
        }
        public static string GetApplicationSettingsStringForKey(string keyValue,string defaultValue)
        {
            string outputString = defaultValue;

            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
            if (localSettings.Values.ContainsKey(keyValue))
            {
                // The stored value is cast to string, so it must have been saved as one.
                outputString = (string)localSettings.Values[keyValue];
            }

            return outputString;
        }
        public static void SetApplicationSettingsStringForKey(string keyValue, string value)
        {
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
            localSettings.Values[keyValue] = value;
        }

        public static void RemoveApplicationSettingsStringUsingKey(string keyValue)
        {
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
            localSettings.Values.Remove(keyValue);
        }
    }
}
