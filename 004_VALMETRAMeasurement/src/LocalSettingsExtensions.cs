/*
 * Typed reads and writes over an ApplicationDataContainer's Values store. The getters unbox with
 * direct casts, so a value stored under another type throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using Windows.Storage;
using Windows.System.Threading;
using System.Globalization;

namespace VALMETRA.Measurement
{
	internal static class LocalSettingsExtensions
	{
		public static bool? GetBool(this ApplicationDataContainer settings, string key)
		{
			return (bool?)settings.Values[key];
		}

		public static int? GetInt(this ApplicationDataContainer settings, string key)
		{
			return (int?)settings.Values[key];
		}

		public static string GetString(this ApplicationDataContainer settings, string key)
		{
			return (string)settings.Values[key];
		}

		/// <summary>
		/// Dates are stored as strings: null or empty gives null. Otherwise the text is parsed with
		/// the invariant culture and wrapped in a DateTimeOffset, which takes the local offset when
		/// the parsed kind is not UTC, and the result is returned as UTC.
		/// </summary>
		public static DateTime? GetDateTime(this ApplicationDataContainer settings, string key)
		{
			string dateString = (string)settings.Values[key];

			if (string.IsNullOrEmpty(dateString))
				return null;

			var convertedDate = DateTime.Parse (dateString, CultureInfo.InvariantCulture);
			var theOffset = new DateTimeOffset (convertedDate);
			return theOffset.UtcDateTime;
		}

		public static void SetObjectForKey(this ApplicationDataContainer settings, string key, object value)
		{
			settings.Values [key] = value;
		}

		public static void ClearObject(this ApplicationDataContainer settings, string key)
		{
			if (settings.Values.ContainsKey (key)) {
				settings.Values.Remove (key);
			}
		}
	}

}
