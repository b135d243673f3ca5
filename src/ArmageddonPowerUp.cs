/*
 * Runs a meteor-shower power-up. While it is active and the spawn manager reports an active level,
 * it launches meteors at a fixed rate. Each meteor flies from near one of two sky points to a
 * random grid position, driven by a DOTween sequence. Meteor and shadow models come from shared
 * gameplay pools set up in Init, and the live lists track them so Cleanup can return any still in
 * flight. At impact each meteor spawns an explosion, shakes the camera and deals an equal share of
 * the activation's damage to every mob and any active boss.
 */
using System;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;
using DG.Tweening;

public class ArmageddonPowerUp : BasePowerUp
{
    /// <summary>
    /// Per-meteor data held in a local of ShootMeteor that the sequence callbacks capture; it is
    /// passed by value to OnTweenCompleted at impact.
    /// </summary>
    private struct ArmageddonInfo
    {
        public Vector3 m_StartPosition;
        public Vector3 m_EndPosition;
        public Vector3 m_CurrentPosition;
    
        public float m_PositionTweenTime; // En pourcentage (0.0f -> 1.0f)
        public float m_PositionTweenTimer;
    
        public Vector3 m_StartShadowScale;
        public Vector3 m_EndShadowScale;
        public float m_ScaleTweenTime; // En pourcentage (0.0f -> 1.0f)
        public float m_ScaleTweenTimer;

        public GameObject m_Meteorite;
        public GameObject m_Shadow;
    }
    
	/// <summary>
	/// Spawn rate. At 2.5 a meteor leaves every 0.4 s, and TotalMeteorCount also uses this rate to
	/// split the damage.
	/// </summary>
	public float m_MeteorsPerSeconds = 2.5f;
    public float m_StartPositionSphereRadius = 10.0f;
    /// <summary>
    /// Starting size of each of the two pools created in Init.
    /// </summary>
    private const int POOLED_METEOR_COUNT = 10;
    private Vector3 m_StartPositionRight = new Vector3(25.0f, 100.0f, 110.0f);
    private Vector3 m_StartPositionLeft = new Vector3(25.0f, 100.0f, -10.0f);

    public RData m_ArmageddonPrefab;
    public RData m_ArmageddonShadowPrefab;

    /// <summary>
    /// Recomputed on every shot, so each impact uses the value from the most recent ShootMeteor
    /// call.
    /// </summary>
    private MobUnit m_Damage;

    /// <summary>
    /// Bounds in seconds for each meteor's random flight time, 1 to 2 s by default.
    /// </summary>
    private float m_PositionTweenMinTimer = 1.0f;
    private float m_PositionTweenMaxTimer = 2.0f;
    private int m_MeteoriteHitCount = 0;

    private PoolGroup m_GameplayPoolGroup;
    private float m_TimeRemainingNextMeteor;
    
    private List<GameObject> m_LiveMeteorModels = new List<GameObject>();
    private List<GameObject> m_LiveShadowsModels = new List<GameObject>();
    
    /// <summary>
    /// Holds every sequence created by this instance; Cleanup and the pause hooks walk this list.
    /// </summary>
    private List<Sequence> m_Sequences = new List<Sequence>();

    #region INHERITED METHODS ------------------------------------------------
    /// <summary>
    /// A pool is added only if it is absent, so repeated Init calls do not create duplicate pools
    /// for the same prefabs.
    /// </summary>
    public override void Init()
    {
        base.Init();
        m_GameplayPoolGroup = MonoSingleton<PoolManager>.Instance.GetPoolGroup(EPoolGroup.GAMEPLAY.ToString());
        
        if (!m_GameplayPoolGroup.HasPool(m_ArmageddonPrefab))
        {
            m_GameplayPoolGroup.AddPool(m_ArmageddonPrefab, POOLED_METEOR_COUNT);
        }
        
        if (!m_GameplayPoolGroup.HasPool(m_ArmageddonShadowPrefab))
        {
            m_GameplayPoolGroup.AddPool(m_ArmageddonShadowPrefab, POOLED_METEOR_COUNT);
        }
    }

