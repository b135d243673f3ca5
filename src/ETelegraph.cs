/// <summary>
/// Enumerates telegraph kinds: NONE plus nine values SECOND_1 through SECOND_9.
/// </summary>
public enum ETelegraph {
		NONE,
		SECOND_1,
		SECOND_2,
		SECOND_3,
		SECOND_4,
		SECOND_5,
		SECOND_6,
		SECOND_7,
		SECOND_8,
		SECOND_9
}
