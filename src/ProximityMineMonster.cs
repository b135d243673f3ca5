/*
 * Drives a touch-triggered mine that damages the mobs on the tiles around it, then rearms after a
 * cooldown based on its level. The state machine cycles through READY_TO_EXPLOSE, EXPLOSING and
 * COOLDOWN. A touch release while ready starts the explosion, the explode animation's callback
 * starts the cooldown, and once the cooldown time passes a back-to-idle animation plays whose
 * callback rearms the mine. The particle systems keep playing the whole time; only their emission
 * is switched on for the explosion and off when it ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProximityMineMonster : InterractiveObject
{
    // Animations
    private const string ANIM_IDLE = "Monster_Mine_Idle";
    private const string ANIM_EXPLODE = "Monster_Mine_Explode";
    private const string ANIM_COOLDOWN = "Monster_Mine_Cooldown";
    private const string ANIM_BACK_TO_IDLE = "Monster_Mine_BackToIdle";

    private enum Emotion
    {
        NORMAL             = 0,
        EYE_CLOSED         = 1,
        READY_TO_EXPLOSE   = 2,
        EXPLOSING          = 3
    }

    // Tweaking Values
    public float m_EffectRange = 16.0f;

    // State machine
    private StateMachine m_SM = null;

    // Parameters
    public ParticleSystem m_PS;
    private ParticleSystem[] m_PSList = null;
    private float m_CooldownTimer  = 0.0f;
    private float m_CooldownTime   = 0.0f;

    private LegacyAnimation m_FrimaAnim = null;
    private bool m_DoBackToIdleAnim = false;

    private MobUnit m_ExplosionDamage;

    // State machine
    private enum State
    {
        READY_TO_EXPLOSE = 0,
        EXPLOSING,
        COOLDOWN,
    }

    protected override void Clean()
    {
        m_PS.Stop(true);
        m_PS.Clear();
        m_SM = null;
        base.Clean();
    }

    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);
        // Damage and cooldown both come from the mine's curves at m_Level, so they are only set
        // once SetLevel has run.
        m_ExplosionDamage = FormulaManager.Instance.GetMobUnitValue(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.DAMAGE, m_Level);
        m_CooldownTimer = FormulaManager.Instance.GetFloatValue(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.COOLDOWN, m_Level);
    }

    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();

        StaticWall stwall = GetComponent<StaticWall>();

        // The affected tiles are centred on the mine itself, limited by line of sight, and given
        // its StaticWall collision tiles.
        m_AffectedTile = GridManager.Instance.GetTilesInRadiusLoS(transform.position, m_EffectRange, true, stwall.GetCollisionTile());
    }

    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();

        m_PSList = m_PS.GetComponentsInChildren<ParticleSystem>();
        // The child systems are gathered once. Emission is turned off before Play, so the
        // particles run but show nothing until an explosion.
        EnableEmission(false);
        m_PS.Play(true);

        m_FrimaAnim = GetComponentInChildren<LegacyAnimation>();

        m_Telegraph.GetComponent<Telegraph>().Activate();

        float scale = transform.localScale.x;
        // The local scale is divided by the mine's x scale; for example, a range of 16 on a mine
        // scaled 2 gives a local scale of 8.
        m_Telegraph.transform.localScale = new Vector3(m_EffectRange / scale, 1, m_EffectRange / scale);
        m_Telegraph.transform.localRotation = Quaternion.Euler(0, 0, 0);

        // Prepare state machine
        m_SM = new StateMachine();
        m_SM.AddState(State.READY_TO_EXPLOSE, StateMachine.TypeActionState.OnEnter,  OnEnterReadyToExplose);
        m_SM.AddState(State.EXPLOSING,        StateMachine.TypeActionState.OnEnter,  OnEnterExplosing);
        m_SM.AddState(State.EXPLOSING,        StateMachine.TypeActionState.Update,   OnUpdateExplosing);
        m_SM.AddState(State.COOLDOWN,         StateMachine.TypeActionState.OnEnter,  OnEnterCooldown);
        m_SM.AddState(State.COOLDOWN,         StateMachine.TypeActionState.Update,   OnUpdateCooldown);

        m_SM.SetState(State.READY_TO_EXPLOSE);

        // This is called after SetState has started the idle animation, so it moves that animation
        // to a random frame.
        m_FrimaAnim.GoToRandomFrame(ANIM_IDLE);
    }

    private void EnableEmission(bool aEnabled)
    {
        for (int i = 0; i < m_PSList.Length; i++)
        {
            var em = m_PSList[i].emission;
            em.enabled = aEnabled;
        }
    }

    protected override void OnButtonRelease(TouchInfo aInfo)
    {
        base.OnButtonRelease(aInfo);

        // Enter exploding state
        if (m_SM.CurrentState == (int)State.READY_TO_EXPLOSE)
        {
            m_SM.SetState(State.EXPLOSING);
        }
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();
        m_SM.SetState(State.READY_TO_EXPLOSE);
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

        if (m_Telegraph != null)
        {
            m_Telegraph.GetComponent<Telegraph>().Deactivate();
        }

        if (m_SM != null)
        {
            m_SM.SetState(State.READY_TO_EXPLOSE);
        }
    }

    private void OnEnterReadyToExplose()
    {
        m_EmotionChanger.ChangeEmotion((int)Emotion.READY_TO_EXPLOSE);
        m_FrimaAnim.PlayAnim(ANIM_IDLE, null);
    }

    private void OnEnterExplosing()
    {
        EnableEmission(true);
        m_PS.Play(true);
        m_EmotionChanger.ChangeEmotion((int)Emotion.EXPLOSING);

        // Damage monsters around
        List<GridTile> affectedTiles = GetAffectedTile();
        for (int i = 0; i < affectedTiles.Count; i++)
        {
            if (affectedTiles[i].mMobCount > 0)
            {
                for (int j = 0; j < affectedTiles[i].mCharacterList.Count; j++)
                {
                    // Every character on a tile with mobs takes the damage, with no per-mob
                    // distance check. The MONSTERS_ONLY restriction and the curve id are passed to
                    // RemoveJuice along with the damage.
                    affectedTiles[i].mCharacterList[j].RemoveJuice(m_ExplosionDamage, EQuestRestriction.MONSTERS_ONLY, ECurveId.PROXIMITY_MINE_MONSTER);
                }
            }
        }

        m_FrimaAnim.PlayAnim(ANIM_EXPLODE, OnExplosionDone);
    }

    private void OnExplosionDone()
    {
        // Emission stops before COOLDOWN; particles already emitted are not cleared here.
        EnableEmission(false);
        m_SM.SetState(State.COOLDOWN);
    }

    private void OnUpdateExplosing()
    {

    }

    private void OnEnterCooldown()
    {
        m_FrimaAnim.PlayAnim(ANIM_COOLDOWN, null);
        m_EmotionChanger.SetIdle();
        m_CooldownTime = 0.0f;
    }

    private void OnUpdateCooldown()
    {
        // Change state after the cooldown
        m_CooldownTime += Time.deltaTime;
        // m_DoBackToIdleAnim keeps the back-to-idle animation from restarting every frame while
        // the cooldown stays past its limit.
        if (m_CooldownTime >= m_CooldownTimer && !m_DoBackToIdleAnim)
        {
            m_DoBackToIdleAnim = true;
            m_FrimaAnim.PlayAnim(ANIM_BACK_TO_IDLE, OnBackToIdleAnimDone);
        }
    }

    private void OnBackToIdleAnimDone()
    {
        // The flag is cleared only when the animation finishes, so the next cooldown can play it
        // again.
        m_SM.SetState(State.READY_TO_EXPLOSE);
        m_DoBackToIdleAnim = false;
    }
}
