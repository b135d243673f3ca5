/*
 * Drives one finger-hint tutorial on an interactive object. StepStart completes at once for an
 * object already touched. Otherwise it records completion, hooks Complete to the button release
 * and to the spawn manager's destroy-objects event, and shows the finger screen. Complete removes
 * those hooks and hides the screen.
 */
using FrimaEngine;
using UnityEngine;

public class FTUEInterractionTuto
{
    public bool m_Completed;
    public FrimaEvent m_OnComplete;

    public InterractiveObject m_TargetingObj;

    private bool m_FingerScreenShown;

    public FTUEInterractionTuto()
    {
    }

    public void StepStart(InterractiveObject aInterractiveObject)
    {
        m_TargetingObj = aInterractiveObject;

        m_FingerScreenShown = false;
        if (aInterractiveObject.WasTouchedOnce)
        {
            Complete();
        }
        else
        {
            // Completion is recorded and m_OnComplete fires here, before the hint appears, so
            // listeners treat the object as shown. The later Complete call only unhooks and hides,
            // because m_Completed is already true.
            SaveCompleted();

            m_TargetingObj.m_OnBtnRelease += Complete;
            SpawnManager.Instance.OnStateDestroyObjects.Register(Complete, null);

            // Show finger screen
            FingerScreenInfo l_FingerScreenInfo = new FingerScreenInfo(m_TargetingObj.m_InterractionType, Camera.main, aInterractiveObject.transform, -45, false);
            ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), l_FingerScreenInfo);
            m_FingerScreenShown = true;
        }
    }

    public void Complete()
    {
        if (m_FingerScreenShown)
        {
            m_TargetingObj.m_OnBtnRelease -= Complete;
            SpawnManager.Instance.OnStateDestroyObjects.Unregister(Complete);
            ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
        }

        // Keeps m_OnComplete from firing more than once per instance.
        if (m_Completed)
        {
            return;
        }

        SaveCompleted();
    }

    private void SaveCompleted()
    {
        m_Completed = true;

        m_OnComplete.Invoke();
    }

    public void StepUpdate()
    {
        if (m_Completed || m_TargetingObj == null || !m_TargetingObj.IsActive())
            return;

        if (!m_FingerScreenShown && m_TargetingObj.IsActive())
        {
        }
    }
}
