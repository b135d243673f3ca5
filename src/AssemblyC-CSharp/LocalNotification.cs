using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The notifications that the device shows while the game is closed. Refreshing cancels them
/// and, when the player allows notifications, schedules the reminder that new daily quests
/// are ready at the next midnight.
/// </summary>
public class LocalNotification : MonoSingleton<LocalNotification>
{
	public struct ScheduledNotification
	{
		public DateTime m_FireDate;
		public string m_Message;
	}

	private readonly List<ScheduledNotification> m_Scheduled = new List<ScheduledNotification>();

	public IList<ScheduledNotification> Scheduled
	{
		get { return m_Scheduled.AsReadOnly(); }
	}

	protected override void Init()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void RefreshLocalNotification()
	{
		m_Scheduled.Clear();
		if (PlayerProfile.IsInstantiated && PlayerProfile.Instance.EnableNotification)
		{
			m_Scheduled.Add(new ScheduledNotification
			{
				m_FireDate = DateTime.Today.AddDays(1),
				m_Message = LocManager.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_NOTIFICATION_NEW_QUESTS")
			});
		}
	}
}
