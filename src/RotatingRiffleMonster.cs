/*
 * A touch-aimed laser monster: once the spawn manager raises its waiting event, holding on the
 * monster aims a beam along the ground, and characters on the tiles the beam covers lose juice.
 * The base object's active state drives a private two-state machine (idle, attack); the touch
 * handlers switch it to attack and re-aim it. Aiming recomputes the hit tiles only when the angle
 * moves by at least m_MinAngleDiffToRecompute, cutting the area at the nearest non-walkable tile
 * that is not part of the monster's own collision. While attacking, UpdateLaser redraws the beam
 * every frame and damage is applied in fixed m_ScanZoneTimer steps.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

public class RotatingRiffleMonster : InterractiveObject
{
    /// <summary>
    /// Beam origin and endpoint effects; they are shown and hidden together with the line renderer.
    /// </summary>
    public GameObject m_ParticleSystemStart, m_ParticleSystemEnd;
    public GameObject m_Visual;

    public LineRenderer m_LineRenderer;
    /// <summary>
    /// Passed to GetTileByArea to get the uncut candidate tiles before blockers trim them.
    /// </summary>
    public List<GameObject> m_LaserArea;

    private const string ANIM_IDLE = "Monster_Tooth_Idle";
    private const string ANIM_ATTACK = "Monster_Tooth_Attack";
    private StateMachine m_SM;
    private LegacyAnimation m_FrimaAnim;

    /// <summary>
    /// Compared in degrees, because the aim angle is converted to degrees before the check.
    /// </summary>
    public float m_MinAngleDiffToRecompute = 1f;
    public float m_ScanZoneTimer = 0.2f;
    public float m_ActivateTimer = 3f;
    public float m_HeldTimeToMove = 0.25f;
    public float m_MinTouchRangeToMove = 6f;

    /// <summary>
    /// Aim angles fall in 0..360, so any angle differs from -100 by at least 100 and the first aim
    /// always recomputes tiles with the default threshold of 1.
    /// </summary>
    private float m_ComputedAngle = -100f;
    private MobUnit m_DPS;
    /// <summary>
    /// Stays false until OnEnterWaitingEvent runs; OnEnterInitializing sets it back to false.
    /// </summary>
    private bool m_CanTouch = false;
    private float m_ScanZoneTime;
    private List<GridTile> m_LaserHitTiles;
    private Vector3 m_LaserEndPos;
    private float m_HeldTime;
    /// <summary>
    /// Distance to the nearest blocking tile, or float.MaxValue when ComputeAffectedTile finds
    /// none.
    /// </summary>
    private float m_LaserLength;

    private enum Emotion
    {
        NORMAL,
        EYE_CLOSED,
        ATTACK,
        UNUSED
    }

    private enum State
    {
        IDLE,
        ATTACK
    }

    /// <summary>
    /// Hides the beam and both effects so a reused instance does not come out of the pool showing
    /// them.
    /// </summary>
    public override void OnExitPool()
    {
        m_ParticleSystemStart.SetActive(false);
        m_ParticleSystemEnd.SetActive(false);
        m_LineRenderer.gameObject.SetActive(false);
        base.OnExitPool();
    }

    protected override void Clean()
    {
        m_ParticleSystemStart.SetActive(false);
        m_ParticleSystemEnd.SetActive(false);
        m_SM = null;

        // Pairs with the Register call in SetLevel.
        MonoSingleton<SpawnManager>.Instance.OnEnterWaitingEvent.Unregister(OnEnterWaitingEvent);

        base.Clean();
    }

    public void OnEnterWaitingEvent()
    {
        this.m_CanTouch = true;
    }

    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);
        // Damage per second taken from the level curve; OnUpdateAttack multiplies it by the scan
        // interval.
        m_DPS = FormulaManager.Instance.GetMobUnitValue(ECurveId.ROTATING_RIFFLE_MONSTER, ECurveProperty.DPS, m_Level);
        MonoSingleton<SpawnManager>.Instance.OnEnterWaitingEvent.Register(OnEnterWaitingEvent, this);
        
    }

    protected override void OnButtonDown(TouchInfo aInfo)
    {
        // Touches are ignored until the spawn manager's waiting event has fired.
        if(!this.m_CanTouch)
        {
            return;
        }

        base.OnButtonDown(aInfo);
        m_HeldTime = 0;
    }

    protected override void OnButtonHeldDown(TouchInfo aInfo)
    {
        if (!this.m_CanTouch)
        {
            return;
        }

        base.OnButtonHeldDown(aInfo);

        m_HeldTime += Time.deltaTime;
        // Aiming starts once the hold lasts long enough or the touch is far enough from the
        // visual; with the defaults, after 0.25 s or at 6 units.
        if (m_HeldTime >= m_HeldTimeToMove || Vector3.Distance(aInfo.m_GroundHit.point, m_Visual.transform.position) >= m_MinTouchRangeToMove)
        {
            m_SM.SetState(State.ATTACK);
            
            Vector3 sourcePos = transform.position;
            Vector3 pos = aInfo.m_GroundHit.point;
            // Atan2 gives -180..180 degrees after conversion, so adding 180 maps it to 0..360; a
            // touch straight along +x gives 0 + 180 = 180.
            float angle = Mathf.Atan2(pos.z - sourcePos.z, pos.x - sourcePos.x);
            angle *= Mathf.Rad2Deg;
            angle += 180f;

            // Tile recomputation only happens on a large enough angle change; 359 against 1
            // differs by 358, so crossing the wrap point always recomputes.
            if (Mathf.Abs(angle - m_ComputedAngle) >= m_MinAngleDiffToRecompute)
            {
                m_ComputedAngle = angle;
                ComputeAffectedTile();
            }

            // The vector from the touch to the visual is flattened and negated so the visual faces
            // the touch point on the ground plane.
            Vector3 dir = m_Visual.transform.position - aInfo.m_GroundHit.point;
            dir.y = 0;
            dir.Normalize();
            dir *= -1;
            m_Visual.transform.forward = dir;
        }
    }

    protected override void OnButtonRelease(TouchInfo aInfo)
    {
        base.OnButtonRelease(aInfo);
        // A release while still idle, such as a quick tap, fires in the current facing.
        if (m_SM.CurrentState == (int)State.IDLE)
        {
            m_SM.SetState(State.ATTACK);
        }
    }

    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();

        m_AffectedTile = m_GridManager.GetTileByArea(m_LaserArea);
        m_LaserLength = float.MaxValue;
        float length;
        GridTile tile = null;
        Vector3 pos = transform.position;

        // The monster's own collision tiles are skipped so its body never counts as a blocker.
        List<GridTile> moverTiles = GetComponent<StaticWall>().GetCollisionTile();

        for (int i = 0; i < m_AffectedTile.Count; i++)
        {
            tile = m_AffectedTile[i];
            // A blocker is recorded by its distance and removed; the i-- keeps the loop from
            // skipping the element that shifts into slot i.
            if (!tile.CanWalk() && !moverTiles.Contains(tile))
            {
                length = Vector3.Distance(pos, tile.WorldPos);
                if (length < m_LaserLength)
                {
                    m_LaserLength = length;
                }
                m_AffectedTile.RemoveAt(i--);
            }
        }

        // Tiles at or past the nearest blocker distance are dropped, measured from the monster in
        // any direction: with a blocker at 8, a tile at 8 is removed and one at 7.9 kept.
        for (int i = 0; i < m_AffectedTile.Count; i++)
        {
            if (Vector3.Distance(pos, m_AffectedTile[i].WorldPos) >= m_LaserLength)
            {
                m_AffectedTile.RemoveAt(i--);
            }
            
        }
    }

    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();

        m_FrimaAnim = GetComponentInChildren<LegacyAnimation>();
		// The line holds just two points, the beam start and the beam end.
		m_LineRenderer.SetVertexCount(2);

		m_SM = new StateMachine();
		m_CanTouch = false;
        m_SM.AddState(State.IDLE, StateMachine.TypeActionState.OnEnter, OnEnterIdle);
        m_SM.AddState(State.IDLE, StateMachine.TypeActionState.Update, OnUpdateIdle);
        m_SM.AddState(State.ATTACK, StateMachine.TypeActionState.OnEnter, OnEnterAttack);
        m_SM.AddState(State.ATTACK, StateMachine.TypeActionState.Update, OnUpdateAttack);
        m_SM.AddState(State.ATTACK, StateMachine.TypeActionState.OnExit, OnExitAttack);

        m_FrimaAnim.GoToRandomFrame(ANIM_IDLE);
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();
		// m_SM is built in OnEnterInitializing, so it exists before entering active sets idle.
		m_SM.SetState(State.IDLE);
    }

    protected override void OnUpdateActive()
    {
        base.OnUpdateActive();
		// The check covers Clean having set m_SM to null.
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
			// Going back to idle lets OnEnterIdle hide the beam and both effects.
			m_SM.SetState(State.IDLE);
		}
    }

    private void OnEnterIdle()
    {
		m_ParticleSystemStart.SetActive(false);
		m_ParticleSystemEnd.SetActive(false);
		m_LineRenderer.gameObject.SetActive(false);

        m_FrimaAnim.PlayAnim(ANIM_IDLE);
        m_EmotionChanger.SetIdle();
    }

    private void OnUpdateIdle()
    {
    }

    private void OnEnterAttack()
    {
        MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_Monster_LaserThootsie_Activate.ToString());
        // This loop sound is stopped in OnExitAttack.
        MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_Monster_LaserThootsie_Lp.ToString());

        m_LineRenderer.gameObject.SetActive(true);
        m_ParticleSystemStart.SetActive(true);
        m_ParticleSystemEnd.SetActive(true);

        m_EmotionChanger.ChangeEmotion((int)Emotion.ATTACK);
        m_FrimaAnim.PlayAnim(ANIM_ATTACK);
    }

    private void OnUpdateAttack()
    {
        UpdateLaser();

        // The interval is subtracted rather than the timer reset, so leftover time carries over:
        // 0.25 s against 0.2 gives one tick with 0.05 kept.
        m_ScanZoneTime += Time.deltaTime;
        if (m_ScanZoneTime >= m_ScanZoneTimer)
        {
            // Damage per tick is DPS times the interval; a DPS of 10 with 0.2 s deals 2 per tick.
            MobUnit damage = m_DPS * m_ScanZoneTimer;

            for (int i = 0; i < m_AffectedTile.Count; i++)
            {
                // Tiles with no mobs are skipped without walking their character list.
                if (m_AffectedTile[i].mMobCount > 0)
                {
                    for (int j = 0; j < m_AffectedTile[i].mCharacterList.Count; j++)
                    {
                        m_AffectedTile[i].mCharacterList[j].RemoveJuice(damage, EQuestRestriction.MONSTERS_ONLY, ECurveId.ROTATING_RIFFLE_MONSTER);
                    }
                }
            }
            m_ScanZoneTime -= m_ScanZoneTimer;
        }
    }

    private void OnExitAttack()
    {
        MonoSingleton<AudioManager>.Instance.StopSound(ESFXs.SFX_Monster_LaserThootsie_Lp.ToString());
    }

    private void UpdateLaser()
    {
        GetAffectedTile();
        // The beam ends at the monster's position plus the visual's facing times the laser length,
        // drawn at a fixed height of 3.
        m_LaserEndPos = transform.position + (m_Visual.transform.forward * m_LaserLength);
        m_LaserEndPos.y = 3f;

        m_ParticleSystemEnd.transform.position = m_LaserEndPos;

        m_LineRenderer.enabled = true;
        m_LineRenderer.SetPosition(0, m_ParticleSystemStart.transform.position);
        m_LineRenderer.SetPosition(1, m_LaserEndPos);

        Vector2 texturescale = m_LineRenderer.material.mainTextureScale;
        // The texture repeats once every 10 units, so a 30-unit beam shows it 3 times.
        texturescale.x = Vector3.Distance(m_LaserEndPos, m_ParticleSystemStart.transform.position) / 10;
        m_LineRenderer.material.mainTextureScale = texturescale;

        Vector2 texturefling = m_LineRenderer.material.mainTextureOffset;
        // The offset moves 6 units per second to scroll the texture along the beam.
        texturefling.x -= Time.deltaTime * 6;
        m_LineRenderer.material.mainTextureOffset = texturefling;
    }
}
