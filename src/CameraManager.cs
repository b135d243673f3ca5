/*
 * Moves the game camera between fixed viewpoints, either by snapping instantly or by coroutine
 * tweens that ease position, rotation and field of view toward poses from a CameraBounds object or
 * the main-level-selector transform. Initialize must run first: it takes the camera and bounds
 * from GameManager, and almost every view method dereferences them. Clean clears both, which also
 * turns Initialized false. Several tweens write the shared m_From/m_To fields or the space/game
 * timer when they start, so a tween started while another runs replaces the values the first one
 * reads each frame. Many tweens toggle the sky effect through GameManager, and Init turns the
 * serialized blur and fade delay arrays into dictionaries keyed by screen moment.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FrimaEngine;

[FrimaManager]
public class CameraManager : MonoSingleton<CameraManager>
{
	/// <summary>
	/// Set by Initialize and cleared by Clean; Initialized reports whether it is set.
	/// </summary>
	private Camera m_ActiveCamera;
	private CameraBounds m_CameraBounds;
	/// <summary>
	/// Duration in seconds of both the space-to-game and game-to-space tweens;
	/// m_TweenFromSpaceToGameTime is the elapsed time they share, and each resets it to 0 when it
	/// starts.
	/// </summary>
	private float m_TweenFromSpaceToGameTimer = 2.0f;
	private float m_TweenFromSpaceToGameTime = 0.0f;

	// Parameter for Camera View in Main Menu
	public Transform m_ViewFromMainLevelSelector;
	public float m_FoVFromMainLevelSelector;
	/// <summary>
	/// Target field of view for every tween except TweenToMainLevelSelector, which uses
	/// m_FoVFromMainLevelSelector instead.
	/// </summary>
	private float m_NormalFoV = 52f;

	// Camera position.
	private Vector3 m_FromPosition;
	/// <summary>
	/// Start and end poses written at the start of the space, game and in-game menu tweens and read
	/// on every frame of their loops.
	/// </summary>
	private Vector3 m_ToPosition;

	// Camera rotation.
	private Quaternion m_FromRotation;
	private Quaternion m_ToRotation;

    public Shader blurShader;
    public float m_BlurStrength;
    public Dictionary<string, float> m_BlurDelays;
    /// <summary>
    /// Inspector-editable pair; Init copies each one into m_BlurDelays or m_FadeDelays, with
    /// Screen_Moment as the key and Animation_Delay as the value.
    /// </summary>
    [System.Serializable] public struct AnimDuration
    {
        public string Screen_Moment;
        public float Animation_Delay;
    }

    public AnimDuration[] m_EditorOnly_Blur_Delays;

    public Dictionary<string, float> m_FadeDelays;
    public AnimDuration[] m_EditorOnly_Fade_Delays;

    /// <summary>
    /// Handle of the running HomeMenuHover coroutine, kept so StartMenuHover can stop an earlier
    /// one before starting a new one.
    /// </summary>
    private Coroutine m_MenuHoverRoutine;

	/*
	===============================================================================================
	INIT
	===============================================================================================
	*/
    public void Init2()
    {
        // Public entry point that runs the protected Init, which rebuilds the delay dictionaries.
        Init();
    }

    /// <summary>
    /// Copies by indexer assignment, so a repeated Screen_Moment keeps the last entry's delay and a
    /// rerun overwrites existing keys instead of throwing; the dictionaries are created only when
    /// null, so entries from earlier calls remain.
    /// </summary>
    protected override void Init()
    {
        if (m_BlurDelays == null)
            m_BlurDelays = new Dictionary<string, float>();

        foreach (AnimDuration ad in m_EditorOnly_Blur_Delays)
        {
            m_BlurDelays[ad.Screen_Moment] = ad.Animation_Delay;
        }

        if (m_FadeDelays == null)
            m_FadeDelays = new Dictionary<string, float>();

        foreach (AnimDuration ad in m_EditorOnly_Fade_Delays)
        {
            m_FadeDelays[ad.Screen_Moment] = ad.Animation_Delay;
        }
    }

	/// <summary>
	/// Returns the camera's GameObject, which requires m_ActiveCamera to have been set by
	/// Initialize.
	/// </summary>
	public GameObject ActiveCamera
	{
		get
		{
			return m_ActiveCamera.gameObject;
		}
	}

	/// <summary>
	/// Reads camera and bounds from GameManager, so those fields must be assigned before this runs,
	/// and then rebuilds the delay dictionaries.
	/// </summary>
	public void Initialize()
	{
		m_ActiveCamera = GameManager.Instance.m_GameCamera;
		m_CameraBounds = GameManager.Instance.m_GameCameraBounds;
		Init();
	}

	/// <summary>
	/// Drops the references only; Initialized becomes false, and the view methods need Initialize
	/// to run again before use.
	/// </summary>
	public void Clean()
	{
		m_ActiveCamera = null;
		m_CameraBounds = null;
    }

	
	/*
	===============================================================================================
	PROPERTIES
	===============================================================================================
	*/
	public bool Initialized
	{
		get
		{
			return this.m_ActiveCamera != null;
		}
	}

	
	/*
	===============================================================================================
	SET VIEW
	===============================================================================================
	*/
	public void SetHomeMenuView()
	{
		// Snaps instantly to the ViewFromSpace pose without changing the field of view or the sky
		// effect.
		m_ActiveCamera.GetComponent<Camera>().transform.position = m_CameraBounds.m_ViewFromSpace.position;
		m_ActiveCamera.GetComponent<Camera>().transform.rotation = m_CameraBounds.m_ViewFromSpace.rotation;
	}

	public void SetGameView()
	{
		// Instant snap to the in-game pose; the field of view is left as is.
		m_ActiveCamera.GetComponent<Camera>().transform.position = m_CameraBounds.m_ViewFromGame.position;
		m_ActiveCamera.GetComponent<Camera>().transform.rotation = m_CameraBounds.m_ViewFromGame.rotation;
	}


	private void SetSkyEffect(bool aEnabled)
	{
		GameManager.Instance.SetSkyEffect(aEnabled);
	}


	/*
	===============================================================================================
	GET CAMERA DIRECTION
	===============================================================================================
	*/
	public float GetSpaceGameCameraRatio()
	{
		// Returns 0 when the camera is as close to the world cube as the game view and 1 when it
		// is as far as the space view, clamping distances outside that range; only distance
		// counts, not direction. Example: with the game view 10 units from the cube, the space
		// view 50 and the camera 30, the result is (30 - 10) / 40 = 0.5, while a camera at 5 is
		// clamped to 10 and gives 0.
		Vector3 worldPos = WorldManager.Instance.m_WorldCube.transform.position;
		Vector3 cameraPos = m_ActiveCamera.transform.position;
		float dist = Vector3.Distance(cameraPos, worldPos);
		float distFromGame = Vector3.Distance(m_CameraBounds.m_ViewFromGame.position, worldPos);
		float distFromSpace = Vector3.Distance(m_CameraBounds.m_ViewFromSpace.position, worldPos);
		
		if (dist < distFromGame)
		{
			dist = distFromGame;
		}
		
		else if (dist > distFromSpace)
		{
			dist = distFromSpace;
		}

		return (dist - distFromGame) / (distFromSpace - distFromGame);
	}



	/*
	===============================================================================================
	COROUTINE	
	===============================================================================================
	*/
	public void StartMenuHover()
	{
		// Stops any earlier hover first so that only one coroutine moves the camera.
		StopMenuHover();
		m_MenuHoverRoutine = StartCoroutine(HomeMenuHover());
	}

	public void StopMenuHover()
	{
		if (m_MenuHoverRoutine != null)
		{
			StopCoroutine(m_MenuHoverRoutine);
		}
	}

	public IEnumerator HomeMenuHover()
	{
		float time = 0f;
		// The base position is sampled once at the start, so a restart oscillates around wherever
		// the camera is at that moment.
		Vector3 OriPos = m_ActiveCamera.GetComponent<Camera>().transform.position;
        // Runs only while GameManager reports MAIN_MENU and ends by itself once the state changes.
        while (GameManager.Instance.GetMobGameState() == GameManager.MOBGAMESTATE.MAIN_MENU)
		{
			time += Time.deltaTime;
			Vector3 pos = OriPos;
			// The vertical offset is sin(0.6 t) times 7, giving an amplitude of 7 units and one
			// full cycle about every 10.5 seconds (2π / 0.6).
			pos.y = OriPos.y + Mathf.Sin(time * 0.6f) * 7;
			m_ActiveCamera.transform.position = pos;
			yield return null;
		}
	}

	/// <summary>
	/// Eases from the current pose to the ViewFromGame pose over m_TweenFromSpaceToGameTimer
	/// seconds, then turns the sky effect off.
	/// </summary>
	public IEnumerator TweenFromSpaceToGameView()
	{
		m_FromPosition = m_ActiveCamera.transform.position;
		m_FromRotation = m_ActiveCamera.transform.rotation;

		m_ToPosition = m_CameraBounds.m_ViewFromGame.position;
		m_ToRotation = m_CameraBounds.m_ViewFromGame.rotation;

		float fromFoV = m_ActiveCamera.fieldOfView;
		float toFoV = m_NormalFoV;

		m_TweenFromSpaceToGameTime = 0;

		float ratio = 0;

		while (m_TweenFromSpaceToGameTime < m_TweenFromSpaceToGameTimer)
		{
			// While the game is paused the elapsed time stops advancing but the loop keeps
			// yielding, so the tween freezes in place and resumes afterwards.
			if (!GameManager.Instance.IsGamePaused)
			{
				m_TweenFromSpaceToGameTime += Time.deltaTime;

				// Clamping makes the last frame land on the full duration: with 2 s in total, 1.8
				// s elapsed and a 0.5 s frame, time becomes 2.0 rather than 2.3, so the ease ends
				// on the target and the loop exits.
				if (m_TweenFromSpaceToGameTime > m_TweenFromSpaceToGameTimer)
				{
					m_TweenFromSpaceToGameTime = m_TweenFromSpaceToGameTimer;
				}

				// One eased 0..1 ratio drives position, rotation and FoV together.
				ratio = Quad.EaseInOut(m_TweenFromSpaceToGameTime, 0, 1, m_TweenFromSpaceToGameTimer);

				m_ActiveCamera.transform.position = Vector3.Lerp(m_FromPosition, m_ToPosition, ratio);

				m_ActiveCamera.transform.rotation = Quaternion.Lerp(m_FromRotation, m_ToRotation, ratio);

				m_ActiveCamera.fieldOfView = Mathf.Lerp(fromFoV, toFoV, ratio);
			}

			yield return null;
		}
		SetSkyEffect(false);
	}

	/// <summary>
	/// Reverse of TweenFromSpaceToGameView, heading toward ViewFromSpace; it turns the sky effect
	/// on before moving and keeps advancing even while the game is paused.
	/// </summary>
	public IEnumerator TweenFromGameToSpaceView()
	{
		SetSkyEffect(true);
		m_TweenFromSpaceToGameTime = 0;

		float ratio = 0;

		m_FromPosition = m_ActiveCamera.transform.position;
		m_FromRotation = m_ActiveCamera.transform.rotation;

		m_ToPosition = m_CameraBounds.m_ViewFromSpace.position;
		m_ToRotation = m_CameraBounds.m_ViewFromSpace.rotation;

		float fromFoV = m_ActiveCamera.fieldOfView;
		float toFoV = m_NormalFoV;

		while (m_TweenFromSpaceToGameTime < m_TweenFromSpaceToGameTimer)
		{
			m_TweenFromSpaceToGameTime += Time.deltaTime;

			if (m_TweenFromSpaceToGameTime > m_TweenFromSpaceToGameTimer)
			{
				m_TweenFromSpaceToGameTime = m_TweenFromSpaceToGameTimer;
			}

			ratio = Quad.EaseInOut(m_TweenFromSpaceToGameTime, 0, 1, m_TweenFromSpaceToGameTimer);

			m_ActiveCamera.transform.position = Vector3.Lerp(m_FromPosition, m_ToPosition, ratio);

			m_ActiveCamera.transform.rotation = Quaternion.Lerp(m_FromRotation, m_ToRotation, ratio);

			m_ActiveCamera.fieldOfView = Mathf.Lerp(fromFoV, toFoV, ratio);

			yield return null;
		}
	}

	/// <summary>
	/// Starts or stops the coroutine by its method name. Unity's StopCoroutine(string) stops only
	/// coroutines started through the string overload, and renaming the coroutine method breaks
	/// both calls without a compile error.
	/// </summary>
	public void DoTweenFromGameToInGameMenuView(bool aStart)
	{
		if (aStart)
		{
			StartCoroutine("TweenFromGameToInGameMenuView");
		}
		else
		{
			StopCoroutine("TweenFromGameToInGameMenuView");
		}
	}

	public void DoTweenFromInGameMenuToGameView(bool aStart)
	{
		if (aStart)
		{
			StartCoroutine("TweenFromInGameMenuToGameView");
		}
		else
		{
			StopCoroutine("TweenFromInGameMenuToGameView");
		}
	}

	public void DoTweenToMainLevelSelector(bool aStart)
	{
		if (aStart)
		{
			// Passing -1 makes TweenToMainLevelSelector use its 1 second default duration.
			StartCoroutine("TweenToMainLevelSelector", -1f);
		}
		else
		{
			StopCoroutine("TweenToMainLevelSelector");
		}
	}

	/// <summary>
	/// Eases over 0.7 s to the in-game menu pose with cubic easing, stepping WeatherManager by hand
	/// each frame while ForceUpdate is set. Stopping it through DoTweenFromGameToInGameMenuView
	/// skips the line after the loop, so ForceUpdate stays true.
	/// </summary>
	private IEnumerator TweenFromGameToInGameMenuView()
	{
		SetSkyEffect(true);
		WeatherManager.Instance.ForceUpdate = true;

		m_FromPosition = m_ActiveCamera.transform.position;
		m_FromRotation = m_ActiveCamera.transform.rotation;

		m_ToPosition = m_CameraBounds.m_ViewFromInGameMenu.position;
		m_ToRotation = m_CameraBounds.m_ViewFromInGameMenu.rotation;

		float fromFoV = m_ActiveCamera.fieldOfView;
		float toFoV = m_NormalFoV;

		float tweenTime = 0;
		float tweenTimer = 0.7f;

		while (tweenTime < tweenTimer)
		{
			WeatherManager.Instance.UpdateManager(Time.deltaTime);
			tweenTime += Time.deltaTime;

			if (tweenTime > tweenTimer)
			{
				tweenTime = tweenTimer;
			}

			// The position and rotation ratios are computed the same way, and the FoV follows the
			// rotation ratio.
			float posRatio = Cubic.EaseInOut(tweenTime, 0, 1, tweenTimer);
			float rotRatio = Cubic.EaseInOut(tweenTime, 0, 1, tweenTimer);


			m_ActiveCamera.transform.position = Vector3.Lerp(m_FromPosition, m_ToPosition, posRatio);

			m_ActiveCamera.transform.rotation = Quaternion.Lerp(m_FromRotation, m_ToRotation, rotRatio);

			m_ActiveCamera.fieldOfView = Mathf.Lerp(fromFoV, toFoV, rotRatio);

			yield return null;
		}

		WeatherManager.Instance.ForceUpdate = false;
	}

	/// <summary>
	/// The same 0.7 s cubic tween, back to ViewFromGame; at the end it clears ForceUpdate and turns
	/// the sky effect off, and neither step runs if the coroutine is stopped early.
	/// </summary>
	private IEnumerator TweenFromInGameMenuToGameView()
	{
		SetSkyEffect(true);
		WeatherManager.Instance.ForceUpdate = true;

		m_FromPosition = m_ActiveCamera.transform.position;
		m_FromRotation = m_ActiveCamera.transform.rotation;

		m_ToPosition = m_CameraBounds.m_ViewFromGame.position;
		m_ToRotation = m_CameraBounds.m_ViewFromGame.rotation;

		float fromFoV = m_ActiveCamera.fieldOfView;
		float toFoV = m_NormalFoV;

		float tweenTime = 0;
		float tweenTimer = 0.7f;

		while (tweenTime < tweenTimer)
		{
			WeatherManager.Instance.UpdateManager(Time.deltaTime);
			tweenTime += Time.deltaTime;

			if (tweenTime > tweenTimer)
			{
				tweenTime = tweenTimer;
			}

			float posRatio = Cubic.EaseInOut(tweenTime, 0, 1, tweenTimer);
			float rotRatio = Cubic.EaseInOut(tweenTime, 0, 1, tweenTimer);

			m_ActiveCamera.transform.position = Vector3.Lerp(m_FromPosition, m_ToPosition, posRatio);
			m_ActiveCamera.transform.rotation = Quaternion.Lerp(m_FromRotation, m_ToRotation, rotRatio);
			m_ActiveCamera.fieldOfView = Mathf.Lerp(fromFoV, toFoV, rotRatio);

			yield return null;
		}

		WeatherManager.Instance.ForceUpdate = false;
		SetSkyEffect(false);
	}

	/// <summary>
	/// Instant snap to the outer-space pose; unlike SetViewOuterSpaceInstant, it leaves the sky
	/// effect alone.
	/// </summary>
	public void SetToOuterSpace()
	{
		m_ActiveCamera.transform.rotation = m_CameraBounds.m_ViewOuterSpace.transform.rotation;
		m_ActiveCamera.transform.position = m_CameraBounds.m_ViewOuterSpace.transform.position;
	}


	/*
	===============================================================================================
	COROUTINE TWEEN TO MENU VIEWS
	===============================================================================================
	*/
	public IEnumerator TweenToMainLevelSelector(float aSeconds)
	{
		// Any negative duration falls back to 1 second, and DoTweenToMainLevelSelector passes -1
		// to get it. A zero duration stays zero, so the loop never runs and the camera does not
		// move.
		if (aSeconds < 0f)
		{
			aSeconds = 1.0f;
		}

		SetSkyEffect(true);

		Quaternion fromRot = m_ActiveCamera.transform.rotation;
		Vector3 fromPos = m_ActiveCamera.transform.position;

		// The destination comes from the inspector fields for the level selector, not from
		// CameraBounds.
		Quaternion toRot = m_ViewFromMainLevelSelector.rotation;
		Vector3 toPos = m_ViewFromMainLevelSelector.position;

		float fromFoV = m_ActiveCamera.fieldOfView;
		float toFoV = m_FoVFromMainLevelSelector;

		float ratio = 0;
		float time = 0;
		float timer = aSeconds;

		while(time < timer)
		{
			time += Time.deltaTime;
			if(time > timer)
			{
				time = timer;
			}

			ratio = Quad.EaseInOut(time, 0, 1, timer);

			m_ActiveCamera.transform.rotation = Quaternion.Lerp(fromRot, toRot, ratio);
			m_ActiveCamera.transform.position = Vector3.Lerp(fromPos, toPos, ratio);
			m_ActiveCamera.fieldOfView = Mathf.Lerp(fromFoV, toFoV, ratio);

			yield return null;
		}
	}

	/// <summary>
	/// A fixed 2 s quadratic ease to the outer-space pose with the sky effect on; it uses locals,
	/// so it leaves the shared m_From/m_To fields untouched.
	/// </summary>
	public IEnumerator TweenToOuterSpaceView()
	{
		SetSkyEffect(true);

		Quaternion fromRot = m_ActiveCamera.transform.rotation;
		Vector3 fromPos = m_ActiveCamera.transform.position;

		Quaternion toRot = m_CameraBounds.m_ViewOuterSpace.rotation;
		Vector3 toPos = m_CameraBounds.m_ViewOuterSpace.position;

		float fromFoV = m_ActiveCamera.fieldOfView;
		float toFoV = m_NormalFoV;

		float ratio = 0;
		float time = 0;
		float timer = 2f;
		
		while(time < timer)
		{
			time += Time.deltaTime;
			if(time > timer)
			{
				time = timer;
			}

			ratio = Quad.EaseInOut(time, 0, 1, timer);

			m_ActiveCamera.transform.rotation = Quaternion.Lerp(fromRot, toRot, ratio);
			m_ActiveCamera.transform.position = Vector3.Lerp(fromPos, toPos, ratio);
			m_ActiveCamera.fieldOfView = Mathf.Lerp(fromFoV, toFoV, ratio);

			yield return null;
		}
	}


	/*
	===============================================================================================
	COROUTINE TWEEN FROM MENU TO THE GAME
	===============================================================================================
	*/
	public IEnumerator TweenFromOuterSpaceToGameView()
	{
		SetSkyEffect(true);

		// The camera is snapped to the outer-space pose first, so the tween always starts from
		// there wherever the camera was; only the FoV starts from its current value.
		m_ActiveCamera.transform.position = m_CameraBounds.m_ViewOuterSpace.transform.position;
		m_ActiveCamera.transform.rotation = m_CameraBounds.m_ViewOuterSpace.transform.rotation;

		Quaternion fromRot = m_CameraBounds.m_ViewOuterSpace.transform.rotation;
		Quaternion toRot = m_CameraBounds.m_ViewFromGame.rotation;

		Vector3 fromPos = m_CameraBounds.m_ViewOuterSpace.transform.position;
		Vector3 toPos = m_CameraBounds.m_ViewFromGame.transform.position;

		float fromFoV = m_ActiveCamera.fieldOfView;
		float toFoV = m_NormalFoV;

		float ratio = 0;
		float time = 0;
		float timer = 2f;
		
		while(time < timer)
		{
			time += Time.deltaTime;
			if(time > timer)
			{
				time = timer;
			}

			ratio = Quad.EaseInOut(time, 0, 1, timer);

			m_ActiveCamera.transform.rotation = Quaternion.Lerp(fromRot, toRot, ratio);
			m_ActiveCamera.transform.position = Vector3.Lerp(fromPos, toPos, ratio);
			m_ActiveCamera.fieldOfView = Mathf.Lerp(fromFoV, toFoV, ratio);

			yield return null;
		}

		// Assigns the exact end pose after the loop, then turns the sky effect off.
		m_ActiveCamera.transform.rotation = toRot;
		m_ActiveCamera.transform.position = toPos;		

		SetSkyEffect(false);
	}
	

	/*
	===============================================================================================
	SET FOR OUTERSPACE
	===============================================================================================
	*/		
	public void SetViewOuterSpaceInstant()
	{
		// Snaps to the same pose that TweenToOuterSpaceView ends on and enables the sky effect,
		// but leaves the FoV unchanged.
		SetSkyEffect(true);
		Quaternion toRot = m_CameraBounds.m_ViewOuterSpace.rotation;
		Vector3 toPos = m_CameraBounds.m_ViewOuterSpace.position;

		m_ActiveCamera.transform.rotation = toRot;
		m_ActiveCamera.transform.position = toPos;
	}


	
	/*
	===============================================================================================
	ROTATION DEBUG
	===============================================================================================
	*/
	public void DirectRotationControll(Vector3 aRotationDelta)
	{
		// Zero deltas are skipped. Otherwise the delta is added to the current Euler angles and
		// the rotation is rebuilt: for example, (10, 350, 0) plus (0, 20, 0) gives a yaw of 370,
		// which Quaternion.Euler treats as 10.
		if (aRotationDelta != Vector3.zero)
		{
			Vector3 angle = m_ActiveCamera.transform.rotation.eulerAngles + aRotationDelta;
			m_ActiveCamera.transform.rotation = Quaternion.Euler(angle);
		}
	}

}
