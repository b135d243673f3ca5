/*
 * Drives one pooled creature. Init rolls its speed and juice, wires its animation, texture and AI
 * components, and MobAI.Init starts its state machine. Each frame UpdateMob ticks attached
 * behaviors and status effects, then, while alive, runs the AI, moves on the grid and scales the
 * shadow. Behaviors and status effects steer by writing m_MovementModifier and m_CurrentSpeed,
 * which Move consumes and resets every frame. Damage flows through RemoveJuice, which pays out
 * currency and ends in Kill. Kill or Finish hand the mob back to MobManager's pool, and
 * OnEnterPool tears its state down before the next Init.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

public class Mob : UnityBehaviour, IPoolableObject
{
	//Movement
	public float m_MaxSpeed = 32;
	public float m_TemplateSpeed = 4f;
	public float m_SpeedVariance = 0.2f;
	/// <summary>
	/// Per-frame speed. Move caps it at m_MaxSpeed, and ReInitializePerFrameVariable resets it to
	/// m_Speed after each move, so any effect that changes it must write it every frame.
	/// </summary>
	[HideInInspector] public float m_CurrentSpeed = 4f;

	/// <summary>
	/// Base speed, rolled once per Init from m_TemplateSpeed plus or minus m_SpeedVariance.
	/// </summary>
	private float m_Speed;
	private int m_ColorVariant;

	/// <summary>
	/// Direction requested for this frame by behaviors and status effects. Its y is ignored, and x
	/// and z are zeroed after each Move.
	/// </summary>
	[HideInInspector] public Vector3 m_MovementModifier;
	public GridTile m_RegisteredGridTile;
	private FlowMap m_ActiveFlowMap;

	[HideInInspector] public float m_TempFlowMapDistance;


	//Juice
	private MobUnit m_TotalJuice = (MobUnit)10;
	/// <summary>
	/// Remaining juice. RemoveJuice drains it and kills the mob at 0.05 or below.
	/// </summary>
	private MobUnit m_Juice = (MobUnit)10;

	//Death & Funcion

	private bool m_Initialized = false;
	/// <summary>
	/// Set by Kill and by Finish. It blocks new status effects and stops AI, movement and tile
	/// updates in UpdateMob.
	/// </summary>
	private bool m_Dying = false;
	private bool m_Finished = false;


	//Behavior & Status Effect
	private List<BaseBehavior>             m_CurrentBehavior;
	private List<BaseStatusEffect>         m_CurrentStatusEffect;
	private Dictionary<MobStatus, BaseStatusEffect> m_StatusEffects;

	public MobRace       m_MobRace;
	public MobStatus     m_MobStatus;
	public MobStatus     m_MobImmunities;
	public List<MobStatus> m_MobInitialImmunities;

	public GameObject m_MobVisual;
	public GameObject m_MobShadow;
	[HideInInspector] public MeshRenderer m_MobMeshRenderer;
	private MobTextureHandler m_TextureHandler;
	public MeshFilter m_MeshFilter;

	//Position
	[HideInInspector] public Vector3 m_Position;
	/// <summary>
	/// Unsmoothed position integrated from the movement modifier; m_Position eases toward it in
	/// Move.
	/// </summary>
	private Vector3 m_RoughPosition; //position sans les smooth position
	private Vector3 m_WishPosition; //position regarder par le mob

	public float m_SmoothPositionFactor = 16; //Effortless smoothing!

	private float m_LookAtDamping = 2.5f;

	private MobAnimationController m_AnimationController;

	private MobAI m_MobAI;

	private GridManager m_GridManager;
	private MobManager m_MobManager;

	private Vector3 m_ShadowScale;
	private float  m_ShadowInitialScaleX;
	private float  m_ShadowInitialScaleY;


	public MobUnit MaxJuice { get { return m_TotalJuice; } }


	[HideInInspector] public bool Registered { get; set; }

	public bool Dying
	{
		get { return m_Dying; }
	}

	public bool Finished
	{
		get { return m_Finished; }
	}

	public BurningStatusEffect m_BurningStatusEffect;
	public DeadStatusEffect m_DeadStatusEffect;
	public SeekGoalStatusEffect m_SeekGoalStatusEffect;
	public NormalStatusEffect m_NormalStatusEffect;
	public ElectricStatusEffect m_ElectricStatusEffect;
	public FearStatusEffect   m_FearStatusEffect;
	public FreezeStatusEffect m_FreezeStatusEffect;
	public HitStatusEffect m_HitStatusEffect;

	public void Init()
	{
		Init(new MobUnit(0, 0));
	}

	public void Init(MobUnit aTotalJuice)
	{
		// Example: a template of 4 with a variance of 0.2 gives a speed picked in [3.2, 4.8].
		m_Speed = UnityEngine.Random.Range(m_TemplateSpeed - (m_TemplateSpeed * m_SpeedVariance),
		                                   m_TemplateSpeed + (m_TemplateSpeed * m_SpeedVariance));

		useGUILayout = false;
		m_MobManager = MonoSingleton<MobManager>.Instance;
		m_GridManager = MonoSingleton<GridManager>.Instance;

		m_Position = transform.position;
		m_RoughPosition = m_Position;
		m_Dying = false;

		// A zero argument means no juice was given, so the amount comes from the MOB juice curve
		// at the current face level. The parameterless Init passes new MobUnit(0, 0) for this
		// path.
		m_TotalJuice = aTotalJuice.Equals(MobUnit.ZERO) ? MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, MonoSingleton<LevelManager>.Instance.FaceLevel)
			                      : aTotalJuice;

		m_Juice = m_TotalJuice;

		m_Finished = false;

		// These collections survive pooling: they are created on the first Init only, and the
		// behavior list is emptied on each reuse.
		if (m_StatusEffects == null)
		{
			m_StatusEffects = new Dictionary<MobStatus, BaseStatusEffect>();
		}

		if (m_CurrentBehavior == null)
		{
			m_CurrentBehavior = new List<BaseBehavior>();
		}
		else
		{
			m_CurrentBehavior.Clear();
		}

		if (m_CurrentStatusEffect == null)
		{
			m_CurrentStatusEffect = new List<BaseStatusEffect>();
		}

		//We don't want to initialize more than once!
		if (!m_MobMeshRenderer)
		{
			m_MobMeshRenderer = m_MobVisual.GetComponentInChildren<MeshRenderer>();
		}
		// Re-run on every Init, since OnEnterPool detaches all behaviors.
		GetComponent<GroupRepulseBehavior>().OnBehaviorAttached();

		m_TextureHandler = NGUITools.AddMissingComponent<MobTextureHandler>(gameObject);

		var behavior = GetComponent<SwipeBehavior>();
		if (behavior != null)
		{
			behavior.OnBehaviorAttached();
		}

		// Shadow size at full scale; UpdateShadow scales relative to these values.
		m_ShadowInitialScaleX = m_MobShadow.transform.localScale.x;
		m_ShadowInitialScaleY = m_MobShadow.transform.localScale.y;

		// Rebuilt from the inspector list m_MobInitialImmunities on each Init.
		m_MobImmunities = EMobStatus.CrunchList(m_MobInitialImmunities);

		m_AnimationController = GetComponent<MobAnimationController>();
		m_AnimationController.OnBehaviorAttached();
		m_AnimationController.SetRandomFrameOnCurrentAnim();

		// Texture, colour variant and AI setup run only once MobManager reports Initialized;
		// otherwise those fields keep their previous values.
		if (m_MobManager.Initialized)
		{
			m_TextureHandler.Reset();
			m_ColorVariant = (int)MonoSingleton<WorldManager>.Instance.GetCurrentWorldFace().GetRandomAllowedMobVariant();
			m_MobManager.SetTexture(this, EMobEmotion.NORMAL);
			m_TextureHandler.SetNormal();

			m_MobAI = gameObject.GetComponent<MobAI>();
			m_MobAI.Init();
		}
		m_Initialized = true;
	}

	public FlowMap ActiveFlowMap
	{
		get { return m_ActiveFlowMap; }
		set { m_ActiveFlowMap = value; }
	}

	public int ColorVariant
	{
		get { return m_ColorVariant; }
	}

	public bool Initialized
	{
		get { return m_Initialized; }
	}

	public MobAnimationController AnimationController
	{
		get { return m_AnimationController; }
	}

	public MobTextureHandler TextureHandler
	{
		get { return m_TextureHandler; }
	}

	/// <summary>
	/// MobAI keeps the move controllers and picks the one that drives movement. This needs Init to
	/// have set m_MobAI.
	/// </summary>
	public void RegisterMoveController(ActiveStatusEffect aMoveController)
	{
		m_MobAI.RegisterMoveController(aMoveController);
	}

	public void UnregisterMoveController(ActiveStatusEffect aMoveController)
	{
		m_MobAI.UnregisterMoveController(aMoveController);
	}

	//##################################################################
	//#### Behavior

	#region Behavior

	public void AddBehavior(BaseBehavior aBehavior)
	{
		// Duplicates are ignored, so a behavior ticks at most once per UpdateAllBehavior pass.
		if (!m_CurrentBehavior.Contains(aBehavior))
		{
			m_CurrentBehavior.Add(aBehavior);

		}
	}

	public void RemoveBehavior(BaseBehavior aBehavior)
	{
		if (m_CurrentBehavior.Contains(aBehavior))
		{
			m_CurrentBehavior.Remove(aBehavior);
		}
	}

	private void DetachAllBehavior()
	{
		// The loop relies on each OnBehaviorDetached removing its behavior from m_CurrentBehavior,
		// for example through RemoveBehavior. A behavior that does not would keep this loop
		// running.
		while(m_CurrentBehavior.Count > 0)
		{
			m_CurrentBehavior[0].OnBehaviorDetached();
		}
		// Status effects are detached from a copy, so removals from m_CurrentStatusEffect during
		// detaching do not disturb the iteration.
		List<BaseStatusEffect> status_effects = new List<BaseStatusEffect>(m_CurrentStatusEffect);
		for (int i = 0; i < status_effects.Count; i++)
		{

			status_effects[i].OnBehaviorDetached();
		}
	}


	#endregion

	#region StatusEffect

	public void AddStatusBehavior(BaseStatusEffect aBehavior)
	{
		if (!m_CurrentStatusEffect.Contains(aBehavior))
		{
			m_CurrentStatusEffect.Add(aBehavior);

		}
	}

	public void RemoveStatusBehavior(BaseStatusEffect aBehavior)
	{
		if (m_CurrentStatusEffect.Contains(aBehavior))
		{
			m_CurrentStatusEffect.Remove(aBehavior);
		}
	}

	public BaseStatusEffect AddStatusEffect(MobStatus aMobStatus)
	{
		// Dying or finishing mobs take no new effects and get null. An added effect replaces any
		// earlier one stored for the same status, and MobAI is told so that it rethinks on its
		// next UpdateAI.
		if (!m_Dying)
		{
			BaseStatusEffect bse = EMobStatus.AddStatusOnMob(this, aMobStatus);
			if (bse != null)
			{
				m_StatusEffects[aMobStatus] = bse;
				m_MobAI.OnStatusEffectAdded(bse);
				return bse;
			}
		}
		return null;
	}

	public bool RemoveStatusEffect(MobStatus aMobStatus)
	{
		// MobAI is only told when EMobStatus reports that the status was actually removed.
		var re = EMobStatus.RemoveStatusOnMob(this, aMobStatus);
		if (re)
		{
			m_MobAI.OnStatusEffectRemoved(aMobStatus);
		}
		return re;
	}

	public void OnFingerProximity(float aWorldDistance, bool aHasKillMob)
	{
		// The AI hears of the finger first, then every active status effect does.
		m_MobAI.OnFingerProximity(aWorldDistance, aHasKillMob);
		for (int i = 0; i < m_CurrentStatusEffect.Count; i++)
		{
			m_CurrentStatusEffect[i].OnFingerProximity(aWorldDistance, aHasKillMob);
		}
	}

	#endregion

	//##################################################################
	//#### Logic

	#region Logic
	public bool HasMobStatus(MobStatus aMobStatus)
	{
		return EMobStatus.HasFlag(ref m_MobStatus, aMobStatus);
	}

	public void OnEnterPool()
	{
		// Skips teardown for a mob that was never initialized or is already pooled, since
		// m_Initialized is cleared below.
		if (!m_Initialized)
		{
			return;
		}
		// Clears leftover movement and speed so nothing carries into the next spawn.
		ReInitializePerFrameVariable();
		m_StatusEffects.Clear();
		m_GridManager = null;
		m_Initialized = false;
		m_MobManager = null;
		m_RoughPosition = Vector3.zero;

		if (m_AnimationController)
		{
			// Drops the Unspawn listener that Finish added, in case the animation never completed.
			m_AnimationController.OnMobAnimationDone -= OnMobUnspawnAnimDone;
		}

		if (m_MobAI != null)
		{
			m_MobAI.Clean();
		}
		DetachAllBehavior();
	}

	public void OnExitPool()
	{
		MonoSingleton<MobManager>.Instance.Register(this);
	}

	private void UpdateAllBehavior()
	{
		for (int i = 0; i < m_CurrentBehavior.Count; i++)
		{
			m_CurrentBehavior[i].OnBehaviorTick();
		}
	}

	private void UpdateStatusEffect()
	{
		for (int i = 0; i < m_CurrentStatusEffect.Count; i++)
		{
			m_CurrentStatusEffect[i].OnBehaviorTick();
		}
	}

	/// <summary>
	/// Behaviors and effects tick even while the mob is dying; AI, movement, shadow and tile
	/// updates stop.
	/// </summary>
	public void UpdateMob(float aDeltaTime)
	{
		UpdateAllBehavior();
		UpdateStatusEffect();

		if (!m_Dying)
		{
			m_MobAI.UpdateAI();
			Move();
			UpdateShadow();
			// Dying is rechecked because Move can call Kill when the mob stands on an unwalkable
			// tile.
			if (!m_Dying && m_GridManager != null)
			{
				m_GridManager.UpdateMobTile(this);
			}
		}
	}

	public bool IsSpawningOrUnspawning()
	{
		return m_AnimationController.CurrentAnimation == MobAnimation.Spawn ||
			   m_AnimationController.CurrentAnimation == MobAnimation.Unspawn;
	}

	private void UpdateShadow()
	{
		if (MonoSingleton<PlayerProfile>.Instance.Quality == PlayerProfile.MobQuality.HIGH)
		{
			// Example: a visual lifted by 3.5 gives 1 - 3.5/7 = 0.5, halving the shadow; at 0 the
			// shadow keeps its initial size. This runs on HIGH quality only.
			float percentage_down_z = 1.0f - m_MobVisual.transform.localPosition.y / 7; //Get the value of mob anim offset z
			m_ShadowScale.x = percentage_down_z * m_ShadowInitialScaleX;
			m_ShadowScale.y = percentage_down_z * m_ShadowInitialScaleY;
			m_MobShadow.transform.localScale = m_ShadowScale;
		}
	}

	private void Move()
	{
		if (m_CurrentSpeed > m_MaxSpeed)
		{
			m_CurrentSpeed = m_MaxSpeed;
		}
		
		// Frame time scaled by the frenzy multiplier; it drives both the distance moved and the
		// turn rate.
		float dt = Time.deltaTime * MonoSingleton<FrenzyManager>.Instance.MobMoveSpeedSpeedMultiplier;

		m_MovementModifier.y = 0;

		// Example: a modifier of (1,0,0), speed 4, dt 0.02 and a global multiplier of 1 put the
		// wish position 0.08 units ahead of the rough position.
		m_WishPosition = m_RoughPosition + (m_MovementModifier * m_CurrentSpeed * dt * m_MobManager.m_GlobalMobSpeedMultiplier);
		// A step longer than one tile with no line of sight back is replaced by a short step of
		// one unit per second along the direction.
		if (
			Vector3.Distance(m_Position, m_WishPosition) > m_GridManager.m_TileSize &&
				!m_GridManager.LoS(m_WishPosition, m_Position)
			)
		{
			m_WishPosition = m_RoughPosition + (m_MovementModifier.normalized * dt);
		}

		// The mob only turns when there is horizontal movement, since LookRotation of a zero
		// vector has no direction.
		if (m_MovementModifier.x != 0 || m_MovementModifier.z != 0)
		{
			var lookRotation = Quaternion.LookRotation(m_MovementModifier);
			transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, dt * m_LookAtDamping);
		}

		if (m_GridManager.GetGridTileByWorldPosition(m_WishPosition).CanWalk())
		{
			m_WishPosition.y = 0;
			m_RoughPosition = m_WishPosition;
			// Smoothing: with a factor of 4, the visible position closes a quarter of the gap to
			// the wish position each frame.
			m_Position += (m_WishPosition - m_Position) / MonoSingleton<GridManager>.Instance.m_NewSmoothPositionFactor;
			// If easing leaves the visible position on a blocked tile, it snaps straight to the
			// walkable wish position.
			if (!m_GridManager.GetGridTileByWorldPosition(m_Position).CanWalk())
			{
				m_Position = m_WishPosition;
			} 
			transform.position = m_Position; //Apply position in world (visual)
		}
		else
		{
			// The target is blocked and the mob already stands on a blocked tile, so it is killed
			// with source NONE and curve INVALID_ALL. The return skips the per-frame reset.
			if (!m_GridManager.GetGridTileByWorldPosition(m_Position).CanWalk())
			{
				Kill(EQuestRestriction.NONE, ECurveId.INVALID_ALL);
				return;
			}
			else if (m_ActiveFlowMap != null)
			{
				// The target is blocked but the footing is walkable, so the mob follows the active
				// flow map's direction at its registered tile, moving without smoothing.
				m_MovementModifier = m_ActiveFlowMap.m_Grid[m_RegisteredGridTile.mX, m_RegisteredGridTile.mY].direction;
				m_MovementModifier.y = 0;
				m_Position += (m_MovementModifier * m_CurrentSpeed * dt * m_MobManager.m_GlobalMobSpeedMultiplier);
				m_WishPosition = m_Position;
				m_RoughPosition = m_Position;
				transform.position = m_Position;
			}
			else
			{
				//fait rien euh...
			}
		}

		// Movement requests last one frame: the next frame starts with zero x and z and the base
		// speed.
		ReInitializePerFrameVariable();
	}

	private void ReInitializePerFrameVariable()
	{
		m_MovementModifier.x = 0;
		m_MovementModifier.z = 0;

		m_CurrentSpeed = m_Speed;
	}

	public void Kill(EQuestRestriction aFromWhere = EQuestRestriction.NONE, ECurveId aWhatId = 0)
	{
		// The guard makes repeated kills do nothing. Finish also sets m_Dying, so a fleeing mob is
		// not killed.
		if (!m_Dying)
		{
			m_Dying = true;
			for (int i = 0; i < m_CurrentStatusEffect.Count; i++)
			{
				// Each effect learns whether the kill was finger-only; only kills from other
				// sources spawn a blood splash.
				m_CurrentStatusEffect[i].OnKillMob(aFromWhere == EQuestRestriction.FINGER_ONLY);
			}
			if (aFromWhere == EQuestRestriction.FINGER_ONLY)
			{
			}
			else
			{
				CreateBloodSplash();
			}
			// The mob goes back to the pool before the quest and mob managers are notified.
			RemoveFromScene();
			MonoSingleton<QuestManager>.Instance.OnMobDied(aFromWhere, aWhatId);
			MonoSingleton<MobManager>.Instance.OnMobKilled(aFromWhere, aWhatId);
		}
	}

	public void Finish()
	{
		if (m_Finished)
		{
			return;
		}
		// Subscribes before playing so the Unspawn completion is caught; the mob leaves the scene
		// only when that animation ends.
		m_AnimationController.OnMobAnimationDone += OnMobUnspawnAnimDone;
		m_AnimationController.PlayAnim(MobAnimation.Unspawn, true);
		MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.Sfx_Creatures_Enter_Hole.ToString(), 1f);

		// Also marked dying, which stops AI, movement and new status effects during the exit
		// animation.
		m_Finished = true;
		m_Dying = true;
		MonoSingleton<QuestManager>.Instance.OnMobFled();
	}

	private void OnMobUnspawnAnimDone(MobAnimation aAnimation)
	{
		if (aAnimation == MobAnimation.Unspawn)
		{
			m_AnimationController.OnMobAnimationDone -= OnMobUnspawnAnimDone;
			RemoveFromScene();
			// Reset so that a later Finish after reuse is accepted.
			m_Finished = false;
		}
	}

	private void CreateBloodSplash()
	{
		Vector3 vec = m_Position;
		// The splash height is randomised between 0.1 and 1.
		vec.y = Random.Range(0.1f, 1f);

		MonoSingleton<FXManager>.Instance.SpawnFX(EFX.MOB_DEATH_1, vec);

	}

	public void RemoveFromScene()
	{
		MonoSingleton<MobManager>.Instance.UnregisterMob(this);
		MonoSingleton<MobManager>.Instance.ReturnMobToPool(this);
	}

	public void OnTeleport(Vector3 aPosition)
	{
		// Both positions jump at once, so no smoothing drags the mob from its old spot; the
		// transform follows on the next Move.
		m_Position = aPosition;
		m_RoughPosition = aPosition;

		m_MovementModifier.Set(0, 0, 0);
		RemoveStatusEffect(MobStatus.SeekGoal);
		m_MobAI.OnTeleport();
	}


	#endregion
	//##################################################################
	//#### Juice

	#region Juice

	public bool RemoveJuice(MobUnit aJuice, EQuestRestriction aFromWhere = 0, ECurveId aWhatId = 0)
	{
		// No damage is taken during spawn or unspawn animations, and the call returns false.
		if (IsSpawningOrUnspawning())
		{
			return false;
		}

		// Damage is clamped to what is left. Example: with 3 left and 5 requested, 3 is removed,
		// juice reaches 0 and the mob dies, so the call returns true.
		if (m_Juice < aJuice)
		{
			aJuice = m_Juice;
		}
		m_Juice -= aJuice;

		float juiceMultiplier = MonoSingleton<FrenzyManager>.Instance.JuiceMultiplier;
		float doubleJuiceIAPMultiplier = MonoSingleton<BuffManager>.Instance.GetCurveMultiplier(ECurveId.IAP_DOUBLE_JUICE, ECurveProperty.JUICE, 1);
		float buffJuiceMultiplier = MonoSingleton<BuffManager>.Instance.GetCurveMultiplier(ECurveId.BUFF_JUICE_MULTIPLIER, ECurveProperty.JUICE, 1);

		// The payout is the juice actually removed times the frenzy, buff and double-juice
		// multipliers; for example, 3 removed with multipliers 2, 1 and 2 pays 12.
		MobUnit juiceToAdd = aJuice * (juiceMultiplier * buffJuiceMultiplier * doubleJuiceIAPMultiplier);

		MonoSingleton<CurrencyManager>.Instance.AddJuice(juiceToAdd, CurrencyManager.JuiceSource.MOB);
		MonoSingleton<ObjectiveManager>.Instance.AddJuice(juiceToAdd);

		// Juice at or below 0.05 counts as dead. Otherwise the mob gets a Hit effect unless it
		// already has one.
		if (m_Juice <= (MobUnit)0.05f)
		{
			Kill(aFromWhere, aWhatId);
			return true;
		}
		else
		{
			if (!HasMobStatus(MobStatus.Hit))
			{
				AddStatusEffect(MobStatus.Hit);
			}
		}
		return false;
	}

	public MobUnit TotalJuice { get { return m_TotalJuice; } }

	/// <summary>
	/// Example: 5 of 10 juice left gives 0.5.
	/// </summary>
	public float HealthRatio { get { return (float)(m_Juice / TotalJuice); } }
	#endregion
}