    public override void CleanupBeforeSceneClosure()
    {
        Cleanup();
        base.CleanupBeforeSceneClosure();
    }
    
    public override void Dispose()
    {
        Cleanup();
        
        base.Dispose();
    }

    /// <summary>
    /// Sequences are killed before the models are pooled, so no pending callback moves or releases
    /// an instance that is already back in its pool.
    /// </summary>
    private void Cleanup()
    {
        // Assure that the sequences can stop instantly, not waiting for the garbage collector.
        m_Sequences.ForEach(x => x.Kill());
        PoolAllModels();
    }

    private void PoolAllModels()
    {
        // Skips releasing when the pool group reference is unset or destroyed, for example when
        // Init never ran.
        if (m_GameplayPoolGroup)
        {
            m_LiveMeteorModels.ForEach(x => m_GameplayPoolGroup.ReleaseInstance(x));
            m_LiveMeteorModels.Clear();
        
            m_LiveShadowsModels.ForEach(x => m_GameplayPoolGroup.ReleaseInstance(x));
            m_LiveShadowsModels.Clear();
        }
    }

    protected override void StartPowerUp()
    {
        base.StartPowerUp();
        
        // Starting the timer at zero makes the first meteor fire on the first active update.
        m_MeteoriteHitCount = 0;
        m_TimeRemainingNextMeteor = 0;
    }
    
    public override void UpdateActivePowerup()
    {
        // Outside an active level, neither the base update nor the meteor timer runs, so no shots
        // queue up.
        if (MonoSingleton<SpawnManager>.IsInstantiated &&
            MonoSingleton<SpawnManager>.Instance.Initialized && 
            MonoSingleton<SpawnManager>.Instance.IsInActiveLevel)
        {
            base.UpdateActivePowerup();

			if (m_TimeRemainingNextMeteor <= 0)
			{
	            ShootMeteor();
                // With 2.5 meteors per second the next shot is due 0.4 s later, less this frame's
                // delta.
                m_TimeRemainingNextMeteor = 1.0f / m_MeteorsPerSeconds;
			}

            m_TimeRemainingNextMeteor -= Time.deltaTime;
        }
    }

    
    #endregion
    

    private void ShootMeteor()
    {
        // A fairy activation uses (FaceLevel - 1) / 6 with integer division; face level 13 gives
        // 2. The result is raised to the upgraded level if that is higher, and damage is tripled.
        int lPowerUpStatLevel = MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(ECurveId.ARMAGEDDON_POWERUP);
        int lLevel = lPowerUpStatLevel;
        int lDamageMultiplier = 1;
        if (m_IsFairyPowerUp)
        {
            lLevel = (MonoSingleton<LevelManager>.Instance.FaceLevel - 1) / 6;
            if (lPowerUpStatLevel > lLevel)
            {
                lLevel = lPowerUpStatLevel;
            }
            
            lDamageMultiplier = 3;
        }

        // This is the total damage for the whole activation; DamagePerMeteor divides it among the
        // meteors.
        m_Damage = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.ARMAGEDDON_POWERUP, ECurveProperty.DAMAGE, lLevel) * lDamageMultiplier;
        
        /*******************
            Death Sphere Stuff
        ********************/
        if (Duration <= m_PositionTweenMinTimer && Duration >= m_PositionTweenMaxTimer)
        {
            return;
        }
        
