/*
 * Runs the prestige-upgrade intro as a shop tutorial step. Once the game managers exist, it
 * listens for quest collection and still-frame display, and it routes each collected quest to
 * OnLevelChange. A still frame being shown arms a flag that swallows the next level-change call.
 * When the upgrade menu may be shown, the base step runs and this step completes, which removes
 * both listeners.
 */
using System.Collections;
using FrimaEngine;
using UnityEngine;

public class FTUEIntroPrestige : FTUEShopTuto
{
    private bool m_BlockForStillFrame; 

    public FTUEIntroPrestige()
        : base()
    { }
    
    public override void OnGameManagersCreated()
    {
        // A completed step registers nothing, so later quests never reach OnLevelChange.
        if (IsComplete)
            return;

        base.OnGameManagersCreated();

        MonoSingleton<QuestManager>.Instance.OnQuestCollectedEvent.Register(OnQuestCompleted, this);

        // Prevent the first level up QuestLineDone and Stillframe
        MonoSingleton<StillframeManager>.Instance.OnStillFrameDisplayed.Register(OnStillFrameDisplayed, this);
    }

    private void OnQuestCompleted(Quest aQuest)
    {
        OnLevelChange();
    }

    private void OnStillFrameDisplayed(StillframeDefinition a_Frame)
    {
        m_BlockForStillFrame = true;
    }

    public override void ResetGame()
    {
        base.ResetGame();

        // The base shop tutorial is pointed at the prestige curve and the buff section of the
        // upgrade screen.
        m_PowerUpID = ECurveId.PRESTIGE;
        m_PanelToOpen = UpgradeScreen.UpgradeSection.Buff;
        m_BlockForStillFrame = false;
    }

    public override string[] GetTexts()
    {
        return new string[] { MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_PRESTIGE_SKILL_UNLOCK") };
    }

    protected override void Complete()
    {
        base.Complete();

        MonoSingleton<QuestManager>.Instance.OnQuestCollectedEvent.Unregister(OnQuestCompleted);
        MonoSingleton<StillframeManager>.Instance.OnStillFrameDisplayed.Unregister(OnStillFrameDisplayed);
    }

    /// <summary>
    /// Intercept the event to prevent the quest prompt
    /// </summary>
    protected override void OnLevelChange()
	{
        if (IsComplete)
            MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Unregister(OnLevelChange);

        // The step only fires while NbWavesDone is 0. CanConflictWithOtherFTUE returns false here,
        // so it never blocks.
        if (IsComplete || CanConflictWithOtherFTUE() || MonoSingleton<ObjectiveManager>.Instance.NbWavesDone != 0)
            return;

        if (m_BlockForStillFrame)
        {
            // Clearing the flag here means one still frame blocks exactly one call, and the next
            // collected quest goes through.
            m_BlockForStillFrame = false;
            return;
        }

        if (MonoSingleton<FTUEManager>.Instance.CanDisplayUpgradeMenu)
        {
            base.OnLevelChange();
            Complete();
        }
    }

    /// <summary>
    /// aSec is not read. The callback runs before the first yield, so the start is not delayed.
    /// </summary>
    protected override IEnumerator DelayStart(float aSec, System.Action aCallback)
    {
        if (aCallback != null)
            aCallback();

        yield return null;
    }

    private bool CanConflictWithOtherFTUE()
    {
        return false;
    }
}
