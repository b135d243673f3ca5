/*
 * Blends scene fog and a skybox gradient from three sources and pushes the result into Unity's
 * RenderSettings. The sources are the current world face's base atmosphere, a weather system
 * chosen from a ScriptableObject config, and a fixed space atmosphere. WorldManager rotation
 * events drive the changes: when a rotation starts, the weather effects are released, and when it
 * completes, the new face's weather is looked up and tweened in. Each UpdateManager call advances
 * the weather tween and the face-to-face atmosphere tween. Only when something changed does it
 * rebuild the combined atmosphere and write it to the renderer. InitManager must run before
 * UpdateManager, since the update reads the WorldManager reference and the atmosphere objects it
 * creates.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;

[System.Serializable]
public class AtmosphereData
{
	public float m_FogDensity = 0.004f;
	public float m_FogStart = 240f;
	public float m_FogEnd = 460f;
	public Color32 m_FogColor;

	public Color32 m_SkyboxCenterColor;
	public Color32 m_SkyboxOuterColor;
	public float m_SkyboxGradientPower = 2.37f;
	public float m_SkyboxGradientOffset;

	public AtmosphereData()
	{
	}

	/// <summary>
	/// Copies every field into a new instance. Color32 is a struct, so the new object shares no
	/// state with the source and can be tweened in place.
	/// </summary>
	public AtmosphereData Clone()
	{
		return new AtmosphereData()
		{
			m_FogColor = m_FogColor,
				m_FogDensity = m_FogDensity,
				m_FogStart = m_FogStart,
				m_FogEnd = m_FogEnd,
				m_SkyboxCenterColor = m_SkyboxCenterColor,
				m_SkyboxOuterColor = m_SkyboxOuterColor,
				m_SkyboxGradientPower = m_SkyboxGradientPower,
				m_SkyboxGradientOffset = m_SkyboxGradientOffset
		};
	}
}

[System.Serializable]
public class WeatherTheme
{
	public EWeatherTheme m_WeatherTheme;
	public List<WeatherSystem> m_WeatherSystem;
}

[System.Serializable]
public class WeatherSystem
{
	public EWeatherSystem m_WeatherSystem;

	public List<EWeatherFX> m_FX;

	public AtmosphereData m_AtmosphereData;

	[Range(0,1)]
	public float m_AtmosphereOverrideForce = 0.5f;

	public WeatherSystem()
	{

	}

	/// <summary>
	/// The FX list is copied with GetRange and the atmosphere is cloned, so changing the copy never
	/// touches a config asset. Both fields must be non-null here.
	/// </summary>
	public WeatherSystem Clone()
	{
		return new WeatherSystem()
		{
			m_WeatherSystem = m_WeatherSystem,
				m_FX = m_FX.GetRange(0, m_FX.Count),
				m_AtmosphereOverrideForce = m_AtmosphereOverrideForce,
				m_AtmosphereData = m_AtmosphereData.Clone()
		};
	}
}

public class WeatherConfig : ScriptableObject 
{
	public List<WeatherTheme> m_Theme;

	/// <summary>
	/// Returns the config's own instance, not a copy, so callers must not write into it. If several
	/// themes share the same enum value, they are searched in order and the first matching system
	/// wins. Returns null when nothing matches.
	/// </summary>
	public WeatherSystem GetWeatherSystemByTheme(EWeatherTheme aTheme, EWeatherSystem aSystem)
	{
		for(int i=0; i<m_Theme.Count; i++)
		{
			if(m_Theme[i].m_WeatherTheme == aTheme)
			{
				for(int j=0; j<m_Theme[i].m_WeatherSystem.Count; j++)
				{
					if(m_Theme[i].m_WeatherSystem[j].m_WeatherSystem == aSystem)
					{
						return m_Theme[i].m_WeatherSystem[j];
					}
				}
			}
		}
		return null;
	}
}

public class WeatherManager : MonoSingleton<WeatherManager>, IManager
{
	public delegate void OnManagerReady();
	public event OnManagerReady OnManagerReadyEvent;
	
	public WeatherConfig m_Config;

	private bool                    m_ForceUpdate;
	public bool ForceUpdate {
		get { return m_ForceUpdate; }
		set { m_ForceUpdate = value; }
	}

	private bool                    m_Initialized = false;
	private WorldManager 			m_WorldManager;

	private List<GameObject>		m_ActiveWeatherFX;

	/// <summary>
	/// The tween runs from a snapshot of the current weather to a config instance and writes into
	/// m_ActualWeatherSystem, which is a private copy.
	/// </summary>
	private WeatherSystem 			m_FromWeatherSystem;
	private WeatherSystem 			m_ToWeatherSystem;
	private WeatherSystem 			m_ActualWeatherSystem;

	private AtmosphereData 			m_ActualAtmosphere;
	private AtmosphereData			m_ActualAtmosphereAndWeather;
	public AtmosphereData 			m_SpaceAtmosphere;

	/// <summary>
	/// Starts at -1 so that the first update sees a different camera ratio and refreshes the
	/// atmosphere.
	/// </summary>
	private float 					m_SpaceGameCameraRatio = -1;
	/// <summary>
	/// Length of a weather tween in seconds. m_WeatherSystemTweenTime counts up to it, and equality
	/// means idle.
	/// </summary>
	private float 					m_WeatherSystemTweenTimer = 4f;
	private float 					m_WeatherSystemTweenTime;

	protected override void Init()
	{
	}

	public void InitManager()
	{
		m_WorldManager = WorldManager.Instance;
		m_WorldManager.OnRotationStartedEvent += new WorldManager.OnRotationStarted(OnWorldRotationStarted);
		m_WorldManager.OnRotationCompletedEvent += new WorldManager.OnRotationCompleted(OnWorldRotationCompleted);

		PlayerProfile.Instance.QualityChangedEvent += PlayerProfile_QualityChangedEvent;

		m_ActiveWeatherFX = new List<GameObject>();

		WorldFace worldFace = m_WorldManager.GetWorldFaceById(m_WorldManager.CurrentWorldFaceId);
		m_ActualAtmosphere = worldFace.m_AtmosphereData.Clone();
		// Starts idle, so no weather tween runs when the face has no weather system.
		m_WeatherSystemTweenTime = m_WeatherSystemTweenTimer;
		m_ActualAtmosphereAndWeather = m_ActualAtmosphere.Clone();

		if(worldFace.m_WeatherSystem.Count > 0)
		{
			WeatherSystem ws = m_Config.GetWeatherSystemByTheme(worldFace.m_WeatherTheme, worldFace.m_WeatherSystem[0]);
			// Assigned before SetWeatherSystem so that its null branch is skipped, meaning the
			// weather does not fade in from zero force at start-up.
			m_ActualWeatherSystem = ws;

			SetWeatherSystem(ws);
			m_ToWeatherSystem = ws;
			m_FromWeatherSystem = ws;
			// From and to end up as the same config instance, so the 4 s tween started by
			// SetWeatherSystem produces no visible change. The actual system is then replaced by a
			// clone so the tween writes into a copy, not the asset.
			m_ActualWeatherSystem = ws.Clone();
		}
		
		RefreshAtmosphere();
		
		m_Initialized = true;

		if(this.OnManagerReadyEvent != null)
		{
			OnManagerReadyEvent();
		}
	}

	/// <summary>
	/// Each registered effect is turned on only for high quality. Effects already disposed are no
	/// longer in the list and are not toggled.
	/// </summary>
	private void PlayerProfile_QualityChangedEvent(bool aHQ)
	{
		for(int i=0; i<m_ActiveWeatherFX.Count; i++)
		{
			m_ActiveWeatherFX[i].SetActive(aHQ);
		}
	}

	public void CleanupBeforeSceneClosure()
	{
		if(PlayerProfile.IsInstantiated)
		{
			PlayerProfile.Instance.QualityChangedEvent -= PlayerProfile_QualityChangedEvent;
		}

		// Destroys effects immediately rather than fading them, since the scene is closing.
		DisposeActiveWeatherFX(false);
	}

	public bool Initialized
	{
		get{ return m_Initialized; }
	}

	protected void OnDestroy()
	{
		if(PlayerProfile.IsInstantiated)
		{
			PlayerProfile.Instance.QualityChangedEvent -= PlayerProfile_QualityChangedEvent;
		}

		if(m_WorldManager != null)
		{
			// Removing a new delegate instance works because delegates compare equal by target and
			// method.
			m_WorldManager.OnRotationStartedEvent -= new WorldManager.OnRotationStarted(OnWorldRotationStarted);
			m_WorldManager.OnRotationCompletedEvent -= new WorldManager.OnRotationCompleted(OnWorldRotationCompleted);
			m_WorldManager = null;
		}

		DisposeActiveWeatherFX(false);

		m_ActiveWeatherFX = null;
		m_ActualAtmosphere = null;
		m_ToWeatherSystem = null;
		m_FromWeatherSystem = null;
		m_ActualWeatherSystem = null;
		OnManagerReadyEvent = null;
		m_Initialized = false;
		base.OnDestroy();
	}

	public void UpdateManager(float aDeltaTime)
	{
		// ForceUpdate is not cleared here. While true, it forces a refresh on every call.
		bool needUpdate = m_ForceUpdate;

		// needed when world weather is changed
		if(m_WeatherSystemTweenTime < m_WeatherSystemTweenTimer)
		{
			if(!GameManager.Instance.IsGamePaused)
			{
				// Uses Time.deltaTime rather than the aDeltaTime parameter. While the game is
				// paused, the timer stands still, but the tween is still recomputed and a refresh
				// still happens.
				m_WeatherSystemTweenTime += Time.deltaTime;
			}
			if(m_WeatherSystemTweenTime > m_WeatherSystemTweenTimer)
			{
				// Clamps so the last step lands exactly at ratio 1. For example, 3.9 + 0.2 = 4.1
				// becomes 4, giving ratio 1. On the next call the condition is false and the tween
				// stops.
				m_WeatherSystemTweenTime = m_WeatherSystemTweenTimer;
			}

			TweenWeatherSystem(m_WeatherSystemTweenTime / m_WeatherSystemTweenTimer, m_FromWeatherSystem, m_ToWeatherSystem, m_ActualWeatherSystem);
			needUpdate = true;
		}
		
		// needed when the world is rotating
		if(m_WorldManager.IsRotating)
		{
			AtmosphereData from = m_WorldManager.GetWorldFaceById(m_WorldManager.PreviousWorldFaceId).m_AtmosphereData;
			AtmosphereData to = m_WorldManager.GetWorldFaceById(m_WorldManager.CurrentWorldFaceId).m_AtmosphereData;
			float ratio = m_WorldManager.GetRotationRatio();

			// Rewrites the base face atmosphere between the previous and current faces by rotation
			// progress. Any weather is layered on later.
			TweenAtmosphere(from, to, m_ActualAtmosphere, ratio);

			needUpdate = true;
		}

		// needed when space ship view is open
		float ratioSpaceGameCamera = FrimaEngine.MonoSingleton<CameraManager>.Instance.GetSpaceGameCameraRatio();
		// Exact float comparison means any change in camera ratio, however small, triggers a
		// refresh.
		if(needUpdate || ratioSpaceGameCamera != m_SpaceGameCameraRatio)
		{
			needUpdate = true;
			m_SpaceGameCameraRatio = ratioSpaceGameCamera;
		}

		if(needUpdate)
		{
			CombineAtmosphereAndWeather(m_ActualAtmosphereAndWeather, m_ActualAtmosphere, m_ActualWeatherSystem);

			// Blends toward the space atmosphere in place. This is valid because each field is
			// read from the source before the same field is written.
			TweenAtmosphere(m_ActualAtmosphereAndWeather, m_SpaceAtmosphere, m_ActualAtmosphereAndWeather, m_SpaceGameCameraRatio);

			RefreshAtmosphere();
		}
	}

	/// <summary>
	/// Restarts the tween from a snapshot of the current blended weather. A change during a running
	/// tween therefore continues from the values on screen instead of jumping. Effects already in
	/// the active list are kept; they are only released on rotation start or cleanup.
	/// </summary>
	public void SetWeatherSystem(WeatherSystem aWeatherSystem)
	{
		m_WeatherSystemTweenTime = 0f;
		if(m_ActualWeatherSystem == null)
		{
			// With no current weather, the tween starts from zero override force, so the weather
			// fades in over the base atmosphere.
			m_ActualWeatherSystem = aWeatherSystem.Clone();
			m_ActualWeatherSystem.m_AtmosphereOverrideForce = 0f;
		}
		m_FromWeatherSystem = m_ActualWeatherSystem.Clone();
		m_ToWeatherSystem = aWeatherSystem;

		for(int i=0; i<aWeatherSystem.m_FX.Count; i++)
		{
			AddWeatherFX(aWeatherSystem.m_FX[i]);
		}
	}

	private void TweenWeatherSystem(float aTimeRatio, WeatherSystem aFrom, WeatherSystem aTo, WeatherSystem aOutput)
	{
		// Only the force and the atmosphere are tweened. The FX list of the output is left as it
		// is.
		aOutput.m_AtmosphereOverrideForce = Mathf.Lerp(aFrom.m_AtmosphereOverrideForce, aTo.m_AtmosphereOverrideForce, aTimeRatio);
		TweenAtmosphere(aFrom.m_AtmosphereData, aTo.m_AtmosphereData, aOutput.m_AtmosphereData, aTimeRatio);
	}

	private void AddWeatherFX(EWeatherFX aWeatherFX)
	{
		WorldFace worldFace = m_WorldManager.GetWorldFaceById(m_WorldManager.CurrentWorldFaceId);
		// The instance is placed in the list only if the instantiated object casts to GameObject.
		GameObject prefab = Instantiate(WeatherFXEnumMapper.Value[aWeatherFX].target) as GameObject;
		bool wantHQVFX = PlayerProfile.Instance.Quality == PlayerProfile.MobQuality.HIGH;

		if(prefab != null)
		{
			prefab.transform.parent = worldFace.gameObject.transform;
			// Set after parenting, so the effect sits at the world origin, not at the face's local
			// origin.
			prefab.transform.position = Vector3.zero;
			prefab.SetActive(wantHQVFX);
			m_ActiveWeatherFX.Add(prefab);
		}
	}

	// fade out when asked, otherwise destroy
	private void DisposeActiveWeatherFX(bool aFadeOut = false)
	{
		if(m_ActiveWeatherFX != null)
		{
			for(int i=0; i<m_ActiveWeatherFX.Count; i++)
			{
				if(aFadeOut)
				{
					// Leaves each object alive with a WaitForParticleSystemAndDestroy component
					// instead of destroying it at once. The list is cleared either way, so quality
					// changes no longer reach these objects.
					m_ActiveWeatherFX[i].AddComponent<WaitForParticleSystemAndDestroy>();
				}
				else
				{
					Destroy(m_ActiveWeatherFX[i]);
				}
			}

			m_ActiveWeatherFX.Clear();
		}
	}

	// aRatio: shared by both fog and skybox components
	private void TweenAtmosphere(AtmosphereData aFrom, AtmosphereData aTo, AtmosphereData aOutput, float aRatio)
	{
		aOutput.m_FogColor = Color32.Lerp(aFrom.m_FogColor, aTo.m_FogColor, aRatio);
		aOutput.m_FogStart = Mathf.Lerp(aFrom.m_FogStart, aTo.m_FogStart, aRatio);
		aOutput.m_FogEnd = Mathf.Lerp(aFrom.m_FogEnd, aTo.m_FogEnd, aRatio);
		aOutput.m_FogDensity = Mathf.Lerp(aFrom.m_FogDensity, aTo.m_FogDensity, aRatio);

		aOutput.m_SkyboxCenterColor = Color32.Lerp(aFrom.m_SkyboxCenterColor, aTo.m_SkyboxCenterColor, aRatio);
		aOutput.m_SkyboxOuterColor = Color32.Lerp(aFrom.m_SkyboxOuterColor, aTo.m_SkyboxOuterColor, aRatio);
		aOutput.m_SkyboxGradientPower = Mathf.Lerp(aFrom.m_SkyboxGradientPower, aTo.m_SkyboxGradientPower, aRatio);
		aOutput.m_SkyboxGradientOffset = Mathf.Lerp(aFrom.m_SkyboxGradientOffset, aTo.m_SkyboxGradientOffset, aRatio);
	}

	private void CombineAtmosphereAndWeather(AtmosphereData aOutputAtmosphere, AtmosphereData aAtmosphere, WeatherSystem aWeather)
	{
		if(aWeather == null)
		{
			// With no weather, a tween of the atmosphere onto itself at ratio 0 simply copies it
			// into the output.
			TweenAtmosphere(aAtmosphere, aAtmosphere, aOutputAtmosphere, 0f);
			return;
		}

		float force = aWeather.m_AtmosphereOverrideForce;

		// Fog
		aOutputAtmosphere.m_FogColor = MergeColorWithForce(aAtmosphere.m_FogColor, aWeather.m_AtmosphereData.m_FogColor, force);

		// A straight weighted mix by force. For example, base 240 and weather 100 at force 0.5
		// give 170.
		float val = aAtmosphere.m_FogStart * (1-force) + aWeather.m_AtmosphereData.m_FogStart * force;
		aOutputAtmosphere.m_FogStart = val;

		val = aAtmosphere.m_FogEnd * (1-force) + aWeather.m_AtmosphereData.m_FogEnd * force;
		aOutputAtmosphere.m_FogEnd = val;
		
		val = aAtmosphere.m_FogDensity * (1-force) + aWeather.m_AtmosphereData.m_FogDensity * force;
		aOutputAtmosphere.m_FogDensity = val;

		// SKYBOX
		Color32 color = MergeColorWithForce(aAtmosphere.m_SkyboxCenterColor, aWeather.m_AtmosphereData.m_SkyboxCenterColor, force);
		aOutputAtmosphere.m_SkyboxCenterColor = color;

		color = MergeColorWithForce(aAtmosphere.m_SkyboxOuterColor, aWeather.m_AtmosphereData.m_SkyboxOuterColor, force);
		aOutputAtmosphere.m_SkyboxOuterColor = color;
		
		val = aAtmosphere.m_SkyboxGradientPower * (1-force) + aWeather.m_AtmosphereData.m_SkyboxGradientPower * force;
		aOutputAtmosphere.m_SkyboxGradientPower = val;
		
		val = aAtmosphere.m_SkyboxGradientOffset * (1-force) + aWeather.m_AtmosphereData.m_SkyboxGradientOffset * force;
		aOutputAtmosphere.m_SkyboxGradientOffset = val;
	}

	private void RefreshAtmosphere()
	{
		RenderSettings.fogColor = m_ActualAtmosphereAndWeather.m_FogColor;
		RenderSettings.fogStartDistance = m_ActualAtmosphereAndWeather.m_FogStart;
		RenderSettings.fogEndDistance = m_ActualAtmosphereAndWeather.m_FogEnd;
		RenderSettings.fogDensity = m_ActualAtmosphereAndWeather.m_FogDensity;

		// Writes into the shared skybox material, so every user of that material sees these
		// values.
		RenderSettings.skybox.SetColor("_CenterColor", m_ActualAtmosphereAndWeather.m_SkyboxCenterColor);
		RenderSettings.skybox.SetColor("_OuterColor", m_ActualAtmosphereAndWeather.m_SkyboxOuterColor);
		RenderSettings.skybox.SetFloat("_GradientPower", m_ActualAtmosphereAndWeather.m_SkyboxGradientPower);
		RenderSettings.skybox.SetFloat("_GradientOffset", m_ActualAtmosphereAndWeather.m_SkyboxGradientOffset);
	}

	/// <summary>
	/// The byte cast truncates: 255 × 0.5 + 0 gives 127.5, which becomes 127. Alpha is never set,
	/// so the result has alpha 0.
	/// </summary>
	private Color32 MergeColorWithForce(Color32 aColor1, Color32 aColor2, float aForce)
	{
		return new Color32
		{
			r = (byte)((float)aColor1.r * (1-aForce) + (float)aColor2.r * aForce),
			g = (byte)((float)aColor1.g * (1-aForce) + (float)aColor2.g * aForce),
			b = (byte)((float)aColor1.b * (1-aForce) + (float)aColor2.b * aForce)
		};
	}

	private void OnWorldRotationStarted(int aPreviousWorldFaceId, int aCurrentWorldFaceId)
	{
		DisposeActiveWeatherFX(true);
	}

	private void OnWorldRotationCompleted(int aCurrentWorldFaceId)
	{
		WorldFace worldFace = m_WorldManager.GetWorldFaceById(aCurrentWorldFaceId);
		// When the new face has no weather system, nothing is called, and the previous weather
		// values keep blending in.
		if(worldFace.m_WeatherSystem.Count > 0)
		{
			WeatherSystem ws = m_Config.GetWeatherSystemByTheme(worldFace.m_WeatherTheme, worldFace.m_WeatherSystem[0]);
			SetWeatherSystem(ws);
		}
	}
}

public class WeatherFXEnumMapper : EnumMapper<EWeatherFX, RData> 
{
	private static WeatherFXEnumMapper m_Mapper = null;
	public static WeatherFXEnumMapper Value
	{
		get 
		{
			// The mapper is loaded through RData on first access, then cached statically for later
			// calls.
			if(m_Mapper == null)
			{
				m_Mapper = new RData("71fcd8d04e906714b9b92abbc00051e9").target as WeatherFXEnumMapper;
			}
			
			return m_Mapper;
		}
	}
	
	public static RData GetValue(EWeatherFX aKey)
	{
		return Value[aKey]; 
	}
}
