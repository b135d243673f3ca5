/*
 * Fills the objective labels from a perfect-feedback payload, sets the hard-currency icon and
 * plays the perfect sound. After m_Duration seconds it invokes the payload's close callback.
 * Payloads whose specific data is not PerfectFeedbackData are ignored.
 */
using FrimaEngine;
using DG.Tweening;

public class GameFeedbackObjectiveUI : UnityBehaviour 
{
    public GameFeedbackData m_FeedbackData;
    public UILabel m_TitleLabel;
    public UILabel m_YouGetLabel;
    public UILabel m_RewardLabel;
    public UISprite m_RewardIcon;
    public float m_Duration = 2;

    public void ShowObjectiveFeedback(GameFeedbackData aGameFeedbackData)
    {
        if (aGameFeedbackData.specificData is PerfectFeedbackData)
        {
            SetupFeedback(aGameFeedbackData, aGameFeedbackData.specificData as PerfectFeedbackData);
        }
    }

    public void SetupFeedback(GameFeedbackData aGameFeedbackData, PerfectFeedbackData aFeedbackData)
    {
        m_RewardIcon.spriteName = "ico_currencyhard_UI";
        SetupObjectiveFeedback(aGameFeedbackData, aFeedbackData.m_ObjectiveFeedbackData);
    }

    private void SetupObjectiveFeedback(GameFeedbackData aGameFeedbackData, ObjectiveFeedbackData aFeedbackData)
    {
        m_TitleLabel.text = aFeedbackData.m_Title;
        m_YouGetLabel.text = aFeedbackData.m_YouGet;
        m_RewardLabel.text = aFeedbackData.m_RewardLabel;
        AudioController.Play(ESFXs.SFX_GUI_Mob_Perfect.ToString());

        // A sequence with only an interval and a callback works as a delay timer.
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(m_Duration);
        seq.AppendCallback(() => { FunctionUtil.SafeInvoke(aGameFeedbackData.closeCallback); });        
    }
}
