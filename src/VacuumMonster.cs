/*
 * Pulls mobs toward itself inside a cone aimed where the player holds. Holding long enough, or
 * touching far enough away, switches to BLOWING and turns the monster toward the touch point. In
 * BLOWING, each frame filters affected tiles by range and cone angle and pulls their mobs. The
 * pull is scaled by a level-based power ratio. Releasing the touch only hides the telegraph.
 * Leaving active sends the machine to NONE.
 */
using UnityEngine;
using System;

public class VacuumMonster : InterractiveObject
{
    private enum State
    {
        NONE = 0,
        IDLE = 1,
        BLOWING = 2,
    }

    private enum Emotion : int
    {
        NORMAL = 0,
        EYE_CLOSED = 1,
        ATTACK = 2,
        UNUSED = 3,
    }

    private const string ANIM_IDLE = "Monster_Vacuum_Idle";
    private const string ANIM_ATTACK = "Monster_Vacuum_Attack";

    public float m_MinTouchRangeToMove = 6f;
    public float m_MinAngleDiffToRecompute = 15f;
    public float m_ActivateTimer = 3f;
    public float m_HeldTimeToMove = 0.25f;
    /// <summary>
    /// Half-angle in degrees, because the cone test compares a dot product with its cosine. A value
    /// of 30 gives a 60° wide cone.
    /// </summary>
    public float m_ConeFOV = 30f;
    public float m_ConeRangeMax = 24f;
    public float m_MagnetForce = 16f;

    private StateMachine m_SM = null;

    private Vector3 m_Position;
    private Vector3 m_ModifierTemp = Vector3.zero;
    private Vector3 m_OrientationTemp = Vector3.zero;

    private LegacyAnimation m_AllalorAnim;

    public ParticleSystem m_PS = null;

    private MobUnit m_JuiceForce = 0;
    private MobUnit m_ActualJuicePerMob = 0;

    private float m_PowerRatio = 1f;

    /// <summary>
    /// Fetched on first use in ComputeAffectedTile. Its collision tiles are passed to the tile
    /// query.
    /// </summary>
    private StaticWall m_Collision = null;

    /// <summary>
    /// Set at initialization and activation. Only the forward vector changes later, when a hold
    /// turns the monster.
    /// </summary>
    private Vector3 m_CurrentForward;
    private Vector3 m_CurrentPos;
    private float m_HeldTime;
    private float m_ConeDist;


    public override void OnExitPool()
    {
        FXManager.Instance.EnableEmission(m_PS.gameObject, false);
        m_PS.Play(true);
        base.OnExitPool();
    }

    protected override void Clean()
    {
        FXManager.Instance.EnableEmission(m_PS.gameObject, false);
        m_PS.Stop(true);
        m_PS.Clear(true);
        m_AllalorAnim = null;
        m_SM = null;
        base.Clean();
    }

