namespace FrimaEngine
{
	/// <summary>
	/// The engine's build constants.
	/// </summary>
	public static class Constant
	{
		/// <summary>Whether a new game starts with its first upgrade levels bought.</summary>
		public const bool FORCE_START_FIRST_LEVEL = false;
	}
}
