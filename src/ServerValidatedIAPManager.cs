using System.Collections;
using FrimaEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The IAPManager of the game: a purchase that the store processed is sent to the game's server
/// (TransactionCall) and is given only once the server has validated it; a purchase that the
/// server refuses ends as a failed purchase.
/// </summary>
[FrimaManager]
public class ServerValidatedIAPManager : IAPManager, IStoreListener
{
	#region IStoreListener

	/// <summary>
	/// Pending tells Unity IAP to keep the transaction open. The store delivers it again later
	/// unless it is confirmed, so nothing is granted before the server answers.
	/// </summary>
	PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs aArgs)
	{
		StartCoroutine(ValidateAndProcess(aArgs));
		return PurchaseProcessingResult.Pending;
	}

	#endregion

	#region Validation

	private IEnumerator ValidateAndProcess(PurchaseEventArgs aArgs)
	{
		Product product = aArgs.purchasedProduct;
		TransactionCall transactionCall = TransactionCall.GetInstance();
		// Waits for the server call to finish, because SuccesCall is read right after.
		yield return StartCoroutine(transactionCall.CallTransactionAndroid(product.transactionID, product.definition.id, product.transactionID, null));

		if (transactionCall.SuccesCall)
		{
			ProcessPurchase(aArgs);
		}
		else
		{
			// Any refusal or failed call is reported as PaymentDeclined, whatever the server's
			// reason.
			OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}
	}

	#endregion
}
