/// <summary>
/// The payload of a message sent through the messaging service: one value.
/// </summary>
public class MessageValue<T>
{
	/// <summary>
	/// Public and writable; the constructor stores the argument as given.
	/// </summary>
	public T value;

	public MessageValue(T aValue)
	{
		value = aValue;
	}
}
