/*
 * Creates and tracks pooled visual effects. InitManager registers one cycling pool per EFX value
 * that has usable resource data, then loads the group. When loading finishes, OnPoolReady adds an
 * FXHelper to each available instance, sizes the pools by quality and raises the ready event.
 * SpawnFX takes an instance, positions and parents it, and records it; PoolFx releases it and
 * drops the record. CleanupBeforeSceneClosure pools everything still recorded, and quality changes
 * reapply the pool caps.
 */
using UnityEngine;
using System.Linq;
using FrimaEngine;
using System;

public class FXManager : MonoSingleton<FXManager>, IManager
{
    public delegate void OnManagerReady();
    public event OnManagerReady OnManagerReadyEvent;

    public class FXData
    {
        public GameObject fx;
        public FXHelper   helper;
        /// <summary>
        /// Set when the effect is released or its instance is reused by a later spawn, marking this
        /// record as stale.
        /// </summary>
        public bool destroyed;

        public FXData()
        {
        }
    }

    /// <summary>
    /// Effects currently handed out, keyed by instance. PoolFx and CleanupBeforeSceneClosure work
    /// from this map.
    /// </summary>
    private System.Collections.Generic.Dictionary<GameObject, FXData> mAllFXs;
    private bool m_Initialized;

    private PoolGroup m_PoolGroup;
    private System.Collections.Generic.Dictionary<FXInfo, DynamicCyclingPool> m_CyclingPoolByFXInfo;

    #region implement
    protected override void Init()
    {
    }
    #endregion

