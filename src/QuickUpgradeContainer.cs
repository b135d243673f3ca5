/*
 * Fills a row of quick-upgrade widgets and closes their panels when the player touches outside
 * them. Show gives the first widget the FINGER curve and gives each later widget, in order, one
 * distinct curve from the current wave's spawn data, hiding any widgets left over.
 * StartHideCoroutine instead hides the widgets one by one with a short cascade delay. An upgrade
 * on any widget refreshes all of them through OnUpgraded.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;
using System;
using System.Collections;

public class QuickUpgradeContainer : UnityBehaviour {

    private const float ANIMATION_DURATION = 0.4f;
    private const float CASCADE_DELAY = 0.05f;

    public Transform m_FingerAnchor;
    public QuickUpgradeWidget[] m_UpgradeWidgets;

    private Coroutine m_HideCoroutine;

	private void Start () {
        MonoSingleton<InputManager>.Instance.AddDelegate_Touch(OnTouch);
    }

    protected void OnDestroy()
    {
        base.OnDestroy();

        // The input manager may already be gone during teardown, so removal is guarded.
        if (MonoSingleton<InputManager>.IsInstantiated)
        {
            MonoSingleton<InputManager>.Instance.RemoveDelegate_Touch(OnTouch);
        }
    }

    private void OnTouch(TouchInfo aTouchInfo)
    {
        // Only presses landing outside this hierarchy close the panels; releases and touches on
        // the widgets themselves are ignored.
        if (GameObjectUtil.IsGameObjectInChildrens(gameObject, aTouchInfo.m_UIHit) == false)
        {
            if (aTouchInfo.m_IsDown == true)
            {
                CloseAllChildWidgets();
            }
        }
    }

    public void Show()
    {
	    // Stops any running hide cascade so it cannot hide the widgets shown here.
	    m_HideCoroutine.SafeStop(this);

        if (!MonoSingleton<FTUEManager>.Instance.CanDisplayQuickUpgrade)
            return;

        List<ECurveId> upgrades = GetAvailableUpgrades();

        if (upgrades == null)
        {
            return;
        }

        m_UpgradeWidgets[0].Show(ECurveId.FINGER, OnPanelOpened, OnUpgraded);

        // Widget i shows upgrades[i - 1]. With four widgets and two curves, widgets 1 and 2 show
        // them and widget 3 is hidden.
        int upgradeIndex = 1;
        int widgetIndex = 0;
        for (; upgradeIndex < m_UpgradeWidgets.Length; upgradeIndex++)
        {
            if (widgetIndex < upgrades.Count)
            {
                m_UpgradeWidgets[upgradeIndex].Show(upgrades[widgetIndex], OnPanelOpened, OnUpgraded);
            }
            else
            {
                m_UpgradeWidgets[upgradeIndex].Hide();
            }
            widgetIndex++;
        }
        
    }

    public void OnUpgraded()
    {
        for (int i = 0; i < m_UpgradeWidgets.Count(); ++i)
        {
            m_UpgradeWidgets[i].UpdateInfo();
        }
    }

    public void StartHideCoroutine()
    {
	    m_HideCoroutine.SafeStop(this);
	    m_HideCoroutine = StartCoroutine(Hide());
    }

    IEnumerator Hide()
    {
	    for (int i = 0; i < m_UpgradeWidgets.Length; i++)
	    {
		    m_UpgradeWidgets[i].Hide();

		    // Each widget starts hiding 0.05 s after the previous one.
		    yield return new WaitForSeconds(CASCADE_DELAY);
	    }

	    yield return new WaitForSeconds(ANIMATION_DURATION);
    }

    // Returns a list of the available upgrade buttons
    List<ECurveId> GetAvailableUpgrades()
    {
        // Null means no wave config, in which case Show leaves the widgets as they are.
        if (MonoSingleton<SpawnManager>.Instance.CurrentWaveConfig == null)
        {
            return null;
        }
         
        List<ObjectSpawnData> availables = MonoSingleton<SpawnManager>.Instance.CurrentWaveConfig.m_ObjectSpawnData;
        List<ECurveId> upgrades = new List<ECurveId>();

        for (int i = 0; i < availables.Count; ++i)
        {
            ECurveId curve = InterractiveObjectManager.GetCurveIdByInterractiveObject(availables[i].m_Object);
            if (curve == ECurveId.INVALID_ALL)
                continue;

            // Keeps the first occurrence of each curve in order and skips repeats.
            if (upgrades.Contains(curve))
                continue;

            upgrades.Add(curve);
        }

        return upgrades;
    }

    private void OnPanelOpened()
    {
    }

    private void CloseAllChildWidgets()
    {
        for (int i = 0; i < m_UpgradeWidgets.Length; ++i)
        {
            m_UpgradeWidgets[i].ClosePanel();
        }
    }

    public Vector2 GetFingerScreenPosition()
    {
        // Projects the finger anchor to screen coordinates through the game UI's first camera.
        return MonoSingleton<GameManager>.Instance.m_GameUI.m_ScreenCameras[0].WorldToScreenPoint(m_FingerAnchor.position);
    }

    public Transform GetFingerTransform()
    {
        return m_FingerAnchor;
    }
}
