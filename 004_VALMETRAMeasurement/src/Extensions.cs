/*
 * Runs WinRT async calls synchronously by waiting on their tasks; any failure is swallowed, and a
 * failed operation returns default(T).
 */
using System;
using Windows.Foundation;

namespace VALMETRA.Measurement
{
	internal static class Extensions
	{
		public static T Block<T>(this IAsyncOperation<T> o)
		{
			try
			{
				return o.AsTask().Result;
			}
			catch
			{
				return default(T);
			}
		}

		public static void Block(this IAsyncAction a)
		{
			try
			{
				a.AsTask().Wait();
			}
			catch
			{
			}
		}
	}
}
