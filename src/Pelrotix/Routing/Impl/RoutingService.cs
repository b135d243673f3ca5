/*
 * Fetches a routing configuration from the server and shares one pending or finished result among
 * all callers. SetContext validates the base URL, app name, version and environment and stores
 * them in the cache boundary. FetchData builds the query URL from those cache entries, starts an
 * HTTP GET and keeps the resulting promise in m_DataPromise. The value accessors and GetCachedData
 * all read that one promise, so they only work after FetchData has run, and a forced fetch
 * replaces the promise for every later call.
 */
using Pelrotix.Impl.Cache;
using Pelrotix.Impl.Http;
using Pelrotix.Impl.Logging;
using Pelrotix.Routing;

namespace Pelrotix.Routing.Impl {

	public class RoutingService : IRoutingService {

        private readonly ICacheBoundary m_Cache;
        private readonly IHttpBoundary m_Http;

        /// <summary>
        /// Null until the first FetchData call, then reused by every accessor until a forced fetch
        /// replaces it.
        /// </summary>
        private Promise<IRoutingData> m_DataPromise;

        public RoutingService(ICacheBoundary cache, IHttpBoundary http) {
            m_Cache = cache;
            m_Http = http;
        }

        /// <summary>
        /// The pattern is unanchored. It needs two dot-separated digit groups followed by a group
        /// of digits or F, in either case under IgnoreCase, anywhere in the string. So "1.2.3" and
        /// "1.2.f" pass, and "1.2" fails.
        /// </summary>
        private static readonly string APP_VERSION_REGEX_PATTERN = @"\d+\.\d+\.[0-9F]+";

        public void SetContext(string a_BaseURL, string a_AppName, string a_AppVersion, string a_Environment)
        {
            // Every argument is checked before anything is written, so an invalid argument leaves
            // the cache unchanged.
            AssertValidString("a_BaseURL", a_BaseURL);
            AssertValidString("a_AppName", a_AppName);
            AssertValidString("a_AppVersion", a_AppVersion);
            AssertValidString("a_Environment", a_Environment);

            if (!IsAppVersionValid(a_AppVersion))
            {
                var ex = new System.ArgumentException("Version number doesn't respect the intended X.X.X formatting.", "a_AppVersion");
                Logger.Error(ex.Message);
                throw ex;
            }

            m_Cache.Set(CacheKey.ROUTING_URL, a_BaseURL);
            m_Cache.Set(CacheKey.ROUTING_APP_NAME, a_AppName);
            m_Cache.Set(CacheKey.ROUTING_VERSION, a_AppVersion);
            m_Cache.Set(CacheKey.ROUTING_ENV, a_Environment);
        }

        /// <summary>
        /// Same checks as the other overload, but each cache entry is written under the given cache
        /// boundary version.
        /// </summary>
        public void SetContext(string a_BaseURL, string a_AppName, string a_AppVersion, string a_Environment, string a_CacheBoundaryVersion)
        {
            AssertValidString("a_BaseURL", a_BaseURL);
            AssertValidString("a_AppName", a_AppName);
            AssertValidString("a_AppVersion", a_AppVersion);
            AssertValidString("a_Environment", a_Environment);

            if (!IsAppVersionValid(a_AppVersion))
            {
                var ex = new System.ArgumentException("Version number doesn't respect the intended X.X.X formatting.", "a_AppVersion");
                Logger.Error(ex.Message);
                throw ex;
            }

            m_Cache.Set(CacheKey.ROUTING_URL, a_CacheBoundaryVersion, a_BaseURL);
            m_Cache.Set(CacheKey.ROUTING_APP_NAME, a_CacheBoundaryVersion, a_AppName);
            m_Cache.Set(CacheKey.ROUTING_VERSION, a_CacheBoundaryVersion, a_AppVersion);
            m_Cache.Set(CacheKey.ROUTING_ENV, a_CacheBoundaryVersion, a_Environment);
        }

        public Promise<IRoutingData> FetchData(bool a_ForceUpdate = false)
        {
            // The URL is read from the cache on every call, even when the cached promise is then
            // reused.
            string queryUrl = FormatQueryUrlFromCacheContext();

            // Fetch from server, bypassing the cache if needed
            if (a_ForceUpdate) {
                // A forced fetch replaces the shared promise, so accessors called afterwards wait
                // on the new request.
                m_DataPromise = FetchDataInternal(queryUrl);
                return m_DataPromise;
            }

            // Fetch from server only if data is missing
            if (m_DataPromise == null) {
                m_DataPromise = FetchDataInternal(queryUrl);
            }

            return m_DataPromise;
        }

        /// <summary>
        /// Wraps the HTTP request. A parse failure becomes a FormatException that carries the
        /// original exception as its inner exception, while transport errors are passed on
        /// unchanged.
        /// </summary>
        Promise<IRoutingData> FetchDataInternal(string a_QueryUrl)
        {
            Promise<IRoutingData> query = null;

            query = new Promise<IRoutingData>(
                resolver =>
                {
                    // Fetch from server
                    m_Http.Send(HttpRequest.Get(a_QueryUrl))
                          .Then(
                              str =>
                              {
                                  RoutingData routingData = null;

                                  try
                                  {
                                      routingData = new RoutingData(a_QueryUrl, str);
                                  }
                                  catch (System.Exception ex)
                                  {
                                      // Reject
                                      var wrappedException = new System.FormatException("Fetch request was completed but an error occurred during answer parsing. Please make sure the source data is properly formatted.\n Error message: " + ex.Message, ex);
                                      Logger.Error(wrappedException.Message);
                                      resolver.Reject(wrappedException);
                                      // Returning here keeps Fulfill from running after Reject.
                                      return;
                                  }

                                  // Resolve
                                  resolver.Fulfill(routingData);
                              }
                          )
                          .Catch(
                            ex =>
                            {
                                resolver.Reject(ex);
                            }
                          );
                }
             );

            return query;
        }

