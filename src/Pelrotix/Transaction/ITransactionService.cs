namespace Pelrotix.Transaction
{
	/// <summary>
	/// Has the transaction server check a store purchase before its content is given.
	/// </summary>
	public interface ITransactionService
	{
	}
}
