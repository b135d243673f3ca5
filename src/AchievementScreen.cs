/*
 * Returns from the achievement screen by restoring the game UI, then hiding itself.
 */
using UnityEngine;
using FrimaEngine;


public class AchievementScreen : UIScreen
{
	public void OnClickBack()
	{
		GameManager.Instance.ShowGameUI();
		ScreenManagerMobs.Instance.HideScreen(this);
	}

}
