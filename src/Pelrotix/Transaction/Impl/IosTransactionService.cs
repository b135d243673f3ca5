/*
 * Asks the server to validate an iOS in-app purchase and turns the result into a
 * TransactionValidationResponse. It first gets the authorization value from the cache, then checks
 * the transaction object, serializes its receipt, identifiers, live flag, quantity and app ID to
 * JSON and posts them with an Authorization header. A successful response means valid. A failed
 * request is sorted into invalid or unknown by its error message instead of rejecting, and other
 * failures are logged and rethrown by the outer Catch.
 */
using System.Collections.Generic;
using Pelrotix.Impl.Cache;
using Pelrotix.Impl.Http;
using Pelrotix.Impl.Json;
using Pelrotix.Impl.Logging;
using Pelrotix.Transaction;

namespace Pelrotix.Transaction.Impl
{
	public class IosTransactionService : ITransactionService {
        private readonly ICacheBoundary m_Cache;
        private readonly IHttpBoundary m_Http;

        public IosTransactionService(ICacheBoundary cache, IHttpBoundary http) {
            m_Cache = cache;
            m_Http = http;
        }

        /// <summary>
        /// TransactionUrl joins this route to a path, for example "validate" giving
        /// "api/transaction/ios/validate", before the cache boundary prefixes the transaction base
        /// URL.
        /// </summary>
        private static readonly string SERVER_ROUTE = "api/transaction/ios/";
        /// <summary>
        /// Marker text looked for in HTTP error messages; its presence means the server refused the
        /// purchase.
        /// </summary>
        private static readonly string INVALID_TRANSACTION_RESPONSE_STR = "Please do not cheat. ";

        public Promise<TransactionValidationResponse> ValidateTransaction(object transactionDataObj, int quantity, string appId) {
            // Sends an empty allalorId, so the fid field goes out as an empty string.
            return ValidateTransaction(transactionDataObj, quantity, appId, string.Empty);
        }

        public Promise<TransactionValidationResponse> ValidateTransaction(object transactionDataObj, int quantity, string appId, string allalorId)
        {
            return CacheBoundaryGetAuthorization
                .GetAuthorization(m_Cache)
                .Then(
                    authorization =>
                    {
                        // Thrown inside the continuation, so an invalid argument shows up only
                        // after the authorization lookup resolves.
                        if (transactionDataObj == null)
                        {
                            throw new System.ArgumentNullException("Request couldn't be sent to server : transactionDataObj was null");
                        }

                        // The object must implement IIosTransactionData; any other type is refused
                        // before a request is built.
                        var iosTransactionData = transactionDataObj as IIosTransactionData;
                        if (iosTransactionData == null)
                        {
                            throw new System.ArgumentException("Request couldn't be sent to server : transactionDataObj doesn't implement IIosTransationData");
                        }

                        var url = TransactionUrl("validate");

                        var headers = new
                        {
                            Authorization = authorization
                        };

                        // All seven values are strings. bool.ToString gives "True" or "False" for
                        // isLive, and quantity 2 becomes "2".
                        var dic = new Dictionary<string, string>(7)
                        {
                            { "base64EncodedReceipt", iosTransactionData.GetReceipt() },
                            { "productIdentifier", iosTransactionData.GetProductIdentifier() },
                            { "transactionIdentifier", iosTransactionData.GetTransactionIdentifier()},
                            { "isLive", iosTransactionData.GetIsLive().ToString() },
                            { "quantity", quantity.ToString()},
                            { "app", appId},
                            { "fid", allalorId}
                        };

                        var body = Pelrotix.Impl.Json.Json.Serialize(dic);

                        return new Promise<TransactionValidationResponse>((resolver) =>
                        {
                            m_Http.Send(HttpRequest.Post(url, headers, body))
                                .Then(str =>
                                {
                                    Logger.Info("Validate Transaction Response: " + str);

                                    Logger.Debug("ValidateTransaction -> Returning: TransactionValidationResponse.VALID_TRANSACTION");
                                    // The body is logged but not inspected, so any successful
                                    // response is treated as valid.
                                    resolver.Fulfill(TransactionValidationResponse.VALID_TRANSACTION);
                                })
                                .Catch((errstr) =>
                                {
                                    Logger.Info("Validate Transaction Response: " + errstr.Message);

                                    // A message containing the marker yields INVALID_TRANSACTION
                                    // and anything else UNKOWN_ERROR. Both fulfill, so the
                                    // returned promise does not reject for HTTP failures.
                                    if (errstr.Message.Contains(IosTransactionService.INVALID_TRANSACTION_RESPONSE_STR))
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
                            // Rethrowing after logging keeps the chain failed, so catch handlers
                            // attached by the caller still fire.
                            throw(exception); // Allows nested catch statements to be triggered if necessary.
                        }
                );
        }

        string TransactionUrl(string path)
        {
            // Trimming the route's trailing slash and the path's leading slash leaves exactly one
            // slash between them.
            var combinedPath = SERVER_ROUTE.TrimEnd('/') + "/" + path.TrimStart('/');
            return m_Cache.GetUrl(CacheKey.TRANSACTION_URL, combinedPath);
        }
    }
}
