namespace FrimaEngine
{
	/// <summary>
	/// A component of a pooled object told when its object leaves the pool (taken) and enters it
	/// again (released).
	/// </summary>
	public interface IPoolableObject
	{
		void OnEnterPool();

		void OnExitPool();
	}
}
