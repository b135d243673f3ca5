/*
 * Shows a countdown to local midnight for pending quests, refreshed every second by a coroutine
 * that Show starts and Hide stops.
 */
using System;
using System.Collections;
using UnityEngine;
using FrimaEngine;
using com.garrarel.mobs.module.commons.template;

public class UpgradeScreenQuestPendingContent : UpgradeScreenBaseContent {
	public UILabel m_Description;

	private Coroutine m_RefreshTime;

	public override void Show (UpgradeScreen.ScrollData aScrollData)
	{
		base.Show (aScrollData);
		m_RefreshTime = StartCoroutine (RefreshTime ());
	}

	public override void Hide ()
	{
		// Stops the coroutine handle stored by Show.
		StopCoroutine (m_RefreshTime);
		base.Hide ();
	}

	private IEnumerator RefreshTime ()
	{
		while (true) {
			// Example: at 22:30:15 this gives 1*3600 + 29*60 + 45 = 5385 seconds; at 00:00:00 it
			// gives 86400.
			float secondsTilMidnight = ((23 - DateTime.Now.Hour) * 60 * 60) + ((59 - DateTime.Now.Minute) * 60) + (60 - DateTime.Now.Second);
			if (secondsTilMidnight > 0) { 
				string output = MonoSingleton<LocManager>.Instance.FormatTimeSpan (TimeSpan.FromSeconds (secondsTilMidnight), 0);
				m_Description.text = MonoSingleton<LocManager>.Instance.GetString (LocData.SECTION_QUESTS, "QUESTS_AVAILABILITY_COUNTDOWN", output);
			} else {
				m_Description.text = string.Empty;
			}

			yield return new WaitForSeconds (1);
		}
	}
}
