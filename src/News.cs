/*
 * Holds one news entry, built either from a news template or from a quest template, and whether
 * the player has seen it. Title, Subtitle and Description look up localized text from whichever
 * template is set, checking the news template first. When neither template is set, they fall back
 * to fixed localization keys.
 */
using UnityEngine;

using FrimaEngine;

using com.garrarel.mobs.module.quest.template;
using com.garrarel.snowstorm.template;
using com.garrarel.mobs.module.news.template;

public class News
{
    public bool isFromQuest;
    public NewsTemplate m_Template;
    public QuestTemplate m_TemplateQuest;
    public bool m_Shown;

    public News()
    {
        isFromQuest = false;
        m_Template = null;
    }

    /// <summary>
    /// A null template leaves the defaults from the parameterless constructor, so the entry uses
    /// the fallback texts.
    /// </summary>
    public News(NewsTemplate aQT) : this() {
        if (aQT != null)
        {
            isFromQuest = false;
            m_Template = aQT;
            m_Shown = false;
        }            
    }

    /// <summary>
    /// Marks the entry as quest news; a null quest leaves isFromQuest false and both templates
    /// null.
    /// </summary>
    public News(QuestTemplate aQT) : this() {
        if (aQT != null)
        {
            m_TemplateQuest = aQT;
            isFromQuest = true;
            m_Shown = false;
        }
    }

    public string Title {
        get
        {   
            if (m_Template != null)
            {
                return MonoSingleton<LocManager>.Instance.GetString(m_Template.titleLocId.sectionName, m_Template.titleLocId.stringGuid);
            }
            else if(m_TemplateQuest != null)
            {                
                return MonoSingleton<LocManager>.Instance.GetString(m_TemplateQuest.nameLocId.sectionName, m_TemplateQuest.nameLocId.stringGuid); ;
            }
            else
            {
                return MonoSingleton<LocManager>.Instance.GetString("NEWS","NEWS_NOEL_EVENT");
            }            
        }
    }

    public string Subtitle {
        get
        {
            if (m_Template != null)
            {
                return MonoSingleton<LocManager>.Instance.GetString(m_Template.subtitleLocId.sectionName, m_Template.subtitleLocId.stringGuid);
            }
            else if(m_TemplateQuest != null)
            {                                
                // Quest news and template-less news share the same generic subtitle key.
                return MonoSingleton<LocManager>.Instance.GetString("NEWS", "NEWS_GENERIC_QUEST_NEWS_SUB");
            }
            else
            {
                return MonoSingleton<LocManager>.Instance.GetString("NEWS", "NEWS_GENERIC_QUEST_NEWS_SUB");
            }
        }
    }

    public string Description {
        get
        {
            if (m_Template != null)
            {
                return MonoSingleton<LocManager>.Instance.GetString(m_Template.textLocId.sectionName, m_Template.textLocId.stringGuid);
            }
            else if(m_TemplateQuest != null)
            {
                return MonoSingleton<LocManager>.Instance.GetString(m_TemplateQuest.descLocId.sectionName, m_TemplateQuest.descLocId.stringGuid);
            }
            else
            {
                return MonoSingleton<LocManager>.Instance.GetString("NEWS", "NEWS_TITLE_1");
            }
        }
    }
    
    /// <summary>
    /// Clears the seen flag so the entry can be offered again after a game reset.
    /// </summary>
    public virtual void OnResetGame()
    {        
        m_Shown = false;
    }
}
