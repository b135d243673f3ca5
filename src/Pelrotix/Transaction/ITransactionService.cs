namespace Pelrotix.Transaction
{
	/// <summary>
	/// Has the server validate a store purchase.
	/// </summary>
	public interface ITransactionService
	{
		Promise<TransactionValidationResponse> ValidateTransaction(object transactionDataObj, int quantity, string appId);

		Promise<TransactionValidationResponse> ValidateTransaction(object transactionDataObj, int quantity, string appId, string allalorId);
	}
}
