namespace Pelrotix.Login
{
	/// <summary>
	/// The token a login gives, with the Frima id of the player it is for.
	/// </summary>
	public class PelrotixAccessToken
	{
		public string Token { get; private set; }
		public string FrimaId { get; private set; }

		public PelrotixAccessToken(string a_Token, string a_FrimaId)
		{
			Token = a_Token;
			FrimaId = a_FrimaId;
		}
	}
}
