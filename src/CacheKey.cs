/*
 * Defines the set of named cache keys as static instances of one class. Each constructor call
 * stores the new instance in a shared static map under its name. FromName turns a stored string
 * back into the same key object, and ToName gives the string the cache uses.
 */
using System.Collections.Generic;

/*
 * CACHE KEYS
 * 
 * To add a new key
 * * Add definition
 * * You're done (no extra work needed to add a new constant)
 * 
 * To use a new key
 * * Simply fill the value in the cache and that's it!
 * 
 */
public class CacheKey
{
    public string Name;
    private static Dictionary<string, CacheKey> mEnumMap;

    public CacheKey(string name)
    {
        Name = name;

        // Static fields initialize in text order, and the key fields below run this constructor
        // during that step, so the map is created here on first use instead of by an initializer.
        if(null == mEnumMap)
        {
            mEnumMap = new Dictionary<string, CacheKey>();
        }

        // A later key with the same name replaces the earlier one in the map.
        mEnumMap[Name] = this;
    }

    public static readonly CacheKey ACCES_TOKEN = new CacheKey("Pelrotix.AccessToken");
    public static readonly CacheKey ABTEST_URL = new CacheKey("Pelrotix.ABTest.Url");
    public static readonly CacheKey ABTEST_PUBLIC_KEY = new CacheKey("Pelrotix.ABTest.PublicKey");
    public static readonly CacheKey ABTEST_PRIVATE_KEY = new CacheKey("Pelrotix.ABTest.PrivateKey");
    public static readonly CacheKey ABTEST_USER_ID = new CacheKey("Pelrotix.ABTest.UserId");
    public static readonly CacheKey ABTEST_SESSION_ID = new CacheKey("Pelrotix.ABTest.SessionId");
    public static readonly CacheKey LOGIN_URL = new CacheKey("Pelrotix.Login.Url");
    public static readonly CacheKey MESSAGING_URL = new CacheKey("Pelrotix.Messaging.Url");
    public static readonly CacheKey REPORTING_URL = new CacheKey("Pelrotix.Reporting.Url");
    public static readonly CacheKey TRANSACTION_URL = new CacheKey("Pelrotix.Transaction.Url");
    public static readonly CacheKey ROUTING_URL = new CacheKey("Pelrotix.Routing.Url");
    public static readonly CacheKey ROUTING_APP_NAME = new CacheKey("Pelrotix.Routing.AppName");
    public static readonly CacheKey ROUTING_VERSION = new CacheKey("Pelrotix.Routing.Version");
    public static readonly CacheKey ROUTING_ENV = new CacheKey("Pelrotix.Routing.Env");
    public static readonly CacheKey LOGGING_LOG_LEVEL = new CacheKey("Pelrotix.Logging.LogLevel");

    /// <summary>
    /// Returns null for a name that no key was built with; a null name makes TryGetValue throw.
    /// </summary>
    public static CacheKey FromName(string name)
    {
        CacheKey key;
        if(mEnumMap.TryGetValue(name, out key))
        {
            return key;
        }

        return null;
    }

    public string ToName()
    {
        return Name;
    }
}
