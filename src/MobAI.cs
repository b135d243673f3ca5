/*
 * Decides what a mob does through a small state machine: SPAWNING, then IDLE until a random
 * timeout or a Think decision, then GOING_TO_HOLE, which re-targets the nearest end point at each
 * logic interval; Clean parks it in NULL. Mob.UpdateMob calls UpdateAI each frame while the mob is
 * alive. UpdateAI runs Think on a timer or after any status change, then the state update, then
 * picks which registered move controller drives movement and which animation plays. Goals are
 * pursued by adding a SeekGoal status effect aimed at an end point's flow map.
 */
using System;
using System.Collections.Generic;
using FrimaTools;
using FrimaEngine;
using UnityEngine;

public class MobAI : UnityBehaviour
{
	private Mob m_Mob;

	private static string m_AppearSound = ESFXs.Sfx_Map_Mobs_Appear.ToString();

	private float m_UpdateLogicTime;

	private float m_StateTime;

	/// <summary>
	/// Interval in seconds between Think passes and between goal searches.
	/// </summary>
	private float m_UpdateLogicTimer = 0.5f;

	private ActiveStatusEffect m_ActiveMoveController;

	private List<ActiveStatusEffect> m_MoveController;

	/// <summary>
	/// World-unit range, converted to tiles in IsEndPointInRange.
	/// </summary>
	float m_MobIdleRangeToGoToEndPoint = 30f;

	private enum State
	{
		SPAWNING,
		IDLE,  //Iddle LOS? 1/2 Range?
		GOING_TO_HOLE,
		NULL
	}
	StateMachine m_SM;


	public float m_MinSpawnStateDuration = 1f;
	public float m_MaxSpawnStateDuration = 2f;
	private float m_SpawnStateTimer;

	public float m_MinTimeBeforeCancelingIdle = 5f;
	public float m_MaxTimeBeforeCancelingIdle = 15f;
	private float m_TimeBeforeCancelingIdle = 0f;
	private float m_TimerBeforeCancelingIdle = 0f;

	bool m_MustThink = false;

	public void Init()
	{
		if (m_Mob == null)
		{
			m_Mob = GetComponent<Mob>() as Mob;
		}

		if(m_MoveController == null)
		{
			m_MoveController = new List<ActiveStatusEffect>();
		}
		else
		{
			m_MoveController.Clear();
		}

		// Random phase in [0, 0.5] so that mobs spawned together do not all think on the same
		// frame.
		m_UpdateLogicTime = UnityEngine.Random.Range(0f, m_UpdateLogicTimer);

		// The state machine is built once and reused across pool cycles; Init only resets it to
		// SPAWNING.
		if (m_SM == null)
		{
			m_SM = new StateMachine();
			m_SM.AddState(State.SPAWNING, StateMachine.TypeActionState.OnEnter, OnEnterSpawning);
			m_SM.AddState(State.SPAWNING, StateMachine.TypeActionState.Update, OnUpdateSpawning);
			m_SM.AddState(State.IDLE, StateMachine.TypeActionState.OnEnter, OnEnterIdle);
			m_SM.AddState(State.IDLE, StateMachine.TypeActionState.Update, OnUpdateIdle);
			m_SM.AddState(State.IDLE, StateMachine.TypeActionState.OnExit, OnExitIdle);
			m_SM.AddState(State.GOING_TO_HOLE, StateMachine.TypeActionState.OnEnter, OnEnterGoingToHole);
			m_SM.AddState(State.GOING_TO_HOLE, StateMachine.TypeActionState.Update, OnUpdateGoingToHole);
			m_SM.AddState(State.GOING_TO_HOLE, StateMachine.TypeActionState.OnExit, OnExitGoingToHole);

			// NULL has only an empty enter action, so a cleaned mob runs no state logic.
			m_SM.AddState(State.NULL, StateMachine.TypeActionState.OnEnter, () => { });
		}

		m_SM.SetState(State.SPAWNING);

	}

	public void Clean()
	{
		m_MoveController.Clear();
		m_SM.SetState(State.NULL);
	}



