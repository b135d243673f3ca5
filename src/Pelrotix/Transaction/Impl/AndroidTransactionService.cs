/*
 * Asks the server to validate an Android in-app purchase and maps the outcome to a
 * TransactionValidationResponse. The authorization value is taken from the cache first. The
 * transaction data is then checked, packed into a JSON object of string fields and posted with
 * that value as the Authorization header. Any successful response counts as valid, and a failed
 * request resolves as invalid or unknown depending on its error message, so HTTP failures never
 * reach the outer Catch, which logs and rethrows whatever else fails.
 */
using System.Collections.Generic;
using Pelrotix.Impl.Cache;
using Pelrotix.Impl.Http;
using Pelrotix.Impl.Json;
using Pelrotix.Impl.Logging;
using Pelrotix.Transaction;

namespace Pelrotix.Transaction.Impl {
	public class AndroidTransactionService : ITransactionService {
        private readonly ICacheBoundary m_Cache;
        private readonly IHttpBoundary m_Http;

        public AndroidTransactionService(ICacheBoundary cache, IHttpBoundary http) {
            m_Cache = cache;
            m_Http = http;
        }

        /// <summary>
        /// TransactionUrl combines this route with a path, so "validate" gives
        /// "api/transaction/android/validate", which is then resolved against the cached
        /// transaction base URL.
        /// </summary>
        private static readonly string SERVER_ROUTE = "api/transaction/android/";
        /// <summary>
        /// Substring searched for in the HTTP error message to tell a refused purchase from other
        /// failures.
        /// </summary>
        private static readonly string INVALID_TRANSACTION_RESPONSE_STR = "Please do not cheat. ";

        public Promise<TransactionValidationResponse> ValidateTransaction(object transactionDataObj, int quantity, string appId) {
            // Passes an empty allalorId, so the fid field is sent as an empty string.
            return ValidateTransaction(transactionDataObj, quantity, appId, string.Empty);
        }

        public Promise<TransactionValidationResponse> ValidateTransaction(object transactionDataObj, int quantity, string appId, string allalorId)
        {
            return CacheBoundaryGetAuthorization
                    .GetAuthorization(m_Cache)
                    .Then(
                        authorization =>
                        {
                            // These checks run inside the callback, so bad arguments surface only
                            // after the authorization lookup resolves, not as a synchronous throw
                            // from ValidateTransaction.
                            if (transactionDataObj == null)
                            {
                                throw new System.ArgumentNullException("Request couldn't be sent to server : transactionDataObj was null");
                            }

                            // Any object that does not implement IAndroidTransactionData is
                            // refused before a request is built.
                            var androidTransactionData = transactionDataObj as IAndroidTransactionData;
                            if (androidTransactionData == null)
                            {
                                throw new System.ArgumentException("Request couldn't be sent to server : transactionDataObj doesn't implement IAndroidTransactionData");
                            }

                            var url = TransactionUrl("validate");

                            var headers = new
                            {
                                Authorization = authorization
                            };

                            // Every field is a string, quantity included (3 becomes "3"). The
                            // capacity of 6 matches the six entries.
                            var dic = new Dictionary<string, string>(6)
                            {
                                {"purchaseToken", androidTransactionData.GetPurchaseToken()},
                                {"productId", androidTransactionData.GetProductId()},
                                {"orderId", androidTransactionData.GetOrderId()},
                                {"quantity", quantity.ToString()},
                                {"app", appId},
                                {"fid", allalorId}
                            };

                            var body = Pelrotix.Impl.Json.Json.Serialize(dic);

                            return new Promise<TransactionValidationResponse>((resolver) =>
                            {
                                m_Http.Send(HttpRequest.Post(url, headers, body))
                                    .Then(str =>
                                    {
                                        Logger.Info("Validate Transaction Response: " + str);

                                        Logger.Debug("ValidateTransaction -> Returning: TransactionValidationResponse.VALID_TRANSACTION");
                                        // The response body is only logged, and any successful
                                        // response counts as valid.
                                        resolver.Fulfill(TransactionValidationResponse.VALID_TRANSACTION);
                                    })
                                    .Catch((errstr) =>
                                    {
                                        Logger.Debug("Validate Transaction Response: " + errstr.Message);

                                        // An error message containing the marker maps to
                                        // INVALID_TRANSACTION and any other message to
                                        // UNKOWN_ERROR. Both cases fulfill rather than reject.
                                        if (errstr.Message.Contains(AndroidTransactionService.INVALID_TRANSACTION_RESPONSE_STR))
                                        {
                                            Logger.Debug("ValidateTransaction -> Returning: TransactionValidationResponse.INVALID_TRANSACTION");
                                            resolver.Fulfill(TransactionValidationResponse.INVALID_TRANSACTION);
                                        }
                                        else
                                        {
                                            Logger.Debug("ValidateTransaction -> Returning: TransactionValidationResponse.UNKOWN_ERROR");
                                            resolver.Fulfill(TransactionValidationResponse.UNKOWN_ERROR);
                                        }
                                    });
                            });
                        })
                    .Catch(
                        exception =>
                        {
                            Logger.Error("Failed to validate transaction : " + exception.ToString());
                            // Rethrowing keeps the returned promise failed after logging, so the
                            // caller's own Catch still runs.
                            throw(exception); // Allows nested catch statements to be triggered if necessary.
                        }
                    );
        }

        string TransactionUrl(string path)
        {
            // Trimming both sides leaves exactly one slash at the join, whether or not path starts
            // with one.
            var combinedPath = SERVER_ROUTE.TrimEnd('/') + "/" + path.TrimStart('/');
            return m_Cache.GetUrl(CacheKey.TRANSACTION_URL, combinedPath);
        }
    }
}
