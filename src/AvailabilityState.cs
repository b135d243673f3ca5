using System;
using com.garrarel.mobs.module.availability.template;
using com.garrarel.snowstorm.template;

/// <summary>
/// Whether an availability window is open now, and when it opens, closes and next changes.
/// A window runs from the template's start to its end (milliseconds since 1970, UTC); a
/// recurring one (recurrenceType 1: every recurrenceValue days, 2: every recurrenceValue
/// weeks) opens again, nbOccurences times in all (0: without end).
/// </summary>
public class AvailabilityState<T> where T : Template
{
	public AvailabilityTemplate mTemplate;
	public Action<AvailabilityState<T>> mOnStateChanged;

	public bool mAvailable;
	public DateTime mStartDate;
	public DateTime mStopDate;
	public DateTime mStateChange;

	public AvailabilityState(AvailabilityTemplate aTemplate, T aObject, Action<AvailabilityState<T>> aOnStateChanged)
	{
		mTemplate = aTemplate;
		mOnStateChanged = aOnStateChanged;
		FindState();
	}

	private TimeSpan Recurrence
	{
		get
		{
			switch (mTemplate.recurrenceType)
			{
				case 1:
					return TimeSpan.FromDays(Math.Max(1, mTemplate.recurrenceValue));
				case 2:
					return TimeSpan.FromDays(7 * Math.Max(1, mTemplate.recurrenceValue));
			}
			return TimeSpan.Zero;
		}
	}

	/// <summary>Finds the window that holds now, or the next one, and whether it is open.</summary>
	public void FindState()
	{
		bool wasAvailable = mAvailable;
		DateTime now = DateTime.UtcNow;
		DateTime start = DateTimeUtil.MillisecToDate(mTemplate.start, false);
		DateTime stop = DateTimeUtil.MillisecToDate(mTemplate.end, false);
		TimeSpan recurrence = Recurrence;
		if (recurrence > TimeSpan.Zero && stop <= now)
		{
			// Periods to shift so the window ends after now. Example: end 2 days after start, a
			// 7-day period and now 8 days past end give ceil(8/7) = 2, moving the window 14 days
			// on.
			long passed = (long)Math.Ceiling((now - stop).TotalMilliseconds / recurrence.TotalMilliseconds);
			if (mTemplate.nbOccurences > 0)
			{
				// A capped series never moves past its last occurrence (index nbOccurences - 1),
				// so once it is used up the window stays in the past and closed.
				passed = Math.Min(passed, mTemplate.nbOccurences - 1);
			}
			start = start.AddTicks(recurrence.Ticks * passed);
			stop = stop.AddTicks(recurrence.Ticks * passed);
		}
		mStartDate = start;
		mStopDate = stop;
		mAvailable = start <= now && now < stop;
		// The next change is the opening before it opens, the close while open, and never once it
		// has ended.
		mStateChange = now < start ? start : now < stop ? stop : DateTime.MaxValue;
		// Fires only when availability flips, not when only the dates move.
		if (wasAvailable != mAvailable && mOnStateChanged != null)
		{
			mOnStateChanged(this);
		}
	}
}
