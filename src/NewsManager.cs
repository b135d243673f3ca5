/*
 * Tracks which news entries the player has seen and shows them through the news popup. The list of
 * current news and the lookup by id come from AvailabilityManager. After VersioningManager is
 * ready, the manager registers with SaveManager, resets and loads. A save stores the ids of shown,
 * still-active entries; a load marks those ids as shown in AvailabilityManager's table. Each shown
 * news triggers a save and the m_OnNewsShown event.
 */
using com.garrarel.snowstorm.template;
using Ionic.Zlib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using FrimaEngine;

using com.garrarel.mobs.module.news.template;
using com.garrarel.mobs.module.quest.template;
using DG.Tweening;


using System.IO;

[FrimaManager]
public class NewsManager : MonoSingleton<NewsManager>, ISavable
{
    private const int SAVE_VERSION = 0;

    public MobsEvent m_OnNewsShown;

    /// <summary>
    /// Refers to AvailabilityManager.m_CurrentNews after OnResetData, so both share one list.
    /// </summary>
    private List<News> m_News;

    private bool m_Initialized;
    public bool Initialized {
        get {
            return m_Initialized;
        }
    }

    protected override void Init () {
        StartCoroutine("WaitForVersioningManagerReady");
    }

    /// <summary>
    /// Waits one frame at a time until VersioningManager is initialized, then registers with
    /// SaveManager, resets and loads; Initialized becomes true only after that.
    /// </summary>
    private IEnumerator WaitForVersioningManagerReady()
    {
        while (!VersioningManager.Instance.Initialized)
        {
            yield return null;
        }
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.NewsManager.ToString(), this);
        SaveManager.Instance.Reset(this);
        SaveManager.Instance.Load(this);
        m_Initialized = true;
    }

    public void OnSaveToCloud(string a_GuidSave) {
    }

    public string OnLoadToCloud() {
        string retString = string.Empty;
        return retString;
    }
    
    protected void OnDestroy()
    {
        if (SaveManager.IsInstantiated)
        {
            SaveManager.Instance.Unregister(this);
        }

        base.OnDestroy();
    }

    public void OnSaveToFile(BinaryWriter aBinWriter)
    {
        // Keeps only seen entries that have a template. The loop below then drops those
        // AvailabilityManager no longer reports as active, decrementing i so the item shifted into
        // the removed slot is checked.
        List<News> saveNews = m_News.FindAll((News tNews) => tNews.m_Shown && ((tNews.m_Template) != null || (tNews.m_TemplateQuest) != null));

        News news = null;
        for (int i = 0; i < saveNews.Count; ++i)
        {
            news = saveNews[i];
            if (news.m_Template != null)
            {
                if (!FrimaEngine.MonoSingleton<AvailabilityManager>.Instance.IsActive(news.m_Template.Id))
                    saveNews.RemoveAt(i--);
            }
            else if (news.m_TemplateQuest != null)
            {
                if (!FrimaEngine.MonoSingleton<AvailabilityManager>.Instance.IsActive(news.m_TemplateQuest.Id))
                    saveNews.RemoveAt(i--);
            }                
        }

        // The format is an int count followed by one template id per entry. For example, three
        // seen entries with one inactive write 2 and then two ids.
        aBinWriter.Write(saveNews.Count);
        saveNews.ForEach((News tNews) =>
        {
            if (tNews.m_Template != null)
            {
                aBinWriter.Write(tNews.m_Template.Id);
            }
            else if (tNews.m_TemplateQuest != null)
            {
                aBinWriter.Write(tNews.m_TemplateQuest.Id);
            }                
        });
    }

    /// <summary>
    /// Nothing is read when m_News is null. Otherwise each stored id is looked up, and a quest or
    /// news template id found in m_AllNews marks that entry as shown. Ids of other templates are
    /// read and ignored.
    /// </summary>
    public void OnLoadFromFile(BinaryReader aBinReader, int aVersion)
    {
        if (m_News != null)
        {
            int tCount = aBinReader.ReadInt32();
            for (int j = 0; j < tCount; ++j)
            {                
                string templateId = aBinReader.ReadString();                
                com.garrarel.snowstorm.template.Template template = com.garrarel.snowstorm.template.TemplateManager.Instance.GetTemplate(templateId);

                if (template is com.garrarel.mobs.module.quest.template.QuestTemplate)
                {                    
                    if (MonoSingleton<AvailabilityManager>.Instance.m_AllNews.ContainsKey(templateId))
                    {
                        MonoSingleton<AvailabilityManager>.Instance.m_AllNews[templateId].m_Shown = true;
                    }
                    continue;
                }
                else if (template is com.garrarel.mobs.module.news.template.NewsTemplate)
                {                    
                    if (MonoSingleton<AvailabilityManager>.Instance.m_AllNews.ContainsKey(templateId))
                    {
                        MonoSingleton<AvailabilityManager>.Instance.m_AllNews[templateId].m_Shown = true;
                    }
                    continue;
                }
            }
        }
    }

    public void ShowNews(string aIdNews, System.Action<bool> aCallback = null)
    {
        News news = null;
        
        // The id must be both active and present in m_AllNews; otherwise nothing is shown.
        if (MonoSingleton<AvailabilityManager>.Instance.IsActive(aIdNews) && MonoSingleton<AvailabilityManager>.Instance.m_AllNews.ContainsKey(aIdNews))
        {
            news = MonoSingleton<AvailabilityManager>.Instance.m_AllNews[aIdNews];
        }

        if (news != null)
        {            
            // Only quest news carries a reward and a quest; both are looked up in m_AllQuests by
            // the quest template id.
            int goldGained = news == null ||
                                news.m_TemplateQuest == null ? 0 :
                             MonoSingleton<AvailabilityManager>.Instance.m_AllQuests[news.m_TemplateQuest.Id].m_Reward;

            Quest questInNews = news == null ||
                                news.m_TemplateQuest == null ? null :                                
                                MonoSingleton<AvailabilityManager>.Instance.m_AllQuests[news.m_TemplateQuest.Id];

            // The time left passed to the popup is the news template's end date minus the current
            // UTC time.
            PopupManagerMobs.Instance.ShowNewsPopup(news.Title, news.Subtitle, news.Description,
            MonoSingleton<AvailabilityManager>.Instance.EndDate(news.m_Template) - DateTime.UtcNow, goldGained, aCallback, questInNews);

            news.m_Shown = true;

            SaveManager.Instance.Save(this);
            m_OnNewsShown.Invoke();
        }
    }

    public void ShowNextNews(System.Action aCallback, System.Func<News, bool> aNewsFilter)
    {
        if (m_News != null && m_News.Count > 0)
        {
            // Picks the first unseen entry that passes the filter. If none is found, it picks a
            // random entry that passes the filter, and if none passes, a random entry from the
            // whole list. aNewsFilter is called directly, so it must not be null.
            News news = m_News.Find((News tNews) => { return !tNews.m_Shown && aNewsFilter(tNews); });

            if (news == null)
            {
                List<News> potentialNews = m_News.FindAll((News tNews) => aNewsFilter(tNews));
                if (potentialNews.Count > 0)
                {
                    news = potentialNews[UnityEngine.Random.Range(0, potentialNews.Count)];
                }
                else
                {
                    news = m_News[UnityEngine.Random.Range(0, m_News.Count)];
                }
            }

            if (news != null)
            {
                int goldGained = news == null ||
                                news.m_TemplateQuest == null ? 0 :
                               MonoSingleton<AvailabilityManager>.Instance.m_AllQuests[news.m_TemplateQuest.Id].m_Reward;

                Quest questInNews = news == null ||
                                news.m_TemplateQuest == null ? null :
                                MonoSingleton<AvailabilityManager>.Instance.m_AllQuests[news.m_TemplateQuest.Id];
                
                PopupManagerMobs.Instance.ShowNewsPopup(news.Title, news.Subtitle, news.Description,
                    FrimaEngine.MonoSingleton<AvailabilityManager>.Instance.EndDate(news.m_Template) - DateTime.UtcNow,
                    goldGained,
                    (bool x) => { aCallback(); },
                    questInNews);

                news.m_Shown = true;

                SaveManager.Instance.Save(this);
                m_OnNewsShown.Invoke();
            }
        }
    }

    public bool AllShown(System.Func<News, bool> aNewsFilter = null)
    {
        // True when there is no list, or when no unseen entry matches; a null filter matches every
        // entry.
        return m_News != null ? !m_News.Any((News tNews) => !tNews.m_Shown && (aNewsFilter == null || aNewsFilter(tNews))) : true;
    }

    public void OnGo(bool aGo = true)
    {

    }

    private void ManageTemplates()
    {
        m_News = FrimaEngine.MonoSingleton<AvailabilityManager>.Instance.m_CurrentNews;
    }

    /// <summary>
    /// Exists news  with a passed filter method.
    /// </summary>
    /// <returns><c>true</c>, if news was existed, <c>false</c> otherwise.</returns>
    /// <param name="aFilterMethod">A filter method.</param>
    public bool ExistsNews(Func<News, bool> aFilterMethod)
    {
        // Reads AvailabilityManager's current list directly rather than m_News, so it works before
        // OnResetData has run.
        List<News> lNews = FrimaEngine.MonoSingleton<AvailabilityManager>.Instance.m_CurrentNews;

        for(int i = 0; i < lNews.Count; ++i)
        {
            var found = aFilterMethod(lNews[i]);
            if (found)
            {
                return true;
            }
        }

        return false;
    }

    public void OnResetData()
    {
        // The empty list is replaced right away by ManageTemplates.
        m_News = new List<News>();
        ManageTemplates();
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    public bool ReachedObjective(Quest aQuest)
    {
        return aQuest.ReachedObjective();
    }
}
