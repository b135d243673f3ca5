namespace FrimaEngine
{
	/// <summary>
	/// How saving a profile entry to its file went.
	/// </summary>
	public enum ESaveResult
	{
		SUCCESS,
		NOT_REGISTERED,
		WRITE_ERROR
	}
}
