using System;

namespace VALMETRA.Measurement
{
    /// <summary>
    /// DateTime extension methods.
    /// </summary>
    internal static class DateTimeExtensions
    {
        /// <summary>
        /// Method for getting a DateTime value that represents the Unix epoch timestamp
        /// </summary>
        /// <param name="date">DateTime value the method is called on</param>
        /// <returns>DateTime value representing the Unix epoch timestamp</returns>
        public static DateTime TimeSince1970DateTime(this DateTime date)
        {
            // The receiver is ignored; every call returns the same UTC midnight of 1 January 1970.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Method for extracting the amount of seconds that have passed
        /// </summary>
        /// <param name="date">DateTime value to measure</param>
        /// <returns>String representation for the amount of seconds since the Unix epoch timestamp</returns>
        public static String TimeSince1970(this DateTime date)
        {
            // The epoch is UTC, so the date is converted to UTC before subtracting; a local
            // 1970-01-01 00:00 would not give zero outside UTC.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return Convert.ToInt64((date.ToUniversalTime() - epoch).TotalSeconds).ToString();
        }

        /// <summary>
        /// Method for extracting the amount of seconds that have passed, returned as an absolute value
        /// </summary>
        /// <param name="date">DateTime value to measure</param>
        /// <returns>String representation for the amount of seconds since the Unix epoch timestamp</returns>
        public static String TimeSince1970Abs(this DateTime date)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Dates before 1970 give negative seconds; the absolute value drops the sign, so one
            // hour before and one hour after the epoch both give "3600".
            return Math.Abs(Convert.ToInt64((date.ToUniversalTime() - epoch).TotalSeconds)).ToString();
        }
    }
}
