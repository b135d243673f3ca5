namespace Pelrotix.Transaction
{
	/// <summary>
<<<<<<< HEAD
	/// A Google Play purchase to validate.
=======
	/// A Google Play purchase as the transaction server checks it.
>>>>>>> main
	/// </summary>
	public interface IAndroidTransactionData
	{
		string GetProductId();
<<<<<<< HEAD

		string GetPurchaseToken();

=======
		string GetPurchaseToken();
>>>>>>> main
		string GetOrderId();
	}
}
