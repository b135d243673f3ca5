using System.Collections.Generic;

namespace Pelrotix.Messaging
{
	/// <summary>
	/// The logged-in player's inbox on the messaging server: a message fetched as unread is read from
	/// then on, until it is deleted.
	/// </summary>
	public interface IMessagingService
	{
		Promise<IList<PelrotixMessage>> FetchUnreadMessages();
		Promise<IList<PelrotixMessage>> FetchReadMessages();
		Promise<Void> SendMessage<T>(string a_Target, T a_Payload);
		Promise<Void> DeleteMessage(string a_MessageId);
	}
}