    #region IManager implementation
    public void InitManager()
    {
        mAllFXs = new System.Collections.Generic.Dictionary<GameObject, FXData>();

        m_PoolGroup = PoolManager.Instance.GetPoolGroup(EPoolGroup.FX.ToString());
        m_CyclingPoolByFXInfo = new System.Collections.Generic.Dictionary<FXInfo, DynamicCyclingPool>();

        var values = Enum.GetValues(typeof(EFX)) as EFX[];

        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] != EFX.NONE)
            {
                FXInfo fXInfo = FXEnumMapper.Value[values[i]];
                // Skips entries with an empty resource name or path, and resources that already
                // have a pool. EFX values sharing one resource therefore share a single pool.
                if (fXInfo != null && fXInfo.m_FXRData != null && fXInfo.m_FXRData.name != string.Empty && fXInfo.m_FXRData.path != string.Empty
                    && !m_PoolGroup.HasPool(fXInfo.m_FXRData))
                {
                    IPool fXPool = m_PoolGroup.AddPool(
                        fXInfo.m_FXRData,
                        fXInfo.m_MaxCount,
                        new DynamicCyclingPoolOption(typeof(DynamicCyclingPool), doPreload: true, preloadCount: 25, preloadPosition: new Vector3(3000, 3000, 3000)));

                    m_CyclingPoolByFXInfo[fXInfo] = fXPool as DynamicCyclingPool;
                }
            }
        }

        // OnPoolReady completes setup once the group has loaded; Initialized stays false until
        // then.
        m_PoolGroup.Load(OnPoolReady);
    }

    private void OnPoolReady(PoolGroup aPoolGroup)
    {
        MonoSingleton<PlayerProfile>.Instance.QualityChangedEvent += PlayerProfile_OnQualityChangedEvent;

        AddFXHelper();
        RefreshDynamicPoolCap();

        m_Initialized = true;

        if (OnManagerReadyEvent != null)
        {
            OnManagerReadyEvent();
        }
    }

    private void AddFXHelper()
    {
        foreach (var item in m_CyclingPoolByFXInfo)
        {
            var list = m_CyclingPoolByFXInfo[item.Key].GetAllAvailableInstance();
            for (int i = 0; i < list.Count; i++)
            {
                // Adds FXHelper only where it is missing, so SpawnFX can read a helper from these
                // instances.
                if (list[i].GetComponent<FXHelper>() == null)
                {
                    list[i].AddComponent<FXHelper>();
                }
            }
        }
    }

    private void PlayerProfile_OnQualityChangedEvent(bool aHQ)
    {
        RefreshDynamicPoolCap();
    }

    private void RefreshDynamicPoolCap()
    {
        bool hq = MonoSingleton<PlayerProfile>.Instance.Quality == PlayerProfile.MobQuality.HIGH;
        //refresh active pool size
        foreach (var item in m_CyclingPoolByFXInfo)
        {
            // For example, an FXInfo with a min count of 3 and a max count of 10 gets a cap of 10
            // on high quality and 3 on any other quality.
            m_CyclingPoolByFXInfo[item.Key].CurrentCap = hq ? item.Key.m_MaxCount : item.Key.m_MinCount;
        }
    }

    public bool Initialized
    {
        get { return m_Initialized; }
    }

    public void CleanupBeforeSceneClosure()
    {
        if(MonoSingleton<PlayerProfile>.IsInstantiated)
        {
            MonoSingleton<PlayerProfile>.Instance.QualityChangedEvent -= PlayerProfile_OnQualityChangedEvent;
        }

        // Keys are copied to a list first, because PoolFx removes entries from this dictionary.
        mAllFXs.Keys.ToList().ForEach(x => PoolFx(x));
    }

    protected void OnDestroy()
    {
        if(MonoSingleton<PlayerProfile>.IsInstantiated)
        {
            MonoSingleton<PlayerProfile>.Instance.QualityChangedEvent -= PlayerProfile_OnQualityChangedEvent;
        }

        CleanupBeforeSceneClosure();

        OnManagerReadyEvent = null;

        base.OnDestroy();
    }

    /*****************************************/
    /********        STORE FX         ********/
    /*****************************************/

    public void PoolFx(GameObject aFX)
    {
        // Untracked or null objects are ignored, so pooling the same effect twice does nothing the
        // second time.
        if(aFX != null && mAllFXs.ContainsKey(aFX))
        {
            var ftool = mAllFXs[aFX];
            ftool.destroyed = true;

            // The instance is released only while the pool manager still exists, but the record is
            // dropped either way.
            if (MonoSingleton<PoolManager>.IsInstantiated)
            {
                m_PoolGroup.ReleaseInstance(aFX);
            }

            mAllFXs.Remove(aFX);
        }
    }

    public FXData SpawnFX(EFX aFX, Vector3 aPosition, Transform aParent = null)
    {
        if (!MonoSingleton<PoolManager>.IsInstantiated || aFX == EFX.NONE) { return null; }

        GameObject sampleFX = m_PoolGroup.GetInstance(FXEnumMapper.Value[aFX].m_FXRData, null);

        if (sampleFX == null) { return null; }

        // Kept across scene loads, since the manager itself releases the instance through PoolFx.
        DontDestroyOnLoad(sampleFX);

        // The pool can return an instance still recorded from an earlier spawn. The old record is
        // marked destroyed before being replaced.
        if (mAllFXs.ContainsKey(sampleFX))
        {
            mAllFXs[sampleFX].destroyed = true;
            mAllFXs.Remove(sampleFX);
        }

        var fx = new FXData();
        fx.fx = sampleFX;
        fx.helper = sampleFX.GetComponent<FXHelper>();

        sampleFX.transform.position = aPosition;
        // Copies the source object's rotation, so a reused instance does not keep a rotation from
        // its previous use.
        sampleFX.transform.rotation = (FXEnumMapper.Value[aFX].m_FXRData.target as GameObject).transform.rotation;

        // Without a parent, the effect is placed under this manager's transform.
        sampleFX.transform.parent = aParent == null ? this.transform : aParent;

        mAllFXs[sampleFX] = fx;

        return fx;
    }

    public void UpdateManager(float aDeltaTime)
    {
    }

    public void EnableEmission(GameObject aRoot, bool aEnable)
    {
        var pss = aRoot.GetComponentsInChildren<ParticleSystem>();
        ParticleSystem.EmissionModule tmpEmission;
        for (int i = 0; i < pss.Length; i++)
        {
            tmpEmission = pss[i].emission;
            tmpEmission.enabled = aEnable;
        }
    }

    public void PlayAtComponent(EFX aEfx, UnityEngine.Component aComponent, PlayerProfile.MobQuality aQualityTreshold= PlayerProfile.MobQuality.LOW, bool aIsOptional = false)
    {
        if(aComponent == null)
        {
            return;
        }

        // Skips the effect when the player's quality setting is below the given threshold.
        if (MonoSingleton<PlayerProfile>.Instance.Quality < aQualityTreshold) { return; }

        var screenPositon = aComponent.transform.position;
        var fx = this.SpawnFX(aEfx, screenPositon, null);
        if (fx != null)
        {
            fx.helper.PlayParticleSystem(false);
        }
    }
    #endregion
}
