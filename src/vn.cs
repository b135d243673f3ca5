/// <summary>
/// The payload of a message sent through the messaging service: one value.
/// </summary>
public class vn<T>
{
	public T value;

	public vn(T aValue)
	{
		value = aValue;
	}
}
