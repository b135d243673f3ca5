/*
 * Shows the name, time, HP bar and HP label for the active boss or mega boss. Once GameManager is
 * initialized, Update polls every frame. UpdateBossInfo finds the boss on first need and keeps it
 * in a field. It then copies the normalized time and HP into the widgets. SetVisibility shows the
 * bar at once but hides it only after m_HideDelay. A language change refreshes the regular boss
 * name.
 */
using System.Collections;
using UnityEngine;
using FrimaEngine;

public class BossBarContainer : UnityBehaviour
{
	public BossMonster m_CurrentBoss;
	public MegaBossMonster m_CurrentMegaBoss;
	public GameObject m_BossContainer;
	public UIProgressBar m_BossTimeProgressBar;
	public UILabel m_BossNameLabel;
	public UILabel m_BossTimeLabel;
	public UILabel m_BossLifeLabel;
	public AbstractJuiceBar m_BossJuiceBar;
	
    public float m_HideDelay = 1f;

    private Coroutine m_HideCoroutine;

    public void SetVisibility(bool aIsVisible)
    {
        // Stops any pending hide first, so a show right after a hide is not undone when the older
        // coroutine finishes.
        m_HideCoroutine.SafeStop(this);

        if (aIsVisible)
        {
            m_BossContainer.SetActive(true);
            // When shown, the bar jumps to full instead of animating from its old value.
            SetBarValues(1f, true);
        }
        else
        {
            m_HideCoroutine = StartCoroutine(DelayedHide());
        }
    }

    private IEnumerator DelayedHide()
    {
        yield return new WaitForSeconds(m_HideDelay);
        m_BossContainer.SetActive(false);
    }

	private void UpdateBossInfo()
	{
		// Runs only while the container is active, which includes the delay before a hide.
		if (m_BossContainer.activeSelf)
		{
			// The mega boss branch is checked first and returns, so the regular boss branch never
			// runs on the same frame.
			if (SpawnManager.Instance.IsInMegaBossWave)
			{
				if(m_CurrentMegaBoss == null)
				{
					var list = InterractiveObjectManager.Instance.GetInterractiveObjectByType(EInterractiveObject.MEGA_BOSS_MONSTER);
					if(list.Count > 0)
					{
						m_CurrentMegaBoss = list[0] as MegaBossMonster;
					}
				}
				if (m_CurrentMegaBoss == null)
					return;
				// The mega boss name is set every frame. The regular boss name is set only when
				// the boss is found or the language changes.
				m_BossNameLabel.text = m_CurrentMegaBoss.BossName;
				
				m_BossTimeProgressBar.value = m_CurrentMegaBoss.GetNormalizedTimeLeft();
				// Truncates to two decimals: a TimeLeft of 12.3456 becomes 1234, which shows as
				// 12.34.
				int timeTmp = (int)(m_CurrentMegaBoss.TimeLeft * 100f);
				m_BossTimeLabel.text = ((float)timeTmp / 100f).ToString();

				SetBarValues(m_CurrentMegaBoss.GetNormalizedHP());				
				m_BossLifeLabel.text = m_CurrentMegaBoss.HP.ToString();

				return;
			}
			
			if (SpawnManager.Instance.IsInBossWave)
			{
				if(m_CurrentBoss == null)
				{
					BossMonster newCurrentBoss = InterractiveObjectManager.Instance.GetActiveBossMonster();

					if (newCurrentBoss != null)
					{
						m_CurrentBoss = newCurrentBoss;
						// RefreshLoc reads only m_CurrentBoss, which is why the mega boss branch
						// writes its name itself.
						RefreshLoc();
					}
				}

				if (m_CurrentBoss == null)
					return;
				m_BossTimeProgressBar.value = m_CurrentBoss.GetNormalizedTimeLeft();
				int timeTmp = (int)(m_CurrentBoss.TimeLeft * 100f);
				m_BossTimeLabel.text = ((float)timeTmp / 100f).ToString();
				                                    
				// Passing no instant flag makes the bar animate toward the new HP fraction.
				SetBarValues(m_CurrentBoss.GetNormalizedHP());				
				m_BossLifeLabel.text = m_CurrentBoss.HP.ToString();

			}
		}
	}

	private void RefreshLoc()
	{
		if (SpawnManager.Instance.IsInMegaBossWave || SpawnManager.Instance.IsInBossWave)
		{
			if (m_CurrentBoss != null)
			{
				m_BossNameLabel.text = m_CurrentBoss.BossName;
			}
		}
	}

	private void SetBarValues(float value, bool instant = false)
	{
		if (instant)
		{
			m_BossJuiceBar.SetValueInstant(value);
		}
		else
		{
			m_BossJuiceBar.SetBarPercentage(value);
		}
	}

	private void Update()
	{
		if (GameManager.IsInstantiated && GameManager.Instance.Initialized)
		{
			UpdateBossInfo();
		}
	}
	

	private void Start()
	{
		// Subscribed here and removed in OnDestroy. The removal is skipped if no LocManager
		// instance exists.
		LocManager.Instance.LangChangedEvent += OnLocLangChanged;
	}

	private void OnLocLangChanged()
	{
		RefreshLoc();
	}

	protected void OnDestroy()
	{
		base.OnDestroy();

		m_CurrentBoss = null;
		m_CurrentMegaBoss = null;

		if (LocManager.IsInstantiated)
		{
			LocManager.Instance.LangChangedEvent -= OnLocLangChanged;
		}
	}
}
