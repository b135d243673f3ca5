namespace Pelrotix.Transaction
{
	/// <summary>
	/// An App Store purchase to validate.
	/// </summary>
	public interface IIosTransactionData
	{
		string GetProductIdentifier();

		string GetTransactionIdentifier();

		string GetReceipt();

		bool GetIsLive();
	}
}
