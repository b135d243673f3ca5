/*
 * Pulls nearby mobs toward itself while pressed and sends every living mob in its teleport radius
 * to a paired exit object, blocking those tiles as walls while idle. Pressing switches its state
 * machine to ATTACK, which opens the tiles, turns on particle emission and starts the exit's
 * effect. Each attack frame pulls mobs and teleports on a timer. After release a strength value
 * eases from 1 to 0, then the machine returns to IDLE, which teleports once more and closes the
 * tiles. Wall toggling and teleporting do nothing until ComputeAffectedTile has filled the
 * teleport tile list, and the exit is found by matching m_Id when the object becomes active.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeleportMonster : InterractiveObject
{
    private enum State : int
    {
        IDLE = 0,
        ATTACK = 1,
    }

    private enum Emotion : int
    {
        NORMAL = 0,
        EYE_CLOSED = 1,
        RESERVED_1 = 2,
        RESERVED_2 = 3,
    }

    /// <summary>
    /// Seconds m_CurrentStrenght takes to fall from 1 to 0 after release. It is also the clamp's
    /// upper bound, which is never reached because strength never exceeds 1.
    /// </summary>
    private const float m_EaseOutTime = 5.0f;

    public float m_MagnetForce = 5f;
    public float m_ScanZoneInterval = 0.2f;

    /// <summary>
    /// Set by FindTail in OnEnterActive. OnEnterAttack and Teleport use it directly, so an exit
    /// object with the same m_Id has to exist before the monster attacks.
    /// </summary>
    private TeleportMonsterExit m_ExitPosition = null;


    private const string ANIM_IDLE = "Monster_Portal_Idle";
    private const string ANIM_ATTACK = "Monster_Portal_SuckingAttack";
    private const string ANIM_BACK_TO_IDLE = "Monster_Portal_BacktoIdle";
    /// <summary>
    /// Back-to-idle plays at 4% speed. OnGamePaused restores this value, not 1, when the game
    /// resumes.
    /// </summary>
    private const float ANIM_BACK_TO_IDLE_SPEED = 0.04f;

    public GameObject m_Visual = null;
    public ParticleSystem m_PS = null;

    private LegacyAnimation m_AllalorAnim;

    private StateMachine m_SM = null;

    private MobUnit m_JuiceForce = 0;
    private MobUnit m_ActualJuicePerMob = 0;

    private float m_PowerRatio = 1f;

    private Vector3 m_Position;
    private Vector3 m_ModifierTemp = Vector3.zero;
    private Vector3 m_OrientationTemp = Vector3.zero;


    /// <summary>
    /// Filled only once by ComputeAffectedTile and kept until Clean empties it. The same tiles are
    /// both teleported from and turned into walls.
    /// </summary>
    private List<GridTile> m_TeleportTile;
    public float m_TeleportRadius = 6f;

    private float m_ScanZoneTimer = 0f;
    /// <summary>
    /// True while the teleport tiles are walls, so ToggleWall writes to the grid only when the
    /// requested state differs.
    /// </summary>
    private bool m_WallEnabled = false;

    public float m_EffectRange = 6f;

    /// <summary>
    /// Set to 1 while pressed, then decreased each frame after release. The switch back to IDLE
    /// waits for it to reach 0.
    /// </summary>
    private float m_CurrentStrenght = 0f;

    public float m_MaxMagnetForce = 24f;

    /// <summary>
    /// The power ratio maps force divided by per-mob juice onto 0.1..1. Example: force 50, juice
    /// 100 gives 0.1 + 0.5 * 0.9 = 0.55. Any force at or above the juice value gives 1.
    /// </summary>
    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);

        m_JuiceForce = FormulaManager.Instance.GetMobUnitValue(ECurveId.TELEPORT_MONSTER, ECurveProperty.FORCE, m_Level);
        m_ActualJuicePerMob = FormulaManager.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, LevelManager.Instance.FaceLevel);

        m_PowerRatio = 0.1f + Mathf.Clamp01((float)(m_JuiceForce / m_ActualJuicePerMob)) * 0.9f;
    }

    /// <summary>
    /// Dropping the tile list makes the next life compute it again from its new position.
    /// </summary>
    protected override void Clean()
    {
        if (m_TeleportTile != null)
        {
            m_TeleportTile.Clear();
            m_TeleportTile = null;
        }

        m_SM = null;
        m_PS.Stop();
        m_PS.Clear();

        base.Clean();
    }

    /// <summary>
    /// The particle system keeps playing with emission off, so the states only switch emission. The
    /// pause handler registered here is removed in OnEnterPool.
    /// </summary>
    public override void OnExitPool()
    {
        var emission = m_PS.emission;
        emission.enabled = false;
        m_PS.Play();
        base.OnExitPool();

        GameManager.Instance.OnGamePausedEvent.Register(OnGamePaused, this);
    }

    public override void OnEnterPool()
    {
        base.OnEnterPool();

        GameManager.Instance.OnGamePausedEvent.Unregister(OnGamePaused);
    }

    /// <summary>
    /// Zeroing clip speeds freezes all three animations. Resuming gives attack and idle speed 1 and
    /// back-to-idle its slow speed.
    /// </summary>
    private void OnGamePaused(bool aIsPaused)
    {
        if (aIsPaused)
        {
            m_AllalorAnim.GetComponent<Animation>()[ANIM_ATTACK].speed = 0f;
            m_AllalorAnim.GetComponent<Animation>()[ANIM_BACK_TO_IDLE].speed = 0f;
            m_AllalorAnim.GetComponent<Animation>()[ANIM_IDLE].speed = 0f;
        }
        else
        {
            m_AllalorAnim.GetComponent<Animation>()[ANIM_ATTACK].speed = 1f;
            m_AllalorAnim.GetComponent<Animation>()[ANIM_BACK_TO_IDLE].speed = ANIM_BACK_TO_IDLE_SPEED;
            m_AllalorAnim.GetComponent<Animation>()[ANIM_IDLE].speed = 1f;
        }
    }

    /// <summary>
    /// Uses the safe position when one is set. Affected tiles are recomputed on every call, but
    /// teleport tiles only while the list is null.
    /// </summary>
    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();

        m_Position = m_SafePosition != null ? m_SafePosition.transform.position : transform.position;

        m_AffectedTile = m_GridManager.GetTilesInRadiusLoS(m_Position, m_EffectRange);

        if (m_TeleportTile == null)
        {
            m_TeleportTile = m_GridManager.GetTilesInRadiusLoS(m_Position, m_TeleportRadius);
        }
    }

    /// <summary>
    /// The telegraph's scale is divided by this object's x scale. Example: range 6 with scale 2
    /// gives local scale 3.
    /// </summary>
    protected override void OnButtonDown(TouchInfo aInfo)
    {
        base.OnButtonDown(aInfo);

        AudioController.Play(ESFXs.SFX_Monster_Portal_Activate.ToString());

        m_SM.SetState(State.ATTACK);

        m_Telegraph.GetComponent<Telegraph>().Activate();

        var tgScale = transform.localScale.x;

        m_Telegraph.transform.localScale = new Vector3(m_EffectRange / tgScale, 1, m_EffectRange / tgScale);
        m_Telegraph.transform.rotation = Quaternion.Euler(0f, -180f, 0f);
    }

    protected override void OnButtonRelease(TouchInfo aInfo)
    {
        base.OnButtonRelease(aInfo);

        m_Telegraph.GetComponent<Telegraph>().Deactivate();
    }

    /// <summary>
    /// Takes the first exit-type object whose m_Id matches. It leaves m_ExitPosition unchanged when
    /// none matches.
    /// </summary>
    private void FindTail()
    {
        var list = InterractiveObjectManager.Instance.GetInterractiveObjectByType(EInterractiveObject.TELEPORT_MONSTER_EXIT);

        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].m_Id == m_Id)
            {
                m_ExitPosition = list[i].GetComponentInChildren<TeleportMonsterExit>();
                break;
            }
        }
    }

    /// <summary>
    /// IDLE has only an enter action. ATTACK has enter, update and exit actions. A random idle
    /// frame keeps several monsters from animating in step.
    /// </summary>
    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();

        m_AllalorAnim = GetComponentInChildren<LegacyAnimation>();

        m_WallEnabled = false;
        var emission = m_PS.emission;
        emission.enabled = false;
        m_PS.Clear();

        m_SM = new StateMachine();

        m_SM.AddState(State.IDLE, StateMachine.TypeActionState.OnEnter, OnEnterIdle);

        m_SM.AddState(State.ATTACK, StateMachine.TypeActionState.OnEnter, OnEnterAttack);
        m_SM.AddState(State.ATTACK, StateMachine.TypeActionState.Update, OnUpdateAttack);
        m_SM.AddState(State.ATTACK, StateMachine.TypeActionState.OnExit, OnExitAttack);

        m_AllalorAnim.GoToRandomFrame(ANIM_IDLE);
        m_AllalorAnim.GetComponent<Animation>()[ANIM_BACK_TO_IDLE].speed = ANIM_BACK_TO_IDLE_SPEED;


        m_CurrentStrenght = 0f;
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();

        FindTail();

        // Entering IDLE runs OnEnterIdle, which teleports mobs and closes the walls.
        m_SM.SetState(State.IDLE);
    }

    protected override void OnUpdateActive()
    {
        base.OnUpdateActive();

        if (m_SM != null)
        {
            m_SM.SMUpdate();
        }
    }

    protected override void OnExitActive()
    {
        base.OnExitActive();

        if (m_SM != null)
        {
            m_SM.SetState(State.IDLE);
        }

        // Runs after the IDLE transition, so the tiles end up open even if entering IDLE closed
        // them.
        ToggleWall(false);
    }

    /// <summary>
    /// Does nothing without a grid or a tile list, or when the walls already match aEnable.
    /// </summary>
    private void ToggleWall(bool aEnable)
    {
        if (m_GridManager != null && m_TeleportTile != null && m_WallEnabled != aEnable)
        {
            m_WallEnabled = aEnable;
            int count = m_TeleportTile.Count;
            for (int i = 0; i < count; ++i)
            {
                m_GridManager.SetWallAt(m_TeleportTile[i].mX, m_TeleportTile[i].mY, aEnable);
            }
        }
    }

    /// <summary>
    /// Teleport runs before ToggleWall(true), so mobs still standing on those tiles go to the exit
    /// before the tiles become walls.
    /// </summary>
    private void OnEnterIdle()
    {
        var emission = m_PS.emission;
        emission.enabled = false;

        m_EmotionChanger.SetIdle();
        if (m_ExitPosition)
        {
            m_ExitPosition.StopFarting();
        }
        Teleport();

        ToggleWall(true);
    }

    private void OnEnterAttack()
    {
        // Opening the tiles lets pulled mobs walk into the teleport zone.
        ToggleWall(false);

        AudioController.Play(ESFXs.SFX_Monster_Portal_Lp.ToString());

        var emission = m_PS.emission;
        emission.enabled = true;
        m_ExitPosition.StartFarting();
    } 

    /// <summary>
    /// Pulls the mobs on every affected tile that holds any mob. The strength logic then drives
    /// animations and the return to IDLE.
    /// </summary>
    private void OnUpdateAttack()
    {
        var affectedTile = GetAffectedTile();
        if (affectedTile != null)
        {
            for (int i = 0; i < affectedTile.Count; ++i)
            {
                if (affectedTile[i].mMobCount > 0)
                {
                    for (int j = 0; j < affectedTile[i].mCharacterList.Count; ++j)
                    {
                        ApplyMovementModifier(affectedTile[i].mCharacterList[j]);
                    }
                }
            }
        }

        if (m_IsDown)
        {
            // The check against 1 makes the attack animation start once per press, not every
            // frame.
            if (m_CurrentStrenght != 1f)
            {
                m_CurrentStrenght = 1f;
                PlayAttackAnim();
            }
        }
        else
        {
            // Only the first frame after release still sees exactly 1, because the decrement below
            // lowers it.
            if (m_CurrentStrenght == 1f)
            {
                PlayBackToIdleAnim();
            }

            // Checked before the decrement, so IDLE is entered on the frame after strength reaches
            // 0.
            if (m_CurrentStrenght <= 0f && m_SM.CurrentState == (int)State.ATTACK)
            {
                m_SM.SetState(State.IDLE);
                PlayIdleAnim();
            }

            // With the 5 s ease-out, strength falls by deltaTime/5. At 60 fps that is 1/300 per
            // frame, reaching 0 after about 5 seconds.
            m_CurrentStrenght -= Time.deltaTime / m_EaseOutTime;
            m_CurrentStrenght = Mathf.Clamp(m_CurrentStrenght, 0, m_EaseOutTime);
        }

        // Teleports keep running during the ease-out, not only while pressed.
        UpdateTeleport();
    }

    /// <summary>
    /// Stopping a clip that is already playing rewinds it, so the crossfade starts it from the
    /// beginning.
    /// </summary>
    private void PlayAttackAnim()
    {
        if (m_AllalorAnim.GetComponent<Animation>().IsPlaying(ANIM_ATTACK))
        {
            m_AllalorAnim.GetComponent<Animation>().Stop(ANIM_ATTACK);
        }
        m_AllalorAnim.GetComponent<Animation>().CrossFade(ANIM_ATTACK, 0.15f);
    }
    private void PlayBackToIdleAnim()
    {
        if (m_AllalorAnim.GetComponent<Animation>().IsPlaying(ANIM_BACK_TO_IDLE))
        {
            m_AllalorAnim.GetComponent<Animation>().Stop(ANIM_BACK_TO_IDLE);
        }
        m_AllalorAnim.GetComponent<Animation>().CrossFade(ANIM_BACK_TO_IDLE, 0.15f);
    }
    private void PlayIdleAnim()
    {
        if (m_AllalorAnim.GetComponent<Animation>().IsPlaying(ANIM_IDLE))
        {
            m_AllalorAnim.GetComponent<Animation>().Stop(ANIM_IDLE);
        }
        m_AllalorAnim.GetComponent<Animation>().CrossFade(ANIM_IDLE, 0.15f);
    }

    private void OnExitAttack()
    {
        AudioController.Stop(ESFXs.SFX_Monster_Portal_Lp.ToString(), 0.5f);
    }

    /// <summary>
    /// Pull toward the monster scales by (1 - distance/range), so it is strongest at the centre.
    /// Example: range 6, distance 3, force 5 gives 2.5, times a 0.55 ratio gives 1.375. Y is zeroed
    /// to keep the pull horizontal, and the result is added to the mob's existing modifier.
    /// </summary>
    private void ApplyMovementModifier(Mob aMob)
    {
        var distance = Vector3.Distance(aMob.m_Position, m_Position);
        var range = m_EffectRange;

        if (distance <= range)
        {
            m_OrientationTemp = aMob.m_Position;
            m_OrientationTemp -= m_Position;
            m_OrientationTemp.Normalize();
            m_ModifierTemp.x = -m_OrientationTemp.x * (1 - distance / range) * m_MagnetForce;
            m_ModifierTemp.y = 0;
            m_ModifierTemp.z = -m_OrientationTemp.z * (1 - distance / range) * m_MagnetForce;
            aMob.m_MovementModifier += m_ModifierTemp * m_PowerRatio;
        }
    }

    /// <summary>
    /// Subtracting the interval instead of resetting keeps the cadence. With 0.2 s and 0.25 s
    /// accumulated, it teleports once and keeps 0.05. At most one teleport runs per frame.
    /// </summary>
    private void UpdateTeleport()
    {
        m_ScanZoneTimer += Time.deltaTime;
        if (m_ScanZoneInterval <= m_ScanZoneTimer)
        {
            m_ScanZoneTimer -= m_ScanZoneInterval;
            Teleport();
        }
    }

    /// <summary>
    /// Every non-dying mob on the teleport tiles is sent to the exit's position. The sounds play
    /// once per call, only if at least one mob moved.
    /// </summary>
    private void Teleport()
    {
        if (m_TeleportTile != null)
        {
            var playSound = false;
            for (int i = 0; i < m_TeleportTile.Count; ++i)
            {
                var list = m_TeleportTile[i].mCharacterList;
                for (int y = 0; y < list.Count; ++y)
                {
                    var mob = list[y];
                    if (!mob.Dying)
                    {
                        mob.OnTeleport(m_ExitPosition.transform.position);
                        playSound = true;
                    }
                }
            }

            if (playSound)
            {
                AudioController.Play(ESFXs.SFX_Monster_Portal_Aspire.ToString());
                AudioController.Play(ESFXs.SFX_Monster_Portal_Spit.ToString(), 1f, 0.15f);
            }
        }
    }
}
