/*
 * Singleton manager that reports readiness: InitManager sets the flag behind Initialized and
 * notifies OnManagerReadyEvent subscribers, and OnDestroy clears that flag again.
 */
using UnityEngine;

public class VibrateManager : FrimaEngine.MonoSingleton<VibrateManager>, IManager
{

    public VibrateManager()
    {
    }

    public delegate void OnManagerReady();
    public event VibrateManager.OnManagerReady OnManagerReadyEvent;
    private bool m_Initialized;

    protected override void Init()
    {

    }

    public void InitManager()
    {
        // The flag is set before the event, so handlers that read Initialized see true.
        m_Initialized = true;

        if (OnManagerReadyEvent != null)
        {
            OnManagerReadyEvent();
        }
    }

    public void CleanupBeforeSceneClosure()
    {

    }

    public bool Initialized { get { return m_Initialized; } }

    public void VibratePattern(long[] pattern, int repeat_index)
    {
 
    }

    public void Vibrate(long milliseconds)
    {
 
    }

    public void Cancel()
    {

    }

    protected void OnDestroy()
    {
        // Clears the flag before the base singleton teardown runs.
        m_Initialized = false;
        base.OnDestroy();
    }

    public void UpdateManager(float aDeltaTime)
    {

    } 
}
