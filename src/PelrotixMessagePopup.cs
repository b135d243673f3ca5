/*
 * Displays a server message carrying a reward and claims the reward on close. OnShowPopup parses
 * the payload's "txt" field as ampersand-separated key=value pairs to choose the text, the
 * currency and an optional cheater flag; the currency is hard currency first, then prestige, then
 * juice. Closing first asks the server to delete the message, and the popup allows itself to close
 * only once that request settles. On success it grants the reward, applies the cheater flag and
 * calls back; on failure it closes and calls back without granting anything.
 */
using System;
using System.Collections.Generic;
using FrimaEngine;
using Pelrotix.Messaging;

public class PelrotixMessagePopup : MobsPopup
{
    public UILabel m_DescriptionLabel;

    public UILabel m_QuantityLabel;

    public UISprite m_RewardSprite;

    public UIWidget m_RewardContainer;

    public UISprite m_RewardIcon;

    /// <summary>
    /// Set by the first OnClose, so a second close while the delete request is pending starts no
    /// new request.
    /// </summary>
    private bool m_IsClosing;

    private PelrotixMessage m_Message;

    private Action m_Callback;

    private int m_RewardQty;

    private MobUnit m_JuiceRewardQty;

    private ECurrencyUI m_Currency;

    /// <summary>
    /// Stays false until the delete request settles, so AttemptToClosePopup refuses every close
    /// until then.
    /// </summary>
    private bool m_CanClose;

    /// <summary>
    /// True only when the payload held an explicit true or false flag; otherwise the player's
    /// cheater state is left alone.
    /// </summary>
    private bool m_ChangedCheaterState;

    /// <summary>
    /// Not reset on show; it matters only when m_ChangedCheaterState is set.
    /// </summary>
    private bool m_IsCheater;

    protected override void OnShowPopup(object a_Infos)
    {
        object[] array = (object[])a_Infos;
        m_Message = (PelrotixMessage)array[0];
        m_Callback = (Action)array[1];

        m_ChangedCheaterState = false;

        string txt = m_Message.Payload["txt"].ToString();
        // For example, "MESSAGE=Hi&HC=50" gives the map {MESSAGE: Hi, HC: 50}. Pieces without
        // exactly one '=' are dropped, such as "a=b=c" or a bare "flag".
        string[] keyValues = txt.Split('&');
        Dictionary<string, string> map = new Dictionary<string, string>();
        for (int i = 0; i < keyValues.Length; ++i)
        {
            string[] keyValue = keyValues[i].Split('=');
            if (keyValue.Length == 2)
            {
                // Dictionary.Add throws on a repeated key, so each key may appear at most once.
                map.Add(keyValue[0], keyValue[1]);
            }
        }
        if (map.ContainsKey("FLAG_CHEATER"))
        {
            string cheater = map["FLAG_CHEATER"];
            // Any value other than true or false, ignoring case, leaves the flag unchanged.
            if (cheater.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                m_IsCheater = true;
                m_ChangedCheaterState = true;
            }
            else if (cheater.Equals("false", StringComparison.InvariantCultureIgnoreCase))
            {
                m_IsCheater = false;
                m_ChangedCheaterState = true;
            }
        }


        string message = string.Empty;
        if (map.ContainsKey("MESSAGE"))
        {
            message = map["MESSAGE"];
        }
        // A localized string is used only when MESSAGE is missing or empty and both LOC_SECTION
        // and LOC_FIELD are present; otherwise the label stays empty.
        if (string.IsNullOrEmpty(message) && map.ContainsKey("LOC_SECTION") && map.ContainsKey("LOC_FIELD"))
        {
            message = MonoSingleton<LocManager>.Instance.GetString(map["LOC_SECTION"], map["LOC_FIELD"]);
        }
        m_DescriptionLabel.text = message;

        string hardCurrency = map.ContainsKey("HC") ? map["HC"] : string.Empty;
        string spriteName = "ico_currencyhard_UI";
        m_Currency = ECurrencyUI.HARD_CURRENCY;
        // A non-empty HC wins; otherwise PRESTIGE is used; otherwise juice is built from
        // JUICE_VALUE and JUICE_UNIT. If none is present, the popup stays in relic mode with an
        // empty label and a reward of 0.
        if (string.IsNullOrEmpty(hardCurrency))
        {
            hardCurrency = map.ContainsKey("PRESTIGE") ? map["PRESTIGE"] : string.Empty;
            spriteName = "ico_reliccurrency_UI";
            m_Currency = ECurrencyUI.RELIC;
            if (string.IsNullOrEmpty(hardCurrency) && map.ContainsKey("JUICE_UNIT") && map.ContainsKey("JUICE_VALUE"))
            {
                // int.Parse throws on non-numeric text, so both juice fields must be integers.
                int unit = int.Parse(map["JUICE_UNIT"]);
                int mantissa = int.Parse(map["JUICE_VALUE"]);
                // JUICE_VALUE is passed as the mantissa and JUICE_UNIT as the unit; for example,
                // VALUE=3 and UNIT=2 build new MobUnit(3, 2).
                m_JuiceRewardQty = new MobUnit(mantissa, unit);
                spriteName = "ico_currencysoft_UI";
                m_Currency = ECurrencyUI.JUICE;
            }
        }
        if (m_Currency == ECurrencyUI.JUICE)
        {
            m_QuantityLabel.text = m_JuiceRewardQty.ToString();
        }
        else
        {
            // A non-numeric amount grants 0 while the label still shows the raw text.
            int.TryParse(hardCurrency, out m_RewardQty);
            m_QuantityLabel.text = hardCurrency;
        }
        m_RewardIcon.spriteName = spriteName;
        m_RewardIcon.MarkAsChanged();
    }

