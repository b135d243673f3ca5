/*
 * Shows an eased fill value on one of two bars: the dynamic bar at HIGH quality and the static bar
 * otherwise. Start subscribes to the profile's quality event and applies the current quality at
 * once. SetBarPercentage only sets a target that m_JuicebarLerpFormulae moves toward on each
 * Update, while SetValueInstant jumps straight to the value.
 */
using FrimaEngine;

public class AbstractJuiceBar : UnityBehaviour
{
    public DynamicProgressBar m_DynamicBar;
    public StaticProgressBar m_StaticBar;

    private JuicebarLerpFormulae m_JuicebarLerpFormulae;

    private void Start()
    {
        PlayerProfile.Instance.QualityChangedEvent += OnQualityChanged;
        
        var isHighQuality = PlayerProfile.Instance.Quality == PlayerProfile.MobQuality.HIGH;
        // Calling the handler directly sets up the right bar now, without waiting for a change
        // event.
        OnQualityChanged(isHighQuality);
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
        if (PlayerProfile.IsInstantiated)
            PlayerProfile.Instance.QualityChangedEvent -= OnQualityChanged;
    }

    private void OnQualityChanged(bool aIsHighQuality)
    {
        if (aIsHighQuality)
        {
            m_DynamicBar.gameObject.SetActive(true);
            m_StaticBar.gameObject.SetActive(false);
        }
        else
        {
            m_DynamicBar.gameObject.SetActive(false);
            m_StaticBar.gameObject.SetActive(true);
        }

        // Pushes the current value into the bar that was just activated, so it does not show an
        // old fill.
        RefreshValue();
    }

    public void SetBarPercentage(float percentage)
    {
        m_JuicebarLerpFormulae.SetLerpTo(percentage);
    }

    public void SetValueInstant(float percentage)
    {
        m_JuicebarLerpFormulae.SetLerpInstant(percentage);
        RefreshValue();
    }

    private void Update()
    {
        m_JuicebarLerpFormulae.Update();
        RefreshValue();
    }

    private void RefreshValue()
    {
        // Quality is read again here rather than passed in, so every caller writes to the bar that
        // matches it.
        if (PlayerProfile.Instance.Quality == PlayerProfile.MobQuality.HIGH)
            m_DynamicBar.SetValue(m_JuicebarLerpFormulae.LerpValue);
        else
            m_StaticBar.SetValue(m_JuicebarLerpFormulae.LerpValue);
    }
}
