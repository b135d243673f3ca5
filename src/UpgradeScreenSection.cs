/*
 * Base for the upgrade screen's tabs; a section implements SectionChanged, usually by rebuilding
 * its DataModelScroll list and passing it to ShowScrollList, or calling HideScrollList when
 * another section is chosen. Showing enables the Camera and UICamera components of the scroll
 * camera, marks the requested entry with a finger and starts the list around it; hiding freezes
 * dragging, scrolls to the top, empties the list and disables both components.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;

public abstract class UpgradeScreenSection : UnityBehaviour
{
    public GameObject m_ScrollListRoot;
    public UIScrollListMob m_Scroll;
    public UICamera m_ScrollUICamera;

    private UpgradeScreen m_UpgradeScreen;
    /// <summary>
    /// Looked up lazily on the same GameObject and cached, so a section must sit next to its
    /// UpgradeScreen component.
    /// </summary>
    protected UpgradeScreen UpgradeScreen
    {
        get
        {
            if (m_UpgradeScreen == null)	m_UpgradeScreen = GetComponent<UpgradeScreen>();
            return m_UpgradeScreen;
        }
    }

    void Start()
    {
        HideScrollList();
    }

    protected void ShowScrollList(List<DataModelScroll> aModels, UpgradeScreen.UpgradeSection aUpgradeSection, int aEnumTarget, bool aShowFinger)
    {
        m_Scroll.FreezeDrag = false;
        m_ScrollUICamera.GetComponent<Camera>().enabled = true;
        m_ScrollUICamera.GetComponent<UICamera>().enabled = true;

        // Sets the finger flags on the models before the scroll is rebuilt, so entries carry them
        // into InitScrollList.
        aEnumTarget = GetIndInScrollList(aModels, aUpgradeSection, aEnumTarget, aShowFinger);

        m_Scroll.Clear();

        if (aEnumTarget >= 0 && aEnumTarget < aModels.Count)
        {
            // The first shown index is clamped to [0, Count-2] and the visible count to at most 7,
            // e.g. 10 entries with target 9 start at 8 and show 7; with 1 entry, target 0 gives
            // Min(0, -1) = -1, raised to 0.
            m_Scroll.InitScrollList(Mathf.Max(0, Mathf.Min(aEnumTarget, aModels.Count - 2)), Mathf.Min(7, aModels.Count), aModels);
        }
        else
        {
            // No target found: start at the top with 7 rows.
            m_Scroll.InitScrollList(0, 7, aModels);
        }
    }

    [ContextMenu("ScrollFirst")]
    void ScrollAtFirst()    {
    }

    [ContextMenu("ScrollLast")]
    void ScrollAtLast() {
    }

    public void HideScrollList()
    {
        m_Scroll.FreezeDrag = true;
        m_Scroll.ScrollToFirst(0);
        m_Scroll.Clear();
        m_ScrollUICamera.GetComponent<Camera>().enabled = false;
        m_ScrollUICamera.GetComponent<UICamera>().enabled = false;
    }

    /// <summary>
    /// For Buff, PowerUps and Monster the target is a curve id: each upgradable entry gets the
    /// finger flag only if its curve matches, others are cleared, and the last match's index is
    /// returned. For Quest the target is already a list index and is used when that row holds a
    /// quest. Any other section, or no match, returns -1.
    /// </summary>
    int GetIndInScrollList(List<DataModelScroll> aModels, UpgradeScreen.UpgradeSection aUpgradeSection, int aEnumTarget, bool aShowFinger)
    {
        int lSearchedInd = -1;
        for (int i = 0; i < aModels.Count; ++i)
        {
            if (aUpgradeSection == UpgradeScreen.UpgradeSection.Buff ||
                aUpgradeSection == UpgradeScreen.UpgradeSection.PowerUps ||
                aUpgradeSection == UpgradeScreen.UpgradeSection.Monster)
            {
                UpgradeScreen.UpgradableScrollData lModel = aModels[i].m_InfoModel as UpgradeScreen.UpgradableScrollData;
                if(lModel != null)
                {
                    if ((int)lModel.m_UpgradableConfig.m_CurveId == aEnumTarget)
                    {
                        lModel.m_ShowFinger = aShowFinger;
                        lSearchedInd = i;
                    }
                    else
                    {
                        lModel.m_ShowFinger = false;
                    }
                }
            }
            else if (aUpgradeSection == UpgradeScreen.UpgradeSection.Quest)
            {
                if (aEnumTarget >= 0 && aEnumTarget < aModels.Count)
                {
                    UpgradeScreen.QuestScrollData lQuestModel = aModels[aEnumTarget].m_InfoModel as UpgradeScreen.QuestScrollData;
                    if (lQuestModel != null)
                    {
                        lQuestModel.m_ShowFinger = aShowFinger;
                        lSearchedInd = aEnumTarget;
                    }
                }
            }
        }

        return lSearchedInd;
    }

    public void RefreshScrollList()
    {
        for (int i = 0; i < m_Scroll.Children.Count; i++)
        {
            ScrollableRenderer lRenderer = m_Scroll.Children[i].m_Model;
            UpgradeScreenBaseContent lContent = lRenderer as UpgradeScreenBaseContent;
            // Unity's bool conversion skips destroyed renderers, the cast skips other content
            // types, and inactive rows are not redrawn.
            if (lContent && lContent.gameObject.activeInHierarchy)
            {
                lContent.RefreshDisplay();
            }
        }
    }

    public abstract void SectionChanged(UpgradeScreen.UpgradeSection aUpgradeSection, int aEnumTarget, bool aShowFinger);
}