        /// <summary>
        /// Never rejects. If no fetch has started, the fetch was already rejected, or a failure is
        /// reported later, the result is a_DefaultValue with a warning. A fetch still pending is
        /// awaited.
        /// </summary>
        public Promise<T> GetValueOrDefault<T>(string a_Key, T a_DefaultValue)
        {
            return new Promise<T>(resolver =>
                {
                    if (m_DataPromise == null)
                    {
                        // Resolver with default value
                        Logger.Warn("Method invoked before FetchData has been called, returning default value = " + a_DefaultValue);
                        resolver.Fulfill(a_DefaultValue);
                    }
                    else if (m_DataPromise.State == PromiseState.Rejected)
                    {
                        // Resolver with default value
                        Logger.Warn("An error occurred during data fetching making it impossible to resolve your request, returning default value = " + a_DefaultValue);
                        resolver.Fulfill(a_DefaultValue);
                    }
                    else
                    {
                        // Return/Fulfill fetched value
                        m_DataPromise.Then(
                            (data) =>
                            {
                                var value = data.GetValueOrDefault(a_Key, a_DefaultValue);
                                resolver.Fulfill(value);
                            }
                        ).Catch(
                            ex =>
                            {
                                Logger.Warn("An error occurred during data fetching making it impossible to resolve your request, returning default value = " + a_DefaultValue);
                                resolver.Fulfill(a_DefaultValue);
                            }
                        );
                    }
                }
            );
        }

        /// <summary>
        /// Mirrors GetValueOrDefault but rejects instead. It uses InvalidOperationException when no
        /// fetch has started or the fetch was already rejected, and otherwise passes on the fetch's
        /// own error.
        /// </summary>
        public Promise<T> GetValueOrCrash<T>(string a_Key) {
            return new Promise<T>(resolver =>
                {
                    if (m_DataPromise == null)
                    {
                        // Error impossible to process request
                        var ex = new System.InvalidOperationException("Method invoked before FetchData has been called.");
                        Logger.Error(ex.Message);
                        resolver.Reject(ex);
                    }
                    else if (m_DataPromise.State == PromiseState.Rejected)
                    {
                        // Error impossible to process request
                        System.InvalidOperationException ex = new System.InvalidOperationException("An error occurred during data fetching making it impossible to resolve your request.");
                        Logger.Error(ex.Message);
                        resolver.Reject(ex);
                    }
                    else
                    {
                        // Return/Fulfill fetched value
                        m_DataPromise.Then(
                            (data) =>
                            {
                                // A missing key or an unparseable value makes
                                // RoutingData.GetValueOrCrash throw ArgumentException or
                                // InvalidCastException here.
                                resolver.Fulfill(data.GetValueOrCrash<T>(a_Key));
                            }
                        ).Catch(
                            ex =>
                            {
                                resolver.Reject(ex);
                            }
                        );
                    }
                }
            );
        }

        /// <summary>
        /// Throws synchronously instead of returning a rejected promise. A fetch that is still
        /// pending is returned as it is.
        /// </summary>
        public Promise<IRoutingData> GetCachedData()
        {
            // Validate request
            if (m_DataPromise == null)
            {
                // Error impossible to process request
                var ex = new System.InvalidOperationException("Method invoked before FetchData has been called.");
                Logger.Error(ex.Message);
                throw ex;
            }
            else if (m_DataPromise.State == PromiseState.Rejected)
            {
                // Error impossible to process request
                var ex = new System.InvalidOperationException("An error occurred during data fetching making it impossible to resolve your request.");
                Logger.Error(ex.Message);
                throw ex;
            }

            return m_DataPromise;
        }

        void AssertValidString(string a_ArgName, string a_Value)
        {
            // Null and empty both count as invalid. The error is logged as a warning before the
            // throw.
            if (string.IsNullOrEmpty(a_Value))
            {
                var ex = new System.ArgumentException("This argument cannot be null or empty, RoutingService.FetchData will not work further down the line.", a_ArgName);
                Logger.Warn(ex.Message);
                throw ex;
            }
        }

        bool IsAppVersionValid(string a_AppVersion)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(APP_VERSION_REGEX_PATTERN, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Match match = regex.Match(a_AppVersion);
            return match.Success;
        }

        string FormatQueryUrlFromCacheContext()
        {
            // The cache boundary joins /api/routing/ to the base URL stored under ROUTING_URL.
            var resUrl = RoutingUrl("/api/routing/");

            // Reads the entries stored by SetContext through GetOrCrash and sends them as the app,
            // version and env query parameters.
            string queryStr = HttpRequest.QueryString(new
            {
                app = m_Cache.GetOrCrash<string>(CacheKey.ROUTING_APP_NAME),
                version = m_Cache.GetOrCrash<string>(CacheKey.ROUTING_VERSION),
                env = m_Cache.GetOrCrash<string>(CacheKey.ROUTING_ENV)
            });

            // The query string is appended directly after the routing path.
            return resUrl + queryStr;
        }

        private string RoutingUrl(string path)
        {
            return m_Cache.GetUrl(CacheKey.ROUTING_URL, path);
        }
    }
}
