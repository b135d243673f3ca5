namespace Pelrotix.Impl.Storage
{
	/// <summary>
	/// The values that the SDK keeps on the device across launches.
	/// </summary>
	public enum StorageKey
	{
		INSTALL_ID,
		LOGIN_GUEST_ID
	}
}
