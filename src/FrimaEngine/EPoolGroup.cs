namespace FrimaEngine
{
	/// <summary>
	/// The game's pool groups; a group is asked from the PoolManager by the value's name.
	/// </summary>
	public enum EPoolGroup
	{
		FX,
		GAMEPLAY,
		INTERRACTIVE_OBJECT,
		MOB,
		TELEGRAPH
	}
}