    protected override bool AttemptToClosePopup()
    {
        // Starts the delete request and returns false until it settles. The handlers then call
        // TryClosePopup again, and that call passes.
        OnClose();

        return m_CanClose;
    }

    public void OnClose()
    {
        if (m_IsClosing)
        {
            return;
        }

        m_IsClosing = true;
        MonoSingleton<ServerManager>.Instance.Messaging.RequestDeleteMessage(m_Message)
            .Then(delegate
            {
                // Must be set before TryClosePopup, whose AttemptToClosePopup reads it.
                m_CanClose = true;
                TryClosePopup();
                MonoSingleton<ServerManager>.Instance.Messaging.DeleteMessage(m_Message);

                // m_Currency was fixed by OnShowPopup, so the grant matches the icon that was
                // shown.
                if (m_Currency == ECurrencyUI.HARD_CURRENCY)
                {
                    HardCurrencyGain gain = MonoSingleton<CurrencyManager>.Instance.AddHardCurrency(m_RewardQty, false);
                    MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(gain, null);
                }
                else if (m_Currency == ECurrencyUI.RELIC)
                {
                    PrestigeGain gain = MonoSingleton<CurrencyManager>.Instance.AddPrestigePoint(m_RewardQty, CurrencyManager.PrestigeSource.PELROTIX);
                    MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(gain, null);
                }
                else
                {
                    JuiceGain gain = MonoSingleton<CurrencyManager>.Instance.AddJuice(m_JuiceRewardQty, CurrencyManager.JuiceSource.PELROTIX);
                    MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(gain, null, false);
                }

                if(m_ChangedCheaterState)
                {
                    MonoSingleton<IdleGameManager>.Instance.ChangeCheaterState(m_IsCheater);
                }

                if (m_Callback != null)
                {
                    m_Callback();
                }
            }
            ).Catch(delegate (System.Exception ex)
            {
                // On failure the message is still removed locally and the callback runs, but no
                // reward is granted and the cheater flag is not applied.
                m_CanClose = true;
                TryClosePopup();
                MonoSingleton<ServerManager>.Instance.Messaging.DeleteMessage(m_Message);

                if (m_Callback != null)
                {
                    m_Callback();
                }
            });
    }
}
