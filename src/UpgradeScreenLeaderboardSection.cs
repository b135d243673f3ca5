/*
 * Its section-change handler is empty, so switching sections never fills this list.
 */
using UnityEngine;

public class UpgradeScreenLeaderboardSection : UpgradeScreenSection {
	public override void SectionChanged(UpgradeScreen.UpgradeSection aUpgradeSection, int aEnumTarget = -1, bool aShowFinger = false)
	{
		
	}
}
