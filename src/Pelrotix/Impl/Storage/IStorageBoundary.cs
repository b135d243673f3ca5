namespace Pelrotix.Impl.Storage
{
	/// <summary>
	/// Keeps a text value by key across launches; storing null forgets it, and a missing value is null.
	/// </summary>
	public interface IStorageBoundary
	{
		string Retrieve(StorageKey a_Key);
		void Store(StorageKey a_Key, string a_Value);
	}
}
