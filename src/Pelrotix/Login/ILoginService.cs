namespace Pelrotix.Login
{
	/// <summary>
	/// Logs the device in as a guest, the same guest from one launch to the next.
	/// </summary>
	public interface ILoginService
	{
		Promise<PelrotixAccessToken> GuestLogin();
		string GetGuestFrimaId();
		void ClearGuest();
		void Logout();
	}
}
