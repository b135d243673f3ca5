using Pelrotix.Impl.Json;

namespace Pelrotix.Messaging
{
	/// <summary>
	/// A message of the player's inbox: its id and its payload, a JSON dictionary.
	/// </summary>
	public class PelrotixMessage
	{
		public string Id { get; private set; }
		public FValue Payload { get; private set; }

		public PelrotixMessage(string a_Id, FValue a_Payload)
		{
			Id = a_Id;
			Payload = a_Payload;
		}

		public PelrotixMessage Clone()
		{
			return new PelrotixMessage(Id, Payload);
		}
	}
}
