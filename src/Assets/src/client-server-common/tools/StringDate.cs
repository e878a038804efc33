/*
 * Converts dates between fixed-format invariant-culture strings, DateTime values and seconds since
 * 1970-01-01 stored as doubles. Each conversion routes through Epoch and the format list.
 */
using System;
using System.Globalization;

namespace Common
{
	public static class StringDate
	{
		/// <summary>
		/// Parsing accepts either entry; formatting always writes the first, seven-digit fraction.
		/// </summary>
		private static string[] dateFormats = {
			"yyyy-MM-dd HH:mm:ss.fffffff",
			"yyyy-MM-dd HH:mm:ss.ffff",
		};


		private static string[] Formats
		{
			get { return dateFormats; }
		}
			
		private static DateTime? epoch = null;

		public static DateTime Epoch {
			get { return (epoch ?? (epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0))).Value; }
		}

		public static DateTime DateTime(string str)
		{
			return System.DateTime.ParseExact(str, Formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
		}

		public static string String(DateTime dateTime)
		{
			return dateTime.ToString(Formats[0], CultureInfo.InvariantCulture);
		}

		public static DateTime DateTimeFromDBTimestamp(double timestamp) {
			// Example: 86400.5 gives 1970-01-02 00:00:00.5, written as "1970-01-02
			// 00:00:00.5000000".
			return Epoch.AddSeconds(timestamp);
		}

		public static string StringFromDBTimestamp(double timestamp) {
			return String(DateTimeFromDBTimestamp(timestamp));
		}

		public static Double DBTimestampFromString(string timestamp)
		{
			return DBTimestampFromDateTime(DateTime(timestamp));
		}

		public static Double DBTimestampFromDateTime(DateTime date)
		{
			// Inverse of DateTimeFromDBTimestamp: "1970-01-01 00:01:00.0000" parses to 60.
			return (date - Epoch).TotalSeconds;
		}
	}
}
