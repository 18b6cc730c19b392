using System;
using System.Collections.Generic;
using Windows.Storage;

namespace VALMETRA.Measurement
{
    /// <summary>
    /// Helper for reading and writing values in the local settings.
    /// </summary>
    internal static class LocalSettingsHelper
    {
        /// <summary>
        /// Bound once to the local settings of the current app data when the class is first used.
        /// </summary>
        internal static readonly ApplicationDataContainer _settings = ApplicationData.Current.LocalSettings;

        /// <summary>
        /// Returns the object value for the provided key.
        /// </summary>
        /// <param name="key">The key for the object that will be returned.</param>
        /// <returns> Object for the provided key. </returns>
        internal static object GetValue(String key)
        {
            // A missing key yields null instead of the dictionary's KeyNotFoundException, so
            // callers must test for null.
            if (!_settings.Values.ContainsKey(key))
            {
                return null;
            }

            return _settings.Values[key];
        }

        /// <summary>
        /// Stores the object provided for the provided key.
        /// </summary>
        /// <param name="key">The key to store the object in.</param>
        /// <param name="value">The object to store in the settings dictionary.</param>
        internal static void SetValueForKey(String key, Object value)
        {
            _settings.Values[key] = value;
        }
    }
}
