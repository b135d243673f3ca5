using com.garrarel.snowstorm.template;

/// <summary>
/// Orders availability states by their next change, soonest first.
/// </summary>
public static class AvailabilityController<T> where T : Template
{
	/// <summary>
	/// Ascending order puts the soonest state change first, which Update relies on when it checks
	/// only the head of the list.
	/// </summary>
	public static int CompareDateChange(AvailabilityState<T> aLeft, AvailabilityState<T> aRight)
	{
		return aLeft.mStateChange.CompareTo(aRight.mStateChange);
	}
}
