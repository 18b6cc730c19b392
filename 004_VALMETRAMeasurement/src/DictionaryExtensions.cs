/*
 * Wraps dictionary access so that writes add or overwrite and reads return a default instead of
 * throwing on a missing key. The setter overloads differ only in value type, and each checks
 * ContainsKey, then assigns through the indexer or calls Add.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VALMETRA.Measurement
{
	internal static class DictionaryExtensions
	{
		public static void SetObjectForKey(this IDictionary<string, object> dictionary, string key, object value)
		{
			if (dictionary.ContainsKey(key))
			{
				dictionary[key] = value;
				return;
			}
			
			dictionary.Add(key, value);
		}

		public static void SetObjectForKey(this IDictionary<string, VALMETRA_ContextData> dictionary, string key, VALMETRA_ContextData value)
		{
			if (dictionary.ContainsKey(key))
			{
				dictionary[key] = value;
				return;
			}

			dictionary.Add(key, value);
		}

		public static void SetObjectForKey(this IDictionary<string, string> dictionary, string key, string value)
		{
			if (dictionary.ContainsKey(key))
			{
				dictionary[key] = value;
				return;
			}

			dictionary.Add(key, value);
		}

		public static string ValueForKey(this IDictionary<string, string> dictionary, string key)
		{
			string value = null;
			dictionary.TryGetValue(key, out value);
			return value;
		}

		public static VALMETRA_ContextData ValueForKey(this IDictionary<string, VALMETRA_ContextData> dictionary, string key)
		{
			VALMETRA_ContextData value = null;
			dictionary.TryGetValue(key, out value);
			return value;
		}

		/// <summary>
		/// A missing key leaves value null, and Convert.ChangeType then returns null for a
		/// reference type T but throws for a value type such as int. A stored value of another type
		/// is converted, so the string "5" read as int gives 5.
		/// </summary>
		public static T ValueForKey<T>(this IDictionary<string, object> dictionary, string key)
		{
			object value = null;
			dictionary.TryGetValue(key, out value);
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}
		public static object ObjectForKey(this IDictionary<string, object> dictionary, string key)
		{
			object value = null;
			dictionary.TryGetValue(key, out value);
			return value;
		}
	}
}