        ArmageddonInfo meteoriteInfo = new ArmageddonInfo();
        Vector3 sidePosition = UnityEngine.Random.Range(0.0f, 2.0f) == 0.0f ? m_StartPositionLeft : m_StartPositionRight;
        // The start is a random point within 10 units of the chosen side point.
        meteoriteInfo.m_StartPosition = UnityEngine.Random.insideUnitSphere * 10.0f + sidePosition;
        meteoriteInfo.m_CurrentPosition = meteoriteInfo.m_StartPosition;
        meteoriteInfo.m_EndPosition = MonoSingleton<GridManager>.Instance.GetRandomWorldPosition();
        // Impact height is fixed at 2, which the shadow also uses as its ground height.
        meteoriteInfo.m_EndPosition.y = 2.0f;
        meteoriteInfo.m_PositionTweenTime = 0.0f;
        meteoriteInfo.m_PositionTweenTimer = UnityEngine.Random.Range(m_PositionTweenMinTimer, m_PositionTweenMaxTimer);

        /*******************
            Shadow Scaling Stuff
        ********************/
        float lEndTweenTime = 0.0f;
        meteoriteInfo.m_StartShadowScale = new Vector3(40.0f, 40.0f, 0.0f);
        meteoriteInfo.m_EndShadowScale = new Vector3(15.0f, 15.0f, 0.0f);
        // Each meteor takes one instance from each pool. Both go into the live lists so Cleanup
        // can release them if the sequence is killed first.
        meteoriteInfo.m_Meteorite = m_GameplayPoolGroup.GetInstance(m_ArmageddonPrefab, meteoriteInfo.m_StartPosition, Quaternion.identity, Vector3.one, null);
        m_LiveMeteorModels.Add(meteoriteInfo.m_Meteorite);
        
