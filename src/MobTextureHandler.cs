/*
 * Chooses the face texture of the mob on the same object, through the mob manager. SetEmotion
 * shows a given emotion and ends idling, skipping repeats of the current one. SetNormal starts
 * idling, during which Update blinks the eyes and then restores the normal or low-health face.
 * Reset returns the handler to the state with no emotion and open eyes.
 */
using FrimaEngine;
using UnityEngine;

public class MobTextureHandler : UnityBehaviour
{
    #region Data

    /// <summary>
    /// -1 stands for no emotion shown yet.
    /// </summary>
    private int m_CurrentEmotion = -1;

    private GameManager m_GameManager;
    private MobManager m_MobManager;
    private Mob m_Mob;

    private bool m_IsIdle;

    private bool m_EyeIsOpen = true;
    private float m_EyeBlinkTimer;
    private float m_EyeBlinkTime;

    public float m_EyeCloseTimer = 0.15f;
    private float m_EyeBlinkMinTimer = 0.7f;
    private float m_EyeBlinkMaxTimer = 2.0f;

#endregion

#region MonoBehaviour methods

    public void Awake()
    {
        m_GameManager = MonoSingleton<GameManager>.Instance;
        m_MobManager = MonoSingleton<MobManager>.Instance;
        m_Mob = GetComponent<Mob>();
    }

    public void Reset()
    {
        m_IsIdle = false;
        m_CurrentEmotion = -1;
        m_EyeIsOpen = true;
        m_EyeBlinkTime = 0;
    }

#endregion

#region Memory

    protected void OnDestroy()
    {
        m_GameManager = null;
        m_Mob = null;
        m_MobManager = null;
	    base.OnDestroy();
    }

#endregion

#region Idle Eye Update

    private void Update()
    {
        // No blink time accumulates while the game is paused or while a non-idle emotion is shown.
        if(m_GameManager.IsGamePaused == false && m_IsIdle == true)
        {
            m_EyeBlinkTime += Time.deltaTime;
            // Eyes stay open for a random 0.7 to 2 seconds, then close for m_EyeCloseTimer (0.15
            // s) before the normal face returns.
            if(m_EyeIsOpen == true)
            {
                if(m_EyeBlinkTime >= m_EyeBlinkTimer)
                {
                    m_EyeIsOpen = false;
                    m_MobManager.SetTexture(m_Mob, EMobEmotion.BLINK);
                    m_EyeBlinkTime = 0.0f;
                    m_EyeBlinkTimer = m_EyeCloseTimer;
                }
            }
            else
            {
                if(m_EyeBlinkTime >= m_EyeBlinkTimer)
                {
                    m_EyeIsOpen = true;
                    SetNormalTexture();
                    m_EyeBlinkTimer = Random.Range(m_EyeBlinkMinTimer, m_EyeBlinkMaxTimer);
                    m_EyeBlinkTime = 0.0f;
                }
            }
        }
    }

#endregion

#region Emotions

    public void SetEmotion(EMobEmotion aEmotion)
    {
        if (m_CurrentEmotion != (int)aEmotion)
        {
            m_IsIdle = false;
            m_CurrentEmotion = (int)aEmotion;
            m_MobManager.SetTexture(m_Mob, aEmotion);
        }
    }

    #region Normal Emotions

    public void SetNormal()
    {
        if(m_IsIdle == false)
        {
            m_IsIdle = true;
            // Only the first SetNormal after another emotion applies; the emotion value is set to
            // 0, so a later SetEmotion is compared against 0.
            m_CurrentEmotion = 0;
            SetNormalTexture();
        }
    }

    private void SetNormalTexture()
    {
        // Below a quarter of full health, for example at 0.2, the low-health face is used instead.
        if(m_Mob.HealthRatio >= 0.25f)
        {
            m_MobManager.SetTexture(m_Mob, EMobEmotion.NORMAL);
        }
        else
        {
            m_MobManager.SetTexture(m_Mob, EMobEmotion.LOW_HEALTH);
        }
    }

    #endregion

    #endregion
}
