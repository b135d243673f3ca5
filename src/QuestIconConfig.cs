using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The icon of each kind of quest: the sprite of the entry of the quest's type and restriction,
/// else of the entry of its type for any restriction, else the default sprite.
/// </summary>
public class QuestIconConfig : ScriptableObject
{
	[Serializable]
	public class QuestIcon
	{
		public EQuestType m_QuestType;
		/// <summary>
		/// New entries match every restriction unless this is cleared.
		/// </summary>
		public bool m_AnyRestriction = true;
		public EQuestRestriction m_QuestRestriction;
		public string m_SpriteName;
	}

	public string m_DefaultSpriteName;
	public List<QuestIcon> m_Icons = new List<QuestIcon>();

	public string GetQuestSpriteName(EQuestType aQuestType, EQuestRestriction aQuestRestriction)
	{
		// Only entries with m_AnyRestriction off can match exactly; the others are just the
		// fallback for their type.
		QuestIcon found = m_Icons.Find(icon => icon.m_QuestType == aQuestType && !icon.m_AnyRestriction && icon.m_QuestRestriction == aQuestRestriction);
		if (found == null)
		{
			found = m_Icons.Find(icon => icon.m_QuestType == aQuestType && icon.m_AnyRestriction);
		}
		return found != null ? found.m_SpriteName : m_DefaultSpriteName;
	}
}
