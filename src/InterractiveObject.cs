/*
 * Drives a pooled arena object through a five-state machine: it parks itself high above the arena,
 * teleports in with FX and a screen shake, runs its child behaviors while active, then teleports
 * out and unregisters. OnExitPool reaches RegisterObject, which builds the machine if needed and
 * enters INITIALIZING; UpdateObject then ticks the machine each frame. OnEnterPool calls Clean,
 * which drops the machine so the next activation builds a fresh one. While active, touches that
 * start on its own GameObject become button-style callbacks. Buff, upgrade and power-up events
 * keep its level and a mat-cap shader intensity current.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FrimaEngine;

public class InterractiveObject : UnityBehaviour, IPoolableObject
{
	/// <summary>
	/// Values are cast to int and compared with StateMachine.CurrentState in IsActive,
	/// IsTeleporting and SetLevel.
	/// </summary>
	protected enum ObjectState : int
	{
		INITIALIZING,
		SPAWNING,
		ACTIVE,
		EJECTING,
		UNUSED
	}

	/// <summary>
	/// Shader float driven between 0, the dark look, and 1, the full monster power-up look.
	/// </summary>
	private const string SHADER_MAT_CAP_INTENSITY = "_MatCapIntensity";

	public int m_Id = 0;
	public EInterractiveObject m_ObjectType = EInterractiveObject.NONE;
    public ECurveId m_CurveId = ECurveId.NONE;
	public Transform m_SafePosition;			// Position where to aim to reach the object
	public Transform m_CollisionCenter;
	/// <summary>
	/// When false, GetFlowMap returns null and no flow map is built.
	/// </summary>
	public bool m_CanGenerateFlowmap;
	public bool m_UseEmotion;
    private bool m_IsInitialized;
    /// <summary>
    /// Renderer whose material receives the mat-cap intensity; when null, the power-up shader
    /// handling does nothing visible.
    /// </summary>
    public Renderer m_EmotionChangerTarget;
	public bool m_ShowFingerTuto = true;
	public EFingerType m_InterractionType = EFingerType.PointingFinger;
    public bool m_AllowMultiTouch;

	#region Emotion
	protected EmotionChanger m_EmotionChanger;
	#endregion

	#region Telegraph & Selection
	/// <summary>
	/// Seconds spent in SPAWNING before the parked object is dropped to ground level.
	/// </summary>
	protected float m_TeleportInDelay = 0.3f;
	/// <summary>
	/// Seconds spent in EJECTING before the object is lifted back to y = 1000.
	/// </summary>
	protected float m_TeleportOutDelay = 0.2f;
	public EFX m_TeleportInFX = EFX.OBJECT_TELEPORT_IN;
	public EFX m_TeleportOutFX = EFX.OBJECT_TELEPORT_OUT;
	public ETelegraph m_TelegraphId = ETelegraph.NONE;
	public ETelegraph m_SelectionTelegraphId = ETelegraph.NONE;
	/// <summary>
	/// World-space radius; OnEnterInitializing divides it by the object's x scale, so radius 3 on
	/// an object scaled 1.5 gives a child local scale of 2.
	/// </summary>
	public float m_SelectionTelegraphRadius = 3.0f;
	/// <summary>
	/// When false, both teleports are skipped: INITIALIZING goes straight to ACTIVE and Eject goes
	/// straight to UNUSED.
	/// </summary>
	public bool m_DoSpawnAnimation = true;
	#endregion

	#region Protected
	/// <summary>
	/// Seconds since the current state was entered; reset on entering SPAWNING, ACTIVE and
	/// EJECTING.
	/// </summary>
	protected float m_StateTime;

	protected List<GridTile> m_AffectedTile;
	/// <summary>
	/// WallChangeNumber seen when m_AffectedTile was last computed; a mismatch makes
	/// GetAffectedTile recompute. Clean resets it to 0.
	/// </summary>
	private uint m_AffectedTileWallVersion;

	protected List<GridTile> m_CollisionTile;
	/// <summary>
	/// WallChangeNumber seen when m_CollisionTile was last computed; GetCollisionTile compares it
	/// the same way.
	/// </summary>
	private uint m_CollisionTileWallVersion;

	protected GameObject m_Telegraph;
	protected GameObject m_SelectionTelegraph;

	protected GridManager m_GridManager;

	/// <summary>
	/// Guards RegisterObject and UnregisterObject so each call to the manager happens once per
	/// registration.
	/// </summary>
	protected bool m_Registered;

	/// <summary>
	/// Filled in OnEnterInitializing from this GameObject and its children; initialized and updated
	/// only around the ACTIVE state.
	/// </summary>
	protected List<InterractiveObjectBehavior> m_BehaviorList;
	protected StateMachine m_BaseSM;

	protected FlowMap m_FlowMap;
	#endregion

	#region FX Data
	protected FXManager.FXData m_TeleportInFXData;
	protected FXManager.FXData m_TeleportOutFXData;
	#endregion

	#region Touch
	public bool m_ListenTouchEvent;
	public ESFXs m_TouchDownSound;

	/// <summary>
	/// -1 means no touch owns the object; with multi-touch off, the first touch ID claims it until
	/// that touch is released.
	/// </summary>
	protected int m_TouchId = -1;

	protected bool m_IsDown;
	protected bool m_IsHeldDown;

	public FrimaEvent m_OnBtnRelease;
	/// <summary>
	/// Set by any valid touch that hits a collider, even one that started on another object,
	/// because OnTouch sets it before checking m_StartedOn.
	/// </summary>
	private bool m_WasTouchedOnce;
	#endregion

	public InterractiveObject()
	{
	}

    /// <summary>
    /// INITIALIZING only needs an enter callback, since that callback always switches to SPAWNING
    /// or ACTIVE; UNUSED likewise has only an enter callback.
    /// </summary>
    void CreateStateMachine()
	{
		m_BaseSM = new StateMachine();

		m_BaseSM.AddState((System.Enum)ObjectState.INITIALIZING, StateMachine.TypeActionState.OnEnter, OnEnterInitializing);
		m_BaseSM.AddState((System.Enum)ObjectState.SPAWNING, StateMachine.TypeActionState.OnEnter, OnEnterSpawning);
		m_BaseSM.AddState((System.Enum)ObjectState.SPAWNING, StateMachine.TypeActionState.Update, OnUpdateSpawning);
		m_BaseSM.AddState((System.Enum)ObjectState.SPAWNING, StateMachine.TypeActionState.OnExit, OnExitSpawning);
		m_BaseSM.AddState((System.Enum)ObjectState.ACTIVE, StateMachine.TypeActionState.OnEnter, OnEnterActive);
		m_BaseSM.AddState((System.Enum)ObjectState.ACTIVE, StateMachine.TypeActionState.Update, OnUpdateActive);
		m_BaseSM.AddState((System.Enum)ObjectState.ACTIVE, StateMachine.TypeActionState.OnExit, OnExitActive);
		m_BaseSM.AddState((System.Enum)ObjectState.EJECTING, StateMachine.TypeActionState.OnEnter, OnEnterEjecting);
		m_BaseSM.AddState((System.Enum)ObjectState.EJECTING, StateMachine.TypeActionState.Update, OnUpdateEjecting);
		m_BaseSM.AddState((System.Enum)ObjectState.UNUSED, StateMachine.TypeActionState.OnEnter, OnEnterUnused);
	}

    /// <summary>
    /// Base version returns false.
    /// </summary>
    public virtual bool OnEverythingInitialized()
    {
        return false;
    }

	// State functions
	protected virtual void OnEnterInitializing()
	{
        // These subscriptions are removed again in Clean.
        MonoSingleton<BuffManager>.Instance.OnBuffRefreshed += BuffManager_OnBuffRefreshed;
        MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded += UpgradeManager_OnObjectUpgraded;

		if (m_UseEmotion)
		{
			m_EmotionChanger = gameObject.AddMissingComponent<EmotionChanger>();
			m_EmotionChanger.Init();
		}

		// Create the telegraph
		if (m_TelegraphId != ETelegraph.NONE)
		{
			// The telegraph is hidden, parented to this object, centered on it and aligned with
			// its forward direction.
			m_Telegraph = MonoSingleton<InterractiveObjectManager>.Instance.CreateTelegraph(m_TelegraphId);
			m_Telegraph.SetActive(false);
			m_Telegraph.transform.parent = transform;
			m_Telegraph.transform.localPosition = Vector3.zero;
			m_Telegraph.transform.forward = transform.forward;
		}

		// Create the selection telegraph
        m_SelectionTelegraphId = ETelegraph.NONE;
		if (m_SelectionTelegraphId != ETelegraph.NONE)
		{
			m_SelectionTelegraph = MonoSingleton<InterractiveObjectManager>.Instance.CreateTelegraph(m_SelectionTelegraphId);
			m_SelectionTelegraph.SetActive(false);
			m_SelectionTelegraph.transform.parent = transform;
			m_SelectionTelegraph.transform.localPosition = new Vector3(0.0f, 0.2f, 0.0f);
			float factor = m_SelectionTelegraphRadius / transform.localScale.x;
			m_SelectionTelegraph.transform.localScale = new Vector3(factor, 1, factor);
		}

		// Move the object out of the arena
		Vector3 pos = transform.position;
		// Parks the object 1000 units up so it stays out of the arena until SPAWNING drops it
		// after m_TeleportInDelay, or ACTIVE snaps it to y = 0.
		pos.y = 1000.0f;
		transform.position = pos;

		m_GridManager = MonoSingleton<GridManager>.Instance;

		m_BehaviorList = new List<InterractiveObjectBehavior>();
		// GetComponentsInChildren also collects behaviors on this GameObject itself.
		gameObject.GetComponentsInChildren<InterractiveObjectBehavior>(m_BehaviorList);

        // Need to be done before changing state and potentially Init() the behaviors
        SetLevel(MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(m_CurveId));

		// Set next state
		if (m_DoSpawnAnimation)
		{
			// Spawn
			m_BaseSM.SetState((System.Enum)ObjectState.SPAWNING);
		}
		else
		{
			// No spawn wanted, switch directly into Active state
			m_BaseSM.SetState((System.Enum)ObjectState.ACTIVE);
		}

        // Only objects with a curve ID follow the monster power-up; the handlers are removed in
        // Clean.
        if (m_CurveId != ECurveId.NONE)
        {
            MonoSingleton<PowerUpsManager>.Instance.OnPowerUpStarted += PowerUpsManager_OnPowerUpStarted;
            MonoSingleton<PowerUpsManager>.Instance.OnPowerUpStopped += PowerUpsManager_OnPowerUpStopped;

            // Syncs the shader with the current power-up state at spawn: intensity 1 if the
            // power-up is on, otherwise a one-second fade.
            RefreshMonsterPowerUpShader();
        }

		// Clean touch event
		m_OnBtnRelease = default(FrimaEvent);
	}

    /// <summary>
    /// Three cases: power-up off starts the fade coroutine, power-up on with a target sets
    /// intensity 1, and no target leaves the material alone.
    /// </summary>
    private void RefreshMonsterPowerUpShader()
    {
        if (m_CurveId == ECurveId.NONE)
        {
            return;
        }

        if (!MonoSingleton<PowerUpsManager>.Instance.IsPowerUpActive(EPowerUp.MONSTER))
        {
            // Starts a coroutine handling fade out from dark + power up to dark
            StartCoroutine("FadeOutMonsterPowerUpShader");
        }
        else if (m_EmotionChangerTarget != null)
        {
            // Target the previously used material, pure power up
            m_EmotionChangerTarget.material.SetFloat(SHADER_MAT_CAP_INTENSITY, 1.0f);
        }
        else
        {
            // Do nothing, this monster don't use MAT cap materials
        }
    }

    /// <summary>
    /// Uses the remaining time as the intensity: with 1 second at 60 fps, the first frame writes
    /// about 0.983, and the value keeps falling until the time runs out.
    /// </summary>
    private IEnumerator FadeOutMonsterPowerUpShader()
    {
        if (m_EmotionChangerTarget != null)
        {
            float fadeOutTime = 1.0f;
            while (fadeOutTime > 0.0f)
            {
                fadeOutTime -= Time.deltaTime;

                // Render the fadeOut from power up back to dark
                m_EmotionChangerTarget.material.SetFloat(SHADER_MAT_CAP_INTENSITY, fadeOutTime);
                yield return null;
            }

            // Forces an exact 0, because the last subtraction can leave fadeOutTime below zero.
            m_EmotionChangerTarget.material.SetFloat(SHADER_MAT_CAP_INTENSITY, 0.0f);
        }
    }

    void PowerUpsManager_OnPowerUpStarted(EPowerUp aPowerUp)
    {
        if (m_CurveId == ECurveId.NONE)
        {
            return;
        }

        if (aPowerUp == EPowerUp.MONSTER)
        {
            // Stops a running fade, which would otherwise overwrite the 1.0 that
            // RefreshMonsterPowerUpShader writes next.
            StopCoroutine("FadeOutMonsterPowerUpShader");

            MonoSingleton<FXManager>.Instance.SpawnFX(EFX.BOOST_MONSTER, transform.position, null);
            RefreshMonsterPowerUpShader();
        }
    }

    void PowerUpsManager_OnPowerUpStopped(EPowerUp aPowerUp)
    {
        if (m_CurveId == ECurveId.NONE)
        {
            return;
        }

        if (aPowerUp == EPowerUp.MONSTER)
        {
            RefreshMonsterPowerUpShader();
        }
    }

	protected virtual void OnEnterSpawning()
	{
		// Reset state timer
		m_StateTime = 0.0f;

		// Get Vector where to teleport IN
        Vector3 referencePosition = transform.position;
		// The FX goes at ground level because the object itself is still parked at y = 1000.
		referencePosition.y = 0.0f;

		// Shake the screen
		MonoSingleton<ShakeManager>.Instance.Shake(MonoSingleton<CameraManager>.Instance.ActiveCamera, new Vector3(1.5f, 1.5f, 1.5f), 0.2f, 0.0f, -1.0f);

        // Spawn FX for teleportation IN
        m_TeleportInFXData = MonoSingleton<FXManager>.Instance.SpawnFX(m_TeleportInFX, referencePosition, null);

        MonoSingleton<GameManager>.Instance.m_GameUI.LightningBlink();
	}

	protected virtual void OnUpdateSpawning()
	{
		m_StateTime += Time.deltaTime;

		// The y > 0 check means the position is written only on the first frame after the delay.
		if (m_StateTime >= m_TeleportInDelay)
		{
			// Set object to top of arena (needed for telegraphs to spawn)
			Vector3 newPos = transform.position;
			if (newPos.y > 0.0f)
			{
				newPos.y = 0.0f;
				transform.position = newPos;
			}
		}

		// SPAWNING ends only when the FX reports destroyed, so the FX lifetime sets the spawn
		// length and the delay only sets when the object appears.
		if (m_TeleportInFXData.destroyed)
		{
            m_BaseSM.SetState((System.Enum)ObjectState.ACTIVE);
		}
	}

	protected virtual void OnExitSpawning()
	{
		// Clean spawn FX if object's Clean() was not called
        if (m_TeleportInFXData != null)
		{
			// No need to destroy the FX, it'll be done by itself
			m_TeleportInFXData = null;
		}
	}

	protected virtual void OnEnterActive()
	{
		m_StateTime = 0.0f;

		// Set object position
		Vector3 pos = transform.position;
		// Needed when the spawn is skipped, or when the FX finishes before m_TeleportInDelay has
		// elapsed.
		if (pos.y > 0.0f)
		{
			pos.y = 0.0f;
			transform.position = pos;
		}

		// Init behaviors
		for (int i = 0; i < m_BehaviorList.Count; ++i)
		{
			// The order is behavior Init, then tile computation, then each behavior's
			// OnEnterActive.
			m_BehaviorList[i].Init(this);
		}
		ComputeCollisionTile();
		ComputeAffectedTile();

		// Enter Active state for each behavior
		for (int i = 0; i < m_BehaviorList.Count; ++i)
		{
			m_BehaviorList[i].OnEnterActive();
		}

		// Touches are listened to only while ACTIVE; OnExitActive removes the delegate again.
		RegisterTouchEvent();
	}

	protected virtual void OnUpdateActive()
	{
		m_StateTime += Time.deltaTime;

		// Update behaviors
		for (int i = 0; i < m_BehaviorList.Count; ++i)
		{
			m_BehaviorList[i].OnUpdateActive();
		}
	}

	protected virtual void OnExitActive()
	{
		UnregisterTouchEvent();

		// Leave Active state for each behavior
		for (int i = 0; i < m_BehaviorList.Count; ++i)
		{
			m_BehaviorList[i].OnExitActive();
		}
	}

	protected virtual void OnEnterEjecting()
	{
        m_StateTime = 0.0f;

        m_TeleportOutFXData = MonoSingleton<FXManager>.Instance.SpawnFX(m_TeleportOutFX, transform.position, null);
        
        MonoSingleton<ShakeManager>.Instance.Shake(MonoSingleton<CameraManager>.Instance.ActiveCamera, new Vector3(1.0f, 1.0f, 1.0f), 0.3f, 0.0f, -1.0f);

        MonoSingleton<GameManager>.Instance.m_GameUI.LightningBlink();

		// The telegraphs are released here and nulled, so the matching null checks in Clean do not
		// release them a second time.
		if (m_Telegraph != null && MonoSingleton<InterractiveObjectManager>.IsInstantiated)
		{
			MonoSingleton<InterractiveObjectManager>.Instance.ReleaseTelegraph(m_Telegraph);
			m_Telegraph = null;
		}

        if (m_SelectionTelegraph != null && MonoSingleton<InterractiveObjectManager>.IsInstantiated)
        {
            MonoSingleton<InterractiveObjectManager>.Instance.ReleaseTelegraph(m_SelectionTelegraph);
            m_SelectionTelegraph = null;
        }
	}

	protected virtual void OnUpdateEjecting()
	{
		m_StateTime += Time.deltaTime;

        Vector3 outPosition = transform.position;

		// outPosition keeps the pre-lift y until the delay passes, so the exact 1000 comparison
		// below holds only once the object has been lifted.
		if (m_StateTime >= m_TeleportOutDelay)
		{
            outPosition.y = 1000.0f;
            transform.position = outPosition;
		}
		
		// Both conditions are needed: the object is lifted out of view and the teleport-out FX has
		// finished.
		if (outPosition.y == 1000.0f && m_TeleportOutFXData.destroyed)
		{
			m_BaseSM.SetState((System.Enum)ObjectState.UNUSED);
		}
	}

	protected virtual void OnExitEjecting()
	{
		// No need to destroy the FX, the fade out only do disable->destroy
        m_TeleportOutFXData = null;
	}

	/// <summary>
	/// Entering UNUSED releases this object from InterractiveObjectManager.
	/// </summary>
	protected virtual void OnEnterUnused()
	{
		// Unregister object
		UnregisterObject();
	}

	/// <summary>
	/// Public entry for removing the object; it uses the teleport-out sequence only when the spawn
	/// animation is enabled.
	/// </summary>
	public void Eject()
	{
		if (m_DoSpawnAnimation)
		{
			m_BaseSM.SetState((System.Enum)ObjectState.EJECTING);
		}
		else
		{
			m_BaseSM.SetState((System.Enum)ObjectState.UNUSED);
		}
	}

	/// <summary>
	/// Destroys the EmotionChanger that was added during initialization, and unregisters the object
	/// if it is still registered.
	/// </summary>
	protected void OnDestroy()
	{
		// Destroy Emotions Components
		if (m_EmotionChanger != null)
		{
			Destroy(m_EmotionChanger);
			m_EmotionChanger = null;
		}

		UnregisterObject();

		base.OnDestroy();
	}

	// Interface
	public virtual void OnObjectActivated()
	{
		// m_BaseSM is null before the first registration and after Clean, so the level is set and
		// the machine is rebuilt before entering INITIALIZING.
		if (m_BaseSM == null)
		{
            // Need to be done before changing state and potentially warranting Init() calls on the behaviors
			SetLevel(MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(m_CurveId));

			// If the object was enabled at editor time (before the scene is (re)loaded), BaseSM
			// would not have been created yet.
			CreateStateMachine();
		}
		m_BaseSM.SetState((System.Enum)ObjectState.INITIALIZING);
	}

	public virtual void OnObjectDeactivated()
	{
	}

	/// <summary>
	/// aDeltaTime is not used; the state callbacks read Time.deltaTime themselves.
	/// </summary>
	public virtual void UpdateObject(float aDeltaTime)
	{
		if (m_BaseSM != null)
		{
			m_BaseSM.SMUpdate();
		}
	}

	/// <summary>
	/// Clean drops the state machine and all subscriptions before the object is unregistered.
	/// </summary>
	public virtual void OnEnterPool()
	{
		Clean();

		UnregisterObject();
	}

	public virtual void OnExitPool()
	{
		RegisterObject();
	}

	public virtual void RegisterObject()
	{
		// Requires the manager to exist and the object to be unregistered; a missing state machine
		// is rebuilt before INITIALIZING is entered.
		if (MonoSingleton<InterractiveObjectManager>.IsInstantiated == true && m_Registered == false)
		{
			m_Registered = true;
			if (m_BaseSM == null)
			{
				CreateStateMachine();
			}
			m_BaseSM.SetState((System.Enum)ObjectState.INITIALIZING);
			MonoSingleton<InterractiveObjectManager>.Instance.Register(this);
		}
	}

	public virtual void UnregisterObject()
	{
		// Does nothing if the manager is already gone or the object was never registered.
		if (MonoSingleton<InterractiveObjectManager>.IsInstantiated == true && m_Registered == true)
		{
			m_Registered = false;
			MonoSingleton<InterractiveObjectManager>.Instance.Unregister(this, true);
		}
	}

    // Reset all to default values
	protected virtual void Clean()
	{
        // Stops the fade so it does not keep writing to the material of a pooled object.
        StopCoroutine("FadeOutMonsterPowerUpShader");

        if (MonoSingleton<PowerUpsManager>.IsInstantiated)
        {
            MonoSingleton<PowerUpsManager>.Instance.OnPowerUpStarted -= PowerUpsManager_OnPowerUpStarted;
            MonoSingleton<PowerUpsManager>.Instance.OnPowerUpStopped -= PowerUpsManager_OnPowerUpStopped;
        }

		// Clean touch event
		UnregisterTouchEvent();

		// Clean emotion
		if (m_EmotionChanger != null)
		{
			m_EmotionChanger.Reset();
		}

		if (MonoSingleton<UpgradeManager>.IsInstantiated)
		{
			MonoSingleton<BuffManager>.Instance.OnBuffRefreshed -= BuffManager_OnBuffRefreshed;
			MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded -= UpgradeManager_OnObjectUpgraded;
		}

		// Clean collision and affected tiles
		if (m_CollisionTile != null)
		{
			m_CollisionTile.Clear();
		}

		if (m_AffectedTile != null)
		{
			m_AffectedTile.Clear();
		}

		m_AffectedTileWallVersion = 0;
		m_CollisionTileWallVersion = 0;

		// Clean flow map
		if (m_FlowMap != null)
		{
			// The flow map is shared, and m_UseCount counts its users, so only this object's
			// reference is given up.
			m_FlowMap.m_UseCount--;
			m_FlowMap = null;
		}

		// Destroy telegraph
		if (m_Telegraph != null && MonoSingleton<InterractiveObjectManager>.IsInstantiated)
		{
			MonoSingleton<InterractiveObjectManager>.Instance.ReleaseTelegraph(m_Telegraph);
			m_Telegraph = null;
		}

		// Destroy selection telegraph
		if (m_SelectionTelegraph != null && MonoSingleton<InterractiveObjectManager>.IsInstantiated)
		{
			MonoSingleton<InterractiveObjectManager>.Instance.ReleaseTelegraph(m_SelectionTelegraph);
			m_SelectionTelegraph = null;
		}

		// Destroy the state machine
		m_BaseSM = null;

		m_WasTouchedOnce = false;
	}

	public bool Registered
	{
		get { return m_Registered; }
	}

	/// <summary>
	/// Returns false when there is no state machine.
	/// </summary>
	public bool IsActive()
	{
		if (m_BaseSM != null)
		{
			return (m_BaseSM.CurrentState == (int)ObjectState.ACTIVE);
		}

		return false;
	}

	/// <summary>
	/// True only in SPAWNING or EJECTING.
	/// </summary>
	public bool IsTeleporting()
	{
		if (m_BaseSM != null)
		{
			if (m_BaseSM.CurrentState == (int)ObjectState.SPAWNING
				|| m_BaseSM.CurrentState == (int)ObjectState.EJECTING)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The first call creates a map toward m_SafePosition, falling back to this object's position,
	/// and counts one use; later calls refresh the existing map.
	/// </summary>
	private void GenerateFlowMap()
	{
		if (!m_CanGenerateFlowmap)
		{
			return;
		}

		if (m_FlowMap == null)
		{
			Vector3 goalPos = (m_SafePosition != null ? m_SafePosition.position : transform.position);
			m_FlowMap = MonoSingleton<FlowMapManager>.Instance.CreateFlowMapTo(goalPos, 50.0f);
			m_FlowMap.m_UseCount++;
		}
		else
		{
			m_FlowMap.Refresh(false);
		}
	}
	
	/// <summary>
	/// aMobRace is not read; one map is shared by all callers.
	/// </summary>
	public FlowMap GetFlowMap(MobRace aMobRace)
	{
		GenerateFlowMap();

		if (!m_CanGenerateFlowmap)
		{
			return null;
		}

		return m_FlowMap;
	}

    // Get and compute (if needed) tiles affected by the object ability
	protected List<GridTile> GetAffectedTile()
	{
		// Lazy cache: tiles are recomputed only when the grid's wall-change counter differs from
		// the stored version.
		if (m_GridManager.WallChangeNumber != m_AffectedTileWallVersion)
		{
			ComputeAffectedTile();
		}
		return m_AffectedTile;
	}

	protected List<GridTile> GetCollisionTile()
	{
		if (m_GridManager.WallChangeNumber != m_CollisionTileWallVersion)
		{
			ComputeCollisionTile();
		}
		return m_CollisionTile;
	}

	/// <summary>
	/// The base version only records the version; overrides that fill m_AffectedTile and call base
	/// keep the cache in step.
	/// </summary>
	protected virtual void ComputeAffectedTile()
	{
		m_AffectedTileWallVersion = m_GridManager.WallChangeNumber;
	}

	/// <summary>
	/// The base version does nothing and leaves m_CollisionTileWallVersion unchanged.
	/// </summary>
	protected virtual void ComputeCollisionTile()
	{
	}

	// Touch
	private void RegisterTouchEvent()
	{
		if (m_ListenTouchEvent == true)
		{
			MonoSingleton<InputManager>.Instance.AddDelegate_Touch(OnTouch);
		}
	}

	/// <summary>
	/// Touch state is reset even when the object is not listening, so Clean and OnExitActive always
	/// leave no owned touch.
	/// </summary>
	protected void UnregisterTouchEvent()
	{
		m_TouchId = -1;
		m_IsDown = false;
		m_IsHeldDown = false;

		if (m_ListenTouchEvent == true && MonoSingleton<InputManager>.IsInstantiated == true)
		{
			MonoSingleton<InputManager>.Instance.RemoveDelegate_Touch(OnTouch);
		}
	}

	protected virtual void OnTouch(TouchInfo aTouchInfo)
	{
		// Ignores touches with no hit collider and touches that began over the GUI.
		if (aTouchInfo != null && aTouchInfo.m_ObjectHit.collider != null && aTouchInfo.m_HasStartedOverGUI == false)
		{
			m_WasTouchedOnce = true;

			if (aTouchInfo.m_StartedOn == gameObject)
			{
				// If multi-touch is not allowed, check that this touch is the same one which at the origin of the OnButtonDown
				if (m_AllowMultiTouch == false)
				{
					// With multi-touch off, for example, touch 2 claims the object and touch 5 is
					// ignored until touch 2 is released.
					if (m_TouchId == -1)
					{
						m_TouchId = aTouchInfo.m_TouchID;
					}
					else if (m_TouchId != aTouchInfo.m_TouchID)
					{
						return;
					}
				}

				// The three flags are checked independently, so one TouchInfo can fire several
				// callbacks in the order down, release, held.
				if (aTouchInfo.m_IsDown)
				{
					OnButtonDown(aTouchInfo);
				}
				if (aTouchInfo.m_Released)
				{
					OnButtonRelease(aTouchInfo);
					m_TouchId = -1;
				}
				if (aTouchInfo.m_IsHeldDown)
				{
					OnButtonHeldDown(aTouchInfo);
				}
			}
		}
	}

	protected virtual void OnButtonDown(TouchInfo aInfo)
	{
		m_IsDown = true;

		if (m_TouchDownSound != ESFXs.NONE)
		{
			// The sound is looked up by the enum member's name.
			MonoSingleton<AudioManager>.Instance.PlaySound(m_TouchDownSound.ToString());
		}

		// Active selection telegraph
		if (m_SelectionTelegraph != null)
		{
			m_SelectionTelegraph.GetComponent<Telegraph>().Activate();
		}
	}

	protected virtual void OnButtonRelease(TouchInfo aInfo)
	{
		m_IsDown = false;
		m_IsHeldDown = false;

		// Deactive selection telegraph
		if (m_SelectionTelegraph != null)
		{
			m_SelectionTelegraph.GetComponent<Telegraph>().Deactivate();
		}

		// The event is reset to its default in OnEnterInitializing, so listeners must be added
		// after each initialization.
		m_OnBtnRelease.Invoke();
	}

	protected virtual void OnButtonHeldDown(TouchInfo aInfo)
	{
		m_IsHeldDown = true;
	}

	/// <summary>
	/// Re-applies the current level so active behaviors refresh with the new buffs.
	/// </summary>
	private void BuffManager_OnBuffRefreshed()
	{
		SetLevel(m_Level);
	}

	private void UpgradeManager_OnObjectUpgraded(ECurveId aType, int aNewLevel, bool aFromPrestige)
	{
		// All of this is run by an observer because a particular object is dependent of its own level, it has nothing
		// to do with other instances.
		if (aType == m_CurveId)
		{
			SetLevel(aNewLevel);
			// Reacts only to upgrades of this object's own curve.
			MonoSingleton<FXManager>.Instance.SpawnFX(EFX.MONSTER_LEVEL_UP, transform.position, null);
		}
	}

	/// <summary>
	/// Always stores the level, but behaviors refresh only in ACTIVE, because they are initialized
	/// on entering that state; earlier calls are picked up there.
	/// </summary>
	public virtual void SetLevel(int aLevel)
	{
		m_Level = aLevel;

		// Behaviors are only refreshed once they are initialized (Active state)
		if (m_BaseSM != null && m_BaseSM.CurrentState == (int)ObjectState.ACTIVE)
		{
			for (int i = 0; i < m_BehaviorList.Count; ++i)
			{
				m_BehaviorList[i].SetLevel();
			}
		}
	}

	public int Level
	{
		 get { return m_Level; }
	}

	// ----------------------------------------------------------------------------- //
	//          PLAYABLE STUFFS                                                      //
	private static Dictionary<EInterractiveObject, bool> m_IsPlayableMonster = null;
	/// <summary>
	/// Level used until SetLevel is first called with the UpgradeManager value.
	/// </summary>
	protected int m_Level = 1;

	public bool WasTouchedOnce
	{
		get
		{
			return m_WasTouchedOnce;
		}
	}

	/// <summary>
	/// Base version does nothing.
	/// </summary>
	protected virtual void RefreshBoostFX()
	{}
}