    /// <summary>
    /// Same mapping as the teleport monster: force divided by juice, clamped to 0..1, maps to
    /// 0.1..1.
    /// </summary>
    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);

        m_JuiceForce = FormulaManager.Instance.GetMobUnitValue(ECurveId.VACUUM_MONSTER, ECurveProperty.FORCE, m_Level);
        m_ActualJuicePerMob = FormulaManager.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, LevelManager.Instance.FaceLevel);

        m_PowerRatio = 0.1f + Mathf.Clamp01((float)(m_JuiceForce / m_ActualJuicePerMob)) * 0.9f;
    }

    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();

        if (m_Collision == null)
        {
            m_Collision = GetComponent<StaticWall>();
        }
        m_AffectedTile = m_GridManager.GetTilesInRadiusLoS(m_CurrentPos, m_ConeRangeMax, true, m_Collision.GetCollisionTile());
    }
    protected override void OnButtonDown(TouchInfo aInfo)
    {
        base.OnButtonDown(aInfo);

        // Resetting here makes the hold timer count from each new press.
        m_HeldTime = 0;

        m_Telegraph.GetComponent<Telegraph>().Activate();

        var tgScale = transform.localScale.x;
        m_Telegraph.transform.localScale = new Vector3(m_ConeRangeMax / tgScale, 1, m_ConeRangeMax / tgScale);
        m_Telegraph.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
    }

    protected override void OnButtonHeldDown(TouchInfo aInfo)
    {
        base.OnButtonHeldDown(aInfo);

        m_HeldTime += Time.deltaTime;

        // Either holding 0.25 s or touching at least 6 units away aims the monster. The direction
        // is flattened to the ground plane before normalizing.
        if (m_HeldTime >= m_HeldTimeToMove || Vector3.Distance(aInfo.m_GroundHit.point, m_CurrentPos) >= m_MinTouchRangeToMove)
        {
            m_SM.SetState(State.BLOWING);

            Vector3 forward = aInfo.m_GroundHit.point - m_CurrentPos;
            forward.y = 0f;
            forward.Normalize();

            transform.forward = forward;
            m_CurrentForward = forward;

        }
    }

    protected override void OnButtonRelease(TouchInfo aInfo)
    {
        base.OnButtonRelease(aInfo);

        m_Telegraph.GetComponent<Telegraph>().Deactivate();
    }

    /// <summary>
    /// IDLE and BLOWING get update actions; NONE has only an enter action.
    /// </summary>
    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();

        m_AllalorAnim = GetComponentInChildren<LegacyAnimation>();

        m_CurrentPos = transform.position;
        m_CurrentForward = transform.forward;

        m_SM = new StateMachine();

        m_SM.AddState(State.NONE, StateMachine.TypeActionState.OnEnter, OnEnterNone);

        m_SM.AddState(State.IDLE, StateMachine.TypeActionState.OnEnter, OnEnterIdle);
        m_SM.AddState(State.IDLE, StateMachine.TypeActionState.Update, OnUpdateIdle);

        m_SM.AddState(State.BLOWING, StateMachine.TypeActionState.OnEnter, OnEnterBlowing);
        m_SM.AddState(State.BLOWING, StateMachine.TypeActionState.Update, OnUpdateBlowing);
        m_SM.AddState(State.BLOWING, StateMachine.TypeActionState.OnExit, OnExitBlowing);

        m_AllalorAnim.GoToRandomFrame(ANIM_IDLE);
        FXManager.Instance.EnableEmission(m_PS.gameObject, false);
        m_PS.Clear();
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();

        m_CurrentPos = transform.position;
        m_CurrentForward = transform.forward;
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

        // NONE, not IDLE, so leaving active stops emission and plays idle without resetting the
        // emotion.
        if (m_SM != null)
        {
            m_SM.SetState(State.NONE);
        }
    }

    private void OnEnterNone()
    {
        FXManager.Instance.EnableEmission(m_PS.gameObject, false);
        m_AllalorAnim.PlayAnim(ANIM_IDLE);
    }

    private void OnEnterIdle()
    {
        m_EmotionChanger.SetIdle();
        FXManager.Instance.EnableEmission(m_PS.gameObject, false);
        m_AllalorAnim.PlayAnim(ANIM_IDLE);
    }

    private void OnUpdateIdle()
    {
    }

    private void OnEnterBlowing()
    {
        m_EmotionChanger.ChangeEmotion((int)Emotion.ATTACK);
        FrimaEngine.AudioManager.Instance.PlaySound(ESFXs.SFX_Monster_Vacuum_Activate.ToString());
        FrimaEngine.AudioManager.Instance.PlaySound(ESFXs.SFX_Monster_Vacuum_Lp.ToString());
        FXManager.Instance.EnableEmission(m_PS.gameObject, true);
        m_AllalorAnim.PlayAnim(ANIM_ATTACK);
    }

    /// <summary>
    /// The cosine is recomputed every frame, so changes to m_ConeFOV take effect at once. Example:
    /// forward (0,0,1) and a tile at 45° give a dot of 0.707, which is not above cos 30° ≈ 0.866,
    /// so the tile is skipped. The tests use tile centres, and each mob is then range-checked
    /// again.
    /// </summary>
    private void OnUpdateBlowing()
    {
        m_ConeDist = Mathf.Cos(m_ConeFOV * Mathf.Deg2Rad);

        var affectedTile = GetAffectedTile();
        if (affectedTile != null)
        {
            for (int i = 0; i < affectedTile.Count; ++i)
            {
                if (affectedTile[i].mMobCount > 0)
                {
                    var posDiff = affectedTile[i].WorldPos - m_CurrentPos;
                    if (posDiff.magnitude > m_ConeRangeMax)
                    {
                        continue;
                    }

                    posDiff.Normalize();
                    if (Vector3.Dot(m_CurrentForward, posDiff) <= m_ConeDist)
                    {
                        continue;
                    }

                    for (int j = 0; j < affectedTile[i].mCharacterList.Count; ++j)
                    {
                        ApplyMovementModifier(affectedTile[i].mCharacterList[j]);
                    }
                }
            }
        }
    }

    private void OnExitBlowing()
    {
        FrimaEngine.AudioManager.Instance.StopSound(ESFXs.SFX_Monster_Vacuum_Lp.ToString());
    }

    /// <summary>
    /// Pull toward the monster grows with distance/range, so mobs near the edge get the most.
    /// Example: range 24, distance 12, force 16 gives 8, then it is scaled by the power ratio.
    /// </summary>
    private void ApplyMovementModifier(Mob aMob)
    {
        var distance = Vector3.Distance(aMob.m_Position, m_CurrentPos);
        var range = m_ConeRangeMax;

        if (distance <= range)
        {
            m_OrientationTemp = aMob.m_Position;
            m_OrientationTemp -= m_CurrentPos;
            m_OrientationTemp.Normalize();
            m_ModifierTemp.x = -m_OrientationTemp.x * (distance / range) * m_MagnetForce;
            m_ModifierTemp.y = 0;
            m_ModifierTemp.z = -m_OrientationTemp.z * (distance / range) * m_MagnetForce;

            aMob.m_MovementModifier += m_ModifierTemp * m_PowerRatio;
        }
    }
}
