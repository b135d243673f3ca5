/*
 * Displays ad status and offers test buttons for ads and A/B events. Update rewrites the video,
 * interstitial and connectivity labels every frame from the ad and server managers. The button
 * handlers record named A/B test events or ask the ad manager to display an ad.
 */
using UnityEngine;


public class AdsScreen : FrimaEngine.UIScreen
{
	public UILabel m_InterstitialLabel;
	public UILabel m_VideoLabel;
    public UILabel m_ABTestLabel;
    public UILabel m_InternetAvailableLabel;
	
	private void Start()
    {
        // Nothing else in this class writes to this label, so it stays blank.
        m_ABTestLabel.text = string.Empty;
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
    }

    public void OnClickSendViewButton()
    {
        PelrotixAPI.ABTestService.RecordEvent("ALPHA_TEST_VIEW_EVENT");
    }

    public void OnClickConversionEventButton()
    {
        PelrotixAPI.ABTestService.RecordEvent("ALPHA_TEST_CONVERSION_EVENT");
    }

	public void OnClickBack()
	{
		// Goes back by showing the screen that the mapper assigns to EScreen.MainScreen, then
		// hides this one.
		ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
		ScreenManagerMobs.Instance.HideScreen(this);
	}
	

	/// <summary>
	/// Each label checks "available" before "requesting", so an ad that is ready reads "Available"
	/// even if a request flag is still set.
	/// </summary>
	private void Update()
	{
        //fyber
        if (FyberManager.Instance.VideoAvailable)
        {
            m_VideoLabel.text = "Available";
        }
        else if (FyberManager.Instance.RequestingVideo)
        {
            m_VideoLabel.text = "Requesting...";
        }
        else
        {
            m_VideoLabel.text = "No activity";
        }

        if (FyberManager.Instance.InterstitialAvailable)
        {
            // A player with any money spent still sees the interstitial marked available, with a
            // note added.
            if (AnalyticsManager.Instance.AmountSpent > 0)
            {
                m_InterstitialLabel.text = "Available (but made purchase!)";
            }
            else
            {
                m_InterstitialLabel.text = "Available";
            }
        }
        else if(FyberManager.Instance.RequestingInterstitial)
		{
			m_InterstitialLabel.text = "Requesting...";
		}
		else
		{
			m_InterstitialLabel.text = "No activity";
		}

        // The bool is concatenated directly, so the label ends in "True" or "False".
        m_InternetAvailableLabel.text = "Internet available: " + ServerManager.Instance.InternetAvailable;
    }

    public void OnClickFyberInterstitialAds()
    {
        FyberManager.Instance.DisplayInterstitialAds();
    }

    public void OnClickFyberVideoAds()
    {
        FyberManager.Instance.DisplayVideoAds();
    }
}
