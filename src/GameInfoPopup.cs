/*
 * Displays diagnostic values: player id, bundle version, template version from routing and text
 * version. It resets a tint colour whenever the popup is enabled, disabled or shown, and it always
 * allows closing.
 */
using FrimaEngine;
using UnityEngine;

public class GameInfoPopup : MobsPopup
{
    public UILabel m_PlayerIdLabel;

    public UILabel m_GameVersionLabel;

    public UILabel m_TempaltesVersionLabel;

    public UILabel m_TextVersionLabel;

    public TintForAnimation m_TintForAnimation;

    protected virtual void OnEnable()
    {
        // Resets the tint to transparent black, with all channels at 0.
        m_TintForAnimation.m_Color = new Color(0f, 0f, 0f, 0f);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        m_TintForAnimation.m_Color = new Color(0f, 0f, 0f, 0f);
    }

    protected override void OnShowPopup(object a_Infos)
    {
        m_PlayerIdLabel.text = MonoSingleton<ServerManager>.Instance.GetGuestFrimaId();
        m_GameVersionLabel.text = BundleVersion.GetBundleVersion;
        m_TempaltesVersionLabel.text = RoutingCall.GetInstance().VersionFromRouting.ToString();

        int version;
        // A missing or non-numeric string leaves version at 0, so the label shows "0".
        int.TryParse(MonoSingleton<LocManager>.Instance.GetString("HOME", "HOME_DEBUG_VERSION"), out version);
        m_TextVersionLabel.text = version.ToString();

        m_TintForAnimation.m_Color = new Color(0f, 0f, 0f, 0f);
    }

    protected override bool AttemptToClosePopup()
    {
        return true;
    }
}
