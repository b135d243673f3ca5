/*
 * Screen that is hidden right after InitInfos and shown again by ShowFeedback. ShowFeedback stores
 * the payload and, for mission completion, fires the Objective trigger and fills the objective
 * panel. Close hides the screen through the screen manager, calls the payload's close callback,
 * clears the payload and tells the feedback manager it is done. The animation event handler also
 * calls Close.
 */
using FrimaEngine;
using UnityEngine;

public class GameFeedbackScreen : UIScreen
{
    #region Animation Triggers
    private const string TRIGGER_OBJECTIVE = "Objective";
    private const string TRIGGER_WARNING = "Warning";
    private const string TRIGGER_SUCCESS = "Success";
    private const string TRIGGER_FAIL = "Fail";
    private const string TRIGGER_PLANET_N = "Planet_N"; // Normal
    private const string TRIGGER_PLANET_F = "Planet_F"; // Frenzy
    #endregion
    #region Attributes
    public Animator m_AnimController;
    public GameFeedbackObjectiveUI m_ObjectiveUi;
    private AnimationEventReceiver m_AnimEventReceiver;
    
    private GameFeedbackData m_Data;
    #endregion

    #region MonoBehaviour Functions
    public override void InitInfos(object aInfos)
    {
        base.InitInfos(aInfos);
        // Starts inactive, so the screen appears only when ShowFeedback is called.
        gameObject.SetActive(false);
    }
    public void ShowFeedback(object aInfos)
    {
        if (gameObject.activeSelf == false)
        {
            gameObject.SetActive(true);
        }
        m_Data = (GameFeedbackData)aInfos;
        EGameFeedback type = m_Data.gameFeedbackType;
        // Only GENERIC_MISSION_COMPLETE has a case; other types activate the screen and store the
        // payload without an animation.
        switch (type)
        {
            case EGameFeedback.GENERIC_MISSION_COMPLETE:
                m_AnimController.SetTrigger(TRIGGER_OBJECTIVE);
                m_ObjectiveUi.ShowObjectiveFeedback(m_Data);
                break;
        }
    }
    #endregion
    #region Animation functions
    private void OnAnimationEvent(string aEvent)
    {
        Close();
    }
    public void Close()
    {
        ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.GameFeedback]);
        if (m_Data.closeCallback != null)
        {
            m_Data.closeCallback();
        }
        m_Data = null;
        GameFeedbackManager.Instance.OnFeedbackDone();
    }
    #endregion
}
