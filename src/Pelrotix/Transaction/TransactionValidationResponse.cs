namespace Pelrotix.Transaction
{
	/// <summary>
	/// The server's verdict on a purchase.
	/// </summary>
	public enum TransactionValidationResponse
	{
		VALID_TRANSACTION,
		INVALID_TRANSACTION,
		UNKOWN_ERROR
	}
}
