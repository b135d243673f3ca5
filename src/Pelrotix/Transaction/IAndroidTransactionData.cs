namespace Pelrotix.Transaction
{
	/// <summary>
	/// A Google Play purchase as the transaction server checks it.
	/// </summary>
	public interface IAndroidTransactionData
	{
		string GetProductId();
		string GetPurchaseToken();
		string GetOrderId();
	}
}
