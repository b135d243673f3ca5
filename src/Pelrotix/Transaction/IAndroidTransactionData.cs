namespace Pelrotix.Transaction
{
	/// <summary>
	/// A Google Play purchase to validate.
	/// </summary>
	public interface IAndroidTransactionData
	{
		string GetProductId();

		string GetPurchaseToken();

		string GetOrderId();
	}
}
