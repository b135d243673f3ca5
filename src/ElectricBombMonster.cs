/*
 * Runs a bomb monster that charges its blast radius from m_MinEffectRange to m_MaxEffectRange over
 * m_FullChargeTimer seconds, growing its telegraph circle as it goes, and detonates when pressed.
 * A private StateMachine, stepped in OnUpdateActive, cycles through CHARGING, CHARGED and
 * EXPLOSING. Detonation starts a coroutine that damages and electrifies mobs within the radius
 * reached at the press. The release animation's callback stops the effects and returns to
 * CHARGING, which resets the charge. Clean drops the state machine, so the update and exit
 * handlers check it for null.
 */
using FrimaEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ElectricBombMonster : InterractiveObject
{
    private const string ANIM_CHARGING = "Monster_Electric_Charging";
    private const string ANIM_CHARGED = "Monster_Electric_Ready";
    private const string ANIM_EXPLOSING = "Monster_Electric_Release";
    private StateMachine m_SM;
    private LegacyAnimation m_FrimaAnim;
    /// <summary>
    /// Seconds charged so far, clamped to m_FullChargeTimer. GetCurrentRange turns it into the
    /// blast radius, and it stays fixed during EXPLOSING until CHARGING resets it.
    /// </summary>
    private float m_FullChargeTime;
    public float m_FullChargeTimer = 5f;
    public float m_MinEffectRange = 5f;
    public float m_MaxEffectRange = 25f;
    public ParticleSystem m_CircleFX;
    public ParticleSystem m_ElectricBombFX;
    public float m_MinFeedbackScale = 15f;
    public float m_MaxFeedbackScale = 60f;
    /// <summary>
    /// Particle start size per unit of radius, e.g. a 15-unit radius gives 45.
    /// </summary>
    public float m_FXSizeMultiplier = 3f;
    private MobUnit m_Damage;
    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);
        m_Damage = FormulaManager.Instance.GetMobUnitValue(ECurveId.ELECTRIC_BOMB_MONSTER, ECurveProperty.DAMAGE, this.m_Level);
    }
    /// <summary>
    /// Collects tiles within the maximum range that have line of sight, passing the StaticWall's
    /// collision tiles; the blast later filters them by the current radius.
    /// </summary>
    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();
        StaticWall component = base.GetComponent<StaticWall>();
        this.m_AffectedTile = this.m_GridManager.GetTilesInRadiusLoS(this.transform.position, this.m_MaxEffectRange, true, component.GetCollisionTile());
    }
    /// <summary>
    /// Starts both particle systems with emission off, so nothing shows until an explosion enables
    /// it.
    /// </summary>
    public override void OnExitPool()
    {
        EnableEmission(false);
        PlayParticleSystem(true);
        base.OnExitPool();        
    }
    /// <summary>
    /// Stops and clears both particle systems and drops the state machine before the base cleanup.
    /// </summary>
    protected override void Clean()
    {
        PlayParticleSystem(false);
        this.m_CircleFX.Clear();
        this.m_ElectricBombFX.Clear();
        m_SM = null;
        base.Clean();
    }
    /// <summary>
    /// Calls GetAffectedTile once, ignoring the result, and reports initialization as done.
    /// </summary>
    public override bool OnEverythingInitialized()
    {
        this.GetAffectedTile();
        return true;
    }
    /// <summary>
    /// Sizes both systems from the radius at the moment of playing before starting them.
    /// </summary>
    private void PlayParticleSystem(bool aPlay)
    {
        if (aPlay)
        {
            this.m_CircleFX.startSize = GetCurrentRange() * m_FXSizeMultiplier;
            this.m_ElectricBombFX.startSize = GetCurrentRange() * m_FXSizeMultiplier;
            this.m_CircleFX.Play();
            this.m_ElectricBombFX.Play();
        }
        else
        {
            this.m_CircleFX.Stop();
            this.m_ElectricBombFX.Stop();
        }
    }
    private void EnableEmission(bool aEnabled)
    {
        ParticleSystem.EmissionModule emission = this.m_CircleFX.emission;
        emission.enabled = aEnabled;
        emission = this.m_ElectricBombFX.emission;
        emission.enabled = aEnabled;
    }
    /// <summary>
    /// A press detonates from CHARGING or CHARGED at whatever radius has been reached. 2 is
    /// EXPLOSING's value in State, so presses during an explosion are ignored.
    /// </summary>
    protected override void OnButtonDown(TouchInfo aInfo)
    {
        base.OnButtonDown(aInfo);
        if (this.m_SM.CurrentState != 2)
        {
            this.m_SM.SetState(ElectricBombMonster.State.EXPLOSING);
        }
    }
    /// <summary>
    /// Shows the telegraph at the minimum radius divided by the monster's x scale and registers the
    /// states. CHARGING is entered only when the object becomes active.
    /// </summary>
    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();
        this.m_FrimaAnim = base.GetComponentInChildren<LegacyAnimation>();
        this.m_Telegraph.GetComponent<Telegraph>().Activate();
        float x = base.transform.localScale.x;
        this.m_Telegraph.transform.localScale = new Vector3(this.m_MinEffectRange / x, 1f, this.m_MinEffectRange / x);
        this.m_Telegraph.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        this.m_SM = new StateMachine();
        this.m_SM.AddState(ElectricBombMonster.State.CHARGING, StateMachine.TypeActionState.OnEnter, new Action(this.OnEnterCharging));
        this.m_SM.AddState(ElectricBombMonster.State.CHARGING, StateMachine.TypeActionState.Update, new Action(this.OnUpdateCharging));
        this.m_SM.AddState(ElectricBombMonster.State.CHARGED, StateMachine.TypeActionState.OnEnter, new Action(this.OnEnterCharged));
        this.m_SM.AddState(ElectricBombMonster.State.CHARGED, StateMachine.TypeActionState.Update, new Action(this.OnUpdateCharged));
        this.m_SM.AddState(ElectricBombMonster.State.EXPLOSING, StateMachine.TypeActionState.OnEnter, new Action(this.OnEnterExplosing));
        this.m_FrimaAnim.GoToRandomFrame("Monster_Electric_Charging");
    }
    protected override void OnEnterActive()
    {
        base.OnEnterActive();
        this.m_SM.SetState(ElectricBombMonster.State.CHARGING);
    }
    protected override void OnUpdateActive()
    {
        base.OnUpdateActive();
        if (m_SM != null)
        {
            this.m_SM.SMUpdate();
        }
    }
    /// <summary>
    /// Returns to CHARGING, which zeroes the charge, and hides the telegraph; skipped once Clean
    /// has dropped the state machine.
    /// </summary>
    protected override void OnExitActive()
    {
        base.OnExitActive();
        if (this.m_SM != null)
        {
            m_SM.SetState(ElectricBombMonster.State.CHARGING);
            m_Telegraph.GetComponent<Telegraph>().Deactivate();
        }
    }
    private void OnEnterCharging()
    {
        this.m_FullChargeTime = 0f;
        m_EmotionChanger.SetIdle();
        this.m_FrimaAnim.PlayAnim("Monster_Electric_Charging", null, null);
        this.m_Telegraph.GetComponent<Telegraph>().Activate();
    }
    /// <summary>
    /// With the defaults, 2.5 s in gives Lerp(5, 25, 0.5) = 15 units of radius, shown as 15 /
    /// x-scale on the telegraph. On reaching the full time the charge is clamped and CHARGED takes
    /// over, setting the final 25-unit size.
    /// </summary>
    private void OnUpdateCharging()
    {
        this.m_FullChargeTime += Time.deltaTime;
        if (this.m_FullChargeTime >= this.m_FullChargeTimer)
        {
            this.m_FullChargeTime = this.m_FullChargeTimer;
            this.m_SM.SetState(ElectricBombMonster.State.CHARGED);
        }
        else
        {
            float currentRange = this.GetCurrentRange();
            float z = base.transform.localScale.x;
            this.m_Telegraph.transform.localScale = new Vector3(currentRange / z, 1f, currentRange / z);
        }
    }
    private void OnEnterCharged()
    {
        this.m_FrimaAnim.PlayAnim("Monster_Electric_Ready", null, null);
        float currentRange = this.GetCurrentRange();
        float z = base.transform.localScale.x;
        this.m_Telegraph.transform.localScale = new Vector3(currentRange / z, 1f, currentRange / z);
    }
    private void OnUpdateCharged()
    {
    }
    private float GetCurrentRange()
    {
        return Mathf.Lerp(this.m_MinEffectRange, this.m_MaxEffectRange, this.m_FullChargeTime / this.m_FullChargeTimer);
    }
    /// <summary>
    /// Emotion 2 matches ATTACK's value in Emotion. The damage coroutine and the release animation
    /// run side by side, and only the animation's end callback leads back to CHARGING.
    /// </summary>
    private void OnEnterExplosing()
    {
        MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_Monster_Tesla_Attack.ToString(), 1f, 0f, 0f);
        m_Telegraph.GetComponent<Telegraph>().Deactivate();
        m_EmotionChanger.ChangeEmotion(2);
        EnableEmission(true);
        PlayParticleSystem(true);
        StartCoroutine(ShockMobsRoutine());
        this.m_FrimaAnim.PlayAnim("Monster_Electric_Release", new Action(this.OnAnimExplosingDone), null);
    }
    /// <summary>
    /// Gathers every mob on the affected tiles, orders them nearest first, waits one frame, then
    /// hits each one within the radius fixed at the press (measured from m_Position) that is not
    /// spawning or unspawning. Each hit removes m_Damage and adds the Electric status if the mob
    /// survived. After every 11 hits the routine yields a frame to spread the work.
    /// </summary>
    private IEnumerator ShockMobsRoutine()
    {
        List<Mob> affectedMobs = new List<Mob>();
        List<GridTile> tileList = this.GetAffectedTile();
        float range = this.GetCurrentRange();
        int mobHitThisFrame = 0;

        for (int tileIndex = 0; tileIndex < tileList.Count; tileIndex++)
        {
            if (tileList[tileIndex].mMobCount > 0)
            {
                for (int mobIndex = 0; mobIndex < tileList[tileIndex].mCharacterList.Count; mobIndex++)
                {
                    Mob mob = tileList[tileIndex].mCharacterList[mobIndex];
                    affectedMobs.Add(mob);
                }
            }
        }
        IEnumerator<Mob> affectedMobsEnumerator 
            = affectedMobs.OrderBy(x => Vector3.Distance(transform.position,x.transform.position)).GetEnumerator();

        yield return null;

        while (affectedMobsEnumerator.MoveNext())
        {
            Mob mob = affectedMobsEnumerator.Current;
            if (Vector3.Distance(mob.m_Position, base.transform.position) <= range && !mob.IsSpawningOrUnspawning())
            {
                mob.RemoveJuice(m_Damage, EQuestRestriction.MONSTERS_ONLY, ECurveId.ELECTRIC_BOMB_MONSTER);
                if (!mob.Dying)
                {
                    mob.AddStatusEffect(MobStatus.Electric);
                }
                mobHitThisFrame++;
                if (mobHitThisFrame > 10)
                {
                    yield return null;
                    mobHitThisFrame = 0;
                }
            }
        }
    }
    /// <summary>
    /// Stops the effects, shows the telegraph again and restarts charging from the minimum radius.
    /// </summary>
    private void OnAnimExplosingDone()
    {
        EnableEmission(false);
        PlayParticleSystem(false);
        m_Telegraph.GetComponent<Telegraph>().Activate();
        this.m_SM.SetState(ElectricBombMonster.State.CHARGING);
    }

    private enum Emotion
    {
        NORMAL,
        EYE_CLOSED,
        ATTACK,
        UNUSED
    }

    private enum State
    {
        CHARGING,
        CHARGED,
        EXPLOSING
    }
}
