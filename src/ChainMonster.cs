/*
 * Drives a chained monster whose head lunges at mobs in range and bites them, and which the player
 * can grab to steer the head by hand. A private StateMachine, stepped from UpdateObject, moves
 * between six states: IDLE tweens the head home and scans a cone for mobs, MOVE_TO_TARGET tweens
 * it onto one, ATTACK_TARGET bites once and re-targets, NO_TARGET plays a short bounce before
 * IDLE, and FULL_CONTROL follows the touch while biting on a timer. Head tweens share the
 * m_HeadStart/Current/Target fields through SetHeadTarget, MoveHead and StopMoveHead. While
 * active, UpdateChain redraws the LineRenderer chain between two transforms whenever either end
 * moves.
 */
using FrimaEngine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChainMonster : InterractiveObject
{
    private const string ANIM_IDLE_ACTIVE = "Monster_Chain_ActiveIdle";
    private const string ANIM_IDLE_INACTIVE = "Monster_Chain_InactiveIdle";
    private const string ANIM_ATTACK = "Monster_Chain_Attack";
    public Transform m_ChainStart;
    public Transform m_ChainEnd;
    public LineRenderer m_LineRenderer;
    private LegacyAnimation m_FrimaAnim;
    public Transform m_HeadTransform;
    /// <summary>
    /// Time accumulated toward the next bite; ATTACK_TARGET and FULL_CONTROL share it, and neither
    /// resets it on entry, so leftover time carries across states.
    /// </summary>
    private float m_ScanZoneTime;
    private StateMachine m_SM;
    /// <summary>
    /// Half-angle in degrees of the cone FindTarget searches around the telegraph's forward; 22.5
    /// gives a cone 45 degrees wide.
    /// </summary>
    public float m_ConeFOV = 22.5f;
    private Vector3 m_ChainStartPos;
    private Vector3 m_ChainEndPos;
    private Vector3 m_ChainTempPos;
    private int m_ChainNodeCount;
    /// <summary>
    /// Head rest point in the local space of the head's parent; IDLE converts it to world space as
    /// its tween target, and NO_TARGET compares the head's local position against it.
    /// </summary>
    public Vector3 m_IdlePosLocal = new Vector3(0f, 3f, 5f);
    /// <summary>
    /// Height of the chain's middle vertex; UpdateChain sags the line from both ends down to it.
    /// </summary>
    public float m_MinChainY = 2f;
    public float m_Range = 15f;
    public float m_HeadAOERange = 4f;
    /// <summary>
    /// Tween durations in seconds at the longest reach: m_MaxMoveLengthIdle for a move planned from
    /// IDLE over m_Range, m_MaxMoveLength for other moves over twice m_Range; SetHeadTarget scales
    /// between zero and these.
    /// </summary>
    public float m_MaxMoveLength = 0.5f;
    public float m_MaxMoveLengthIdle = 4f;
    /// <summary>
    /// Seconds between bites in ATTACK_TARGET and FULL_CONTROL; it also multiplies m_DPS, so each
    /// bite deals one interval's worth of damage.
    /// </summary>
    public float m_ScanZoneTimer = 0.25f;
    /// <summary>
    /// Damage per second; holds 10 until SetLevel replaces it with the level curve value.
    /// </summary>
    private MobUnit m_DPS = (MobUnit)10d;
    /// <summary>
    /// Seconds the current press has lasted; the head starts following the finger once this reaches
    /// m_HeldTimeToMove or the finger is m_MinTouchRangeToMove units or more from the monster.
    /// </summary>
    private float m_HeldTime;
    public float m_HeldTimeToMove = 0.25f;
    public float m_MinTouchRangeToMove = 6f;
    /// <summary>
    /// Head tween state: SetHeadTarget fills these, MoveHead advances m_HeadCurrentPos along x and
    /// z only, keeping y from the start, and StopMoveHead collapses start, current and target onto
    /// the head. The bite and bounce code read m_HeadCurrentPos as the head position.
    /// </summary>
    private float m_MoveTweenTimer;
    private float m_MoveTweenLength;
    private Vector3 m_HeadStartPos;
    private Vector3 m_HeadCurrentPos;
    private Vector3 m_HeadTargetPos;
    /// <summary>
    /// Easing functions take elapsed time, start value, change and duration; IDLE switches to the
    /// Quint ease-out and MOVE_TO_TARGET switches back to the Back ease-in-out.
    /// </summary>
    private readonly Func<float, float, float, float, float> m_DefaultEasingFunc = new Func<float, float, float, float, float>(Back.EaseInOut);
    private readonly Func<float, float, float, float, float> m_IdleEasingFunc = new Func<float, float, float, float, float>(Quint.EaseOut);
    private Func<float, float, float, float, float> m_CurrentEasingFunc;
    public float m_RotationDamping = 5f;
    /// <summary>
    /// Bounce state used only by NO_TARGET: m_TempAnimEnd marks the second, falling phase, and the
    /// timer counts down from m_TempAnimTimerLen.
    /// </summary>
    private bool m_TempAnimEnd;
    private Vector3 m_StartPos;
    private Vector3 m_CurrentPos;
    private Vector3 m_EndPos;
    private float m_TempAnimTimer;
    private float m_TempAnimTimerLen;
    /// <summary>
    /// Replaces m_DPS with the CHAIN_MONSTER curve's DPS value for m_Level, read after
    /// base.SetLevel runs.
    /// </summary>
    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);
        m_DPS = FormulaManager.Instance.GetMobUnitValue(ECurveId.CHAIN_MONSTER, ECurveProperty.DPS, this.m_Level);
    }
    /// <summary>
    /// Collapses both chain ends onto their parents and empties the line, so a reused monster draws
    /// no old chain; UpdateChain rebuilds it once the ends' positions differ from its cached ones.
    /// </summary>
    public override void OnExitPool()
    {
        base.OnExitPool();
        this.m_ChainStart.localPosition = Vector3.zero;
        this.m_ChainEnd.localPosition = Vector3.zero;
        this.m_LineRenderer.SetVertexCount(0);
    }
    public override void OnEnterPool()
    {
        base.OnEnterPool();
    }
    /// <summary>
    /// Builds the state machine and leaves it in DISABLED with the Back easing; within this class
    /// only a press, through OnButtonDown entering FULL_CONTROL, leaves DISABLED.
    /// </summary>
    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();
        this.m_FrimaAnim = base.GetComponentInChildren<LegacyAnimation>();
        this.m_SM = new StateMachine();
        this.m_SM.AddState(ChainMonster.State.DISABLED, StateMachine.TypeActionState.OnEnter, new Action(this.OnEnterDisabled));
        this.m_SM.AddState(ChainMonster.State.DISABLED, StateMachine.TypeActionState.OnExit, new Action(this.OnExitDisabled));
        this.m_SM.AddState(ChainMonster.State.IDLE, StateMachine.TypeActionState.OnEnter, new Action(this.OnEnterIdle));
        this.m_SM.AddState(ChainMonster.State.IDLE, StateMachine.TypeActionState.Update, new Action(this.OnUpdateIdle));
        this.m_SM.AddState(ChainMonster.State.MOVE_TO_TARGET, StateMachine.TypeActionState.OnEnter, new Action(this.OnEnterMoveToTarget));
        this.m_SM.AddState(ChainMonster.State.MOVE_TO_TARGET, StateMachine.TypeActionState.Update, new Action(this.OnUpdateMoveToTarget));
        this.m_SM.AddState(ChainMonster.State.NO_TARGET, StateMachine.TypeActionState.OnEnter, new Action(this.OnEnterNoTarget));
        this.m_SM.AddState(ChainMonster.State.NO_TARGET, StateMachine.TypeActionState.Update, new Action(this.OnUpdateNoTarget));
        this.m_SM.AddState(ChainMonster.State.ATTACK_TARGET, StateMachine.TypeActionState.OnEnter, new Action(this.OnEnterAttackTarget));
        this.m_SM.AddState(ChainMonster.State.ATTACK_TARGET, StateMachine.TypeActionState.Update, new Action(this.OnUpdateAttackTarget));
        this.m_SM.AddState(ChainMonster.State.FULL_CONTROL, StateMachine.TypeActionState.OnEnter, new Action(this.OnEnterFullControl));
        this.m_SM.AddState(ChainMonster.State.FULL_CONTROL, StateMachine.TypeActionState.Update, new Action(this.OnUpdateFullControl));
        this.m_SM.SetState(ChainMonster.State.DISABLED);
        this.m_CurrentEasingFunc = this.m_DefaultEasingFunc;
    }
    protected override void OnEnterSpawning()
    {
        base.OnEnterSpawning();
    }
    /// <summary>
    /// Puts the head at its rest point and forces DISABLED once spawning ends.
    /// </summary>
    protected override void OnExitSpawning()
    {
        base.OnExitSpawning();
        this.m_HeadTransform.localPosition = m_IdlePosLocal;
        this.m_SM.SetState(ChainMonster.State.DISABLED);
    }
    protected override void OnEnterActive()
    {
        base.OnEnterActive();
        this.m_LineRenderer.enabled = true;
    }
    /// <summary>
    /// Redraws the chain each active frame; the state machine itself is stepped from UpdateObject.
    /// </summary>
    protected override void OnUpdateActive()
    {
        base.OnUpdateActive();
        this.UpdateChain();
    }
    /// <summary>
    /// Resets the head to rest, disables behaviour, hides the chain and cancels any head tween, so
    /// no target carries into the next use.
    /// </summary>
    protected override void OnEnterEjecting()
    {
        base.OnEnterEjecting();
        this.m_HeadTransform.localPosition = m_IdlePosLocal;
        this.m_SM.SetState(ChainMonster.State.DISABLED);
        this.m_LineRenderer.enabled = false;
        this.StopMoveHead();
    }
    /// <summary>
    /// Scan area: tiles within m_Range that have line of sight from the monster's position;
    /// FindTarget reads these through GetAffectedTile.
    /// </summary>
    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();
        m_AffectedTile = this.m_GridManager.GetTilesInRadiusLoS(this.transform.position, this.m_Range, true, null);
    }
    /// <summary>
    /// DISABLED loops the inactive idle from a random frame and sets emotion 1, which matches
    /// EYE_CLOSED's value in Emotion.
    /// </summary>
    private void OnEnterDisabled()
    {
        this.m_FrimaAnim.PlayAnim("Monster_Chain_InactiveIdle", null, null);
        this.m_FrimaAnim.GoToRandomFrame("Monster_Chain_InactiveIdle");
        this.m_EmotionChanger.ChangeEmotion(1);
    }
    private void OnExitDisabled()
    {
        this.m_EmotionChanger.SetIdle();
    }
    /// <summary>
    /// Tweens the head back to its rest point, converted to world space through the head's parent,
    /// with the Quint ease-out and without turning it.
    /// </summary>
    private void OnEnterIdle()
    {
        this.m_FrimaAnim.PlayAnim("Monster_Chain_ActiveIdle", null, null);
        this.m_CurrentEasingFunc = this.m_IdleEasingFunc;
        this.SetHeadTarget(m_HeadTransform.parent.TransformPoint(m_IdlePosLocal), false);
    }
    /// <summary>
    /// Keeps tweening home while scanning every frame; FindTarget runs again in OnEnterMoveToTarget
    /// and picks its mob at random, so the mob chosen there can differ from the one seen here.
    /// </summary>
    private void OnUpdateIdle()
    {
        this.MoveHead();
        if (this.FindTarget() != Vector3.zero)
        {
            this.m_SM.SetState(ChainMonster.State.MOVE_TO_TARGET);
        }
    }
    /// <summary>
    /// Aims at a mob found in the cone, or falls back to IDLE if the cone has emptied since the
    /// last check.
    /// </summary>
    private void OnEnterMoveToTarget()
    {
        this.m_FrimaAnim.PlayAnim("Monster_Chain_ActiveIdle", null, null);
        Vector3 vector = this.FindTarget();
        if (vector != Vector3.zero)
        {
            this.m_CurrentEasingFunc = this.m_DefaultEasingFunc;
            this.SetHeadTarget(vector, true);
        }
        else
        {
            this.m_SM.SetState(ChainMonster.State.IDLE);
        }
    }
    /// <summary>
    /// Waits until MoveHead reports arrival on x and z, then bites if any mob is within
    /// m_HeadAOERange of the head, otherwise bounces through NO_TARGET.
    /// </summary>
    private void OnUpdateMoveToTarget()
    {
        if (this.MoveHead())
        {
            if (this.HasMobInAOERange())
            {
                this.m_SM.SetState(ChainMonster.State.ATTACK_TARGET);
            }
            else
            {
                this.m_SM.SetState(ChainMonster.State.NO_TARGET);
            }
        }
    }
    /// <summary>
    /// Skips the bounce when the head already sits at its rest point, using Unity's approximate
    /// Vector3 equality; otherwise sets up a 0.3 s rise to 5 units above m_HeadCurrentPos.
    /// </summary>
    private void OnEnterNoTarget()
    {
        if (this.m_HeadTransform.localPosition == this.m_IdlePosLocal)
        {
            this.m_SM.SetState(ChainMonster.State.IDLE);
            return;
        }
        this.m_StartPos = (this.m_CurrentPos = this.m_HeadCurrentPos);
        this.m_EndPos = this.m_HeadCurrentPos;
        this.m_EndPos.y += 5f;
        this.m_TempAnimEnd = false;
        this.m_TempAnimTimer = (this.m_TempAnimTimerLen = 0.3f);
    }
    /// <summary>
    /// Two-phase bounce: for 0.3 s the height is eased with Elastic from the start to 5 units
    /// higher, then a 0.2 s phase runs from the raised height back to m_HeadCurrentPos, after which
    /// the state returns to IDLE. The head position is written every frame from m_CurrentPos.
    /// </summary>
    private void OnUpdateNoTarget()
    {
        this.m_TempAnimTimer -= Time.deltaTime;
        if (this.m_TempAnimTimer > 0f)
        {
            this.m_CurrentPos.y = Elastic.EaseInOut(this.m_TempAnimTimerLen - this.m_TempAnimTimer, this.m_StartPos.y, this.m_EndPos.y - this.m_StartPos.y, this.m_TempAnimTimerLen);
        }
        else
        {
            this.m_CurrentPos = this.m_EndPos;
            if (!this.m_TempAnimEnd)
            {
                this.m_StartPos = this.m_CurrentPos;
                // Phase two runs from the raised point back down to m_HeadCurrentPos, and
                // m_CurrentPos takes that end value at once for this frame.
                this.m_EndPos = (this.m_CurrentPos = this.m_HeadCurrentPos);
                this.m_TempAnimEnd = true;
                this.m_TempAnimTimer = (this.m_TempAnimTimerLen = 0.2f);
            }
            else
            {
                this.m_SM.SetState(ChainMonster.State.IDLE);
            }
        }
        this.m_HeadTransform.position = this.m_CurrentPos;
    }
    private void OnEnterAttackTarget()
    {
        this.m_FrimaAnim.PlayAnim("Monster_Chain_Attack", null, null);
    }
    /// <summary>
    /// After m_ScanZoneTimer seconds, bites once and re-enters MOVE_TO_TARGET to pick a new mob;
    /// subtracting rather than zeroing keeps the overshoot, so 0.27 s leaves 0.02 s toward the next
    /// bite.
    /// </summary>
    private void OnUpdateAttackTarget()
    {
        this.m_ScanZoneTime += Time.deltaTime;
        if (this.m_ScanZoneTime >= this.m_ScanZoneTimer)
        {
            this.m_ScanZoneTime -= this.m_ScanZoneTimer;
            this.AttackMobs();
            this.m_SM.SetState(ChainMonster.State.MOVE_TO_TARGET);
        }
    }
    private void OnEnterFullControl()
    {
        this.m_FrimaAnim.PlayAnim("Monster_Chain_Attack", null, null);
    }
    /// <summary>
    /// While the press is held, cancels any tween every frame so m_HeadCurrentPos tracks where
    /// FollowTouch put the head, then bites there every m_ScanZoneTimer seconds.
    /// </summary>
    private void OnUpdateFullControl()
    {
        this.StopMoveHead();
        this.m_ScanZoneTime += Time.deltaTime;
        if (this.m_ScanZoneTime >= this.m_ScanZoneTimer)
        {
            this.AttackMobs();
            this.m_ScanZoneTime -= this.m_ScanZoneTimer;
        }
    }
    /// <summary>
    /// Handles only touches that began on the monster or its head. It latches onto the first such
    /// touch ID and ignores other fingers until that touch is released. A single event can run the
    /// down, release and held handlers, in that order.
    /// </summary>
    protected override void OnTouch(TouchInfo aTouchInfo)
    {
        if (aTouchInfo == null || aTouchInfo.m_ObjectHit.collider == null)
        {
            return;
        }
        if (aTouchInfo.m_StartedOn == base.gameObject || aTouchInfo.m_StartedOn == this.m_HeadTransform.gameObject)
        {
            if (this.m_TouchId == -1)
            {
                this.m_TouchId = aTouchInfo.m_TouchID;
            }
            else if (this.m_TouchId != aTouchInfo.m_TouchID)
            {
                return;
            }
            if (aTouchInfo.m_IsDown)
            {
                AudioController.Play(ESFXs.SFX_Monster_ChainChomp_Activate.ToString());
                OnButtonDown(aTouchInfo);
            }
            if (aTouchInfo.m_Released)
            {
                this.OnButtonRelease(aTouchInfo);
                // Frees the latch so the next touch on the monster can take control.
                m_TouchId = -1;
            }
            if (aTouchInfo.m_IsHeldDown)
            {
                this.OnButtonHeldDown(aTouchInfo);
            }
        }
    }
    /// <summary>
    /// Takes manual control: resets the hold timer, enters FULL_CONTROL and shows the telegraph
    /// sized to m_Range plus m_HeadAOERange divided by the monster's x scale, e.g. (15 + 4) / 2 =
    /// 9.5 for a scale of 2.
    /// </summary>
    protected override void OnButtonDown(TouchInfo aInfo)
    {
        base.OnButtonDown(aInfo);
        this.m_HeldTime = 0f;
        this.m_SM.SetState(ChainMonster.State.FULL_CONTROL);
        this.m_Telegraph.GetComponent<Telegraph>().Activate();
        float z = base.transform.localScale.x;
        this.m_Telegraph.transform.localScale = new Vector3((this.m_Range + this.m_HeadAOERange) / z, 1f, (this.m_Range + this.m_HeadAOERange) / z);
        this.m_Telegraph.transform.localRotation = Quaternion.Euler(0f, -180f, 0f);
    }
    /// <summary>
    /// A short tap close by only bites in place. Once the hold qualifies, the telegraph is turned
    /// flat toward the finger, which also sets the cone FindTarget uses after release.
    /// </summary>
    protected override void OnButtonHeldDown(TouchInfo aInfo)
    {
        base.OnButtonHeldDown(aInfo);
        this.m_HeldTime += Time.deltaTime;
        if (this.m_HeldTime >= this.m_HeldTimeToMove || Vector3.Distance(aInfo.m_GroundHit.point, base.transform.position) >= this.m_MinTouchRangeToMove)
        {
            Vector3 forward = aInfo.m_GroundHit.point - base.transform.position;
            forward.y = 0f;
            forward.Normalize();
            this.m_Telegraph.transform.forward = forward;
            this.FollowTouch(aInfo);
        }
    }
    /// <summary>
    /// Hides the telegraph and hands back to automatic targeting from wherever the head was left.
    /// </summary>
    protected override void OnButtonRelease(TouchInfo aInfo)
    {
        base.OnButtonRelease(aInfo);
        this.m_Telegraph.GetComponent<Telegraph>().Deactivate();
        this.m_SM.SetState(ChainMonster.State.MOVE_TO_TARGET);
    }
    /// <summary>
    /// Moves the head to the farthest walkable tile within m_Range on the line from the monster to
    /// the finger's current ground point. Tiles are sorted nearest first and walked outward until
    /// the first unwalkable or out-of-range tile, so the head stops short of obstacles. If the
    /// nearest tile already fails, the head is left as is. Otherwise it snaps there with no tween.
    /// </summary>
    private void FollowTouch(TouchInfo aInfo)
    {
        Vector3 position = base.transform.position;
        Vector3 groundWorldPositionFromScreenPos = InputManager.Instance.GetGroundWorldPositionFromScreenPos(aInfo.m_ScreenPosCur);
        GridTile gridTile = null;
        List<GridTile> list = GridManager.Instance.GetTilePosFromTo(position, groundWorldPositionFromScreenPos, true);
        list.Sort(delegate (GridTile aTileA, GridTile aTileB)
        {
            float num = Vector3.Distance(position, aTileA.WorldPos);
            float num2 = Vector3.Distance(position, aTileB.WorldPos);
            if (num < num2)
            {
                return -1;
            }
            if (num > num2)
            {
                return 1;
            }
            return 0;
        });
        int index = 0;
        int count = list.Count;
        while (index < count)
        {
            if (!list[index].CanWalk() || Vector3.Distance(position, list[index].WorldPos) > this.m_Range)
            {
                break;
            }
            gridTile = list[index];
            index++;
        }
        if (gridTile != null)
        {
            this.RotateHead(groundWorldPositionFromScreenPos);
            this.m_HeadTransform.position = gridTile.WorldPos;
        }
    }
    /// <summary>
    /// Turns the head toward a point about yaw only, blending Time.deltaTime × m_RotationDamping of
    /// the way per call (about 0.08 at 60 fps with damping 5), so a single call from SetHeadTarget
    /// makes only a partial turn.
    /// </summary>
    private void RotateHead(Vector3 aLookAtPos)
    {
        Quaternion a = Quaternion.LookRotation(aLookAtPos - this.m_HeadTransform.position, Vector3.up);
        a = Quaternion.Slerp(this.m_HeadTransform.rotation, a, Time.deltaTime * this.m_RotationDamping);
        Vector3 eulerAngles = a.eulerAngles;
        eulerAngles.x = 0f;
        eulerAngles.z = 0f;
        this.m_HeadTransform.rotation = Quaternion.Euler(eulerAngles);
    }
    /// <summary>
    /// Returns a random mob's position from the first tile, in GetAffectedTile order, whose
    /// direction lies within m_ConeFOV of the telegraph's forward; the two negations cancel.
    /// Vector3.zero means none was found. At 22.5 degrees the threshold on the dot product of unit
    /// vectors is cos 22.5° ≈ 0.924.
    /// </summary>
    private Vector3 FindTarget()
    {
        Vector3 zero = Vector3.zero;
        float num = Mathf.Cos(this.m_ConeFOV * 0.0174532924f);
        Vector3 position = base.transform.position;
        Vector3 normalized = -this.m_Telegraph.transform.forward;
        List<GridTile> affectedTile = this.GetAffectedTile();
        if (affectedTile.Count > 0)
        {
            for (int i = 0; i < affectedTile.Count; i++)
            {
                GridTile gridTile = affectedTile[i];
                if (gridTile.mMobCount > 0)
                {
                    if (Vector3.Dot(normalized * -1f, (affectedTile[i].WorldPos - position).normalized) > num)
                    {
                        Mob mob = affectedTile[i].mCharacterList[UnityEngine.Random.Range(0, affectedTile[i].mCharacterList.Count)];
                        zero = mob.m_Position;
                        break;
                    }
                }
            }
        }
        return zero;
    }
    /// <summary>
    /// Damages every mob on tiles within m_HeadAOERange of the head, with line of sight, by one
    /// interval's share of DPS, e.g. 10 × 0.25 = 2.5, and plays the bite sound once per mob hit.
    /// </summary>
    private void AttackMobs()
    {
        MobUnit damage = this.m_DPS * this.m_ScanZoneTimer;
        List<GridTile> tilesInRadiusLoS = GridManager.Instance.GetTilesInRadiusLoS(this.m_HeadCurrentPos, this.m_HeadAOERange, true, null);
        for (int i = 0; i < tilesInRadiusLoS.Count; i++)
        {
            GridTile gridTile = tilesInRadiusLoS[i];
            if (gridTile.mMobCount > 0)
            {
                for (int j = 0; j < gridTile.mMobCount; j++)
                {
                    AudioController.Play(ESFXs.SFX_Monster_ChainChomp_Atk.ToString());
                    gridTile.mCharacterList[j].RemoveJuice(damage, EQuestRestriction.MONSTERS_ONLY, ECurveId.CHAIN_MONSTER);
                }
            }
        }
    }
    /// <summary>
    /// Uses the same tile query as AttackMobs and stops at the first tile holding a mob.
    /// </summary>
    private bool HasMobInAOERange()
    {
        List<GridTile> tilesInRadiusLoS = GridManager.Instance.GetTilesInRadiusLoS(this.m_HeadCurrentPos, this.m_HeadAOERange, true, null);
        for (int i = 0; i < tilesInRadiusLoS.Count; i++)
        {
            GridTile gridTile = tilesInRadiusLoS[i];
            if (gridTile.mMobCount > 0)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Starts a tween from the head's world position to aTargetPosition, resets the timer and sets
    /// the duration from the distance. When the state machine reports state 1 (IDLE's value),
    /// duration is m_MaxMoveLengthIdle × distance / m_Range, so 7.5 units take 2 s. Otherwise it is
    /// m_MaxMoveLength × distance / (2 × m_Range), so 15 units take 0.25 s. Mathf.Lerp clamps, so
    /// longer distances cap at the maximum.
    /// </summary>
    private void SetHeadTarget(Vector3 aTargetPosition, bool aLookAt)
    {
        this.m_HeadTargetPos = aTargetPosition;
        this.m_HeadStartPos = (this.m_HeadCurrentPos = this.m_HeadTransform.position);
        this.m_MoveTweenTimer = 0f;
        if (aLookAt)
        {
            this.RotateHead(aTargetPosition);
        }
        float t = Vector3.Distance(this.m_HeadStartPos, this.m_HeadTargetPos);
        if (this.m_SM.CurrentState == 1)
        {
            this.m_MoveTweenLength = Mathf.Lerp(0f, this.m_MaxMoveLengthIdle, t / this.m_Range);
        }
        else
        {
            this.m_MoveTweenLength = Mathf.Lerp(0f, this.m_MaxMoveLength, t / (this.m_Range * 2f));
        }
    }
    /// <summary>
    /// Advances the tween one frame and returns false, or returns true without moving once x and z
    /// are within 0.001 of the target, so arrival is reported one call after the last step. The
    /// timer is clamped to the duration so the final sample lands on the target.
    /// </summary>
    private bool MoveHead()
    {
        if (Math.Abs(this.m_HeadCurrentPos.x - this.m_HeadTargetPos.x) > 0.001f || Math.Abs(this.m_HeadCurrentPos.z - this.m_HeadTargetPos.z) > 0.001f)
        {
            this.m_MoveTweenTimer += Time.deltaTime;
            this.m_MoveTweenTimer = ((this.m_MoveTweenTimer > this.m_MoveTweenLength) ? this.m_MoveTweenLength : this.m_MoveTweenTimer);
            this.m_HeadCurrentPos.x = this.m_CurrentEasingFunc(this.m_MoveTweenTimer, this.m_HeadStartPos.x, this.m_HeadTargetPos.x - this.m_HeadStartPos.x, this.m_MoveTweenLength);
            this.m_HeadCurrentPos.z = this.m_CurrentEasingFunc(this.m_MoveTweenTimer, this.m_HeadStartPos.z, this.m_HeadTargetPos.z - this.m_HeadStartPos.z, this.m_MoveTweenLength);
            this.m_HeadTransform.position = this.m_HeadCurrentPos;
            return false;
        }
        return true;
    }
    /// <summary>
    /// Cancels any tween by making the head's position the target, so the next MoveHead reports
    /// arrival at once.
    /// </summary>
    private void StopMoveHead()
    {
        this.m_HeadTargetPos = this.m_HeadTransform.position;
        this.m_HeadStartPos = (this.m_HeadCurrentPos = this.m_HeadTransform.position);
        this.m_MoveTweenTimer = 0f;
        this.m_MoveTweenLength = 0f;
    }
    /// <summary>
    /// Rebuilds the 7-vertex chain only when either end has moved since the last build. The texture
    /// repeats once per 2 units, so a 10-unit chain gets a scale of 5. Vertices lie on the straight
    /// line in x and z, while y sags from each end to m_MinChainY at middle vertex 3. Vertex 0
    /// keeps the start height, since the ease-out adds nothing at time 0. Vertex 6 reaches the end
    /// height, since the ease-in gives the whole change at full duration.
    /// </summary>
    private void UpdateChain()
    {
        if (this.m_ChainStart.position != this.m_ChainStartPos || this.m_ChainEnd.position != this.m_ChainEndPos)
        {
            this.m_ChainStartPos = this.m_ChainStart.position;
            this.m_ChainEndPos = this.m_ChainEnd.position;
            this.m_ChainNodeCount = 7;
            this.m_LineRenderer.SetVertexCount(this.m_ChainNodeCount);
            this.m_LineRenderer.material.mainTextureScale = new Vector2(Vector3.Distance(this.m_ChainStartPos, this.m_ChainEndPos) / 2f, 1f);
            for (int i = 0; i < this.m_ChainNodeCount; i++)
            {
                float t = (float)i / (float)(this.m_ChainNodeCount - 1);
                this.m_ChainTempPos = Vector3.Lerp(this.m_ChainStartPos, this.m_ChainEndPos, t);
                if (i < 3)
                {
                    this.m_ChainTempPos.y = this.m_ChainStartPos.y - this.m_MinChainY - Quint.EaseOut((float)i, 0f, this.m_ChainStartPos.y - this.m_MinChainY, (float)(this.m_ChainNodeCount - 1));
                    this.m_ChainTempPos.y = this.m_ChainTempPos.y + this.m_MinChainY;
                }
                else if (i > 3)
                {
                    this.m_ChainTempPos.y = Quint.EaseIn((float)i, 0f, this.m_ChainEndPos.y - this.m_MinChainY, (float)(this.m_ChainNodeCount - 1));
                    this.m_ChainTempPos.y = this.m_ChainTempPos.y + this.m_MinChainY;
                }
                else
                {
                    this.m_ChainTempPos.y = this.m_MinChainY;
                }
                this.m_LineRenderer.SetPosition(i, this.m_ChainTempPos);
            }
        }
    }
    /// <summary>
    /// Steps the state machine on each object update; its handlers read Time.deltaTime, not
    /// aDeltaTime.
    /// </summary>
    public override void UpdateObject(float aDeltaTime)
    {
        base.UpdateObject(aDeltaTime);
        this.m_SM.SMUpdate();
    }
    private enum Emotion
    {
        NORMAL,
        EYE_CLOSED,
        ATTACK,
        UNUSED
    }

    /// <summary>
    /// Order matters: SetHeadTarget compares CurrentState to 1, which is IDLE's value here.
    /// </summary>
    private enum State
    {
        DISABLED,
        IDLE,
        MOVE_TO_TARGET,
        NO_TARGET,
        ATTACK_TARGET,
        FULL_CONTROL
    }
}
