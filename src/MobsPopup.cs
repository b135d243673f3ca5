/*
 * Base class for the game's popups. ShowPopup pauses the game under a per-show id, registers the
 * back button when CanBack allows, then passes the info object to the subclass. TryClosePopup asks
 * the subclass whether it may close, hides or deactivates the popup, and unregisters the back
 * button. OnDisable lifts the pause and raises m_PopupHidden.
 */
using FrimaEngine;

public abstract class MobsPopup : UIScreen
{
    public bool m_AllowMultiPopup;

    public HideMethod m_HideMethod { get; set; }

    public FrimaEvent<MobsPopup> m_PopupHidden;

    private string m_PauseId;

    public virtual bool CanBack
    {
        get { return true; }
    }

    protected MobsPopup()
    {
    }

    /// <summary>
    /// Shared by all popups so that each showing gets a distinct pause id; for example, the third
    /// show uses "MobsPopup3".
    /// </summary>
    private static int m_PauseCounter = 0;

    public void ShowPopup(object a_Infos)
    {
        ++m_PauseCounter;

        if (MonoSingleton<GameManager>.IsInstantiated)
        {
            m_PauseId = "MobsPopup" + m_PauseCounter;
            MonoSingleton<GameManager>.Instance.Paused(true, m_PauseId);
        }

        if (CanBack)
        {
            // The back button goes through TryClosePopup, so subclasses see it as any other close.
            BackButtonManager.Add(this, TryClosePopup);
        }

        OnShowPopup(a_Infos);
    }

    public void ClosePopup()
    {
        TryClosePopup();
    }

    public bool TryClosePopup()
    {
        bool canClose = AttemptToClosePopup();
        if (canClose)
        {
            // HIDE only deactivates the object; any other method lets the screen manager hide it.
            if (m_HideMethod == HideMethod.HIDE)
            {
                gameObject.SetActive(false);
            }
            else
            {
                MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
            }

            BackButtonManager.Remove(this);
        }

        return canClose;
    }

    protected virtual void OnDisable()
    {
        if (MonoSingleton<GameManager>.IsInstantiated)
        {
            MonoSingleton<GameManager>.Instance.Paused(false, m_PauseId);
        }
        // Fires on every disable, including the deactivation done in TryClosePopup.
        m_PopupHidden.Invoke(this);
    }

    protected abstract void OnShowPopup(object a_Infos);

    protected abstract bool AttemptToClosePopup();
}
