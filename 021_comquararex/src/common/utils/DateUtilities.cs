/*
 * Formats and parses DateTime values, converts them to and from millisecond counts since the Unix
 * epoch, and tests whether a time lies in a range. All members are static and share only the
 * read-only fields; formatRawDateTime goes through ToDateTime and then the round-trip format.
 */
using System;
using System.Globalization;

namespace com.quararex.common.utils
{
	/// <summary>
	/// Utility to format dates.
	/// </summary>
	public class DateUtilities
	{
		public static readonly string RFC_1123_FORMAT = "R";
		public static readonly string ISO_8601_FORMAT = "O";
		public static readonly DateTime epochLocal = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
		public static readonly DateTime epochUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		/// <summary>
		/// The lengths are 10, 19, 23 and 29. Each suffix below, appended to a string of the
		/// matching length, brings it to 29 characters; for example, 10 + 19 = 29.
		/// </summary>
		public static readonly int DATE_ONLY_LENGTH = "2007-01-01".Length;
		public static readonly int DATE_TIME_LENGTH = "2007-01-01T18:04:00".Length;
		public static readonly int DATE_TIME_WITH_MILLISECONDS_LENGTH = "2007-01-01T18:04:00.000".Length;
		public static readonly int FULL_DATE_LENGTH = "2007-01-01T18:04:00.000-05:00".Length;
		public static readonly string FULL_DATE_SUFFIX = "0000-00-00T00:00:00.000-00:00";
		public static readonly string DATE_ONLY_SUFFIX = "T00:00:00.000-00:00";
		public static readonly string DATE_TIME_SUFFIX = ".000-00:00";
		public static readonly string DATE_TIME_WITH_MILLISECONDS_SUFFIX = "-00:00";

		public static DateTime parseDateTime(String value)
		{
			// RoundtripKind keeps the kind the text gives: a trailing Z yields Utc, an offset
			// yields Local, and neither yields Unspecified.
			return DateTime.Parse(value, null, DateTimeStyles.RoundtripKind);
		}

		public static String formatDate(DateTime value, String format)
		{
			return value.ToString(format);
		}

		public static string formatExpiresDate(DateTime value)
		{
			return value.ToString(RFC_1123_FORMAT);
		}

		public static String formatDateTimeStamp(DateTime value)
		{
			int year = value.Year;
			int month = value.Month;
			int day = value.Day;
			int hour = value.Hour;
			int minute = value.Minute;
			int second = value.Second;
			// Kind and milliseconds are ignored, so 2007-01-01 18:04:00.500 gives
			// "20070101_180400".
			return String.Format("{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}", 
								year, month, day, hour, minute, second);
		}
		
		public static String formatDateTime(DateTime value)
		{
			return value.ToString(ISO_8601_FORMAT);
		}

		public static String formatRawDateTime(long value)
		{
			// ToDateTime returns a Utc value, so 0 formats as "1970-01-01T00:00:00.0000000Z".
			return ToDateTime(value).ToString(ISO_8601_FORMAT);
		}

		public static bool dateIsIncluded(DateTime value, DateTime start, DateTime end)
		{
			bool included = false;
			// Only calendar days are compared and both ends count, so any time on the end day is
			// included. A start after the end matches nothing.
			if (value.Date >= start.Date)
			{
				if (value.Date <= end.Date)
				{
					included = true;
				}
			}
			return included;
		}

		public static bool dateTimeIsIncluded(DateTime value, DateTime start, DateTime end)
		{
			bool included = false;
			// Both ends are inclusive. The comparison uses ticks alone, so values of different
			// kinds are not converted first.
			if (value >= start)
			{
				if (value <= end)
				{
					included = true;
		}
	}
			return included;
		}

		public static long ToJavaTime(DateTime dateTime)
		{
			// Milliseconds since the Unix epoch. A Local time is converted to UTC first; an
			// Unspecified one is taken as UTC. Fractional milliseconds are dropped.
			return (long)((dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime) - epochUtc).TotalMilliseconds;
		}

		public static DateTime ToDateTime(long javaDateTime)
		{
			// The epoch is taken first, and then the milliseconds are added as ticks.
			// Example: 0 gives 1970-01-01T00:00:00Z.
			DateTime time = new DateTime(epochUtc.Ticks, DateTimeKind.Utc);
			time = time.AddTicks(javaDateTime * TimeSpan.TicksPerMillisecond);
			return time;
		}
	}
}
