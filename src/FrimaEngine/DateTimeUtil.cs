/*
 * Both directions go through the UTC epoch constant: a date is made UTC before the subtraction,
 * and milliseconds are added to the epoch before any conversion to local time.
 */
using System;

namespace FrimaEngine
{
	/// <summary>
	/// Converts dates to and from milliseconds since the Unix epoch (1970-01-01 UTC).
	/// </summary>
	public static class DateTimeUtil
	{
		private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static long DateToMillisec(DateTime aDate, bool aIsLocal)
		{
			// SpecifyKind relabels the ticks without shifting them, so only the local branch
			// converts the time.
			DateTime date = aIsLocal ? DateTime.SpecifyKind(aDate, DateTimeKind.Local).ToUniversalTime() : DateTime.SpecifyKind(aDate, DateTimeKind.Utc);
			// The cast truncates: 1.5009 seconds after the epoch gives 1500, and dates before 1970
			// give negative counts.
			return (long)(date - EPOCH).TotalMilliseconds;
		}

		public static DateTime MillisecToDate(long aMillisec, bool aToLocal)
		{
			DateTime date = EPOCH.AddMilliseconds(aMillisec);
			return aToLocal ? date.ToLocalTime() : date;
		}
	}
}
