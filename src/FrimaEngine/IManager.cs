namespace FrimaEngine
{
	/// <summary>
	/// A manager that its owner initializes, then updates each frame.
	/// </summary>
	public interface IManager
	{
	}
}