	void OnEnterSpawning()
	{
		MonoSingleton<AudioManager>.Instance.PlaySound(m_AppearSound, 1f);
		m_SpawnStateTimer = UnityEngine.Random.Range(m_MinSpawnStateDuration, m_MaxSpawnStateDuration);
		m_StateTime = 0f;
		m_Mob.TextureHandler.SetNormal();
		m_Mob.AnimationController.PlayAnim(MobAnimation.Spawn, true);
		m_Mob.AnimationController.OnMobAnimationDone += OnSpawnAnimDone;
	}
	private void OnSpawnAnimDone(MobAnimation aAnimation)
	{
		if (aAnimation == MobAnimation.Spawn)
		{
			// Unsubscribes right away so the handler fires once per spawn.
			m_Mob.AnimationController.OnMobAnimationDone -= OnSpawnAnimDone;
			// After Spawn ends, the mob walks and immediately seeks the nearest end point.
			m_Mob.AnimationController.PlayAnim(MobAnimation.Walk, true);
			//Now use seek goal status effect
			SearchGoal();
		}
	}


	void OnUpdateSpawning()
	{
		// UpdateAI skips SMUpdate while the Spawn animation plays, so this timer only runs after
		// it ends; then SeekGoal is dropped and the mob idles.
		m_StateTime += Time.deltaTime;
		if (m_StateTime >= m_SpawnStateTimer)
		{
			m_Mob.RemoveStatusEffect(MobStatus.SeekGoal);
			m_SM.SetState(State.IDLE);
		}
	}


	void OnEnterIdle()
	{
		m_TimeBeforeCancelingIdle = 0f;
		// Idle lasts a random 5 to 15 seconds by default before the mob heads for a hole.
		m_TimerBeforeCancelingIdle = UnityEngine.Random.Range(m_MinTimeBeforeCancelingIdle, m_MaxTimeBeforeCancelingIdle);
		m_Mob.AddStatusEffect(MobStatus.Normal);
	}

	void OnUpdateIdle()
	{
		m_TimeBeforeCancelingIdle += Time.deltaTime;

		if (m_TimeBeforeCancelingIdle >= m_TimerBeforeCancelingIdle)
		{
			m_SM.SetState(State.GOING_TO_HOLE);
		}
	}

	void OnExitIdle()
	{
		m_Mob.RemoveStatusEffect(MobStatus.Normal);
	}

	void OnEnterGoingToHole()
	{
		m_UpdateLogicTime = 0;
		SearchGoal();
	}

	void OnUpdateGoingToHole()
	{
		// Re-targets every interval, so the mob follows whichever end point becomes nearest.
		m_UpdateLogicTime += Time.deltaTime;
		if (m_UpdateLogicTime >= m_UpdateLogicTimer)
		{
			m_UpdateLogicTime-=m_UpdateLogicTimer;
			SearchGoal();
		}
	}

	void OnExitGoingToHole()
	{

	}


	public void UpdateAI()
	{

		if (!m_Mob.Dying && !m_Mob.IsSpawningOrUnspawning())
		{
			m_UpdateLogicTime += Time.deltaTime;

			// A status change forces Think on this frame even mid-interval. Subtracting the
			// interval keeps the leftover time, so 0.55 becomes 0.05.
			if (m_UpdateLogicTime >= m_UpdateLogicTimer || m_MustThink)
			{
				m_UpdateLogicTime -= m_UpdateLogicTimer;
				Think();
				UpdateEmotion();
			}

			if (m_SM != null)
			{
				m_SM.SMUpdate();
			}
			
			RefreshMoveController();
			RefreshAnimation();
		}
	}

	public void OnStatusEffectAdded(BaseStatusEffect aEffect)
	{
		m_MustThink = true;
	}

	public void OnStatusEffectRemoved(MobStatus aStatus)
	{
		m_MustThink = true;
	}

