/*
 * String helpers for splitting with no null check at the call site and for case-insensitive
 * substring tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALMETRA.Measurement
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Null or empty input gives an empty list rather than one empty entry; otherwise empty
        /// entries are kept, so "a,,b" gives three items.
        /// </summary>
        public static List<string> SplitIfNotNull(this string theString, char separator)
        {
            if (string.IsNullOrEmpty (theString))
                return new List<string> ();

            var theArray = theString.Split(separator);
            return theArray.ToList();
        }

        public static List<string> SplitIfNotNull(this string theString, string separator)
        {
            if (string.IsNullOrEmpty (theString))
                return new List<string> ();

            var theArray = theString.Split(new string[] { separator }, StringSplitOptions.None);
            return theArray.ToList();
        }

		public static bool Contains(this string source, string stringToCheck, StringComparison comparison)
		{
			return source.IndexOf(stringToCheck, comparison) >= 0;
		}

		/// <summary>
		/// True when stringToCheck contains any list element, ignoring case; an empty list gives
		/// false, and an empty element matches every string.
		/// </summary>
		public static bool ContainsIgnoringCase(this List<string> list, string stringToCheck)
		{
			foreach (var theString in list) {
				if (stringToCheck.Contains (theString, StringComparison.OrdinalIgnoreCase)) {
					return true;
				}
			}

			return false;
		}

    }
}
