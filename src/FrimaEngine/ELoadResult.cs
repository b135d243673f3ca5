namespace FrimaEngine
{
	/// <summary>
	/// How loading a profile entry from its file went.
	/// </summary>
	public enum ELoadResult
	{
		LOAD_SUCCESS,
		NOT_REGISTERED,
		FILE_NOT_FOUND,
		READ_ERROR
	}
}