	void Think()
	{
		m_MustThink = false;

		// Think leaves the SPAWNING state alone.
		if ((int)m_SM.CurrentState != (int)State.SPAWNING)
		{
			if (m_Mob.HasMobStatus(MobStatus.Charmed))
			{
				//Hmmf, Is this usefull?
			}
			else if (m_Mob.HasMobStatus(MobStatus.Fear))
			{
				m_SM.SetState(State.GOING_TO_HOLE);
			}
			else
			{
				// The mob heads for the hole when the nearest end point is in range and it is not
				// burning, or when the wave has finished spawning; otherwise it idles.
				bool in_range = IsEndPointInRange(m_MobIdleRangeToGoToEndPoint);

				bool end_point_is_reachable = in_range && !m_Mob.HasMobStatus(MobStatus.Burning);
				bool force_mob_to_walk = MonoSingleton<SpawnManager>.Instance.IsMobSpawningDoneOnThisWave();

				if (end_point_is_reachable || force_mob_to_walk)
				{
					m_Mob.AnimationController.PlayAnim(MobAnimation.Walk, true);
					m_SM.SetState(State.GOING_TO_HOLE);
				}
				else
				{
					m_Mob.AnimationController.PlayAnim(MobAnimation.Walk, true);
					m_SM.SetState(State.IDLE);
				}

			}
		}

	}

	void UpdateEmotion()
	{
		if (m_Mob.HasMobStatus(MobStatus.Electric))
		{
		}


		// The first match wins: burning, then freeze, poison, hit and fear, otherwise the normal
		// face.
		if (m_Mob.HasMobStatus(MobStatus.Burning))
		{
			m_Mob.TextureHandler.SetEmotion(EMobEmotion.FIRE);
		}
		else if (m_Mob.HasMobStatus(MobStatus.Freeze))
		{
			m_Mob.TextureHandler.SetEmotion(EMobEmotion.ICE);
		}
		else if (m_Mob.HasMobStatus(MobStatus.Poisoned))
		{
			m_Mob.TextureHandler.SetEmotion(EMobEmotion.POISON);
		}
		else if (m_Mob.HasMobStatus(MobStatus.Hit))
		{
			m_Mob.TextureHandler.SetEmotion(EMobEmotion.HIT);
		}
		else if (m_Mob.HasMobStatus(MobStatus.Fear))
		{
			m_Mob.TextureHandler.SetEmotion(EMobEmotion.FEAR);
		}
		else
		{
			m_Mob.TextureHandler.SetNormal();
		}

	}

	public void OnFingerProximity(float aWorldDistance, bool aHasKillMob)
	{
		if (m_Mob.IsSpawningOrUnspawning())
		{
			return;
		}
		// A finger within 15 world units, or one that has killed a mob, adds Fear once; while the
		// mob is afraid, later calls reach the existing effect through Mob.OnFingerProximity.
		if (aWorldDistance <= 15 || aHasKillMob)
		{
			if (!m_Mob.HasMobStatus(MobStatus.Fear))
			{
				FearStatusEffect fse = m_Mob.AddStatusEffect(MobStatus.Fear) as FearStatusEffect;
				if (fse != null)
				{
					fse.OnFingerProximity(aWorldDistance, aHasKillMob);
				}
			}
		}
	}

	public void OnTeleport()
	{
	}

	void SearchGoal()
	{
		// Pushes the logic timer back one interval, which delays the next Think.
		m_UpdateLogicTime -= m_UpdateLogicTimer;

        EndPoint end_point = MonoSingleton<InterractiveObjectManager>.Instance.GetNearestEndPoint(m_Mob);
		if (end_point != null)
		{
			MoveToObject(end_point);
		}
		else
		{
			// With no end point, the mob falls back to IDLE.
			m_SM.SetState(State.IDLE);
		}
	}

