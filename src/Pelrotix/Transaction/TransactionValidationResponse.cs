namespace Pelrotix.Transaction
{
	/// <summary>
	/// What the transaction server found a purchase to be.
	/// </summary>
	public enum TransactionValidationResponse
	{
		VALID_TRANSACTION,
		INVALID_TRANSACTION,
		UNKOWN_ERROR
	}
}
