/*
 * Fetches and saves the rate from the store's price currency to USD. Init registers with the save
 * manager and starts a coroutine that waits for the IAP and server managers. If internet is up it
 * fetches at once; otherwise it fetches on the next online event. A fetch waits for IAP init, sets
 * USD to 1 without a request, and otherwise parses a CSV quote. The static properties return 1
 * when there is no instance or no rate.
 */
using FrimaEngine;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;


[FrimaManager]
public class CurrencyRateManager : FrimaEngine.MonoSingleton<CurrencyRateManager>, ISavable
{
    #region Const values
    private const int SAVE_VERSION = 0;
    private const double DEFAULT_VALUE = 1d;
    #endregion
    /// <summary>
    /// Null means no rate is known yet; it is set by loading a save or by a successful fetch.
    /// </summary>
    private double? m_LatestCurrencyRate = null;
    public static bool IsCurrencyRateValid
    {
        get
        {
            if (IsInstantiated == false)
            {
                return false;
            }
            double? latestCurrencyRate = Instance.m_LatestCurrencyRate;
            return latestCurrencyRate.HasValue;
        }
    }
    public static double CurrencyRate
    {
        get
        {
            if (IsInstantiated == false)
            {
                return DEFAULT_VALUE;
            }
            double? latestCurrencyRate = Instance.m_LatestCurrencyRate;
            if (latestCurrencyRate.HasValue == false)
            {
                return DEFAULT_VALUE;
            }

            return Instance.m_LatestCurrencyRate.Value;
        }
    }

    #region MonoBehaviour functions
    protected override void Init()
    {
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.CurrencyRateManager.ToString(), this);
        StartCoroutine(StartFetchCurrencyRate());
    }
    protected void OnDestroy()
    {
        if (SaveManager.IsInstantiated)
            SaveManager.Instance.Unregister(this);
        base.OnDestroy();
    }
    #endregion
    #region ISavable functions
    public void OnSaveToFile(BinaryWriter a_BinWriter)
    {
        WriteCurrencyRate(a_BinWriter);
    }

    public void OnSaveToCloud(string a_GuidSave)
    {
        
    }

    public string OnLoadToCloud()
    {
        string a = string.Empty;
        return a;
    }

    private void WriteCurrencyRate(BinaryWriter a_BinWriter)
    {

        // Record layout: a bool flag, then a double that is always written, so the reader can read
        // both fields in every case.
        a_BinWriter.Write(m_LatestCurrencyRate.HasValue);
        if (m_LatestCurrencyRate.HasValue)
        {
            a_BinWriter.Write(m_LatestCurrencyRate.Value);
        }
        else
        {
            // The -1 only fills the slot; ReadCurrencyRate reads it and drops it because the flag
            // is false.
            a_BinWriter.Write(-1d);
        }
    }

    public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
    {
        ReadCurrencyRate(a_BinReader);
    }
    private void ReadCurrencyRate(BinaryReader a_BinReader)
    {
        bool hasCurR = a_BinReader.ReadBoolean();
        // The double is read even when the flag is false, so the stream stays aligned with what
        // WriteCurrencyRate wrote.
        double curRVal = a_BinReader.ReadDouble();
        if (hasCurR)
        {
            // When the flag is false, any rate already held is left as it is.
            m_LatestCurrencyRate = curRVal;
        }
    }

    public void OnResetData()
    {

    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }
    #endregion

    #region Download functions
    private IEnumerator StartFetchCurrencyRate()
    {
        // Waiting first lets the code below use ServerManager.Instance and IAPManager.Instance.
        yield return StartCoroutine(WaitForManagers());
        //For now only one fetch per game, per internet connection.
        if (ServerManager.Instance.InternetAvailable)
        {
            StartCoroutine(FetchCurrencyRate());
        }
        else
        {
            // DelayedFetchCurrency removes this handler, so one online event starts only one
            // fetch.
            ServerManager.Instance.OnInternetOnline += DelayedFetchCurrency;
        }
    }
    private static IEnumerator WaitForManagers()
    {
        while (true)
        {
            if (!IAPManager.IsInstantiated)
            {
                // Checks the managers again every half second until both exist.
                yield return new WaitForSeconds(0.5f);
                continue;
            }
            if (ServerManager.IsInstantiated == false)
            {
                yield return new WaitForSeconds(0.5f);
                continue;
            }
            break;
        }
    }

    private void DelayedFetchCurrency()
    {
        ServerManager.Instance.OnInternetOnline -= DelayedFetchCurrency;
        StartCoroutine(FetchCurrencyRate());
    }
    private IEnumerator FetchCurrencyRate()
    {
        // Waits one frame per check, because the currency code comes from the IAP manager.
        while (IAPManager.Instance.IsInit == false)
        {
            yield return 0;
        }
        string currencySymbol = GetCurrencySymbol();
        // With no currency code no rate is stored, and CurrencyRate keeps returning the default of
        // 1.
        if (String.IsNullOrEmpty(currencySymbol))
        {
            yield break;
        }
        if (currencySymbol == "USD")
        {
            // USD to USD needs no request: the rate is 1, and it is saved right away.
            m_LatestCurrencyRate = 1d;
            SaveManager.Instance.Save(this);
            yield break;
        }
        string requestUrl = CreateRequestUrl(currencySymbol);
        WWW request = new WWW(requestUrl);
        yield return request;
        // If the response text is empty or cannot be parsed, the stored rate stays unchanged.
        ConvertRequestToRate(request);
        ShowRateOnDebugUi();
    }
    #region Operate rate
    private string CreateRequestUrl(string currencySymbol)
    {
        StringBuilder sb = new StringBuilder();
        // The symbol is joined directly to "USD=X"; for EUR, the query ends in s=EURUSD=X.
        sb.Append("http://finance.yahoo.com/d/quotes.csv?e=.csv&f=c4l1&s=").Append(currencySymbol).Append("USD=X");
        return sb.ToString();
    }
    private void ConvertRequestToRate(WWW request)
    {
        double? convertedRate = ConvertRequestTextToRate(request.text);
        if (convertedRate.HasValue)
        {
            m_LatestCurrencyRate = convertedRate.Value;
            SaveManager.Instance.Save(this);
        }
    }
    #endregion
    #region Ingame currency
    private static string GetCurrencySymbol()
    {
        if (IAPManager.IsInstantiated == false)
        {
            return null;
        }
        return IAPManager.Instance.GetPriceCurrencyCode();
    }
    #endregion
    #region Convert String
    private double? ConvertRequestTextToRate(string requestText)
    {
        if (String.IsNullOrEmpty(requestText))
        {
            return null;
        }
        // Needs at least two comma-separated fields. For example, text "EUR",1.08 splits into two
        // fields, and field 1 parses to 1.08.
        string[] rateRequestValues = requestText.Split(',');
        if (rateRequestValues == null || rateRequestValues.Length < 2)
        {
            return null;
        }
        float rate;
        // The invariant culture reads '.' as the decimal point on any device locale. The value is
        // parsed as a float, so the stored double has only float precision.
        if (float.TryParse(rateRequestValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out rate))
        {
            return rate;
        }
        return null;
    }
    #endregion
    #region Debug Functions
    private void ShowRateOnDebugUi()
    {
    }
    #endregion
    #endregion
}