	bool IsEndPointInRange(float aRange)
	{
		int rangeTiles = MonoSingleton<GridManager>.Instance.WorldToGrid(aRange);
        EndPoint ep = MonoSingleton<InterractiveObjectManager>.Instance.GetNearestEndPoint(m_Mob);
        // Without any end point, the mob is killed with source ALL and the check reports false.
        if (ep == null)
		{
            if (m_Mob != null)
            {
                m_Mob.Kill(EQuestRestriction.ALL, ECurveId.INVALID_ALL);
            }
		}
		else
		{
            // Compares the flow-map tile distance from the mob's registered tile, not the
            // straight-line distance.
            int distance = ep.GetFlowMap(m_Mob.m_MobRace).GetDistAt(m_Mob.m_RegisteredGridTile.mX, m_Mob.m_RegisteredGridTile.mY);
            return distance <= rangeTiles;
		}
		return false;
	}

	void MoveToObject(InterractiveObject aObject)
	{
		if (aObject != null)
		{
			if (!m_Mob.HasMobStatus(MobStatus.SeekGoal))
			{
				m_Mob.RemoveStatusEffect(MobStatus.SeekGoal);
			}

			// The effect is null if the mob is dying or EMobStatus returns none, and then no
			// destination is set.
			SeekGoalStatusEffect sgse = m_Mob.AddStatusEffect(MobStatus.SeekGoal) as SeekGoalStatusEffect;
			if (sgse != null)
			{
				sgse.SetDestination(aObject.gameObject, aObject.transform.position, aObject.GetFlowMap(m_Mob.m_MobRace));
			}
		}
	}

	public void RegisterMoveController(ActiveStatusEffect aMoveController)
	{
		if (!m_MoveController.Contains(aMoveController))
		{
			m_MoveController.Add(aMoveController);
		}
	}

	public void UnregisterMoveController(ActiveStatusEffect aMoveController)
	{
		if (m_MoveController != null && m_MoveController.Contains(aMoveController))
		{
			m_MoveController.Remove(aMoveController);
			// Control is revoked only while the mob is alive and registered.
			if (!m_Mob.Dying && m_Mob.Registered)
			{
				aMoveController.HasControl = false;
			}
		}
		// Clearing the active reference lets the next refresh pick a new controller.
		if (m_ActiveMoveController == aMoveController)
		{
			m_ActiveMoveController = null;
		}
	}

	public void RefreshMoveController()
	{
		// With no controllers left, the active one loses control.
		if (m_MoveController.Count == 0 && m_ActiveMoveController != null)
		{
			m_ActiveMoveController.HasControl = false;
			m_ActiveMoveController = null;
		}

		// Starting at -1 lets a controller with priority 0 win.
		int greater_than = -1; //0.0f says it is actively walking by himself I need to continuously update this number
		ActiveStatusEffect mc = null;

		for (int i = 0; i < m_MoveController.Count; i++)
		{
			// The strict > means that on a tie the earlier registered controller wins. Example:
			// with priorities 1 and 3, both accessing, control goes to 3.
			if ((int)m_MoveController[i].ControlPriority > greater_than && m_MoveController[i].IsAccessingControl)
			{
				greater_than = (int)m_MoveController[i].ControlPriority;
				mc = m_MoveController[i];
			}
		}

		// If no controller asks for control, the current holder keeps it.
		if (mc == null)
		{
			return;
		}

		if (mc != null && mc != m_ActiveMoveController)
		{
			// The old holder is revoked before the new one is granted control.
			if (m_ActiveMoveController != null)
			{
				m_ActiveMoveController.HasControl = false;
			}
			m_ActiveMoveController = mc;
			m_ActiveMoveController.HasControl = true;
		}

	}

	private void RefreshAnimation()
	{
		if (m_ActiveMoveController != null)
		{
			var ma = m_ActiveMoveController.CurrentMobAnimation;
			// Walk and idle are swapped for frozen or poisoned walks, with freeze checked first;
			// other animations play as the controller asks.
			if (ma == MobAnimation.Walk || ma == MobAnimation.Idle)
			{
				if (m_Mob.HasMobStatus(MobStatus.Freeze))
				{
					ma = MobAnimation.FrozenWalk;
				}
				else if (m_Mob.HasMobStatus(MobStatus.Poisoned))
				{
					ma = MobAnimation.PoisonedWalk;
				}
			}
			m_Mob.AnimationController.PlayAnim(ma, true);
		}
		else
		{
		}
	}
}
