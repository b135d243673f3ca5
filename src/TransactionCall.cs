/*
 * Holds several small game types. TransactionCall is a lazily created singleton that posts store
 * purchase data as JSON to the routed transaction service, records whether the call returned
 * without error, and then invokes a callback. ShakeManager jitters registered objects each frame
 * from a list of Shakin entries: it undoes the previous frame's offset before applying a new
 * random one that shrinks with decay, and it can pause with objects restored to their base
 * position. OneTimePurchase pairs a shop template with a purchased flag, and Promo wraps either a
 * price or a quantity promotion template behind one interface.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;
using UnityEngine;
using FrimaEngine;
using com.garrarel.mobs.module.shop.template;

public class TransactionCall
{
    /// <summary>
    /// The constructor is private, so instances come only from GetInstance.
    /// </summary>
    private TransactionCall()
    {
        m_SuccessCall = false;
        RoutingCall.GetInstance().CallRouting(OnRoutingReady);
    }

    /// <summary>
    /// Result of the last completed transaction call, true when it ended without an error; false
    /// before any call.
    /// </summary>
    public bool SuccesCall
    {
        get { return m_SuccessCall; }
    }

    private void OnRoutingReady()
    {
        SERVER_TRANSACTION_SERVICE = RoutingCall.GetInstance().TransactionPath;
    }

    /// <summary>
    /// Reads the transaction path again on every call, adds a slash if needed and appends the
    /// validate route, e.g. base path svc becomes svc/api/transaction/android/validate, while svc/
    /// does not get a second slash.
    /// </summary>
    private string GetURL()
    {
        SERVER_TRANSACTION_SERVICE = RoutingCall.GetInstance().TransactionPath;
        string url = SERVER_TRANSACTION_SERVICE;
        string platformRoute = ANDROID_ROUTE;

        platformRoute = ANDROID_ROUTE;

        if (!SERVER_TRANSACTION_SERVICE.EndsWith("/"))
        {
            url += "/";
        }

        url += platformRoute;
        return url;
    }

    public IEnumerator CallTransactionAndroid(string aPurchaseToken, string aProductId, string aOrderId, Action aCallback)
    {
        // Waits at most about five seconds of frame time for routing to succeed, then proceeds
        // either way with whatever path routing holds.
        float timeoutRouting = 5f;
        while(!RoutingCall.GetInstance().SuccesCall && timeoutRouting > 0f)
        {
            timeoutRouting -= Time.deltaTime;
            yield return null;
        }
        SERVER_TRANSACTION_SERVICE = RoutingCall.GetInstance().TransactionPath;
        // The body is built by string concatenation, so each argument is inserted as given; isLive
        // is the string true only when ENVIRONMENT equals live.
        string jsonString = "{\"purchaseToken\":\""+aPurchaseToken+"\"" 
            + ",\"productId\":\"" + aProductId+"\""
            + ",\"orderId\":\"" + aOrderId+"\""
            + ",\"app\":\"com.garrarel.mobs\""
            + ",\"isLive\":\"" + (ENVIRONMENT == "live"? "true" : "false") + "\"" 
            + ",\"fid\":\"" + PelrotixAPI.LoginService.GetGuestFrimaId() + "\"}";


        System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
        Dictionary<string, string> postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "application/json");
        postHeader.Add("Content-Length", jsonString.Length.ToString());

        WWW wwwCall = new WWW(GetURL(), encoding.GetBytes(jsonString), postHeader);

        // Yielding the WWW suspends the coroutine until the request finishes.
        yield return wwwCall;

        // A null or empty error marks success; the callback below runs in both cases, so it should
        // read SuccesCall to learn the outcome.
        if (wwwCall.error == null || wwwCall.error == string.Empty)
        {
            m_SuccessCall = true;
        }
        else
        {
            m_SuccessCall = false;
        }

        if (aCallback != null)
            aCallback();
    }

    public IEnumerator CallTransactionIos(int aTransactionState
                                            ,int aDownloads
                                            ,string aProductIdentifier
                                            ,string abase64EncodedReceipt
                                            ,string aTransactionIdentifier
                                            ,int aQuantity
                                            ,Action aCallback)
    {

        // Numeric fields are written as bare JSON numbers and text fields in quotes.
        string jsonString = "{\"transactionState\":" + aTransactionState +
            ",\"downloads\":" + aDownloads +
            ",\"base64EncodedReceipt\":\"" + abase64EncodedReceipt + "\"" +
            ",\"transactionIdentifier\":\"" + aTransactionIdentifier + "\"" +
            ",\"quantity\" :" + aQuantity +
            ",\"app\":\"com.garrarel.mobs\",\"fid\":\"" + PelrotixAPI.LoginService.GetGuestFrimaId() + "\",\"isLive\":\"" + (ENVIRONMENT == "live" ? "true" : "false") + "\"}";

        System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
        Dictionary<string, string> postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "application/json");
        postHeader.Add("Content-Length", jsonString.Length.ToString());

        WWW wwwCall = new WWW(GetURL(), encoding.GetBytes(jsonString), postHeader);

        yield return wwwCall;

        if (wwwCall.error == null || wwwCall.error == string.Empty)
        {
            m_SuccessCall = true;
        }
        else
        {
            m_SuccessCall = false;
        }

        if (aCallback != null)
            aCallback();
    }

    /// <summary>
    /// Created lazily on first request; the constructor also asks RoutingCall for routing.
    /// </summary>
    public static TransactionCall GetInstance()
    {
        if (m_Instance == null)
            m_Instance = new TransactionCall();
        return m_Instance;
    }

    WWW m_WebCall;
    /// <summary>
    /// Compared against live to fill the isLive field of both request bodies.
    /// </summary>
    string ENVIRONMENT = "live";
    string ANDROID_ROUTE = "api/transaction/android/validate";
    bool m_SuccessCall;
    string SERVER_TRANSACTION_SERVICE;
    static TransactionCall m_Instance;
}

/// <summary>
/// Shake entries persist across frames in mShakinList until their time runs out, their decay
/// reaches one or their object is destroyed.
/// </summary>
public class ShakeManager : MonoSingleton<ShakeManager>
{
    List<Shakin> mShakinList = new List<Shakin>();
    bool mPaused = false;

    /// <summary>
    /// When false, calling Shake on an object already in the list updates that entry instead of
    /// adding another.
    /// </summary>
    bool m_AllowMultipleShakeOnSameObject = false;

    protected override void Init()
    {
        Reset();
    }

    public void Reset()
    {
        mPaused = false;
        mShakinList.Clear();
    }

    public void Update()
    {
        if (mPaused)
            return;

        // After RemoveAt the index is stepped back so the entry that moved into slot i is not
        // skipped.
        for (int i = 0; i >= 0 && i < mShakinList.Count; i++)
        {
            if (mShakinList[i].obj != null)
            {
                // A pending delay counts down first; no offset is applied until it reaches zero.
                if (mShakinList[i].delayLeft <= 0)
                {
                    // Subtracting last frame's offset first keeps offsets from accumulating, so
                    // the object is back at its base position when the entry ends.
                    mShakinList[i].obj.transform.position -= mShakinList[i].curShakeOffset; // remove last offset
                    mShakinList[i].curTimeLeft -= Time.deltaTime;

                    // curDecay grows by the rate times frame time, e.g. 2 per second over a 0.1
                    // second frame adds 0.2.
                    mShakinList[i].curDecay += mShakinList[i].percentDecayPerSec * Time.deltaTime;

                    if (mShakinList[i].curTimeLeft <= 0)
                    {
                        mShakinList.RemoveAt(i);
                        i--;
                    }
                    else if (mShakinList[i].percentDecayPerSec > 0 && mShakinList[i].curDecay >= 1.0f)
                    {
                        // With a positive rate the shake ends as soon as decay reaches 1, even if
                        // time remains; a zero or negative rate relies on time alone.
                        mShakinList.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        // FrenzyManager scales every shake, so a multiplier of 0 holds objects
                        // still while their entries keep counting down.
                        float curMultiplier = FrenzyManager.Instance.CameraShakeMultiplier;
 
                        // Each axis takes a random value within plus or minus its max, scaled by
                        // the remaining strength; e.g. max x 0.5, decay 0.4 and multiplier 2 give
                        // a range of plus or minus 0.6.
                        float x = UnityEngine.Random.Range(-mShakinList[i].maxShakeOffset.x, mShakinList[i].maxShakeOffset.x) * (1 - mShakinList[i].curDecay);
                        float y = UnityEngine.Random.Range(-mShakinList[i].maxShakeOffset.y, mShakinList[i].maxShakeOffset.y) * (1 - mShakinList[i].curDecay);
                        float z = UnityEngine.Random.Range(-mShakinList[i].maxShakeOffset.z, mShakinList[i].maxShakeOffset.z) * (1 - mShakinList[i].curDecay);

                        x *= curMultiplier;
                        y *= curMultiplier;
                        z *= curMultiplier;

                        mShakinList[i].curShakeOffset.Set(x, y, z);
                        mShakinList[i].obj.transform.position += mShakinList[i].curShakeOffset;
                    }
                }
                else
                    mShakinList[i].delayLeft -= Time.deltaTime;
            }
            else
            {
                // Entries whose object was destroyed are dropped without touching a transform.
                mShakinList.RemoveAt(i);
                i--;
            }
        }
    }

    //Need this method to be called to have multiple shake of same object
    public void AllowMultipleShakeOnSameObject(bool aAllow = true)
    {
        m_AllowMultipleShakeOnSameObject = aAllow;
    }

    /// <summary>
    /// Registers or refreshes an entry; aTime of 0 makes the entry end on its first active frame,
    /// because its time left is not above zero after the subtraction.
    /// </summary>
    public void Shake(GameObject aObject, Vector3 aMaxShakeOffset, float aTime = 0, float aDelay = 0, float aPercentDecayPerSec = -1)
    {
        Shakin shake = new Shakin();
        bool found = false;

        //Shake multiple time on the same gameobject is ill advised...
        if (!m_AllowMultipleShakeOnSameObject)
        {
            for (int i = 0; i >= 0 && i < mShakinList.Count; i++)
            {
                if (mShakinList[i].obj != null)
                {
                    if (aObject == mShakinList[i].obj)
                    {
                        // The existing entry is reused and keeps its current offset, so the next
                        // Update still removes the offset already applied.
                        shake = mShakinList[i];
                        found = true;
                        break;
                    }
                }
            }
        }

        shake.obj = aObject;
        shake.maxShakeOffset = aMaxShakeOffset;
        shake.curTimeLeft = aTime;
        shake.delayLeft = aDelay;

        // With the default rate of -1 and a nonzero time, decay is set to finish with the time,
        // e.g. aTime 0.5 gives 2 per second.
        if (aPercentDecayPerSec == -1 && aTime != 0)
            shake.percentDecayPerSec = 1 / aTime;
        else
            shake.percentDecayPerSec = aPercentDecayPerSec;

        shake.curDecay = 0;

        if (!found)
        {
            shake.curShakeOffset = Vector3.zero;
            mShakinList.Add(shake);
        }
    }

    /// <summary>
    /// Pausing strips the current offset from every live object so they rest at their base
    /// positions; unpausing just lets Update resume, with nothing left to subtract.
    /// </summary>
    public void Pause(bool aPause = true)
    {
        mPaused = aPause;

        if (aPause)
        {
            for (int i = 0; i >= 0 && i < mShakinList.Count; i++)
            {
                if (mShakinList[i].obj != null)
                {
                    mShakinList[i].obj.transform.position -= mShakinList[i].curShakeOffset;
                    mShakinList[i].curShakeOffset = Vector3.zero;
                }
                else
                {
                    mShakinList.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}

public class Shakin
{
    public GameObject obj;
    /// <summary>
    /// Offset currently added to the object's position, subtracted at the start of its next update.
    /// </summary>
    public Vector3 curShakeOffset;
    public Vector3 maxShakeOffset;

    /// <summary>
    /// Fraction of strength lost, starting at 0; the shake is scaled by 1 minus this value.
    /// </summary>
    public float curDecay;
    public float percentDecayPerSec;

    public float curTimeLeft;
    /// <summary>
    /// Seconds left before the shake starts, counted down before curTimeLeft.
    /// </summary>
    public float delayLeft;

    public Shakin(GameObject aObj = null)
    {
        obj = aObj;
        curShakeOffset = Vector3.zero;
        maxShakeOffset = Vector3.zero;
        curDecay = 0;
        percentDecayPerSec = 0;
        curTimeLeft = 0;
        delayLeft = 0;
    }
}

/// <summary>
/// Pairs a shop article template with whether it has been bought.
/// </summary>
public struct OneTimePurchase
{
    public bool mPurchased;
    public ShopArticleTemplate mTemplate;

    public OneTimePurchase(bool aPur, ShopArticleTemplate aTemplate)
    {
        mPurchased = aPur;
        mTemplate = aTemplate;
    }
}

/// <summary>
/// Each public constructor sets exactly one of the two template fields and leaves the other null.
/// </summary>
public class Promo
{
    private QuantityPromotionTemplate m_QtTemplate;
    private PricePromotionTemplate m_PrTemplate;
    public String mTarget;
    public bool m_Seen;

    /// <summary>
    /// The parameterless constructor is private, so outside code creates a Promo only from a
    /// template.
    /// </summary>
    private Promo() 
    {
        m_Seen = false;
        mTarget = String.Empty;
    }

    public Promo(PricePromotionTemplate aTemp)
    {
        m_PrTemplate = aTemp;
        m_QtTemplate = null;
        
        // A null template leaves mTarget empty instead of throwing.
        if(aTemp != null)
            mTarget = aTemp.shopArticleTemplateId;
        else
            mTarget = String.Empty;
    }

    public Promo(QuantityPromotionTemplate aTemp)
    {
        m_QtTemplate = aTemp;
        m_PrTemplate = null;
        
        if(aTemp != null)
            mTarget = aTemp.shopArticleTemplateId;
        else
            mTarget = String.Empty;
    }

    public String Id
    {
        // The quantity template takes precedence; otherwise the price template's Id is returned.
        get
        {
            if (m_QtTemplate != null)
            {
                return m_QtTemplate.Id;
            }
            else
            {
                return m_PrTemplate.Id;
            }
        }

        internal set
        {
                
        }
    }

    public bool Seen
    {
        get { return m_Seen; }
        // Each assignment saves the shop manager's data through SaveManager; writing m_Seen
        // directly, or calling SetSeen with a_CanSave false, skips the save.
        set { 
            m_Seen = value;
            SaveManager.Instance.Save(ApplicationConfig.ManagerId.ShopManager.ToString());
        }
    }

    public void SetSeen(bool a_Value, bool a_CanSave)
    {
        m_Seen = a_Value;
        if (a_CanSave)
        {
            SaveManager.Instance.Save(ApplicationConfig.ManagerId.ShopManager.ToString());
        }
    }

    public Type GetTemplateType()
    {
        if (m_QtTemplate != null)
        {
            return m_QtTemplate.GetType();
        }
        else
        {
            return m_PrTemplate.GetType();
        }
    }

    public bool HasQuantity()
    {
        return (m_QtTemplate != null);
    }

    public bool HasPrice()
    {
        return (m_PrTemplate != null);
    }

    /// <summary>
    /// Returns null when the held template is not of type T, since the cast uses as.
    /// </summary>
    public T GetTemplate<T>()
        where T : com.garrarel.snowstorm.template.Template
    {
        if (m_QtTemplate != null)
        {
            return m_QtTemplate as T;
        }
        else
        {
            return m_PrTemplate as T;
        }
    }

    /// <summary>
    /// Returns 0 for quantity promotions, which carry no price; GetNewQty likewise returns 0 for
    /// price promotions.
    /// </summary>
    public int GetNewPrice()
    {
        if (m_PrTemplate != null)
        {
            return m_PrTemplate.newPrice;
        }
        return 0;
    }

    public int GetNewQty()
    {
        if (m_QtTemplate != null)
        {
            return m_QtTemplate.newQuantity;
        }
        return 0;
    }
}
