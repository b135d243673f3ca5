/*
 * Accepts every validation request: each call fulfills with VALID_TRANSACTION without checking its
 * arguments or contacting a server.
 */
using Pelrotix.Impl.Cache;
using Pelrotix.Impl.Http;
using Pelrotix.Transaction;

namespace Pelrotix.Transaction.Impl
{
    public class NullTransactionService : ITransactionService
    {
        /// <summary>
        /// Takes the same dependencies as the other transaction services and ignores them.
        /// </summary>
        public NullTransactionService(ICacheBoundary cache, IHttpBoundary http) {}

        public Promise<TransactionValidationResponse> ValidateTransaction(object transactionDataObj, int quantity, string appId)
        {
            return ValidateTransaction(transactionDataObj, quantity, appId, string.Empty);
        }

        public Promise<TransactionValidationResponse> ValidateTransaction(object transactionDataObj, int quantity, string appId, string allalorId)
        {
            return new Promise<TransactionValidationResponse>((resolver) =>
            {
                resolver.Fulfill(TransactionValidationResponse.VALID_TRANSACTION);
            });
        }
    }
}
