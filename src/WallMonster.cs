/*
 * Wall monster that mostly defers to InterractiveObject. On spawn and eject it turns the teleport
 * effect to the monster's yaw with no roll, and on initialization it picks an emotion index from
 * the current world face's weather theme.
 */
using UnityEngine;

public class WallMonster : InterractiveObject
{
	public WallMonster()
	{
	}

	protected override void Clean()
	{
		base.Clean();
	}

	protected override void ComputeCollisionTile()
	{
		base.ComputeCollisionTile();
	}

	protected override void OnEnterSpawning()
	{
		base.OnEnterSpawning();
		// Keeps the effect's own x rotation, takes the monster's y and zeroes z.
		Vector3 l_Angles = m_TeleportInFXData.fx.transform.rotation.eulerAngles;
		l_Angles.y = transform.rotation.eulerAngles.y;
		l_Angles.z = 0.0f;
		m_TeleportInFXData.fx.transform.rotation =	Quaternion.Euler(l_Angles);
	}

	protected override void OnEnterEjecting()
	{
		base.OnEnterEjecting();
		Vector3 l_Angles = m_TeleportOutFXData.fx.transform.rotation.eulerAngles;
		l_Angles.y = transform.rotation.eulerAngles.y;
		l_Angles.z = 0.0f;
		m_TeleportOutFXData.fx.transform.rotation =	Quaternion.Euler(l_Angles);
	}
	
	protected override void OnEnterInitializing()
	{
		base.OnEnterInitializing();
		EWeatherTheme l_ThemeWeather = MonoSingleton<WorldManager>.Instance.GetCurrentWorldFace().m_WeatherTheme;
		int l_EmotionIndex = 0;
		// CANDY, WINTER, FOREST and VOLCANO map to emotions 0 to 3; any other theme keeps the
		// default of 0.
		switch(l_ThemeWeather)
		{
			case EWeatherTheme.CANDY :
			{
				l_EmotionIndex = 0;
				break; 
			}
			case EWeatherTheme.WINTER :
			{
				l_EmotionIndex = 1;
				break; 
			}
			case EWeatherTheme.FOREST :
			{
				l_EmotionIndex = 2;
				break; 
			}
			case EWeatherTheme.VOLCANO:
			{
				l_EmotionIndex = 3;
				break; 
			}
		}
		m_EmotionChanger.ChangeEmotion(l_EmotionIndex);
	}	

	protected override void OnEnterActive()
	{
		base.OnEnterActive();
	}

	protected override void OnUpdateActive()
	{
		base.OnUpdateActive();
	}
	
	protected override void OnExitActive()
	{
		base.OnExitActive();
	}
}
