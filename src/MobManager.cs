/*
 * Keeps the live mobs in a list, updates them each frame and turns ground taps into finger damage,
 * camera shake and effects. Startup is chained: InitManager starts loading the mob pool, its
 * callback loads the gameplay pool of splat effects, and that callback builds per-race texture
 * handlers before setting Initialized and raising OnManagerReadyEvent. Touch damage and the juice
 * given to new mobs are recomputed from FormulaManager when the face level, buffs or finger
 * upgrades change. Mobs join through Register and leave through UnregisterMob, which keep
 * GridManager in step and count deaths for one explosion sound per update.
 */
using FrimaEngine;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MobManager : MonoSingleton<MobManager>, IManager
{
    public bool m_Debug = false;

    private bool m_AutoClickReady = false;

    private List<Mob> m_MobList;

    //Max number of mob on screen
    public int m_MobHardCap = 100;

    /// <summary>
    /// Number of instances created for each mob prefab's pool in AddMobToPool.
    /// </summary>
    public int m_MobToPool = 25;

    public float m_DestinationMoveDelayPerAgent = 0.005f;

    public float m_GlobalMobSpeedMultiplier = 1.0f;

    /// <summary>
    /// Damage each tap removes from every mob in the kill radius; replaced from FormulaManager in
    /// InitManager and whenever level, buffs or finger upgrades change.
    /// </summary>
    public MobUnit m_TouchDamage = 100;

    public MobConfig m_MobConfig = null;

    /// <summary>
    /// World-space radii, converted to grid units with WorldToGrid before querying GridManager; the
    /// larger one applies while the finger power-up is active.
    /// </summary>
    private float m_KillTouchRadius = 6.0f;
    private float m_KillTouchRadiusFingerPowerup = 10.0f;

    /// <summary>
    /// Wider radius in which mobs that are not dying are told how far a tap landed, whether or not
    /// it killed anything.
    /// </summary>
    public float m_MaximumFingerProximityRadius = 30.0f;

    public float m_MinShakePower = 0.5f;
    public float m_MaxShakePower = 1.0f;
    /// <summary>
    /// Decay applied per 60 fps frame to the accumulated kill count that drives shake strength.
    /// </summary>
    public float m_ShakePowerKillDecay = 0.995f;

    /// <summary>
    /// Static, so it outlives this manager instance and PreprocessUVs builds it only once; indexed
    /// by the integer value of MobRace.
    /// </summary>
    private static List<MobRaceTextureHandler> m_MobTextureHandlerList;

    public delegate void EventHandler(Mob aMob);
    public MobsEvent<EQuestRestriction, ECurveId> MobKilled = new MobsEvent<EQuestRestriction, ECurveId>();
    public MobsEvent<Mob> MobCreated = new MobsEvent<Mob>();
    public MobsEvent<Mob> MobFinished = new MobsEvent<Mob>();

    /// <summary>
    /// Juice handed to each mob in Register, so only mobs registered after a face-level change get
    /// the new value.
    /// </summary>
    private MobUnit m_CurrentMobTotalJuice = MobUnit.ZERO;
    public MobUnit CurrentMobTotalJuice { get { return m_CurrentMobTotalJuice; } }

    public RData m_TouchRepulsorRData = null;
    public RData m_MobPinkSplatRData = null;
    public RData m_MobGreenSplatRData = null;
    private bool m_Initialized = false;

    private PoolGroup m_GameplayPoolGroup;
    private PoolGroup m_MobPoolGroup;

    /// <summary>
    /// Deaths counted by UnregisterMob and reset by ProcessSounds after each update.
    /// </summary>
    private int m_TotalMobDeathThisFrame = 0;

    private float m_ShakePowerKillCount = 0.0f;

    protected override void Init()
    {
    }

    public event OnManagerReady OnManagerReadyEvent = null;
    public delegate void OnManagerReady();

    public bool Initialized { get { return m_Initialized; } }

    /// <summary>
    /// Needs FormulaManager, UpgradeManager, LevelManager and BuffManager to exist; the finger
    /// level is clamped to at least 1 here. m_Initialized stays false until the pool loads finish.
    /// </summary>
    public void InitManager()
    {
        m_MobList = new List<Mob>();
        m_TouchDamage = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.DAMAGE, Mathf.Max(1, MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(ECurveId.FINGER)));
        m_CurrentMobTotalJuice = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, MonoSingleton<LevelManager>.Instance.FaceLevel);

        MonoSingleton<BuffManager>.Instance.OnBuffRefreshed += BuffManager_OnBuffRefreshed;
        MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded += UpgradeManager_OnObjectUpgraded;
        MonoSingleton<LevelManager>.Instance.OnFaceLevelChanged.Register(EndlessDataCenter_OnFaceChanged, this);
        StartCoroutine(AddMobToPool());
    }

    /// <summary>
    /// Runs as a coroutine so each prefab load can span frames; prefabs already pooled are skipped,
    /// so a prefab listed twice gets one pool.
    /// </summary>
    private IEnumerator AddMobToPool()
    {
        //Add the mobs to the Mob Pool
        m_MobPoolGroup = PoolManager.Instance.GetPoolGroup(EPoolGroup.MOB.ToString());

        for (int i = 0; i < m_MobConfig.m_Mobs.Count; ++i)
        {
            if (!m_MobPoolGroup.HasPool(m_MobConfig.m_Mobs[i].m_Prefab))
            {
                RData mobData = m_MobConfig.m_Mobs[i].m_Prefab;
                yield return mobData.Load();
                m_MobPoolGroup.AddPool(mobData, m_MobToPool);
            }
        }

        // OnLoadMobPool continues the chain into the gameplay pool once the mob pool has loaded.
        yield return m_MobPoolGroup.Load(OnLoadMobPool);
    }

    void OnLoadMobPool(PoolGroup aPoolGroup)
    {
        StartCoroutine(AddGameplayObjectToPool());
    }

    /// <summary>
    /// Pools 30 instances of each splat effect unless a pool for it already exists.
    /// </summary>
    IEnumerator AddGameplayObjectToPool()
    {
        m_GameplayPoolGroup = PoolManager.Instance.GetPoolGroup(EPoolGroup.GAMEPLAY.ToString());

        if (!m_GameplayPoolGroup.HasPool(m_MobPinkSplatRData))
        {
            m_GameplayPoolGroup.AddPool(m_MobPinkSplatRData, 30);
        }

        if (!m_GameplayPoolGroup.HasPool(m_MobGreenSplatRData))
        {
            m_GameplayPoolGroup.AddPool(m_MobGreenSplatRData, 30);
        }

        yield return m_GameplayPoolGroup.Load(OnLoadGameplayPool);
    }

    /// <summary>
    /// Last step of startup: texture handlers are built before Initialized turns true, so listeners
    /// of OnManagerReadyEvent can rely on SetTexture.
    /// </summary>
    void OnLoadGameplayPool(PoolGroup aPoolGroup)
    {
        PreprocessUVs();

        m_Initialized = true;
        if(OnManagerReadyEvent != null)
        {
            OnManagerReadyEvent();
        }
    }

    /// <summary>
    /// For each race in enum order it takes a pooled instance, reads its mesh UVs into a new
    /// handler and returns the instance through RemoveFromScene, so handler index equals race
    /// value.
    /// </summary>
    private void PreprocessUVs()
    {
        if (m_MobTextureHandlerList != null) { return; }

        float startTime = Time.time;

        MobRace[] races = System.Enum.GetValues(typeof(MobRace)) as MobRace[];
        m_MobTextureHandlerList = new List<MobRaceTextureHandler>(races.Length);
        for (int i=0; i<races.Length; ++i)
        {
            MobDefinition def = m_MobConfig.GetMobDefByMob(races[i]);

            GameObject mobInstance = m_MobPoolGroup.GetInstance(def.m_Prefab, Vector3.zero, Quaternion.identity);
            Mob mob = mobInstance.GetComponent<Mob>();

            MobRaceTextureHandler textureHandler = new MobRaceTextureHandler();
            textureHandler.Init(def, mob.m_MeshFilter.mesh.uv);
            m_MobTextureHandlerList.Add(textureHandler);

            mob.RemoveFromScene();
        }

        float endTime = Time.time;
    }

    /// <summary>
    /// Does nothing until PreprocessUVs has run; the emotion is passed as an integer index.
    /// </summary>
    public void SetTexture(Mob aMob, EMobEmotion aEmotion)
    {
        if (m_MobTextureHandlerList == null) { return; }

        m_MobTextureHandlerList[(int)aMob.m_MobRace].SetTexture(aMob, aMob.ColorVariant, (int)aEmotion);
    }

    /// <summary>
    /// OnTouchImpulse receives taps only between ActivateTouchEvent and DeactivateTouchEvent or
    /// OnDestroy.
    /// </summary>
    public void ActivateTouchEvent()
    { 
        MonoSingleton<InputManager>.Instance.AddDelegate_Touch(new InputManager.OnInput_Touch(this.OnTouchImpulse));
    }
    
	public void DeactivateTouchEvent()
	{ 
        MonoSingleton<InputManager>.Instance.RemoveDelegate_Touch(new InputManager.OnInput_Touch(this.OnTouchImpulse));
    }

    public void CleanupBeforeSceneClosure()
    {
        RemoveAllMob();
    }

    /// <summary>
    /// Iterates over a copy so the loop is unaffected if removing a mob changes m_MobList; the list
    /// is cleared afterward in every case.
    /// </summary>
    public void RemoveAllMob()
    {
      List <Mob>  temp = m_MobList.GetRange(0, m_MobList.Count);

        for (int i = 0; i < temp.Count; i++)
        {
            temp[i].RemoveFromScene();
            
        }

        m_MobList.Clear();

    }

    /// <summary>
    /// Kills over a snapshot; mobs are not removed from m_MobList here.
    /// </summary>
    public void KillAllMob()
    {
        List<Mob> temp = m_MobList.GetRange(0, m_MobList.Count);

        for (int i = 0; i < temp.Count; i++)
        {
            temp[i].Kill();
        }
    }

    /// <summary>
    /// Picks without repeats from a snapshot and stops early when it runs out: with 3 mobs and
    /// aAmountToKill 5, all 3 die.
    /// </summary>
    public void KillXRandomMob(int aAmountToKill)
    {
        List<Mob> temp = m_MobList.GetRange(0, m_MobList.Count);

        for (int i = 0; i < aAmountToKill; i++)
        {
            if(temp.Count == 0) { break; }

            int random = UnityEngine.Random.Range(0, temp.Count);

            temp[random].Kill();
            temp.RemoveAt(random);
        }
    }

    /// <summary>
    /// Each unsubscription is guarded by an IsInstantiated check so teardown does not act on a
    /// manager that no longer exists.
    /// </summary>
    protected void OnDestroy()
    {
        base.OnDestroy();

        m_Initialized = false;

        if (m_MobList != null) { m_MobList.Clear(); }

        if (MonoSingleton<InputManager>.IsInstantiated)
        {
            MonoSingleton<InputManager>.Instance.RemoveDelegate_Touch(new InputManager.OnInput_Touch(this.OnTouchImpulse));
        }

        if (MonoSingleton<PrestigeManager>.IsInstantiated)
        {
            MonoSingleton<BuffManager>.Instance.OnBuffRefreshed -= BuffManager_OnBuffRefreshed;
        }

        if (MonoSingleton<UpgradeManager>.IsInstantiated)
        {
            MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded -= UpgradeManager_OnObjectUpgraded;
        }

        if (MonoSingleton<EndlessDataCenter>.IsInstantiated)
        {
            MonoSingleton<LevelManager>.Instance.OnFaceLevelChanged.Unregister(EndlessDataCenter_OnFaceChanged);
        }

        OnManagerReadyEvent = null;
    }

    public void DestroyManager()
    {
        
    }

    //It should be called in the Update of the GameManager
    public void UpdateManager(float aDeltaTime){
		// Mobs are not updated until GameManager has finished initializing.
		if(!MonoSingleton<GameManager>.Instance.Initialized) { return; }
		
        Mob mob = null;
		for(int j=0; j<m_MobList.Count; ++j)
		{
			mob = m_MobList[j];
			mob.UpdateMob(aDeltaTime);

            // A mob that unregistered during its own update has left m_MobList, so the next mob
            // moved into index j; stepping back revisits it. With [A, B, C], if A leaves at j=0, j
            // becomes -1 then 0, which is now B.
            if (!mob.Registered)
            {
                j--;
            }
		}

        // Normalizes decay to 60 fps: at 30 fps the exponent is about 2, so the count is
        // multiplied by about 0.995² ≈ 0.990.
        m_ShakePowerKillCount *= Mathf.Pow(m_ShakePowerKillDecay, Time.deltaTime / 0.016666668f);

        ProcessSounds();
    }

    /// <summary>
    /// One or two deaths since the last update play the single explosion sound, three or more the
    /// group sound, so a mass kill gives one sound instead of many.
    /// </summary>
    void ProcessSounds()
    {
        if(m_TotalMobDeathThisFrame > 0)
        {
            if(m_TotalMobDeathThisFrame <= 2)
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_Interaction_CreatureExplode_Single.ToString());
            }
            else
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_Interaction_CreatureExplode_Group.ToString());   
            }

            m_TotalMobDeathThisFrame = 0;
        }
    }

    public List<Mob> GetAllMobs()
    {
        return m_MobList;
    }

    public int GetMobCount()
    {
        if (m_MobList != null)
        {
            return m_MobList.Count; 
        }

        return 0;
    }

    /// <summary>
    /// Picks once with no retry, returning null when the list is empty or the chosen mob is dying.
    /// </summary>
    public Mob GetRandomMob()
    {
        Mob retValue = null;

        if (m_MobList != null && m_MobList.Count > 0)
        {
            retValue = m_MobList[UnityEngine.Random.Range(0, m_MobList.Count)];

            if(retValue.Dying)
            {
                return null;
            }
        }

        return retValue;
    }

    /// <summary>
    /// Uses HasFlag, so a combined status matches only mobs carrying every bit, and ALL returns
    /// every mob.
    /// </summary>
    public List<Mob> GetMobsByMobStatus(MobStatus aMobStatus)
    {
        List<Mob> results = new List<Mob>();

        for (int i = 0; i < m_MobList.Count; i++)
        {
            if (EMobStatus.HasFlag(ref m_MobList[i].m_MobStatus, aMobStatus))
            {
                results.Add(m_MobList[i]);
            }
        }

        return results;
    }

    /// <summary>
    /// Returns null when no mobs are registered; on equal distances the earlier mob in the list
    /// wins.
    /// </summary>
    public Mob GetClosestMob(Vector3 aPosition)
    {
        Mob closest = null;
        float closestDist = float.MaxValue;

        for (int i = 0; i < m_MobList.Count; i++)
        {
            float distance = (Vector3.Distance(aPosition, m_MobList[i].transform.position));

            if (distance < closestDist)
            {
                closestDist = distance;
                closest = m_MobList[i];
            }
        }

        return closest;
    }

    /// <summary>
    /// A finished mob raises MobFinished; otherwise a dying mob counts toward this update's death
    /// sound. Clearing Registered is what UpdateManager checks to adjust its index.
    /// </summary>
    public void UnregisterMob(Mob aMob)
    {
        if(aMob.Finished)
        {
            MobFinished.Invoke(aMob);
        }
        else if(aMob.Dying)
        {
            ++m_TotalMobDeathThisFrame;
        }

        aMob.Registered = false; 
        m_MobList.Remove(aMob);
        MonoSingleton<GridManager>.Instance.UnregisterMob(aMob);
    }

    public void OnMobKilled(EQuestRestriction aSource, ECurveId aMonster)
    {
        MobKilled.Invoke(aSource, aMonster);
    }

    public void EndlessDataCenter_OnFaceChanged()
    {
        m_CurrentMobTotalJuice = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, MonoSingleton<LevelManager>.Instance.FaceLevel);
        m_TouchDamage = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.DAMAGE, MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(ECurveId.FINGER));
    }

    /// <summary>
    /// MobCreated fires last, after the mob has its juice and is in both m_MobList and the grid.
    /// </summary>
    public void Register(Mob aMob)
    {
        aMob.Registered = true;
        aMob.Init(m_CurrentMobTotalJuice);
        m_MobList.Add(aMob);
        MonoSingleton<GridManager>.Instance.RegisterMob(aMob);
        MobCreated.Invoke(aMob);
    }

    public int AvailableMobToSpawn
    {
        get { return m_MobHardCap - m_MobList.Count; }
    }

    /// <summary>
    /// Returns null at the hard cap; otherwise takes a pooled instance, parents and activates it,
    /// and counts the spawn for analytics. It does not call Register itself.
    /// </summary>
    public Mob SpawnMob(MobRace aRace, Vector3 aPosition, Transform aParent)

    {
        if(m_MobList.Count >= m_MobHardCap) { return null; } 
        MonoSingleton<AnalyticsManager>.Instance.IncrementCurrentWaveMobSpawned(1);
        
        GameObject mobInstance = m_MobPoolGroup.GetInstance(m_MobConfig.GetMobDefByMob(aRace).m_Prefab, aPosition, Quaternion.identity);
        mobInstance.transform.parent = aParent;
        Mob mob = mobInstance.GetComponent<Mob>();

        mobInstance.SetActive(true);

        return mob;
    }
    
    /// <summary>
    /// Mobs exactly at aRadius are excluded.
    /// </summary>
    public List<Mob> GetMobInRange(Vector3 aPos, float aRadius)
    {
        List<Mob> mobFound = new List<Mob>();

        for (int i = 0; i < m_MobList.Count; ++i)
        {
            if (Vector3.Distance(aPos, m_MobList[i].transform.position) < aRadius)
            {
                mobFound.Add(m_MobList[i]);
            }
        }

        return mobFound;
    }

	/// <summary>
	/// Ignores taps when there is no main camera or when they started over the GUI, and acts only
	/// on a press on ground that is not an interactive object; the point is snapped by GridManager.
	/// </summary>
	private void OnTouchImpulse(TouchInfo aTouchInfo)
    {
		if(Camera.main == null || aTouchInfo.m_HasStartedOverGUI) { return; }

		if(aTouchInfo.m_TouchingGround && !aTouchInfo.m_TouchingInteractiveObject && aTouchInfo.m_IsDown)
		{
            Vector3 groundPos = MonoSingleton<GridManager>.Instance.GetValidTouchPosition(aTouchInfo.m_GroundHit.point);
            ProcessClick(groundPos);
		} 
    }
    
    /// <summary>
    /// Damages every mob within 6 units, or 10 with the finger power-up, counting RemoveJuice
    /// returning true as a kill. Any kill vibrates, spawns a splash and shakes the camera harder as
    /// accumulated kills grow; a miss uses a fixed shake and miss effect.
    /// </summary>
    void ProcessClick(Vector3 aCurrentPos)
    {
        float killTouchRadius = m_KillTouchRadius;
        bool fingerPowerup = MonoSingleton<PowerUpsManager>.Instance.IsPowerUpActive(EPowerUp.FINGER);
        
        if (fingerPowerup)
        {
            killTouchRadius = m_KillTouchRadiusFingerPowerup;
            MonoSingleton<FXManager>.Instance.SpawnFX(EFX.FINGER_POWERUP_ATTACK, aCurrentPos);
            MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_Map_MobsHole_Appear.ToString());
        }
        else
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_Interaction_FingerTap.ToString());
        }

        List<Mob> surroundingMobs = MonoSingleton<GridManager>.Instance.GetSurroundingMobs(aCurrentPos, MonoSingleton<GridManager>.Instance.WorldToGrid(killTouchRadius), true);

        bool hasKilled = false;
        for (int i = 0; i < surroundingMobs.Count; ++i)
        {
            if (surroundingMobs[i].RemoveJuice(m_TouchDamage, EQuestRestriction.FINGER_ONLY, ECurveId.FINGER))
            {
                ++m_ShakePowerKillCount;
                hasKilled = true;
            }

        }

        if (hasKilled)
        {
            MonoSingleton<VibrateManager>.Instance.Vibrate(10);
            MonoSingleton<FXManager>.Instance.SpawnFX(MonoSingleton<FrenzyManager>.Instance.GetSplashFx(),
                aCurrentPos + new Vector3(0.0f, UnityEngine.Random.Range(0.1f, 1.0f), 0.0f), null);

            // Eased from the decaying kill count between the min and max powers with the hard cap
            // as the easing span, then multiplied by 1.5 with the power-up.
            float shakePower = Cubic.EaseOut(m_ShakePowerKillCount, m_MinShakePower, m_MaxShakePower, m_MobHardCap);
            shakePower = fingerPowerup ? shakePower * 1.5f : shakePower; 

            MonoSingleton<ShakeManager>.Instance.Shake(MonoSingleton<CameraManager>.Instance.ActiveCamera, new Vector3(shakePower, shakePower, shakePower), 0.25f);
        }
        else
        {
            float shakePower = fingerPowerup == true ? 1.0f : 0.4f;
            MonoSingleton<ShakeManager>.Instance.Shake(MonoSingleton<CameraManager>.Instance.ActiveCamera, new Vector3(shakePower, shakePower, shakePower), 0.2f);

            EFX fxMissed = fingerPowerup == true ? EFX.FINGER_POWERUP_MISSED : EFX.FINGER_MISSED;
            MonoSingleton<FXManager>.Instance.SpawnFX(fxMissed, aCurrentPos + new Vector3(0.0f, UnityEngine.Random.Range(0.1f, 1.0f), 0.0f));
        }

        // Second, wider query after damage is applied, so mobs killed by this tap are skipped
        // through the Dying check.
        surroundingMobs = MonoSingleton<GridManager>.Instance.GetSurroundingMobs(aCurrentPos, MonoSingleton<GridManager>.Instance.WorldToGrid(m_MaximumFingerProximityRadius), true);

        for (int i = 0; i < surroundingMobs.Count; ++i)
        {
            if(!surroundingMobs[i].Dying)
                surroundingMobs[i].OnFingerProximity((surroundingMobs[i].m_Position - aCurrentPos).magnitude, hasKilled);
        }
    }

    public float GetReachTargetRange() { return 1.5f; }

    void BuffManager_OnBuffRefreshed()
    {
        m_TouchDamage = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.DAMAGE, MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(ECurveId.FINGER));
    }

    /// <summary>
    /// Only finger upgrades matter, and the event's new level is used directly.
    /// </summary>
    void UpgradeManager_OnObjectUpgraded(ECurveId aType, int aNewLevel, bool aFromPrestige)
    {
        if(aType == ECurveId.FINGER)
        {
            m_TouchDamage = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.DAMAGE, aNewLevel);
        }
    }

    /// <summary>
    /// The instance is released only when the mob pool group exists.
    /// </summary>
    public void ReturnMobToPool(Mob aMob)
    {
        if ((bool)m_MobPoolGroup)
        {
            m_MobPoolGroup.ReleaseInstance(aMob.gameObject);
        }
    }

    /// <summary>
    /// True if any registered mob is above 1% health ratio; false when the list is empty.
    /// </summary>
    public bool AnyMobDoomable
    {
        get
        {
            for (int i = 0; i < m_MobList.Count; i++)
            {
                if (m_MobList[i].HealthRatio > 0.01f)
                    return true;
            }

            return false;
        }
    }

    public bool AutoClickReady
    {
        get { return m_AutoClickReady; }
        set { m_AutoClickReady = value; }
    }
}