        // The shadow is created at the impact point, laid flat by the 90 degree rotation, and
        // hidden until the meteor has covered three quarters of its flight.
        meteoriteInfo.m_Shadow = m_GameplayPoolGroup.GetInstance(m_ArmageddonShadowPrefab, meteoriteInfo.m_EndPosition, Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f)), meteoriteInfo.m_StartShadowScale, null);
        m_LiveShadowsModels.Add(meteoriteInfo.m_Shadow);
        meteoriteInfo.m_Shadow.SetActive(false);

        // ROCK
        Sequence meteorSequence = DOTween.Sequence();
        m_Sequences.Add(meteorSequence);
        // lEndTweenTime is zero, so the flight starts at once and the offsets below are fractions
        // of the flight time.
        meteorSequence.AppendInterval(lEndTweenTime);
        meteorSequence.Append(meteoriteInfo.m_Meteorite.transform.DOMove(meteoriteInfo.m_EndPosition, meteoriteInfo.m_PositionTweenTimer).SetEase(Ease.InCubic));
        // At 75% of the flight (1.5 s for a 2 s flight), the shadow is placed under the meteor at
        // ground height, shown, and moved to the impact point over the last 25%, reaching it as
        // the meteor lands.
        meteorSequence.InsertCallback(lEndTweenTime + meteoriteInfo.m_PositionTweenTimer * 0.75f, delegate() {
            Vector3 shadowAboveGround = meteoriteInfo.m_Meteorite.transform.position;
            shadowAboveGround.y = meteoriteInfo.m_EndPosition.y;
            meteoriteInfo.m_Shadow.transform.position = shadowAboveGround;
            meteoriteInfo.m_Shadow.SetActive(true);
            meteoriteInfo.m_Shadow.transform.DOMove(meteoriteInfo.m_EndPosition, meteoriteInfo.m_PositionTweenTimer * 0.25f);
            AudioController.Play(ESFXs.SFX_PowerUp_Armaguedon_Meteorit_Whoosh.ToString());
        });
        
        // SHADOW
        meteorSequence.Insert(lEndTweenTime + meteoriteInfo.m_PositionTweenTimer * 0.75f, meteoriteInfo.m_Shadow.transform.DOScale(meteoriteInfo.m_EndShadowScale, meteoriteInfo.m_PositionTweenTimer * 0.25f));

        // Appended after the flight tween, so it runs at impact.
        meteorSequence.AppendCallback(delegate() {
            OnTweenCompleted(meteoriteInfo);
        });
    }

    /// <summary>
    /// The models return to the pools and leave the live lists, so a later Cleanup does not release
    /// them again.
    /// </summary>
    private void OnTweenCompleted(ArmageddonInfo aArmageddonInfo)
    {
        m_MeteoriteHitCount++;

        m_GameplayPoolGroup.ReleaseInstance(aArmageddonInfo.m_Meteorite);
        m_LiveMeteorModels.Remove(aArmageddonInfo.m_Meteorite);
        
        m_GameplayPoolGroup.ReleaseInstance(aArmageddonInfo.m_Shadow);
        m_LiveShadowsModels.Remove(aArmageddonInfo.m_Shadow);
        
        MonoSingleton<FXManager>.Instance.SpawnFX(EFX.ARMAGEDDON_EXPLOSION, aArmageddonInfo.m_EndPosition);

        float lShakeValue = Mathf.Lerp(0.5f, 1.25f, m_MeteoriteHitCount); 
		MonoSingleton<ShakeManager>.Instance.Shake(MonoSingleton<CameraManager>.Instance.ActiveCamera, new Vector3(lShakeValue, lShakeValue, lShakeValue), 0.25f, 0f, -1f);

        // Mobs and then the boss each receive the per-meteor share of damage.
        AttackMobs();
        AttackBoss();
        PlayImpactSound();
    }

    private void AttackBoss()
    {
        // The boss wave is checked first, so each impact hits at most one of the boss or the mega
        // boss.
        if (MonoSingleton<SpawnManager>.Instance.IsInBossWave)
        {
            BossMonster lBossMonster = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveBossMonster();
            if (lBossMonster != null)
            {
                lBossMonster.ProcessArmageddon(DamagePerMeteor());
            }
        }
        else if (MonoSingleton<SpawnManager>.Instance.IsInMegaBossWave)
        {
            MegaBossMonster lMegaBossMonster = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveMegaBossMonster();
            if (lMegaBossMonster != null)
            {
                lMegaBossMonster.ProcessArmageddon(DamagePerMeteor());
            }
        }
    }
    
    private void AttackMobs()
    {
        MobUnit lDamagePerMeteor = DamagePerMeteor();

        List<Mob> lMobs = MonoSingleton<MobManager>.Instance.GetAllMobs();
        for (int i = 0; i < lMobs.Count; ++i)
        {
            var mob = lMobs[i];
            if (!mob.Dying)
            {
                mob.RemoveJuice(lDamagePerMeteor, EQuestRestriction.ARMAGEDDON, ECurveId.ARMAGEDDON_POWERUP);
            }

            // RemoveJuice can put the mob into the dying state, so Dying is checked again; only
            // surviving mobs get burning.
            if (!mob.Dying)
            {
                mob.AddStatusEffect(MobStatus.Burning);
            }
        }
    }
    
    private void PlayImpactSound()
    {
        AudioController.Play(ESFXs.SFX_PowerUp_Armaguedon_Meteorit_Impact.ToString());
    }

    private MobUnit DamagePerMeteor()
    {
        // For example, a 10 s duration at 2.5 per second gives 25 meteors, so each impact deals
        // m_Damage / 25. DurationMax is used rather than the remaining time, so the split stays
        // fixed for the whole activation.
        return m_Damage / (double)TotalMeteorCount(); 
    }

    private float TotalMeteorCount()
    {
        return DurationMax * m_MeteorsPerSeconds;
    }
    
    public override void OnGamePause()
    {
        base.OnGamePause();
        // The base update stops counting duration while the game is paused; pausing the sequences
        // keeps meteors already in flight in step with it.
        m_Sequences.ForEach(x => x.Pause());
    }

    public override void OnGameUnpause()
    {
        base.OnGameUnpause();
        m_Sequences.ForEach(x => x.Play());
    }
}
