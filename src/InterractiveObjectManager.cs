using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;

/// <summary>
/// Manages Interractive Objects
/// </summary>
public class InterractiveObjectManager : MonoSingleton<InterractiveObjectManager>, IManager {
    private static Dictionary<EInterractiveObject, ECurveId> m_InterractiveObjectToCurveId;

    private List<WorldFace> m_WorldFaceList;
    private PoolGroup m_InterractiveObjectPool;
    private PoolGroup m_TelegraphObjectPool;
    
    private List<InterractiveObject> m_InterractiveObject;
    private List<EndPoint> m_EndPointList;
    
    private bool m_Initialized = false;

    /// <summary>
    /// Setup happens in InitManager instead, which must run before Register, UpdateManager or the
    /// endpoint methods touch the lists.
    /// </summary>
    protected override void Init() {
    }

    protected void OnDestroy() {
        base.OnDestroy();
        // Only clears the lists; registered objects are not unregistered or returned to pools
        // here, unlike CleanupBeforeSceneClosure.
        if (m_InterractiveObject != null) {
            m_InterractiveObject.Clear();
            m_InterractiveObject = null;
        }
        if (m_EndPointList != null) {
            m_EndPointList.Clear();
            m_EndPointList = null;
        }
        m_InterractiveObjectPool = null;
        m_TelegraphObjectPool = null;
    }

    /// <summary>
    /// Clean manager up before switching scene. Only use when destroying the scene!
    /// </summary>
    public void CleanupBeforeSceneClosure() {
        if (m_InterractiveObject != null) {
            // Walk a snapshot, so that if UnregisterObject removes the object from
            // m_InterractiveObject, the loop's indices do not shift.
            var toRemove = m_InterractiveObject.GetRange(0, m_InterractiveObject.Count);
            for (int objIdx = 0; objIdx < toRemove.Count; objIdx++) {
                toRemove[objIdx].UnregisterObject();
            }
            m_InterractiveObject.Clear();
        }
    }
    
    
    /// <summary>
    /// Init all the elements of the manager
    /// </summary>
    public void InitManager() {
        m_InterractiveObject = new List<InterractiveObject>();
        m_EndPointList = new List<EndPoint>();
        // Starts an asynchronous chain: interactive pool load, then telegraph pool load, then
        // Initialized becomes true. Wait for Initialized before CreateObject or CreateTelegraph.
        PoolObjects();
    }

    /// <summary>
    /// Pool objects in the required pools.
    /// </summary>
    private void PoolObjects() {
        m_InterractiveObjectPool = PoolManager.Instance.GetPoolGroup(EPoolGroup.INTERRACTIVE_OBJECT.ToString());
        foreach (EInterractiveObject itemType in System.Enum.GetValues(typeof(EInterractiveObject))) {
            RData itemRData = InterractiveObjectEnumMapper.Value[itemType];
            // Skips types with no prefab, and prefabs already pooled when several enum values map
            // to the same RData. Each new pool holds 4 instances.
            if (!RData.IsNullOrEmpty(itemRData) && !m_InterractiveObjectPool.HasPool(itemRData)) {
                m_InterractiveObjectPool.AddPool(itemRData, 4);
            }
        }
        m_InterractiveObjectPool.Load(OnLoadInterractiveObjectPool);
    }

    private void OnLoadInterractiveObjectPool(PoolGroup aPoolGroup) {
        // The telegraph pool is only requested after the interactive pool has finished loading,
        // which keeps the two loads sequential.
        PoolTelegraphObject();
    }

    /// <summary>
    /// Pool telegraph objects
    /// </summary>
    private void PoolTelegraphObject() {
        m_TelegraphObjectPool = PoolManager.Instance.GetPoolGroup(EPoolGroup.TELEGRAPH.ToString());
        foreach (ETelegraph itemType in System.Enum.GetValues(typeof(ETelegraph))) {
            if (itemType != ETelegraph.NONE) {
                RData itemRData = ETelegraphEnumMapper.Value[itemType];
                if (!RData.IsNullOrEmpty(itemRData) && !m_TelegraphObjectPool.HasPool(itemRData)) {
                    // Two instances per telegraph prefab.
                    m_TelegraphObjectPool.AddPool(itemRData, 2);
                }
            }
        }
        m_TelegraphObjectPool.Load(OnLoadTelegraphObjectPool);
    }

    private void OnLoadTelegraphObjectPool(PoolGroup aPoolGroup) {
        m_Initialized = true;
    }

    
    /// <summary>
    /// Are all objects teleportation anim done
    /// </summary>
    /// <returns></returns>
    public bool IsAllObjectTeleportAnimDone() {
        var done = true;
        // A null list, before InitManager or after OnDestroy, counts as done.
        if (m_InterractiveObject != null) {
            for (int objIdx = 0; objIdx < m_InterractiveObject.Count; objIdx++) {
                if (m_InterractiveObject[objIdx].IsTeleporting()) {
                    done = false;
                    break;
                }
            }
        }
        return done;
    }
    
    /// <summary>
    /// Eject all objects from scene with teleport effect
    /// </summary>
    public void EjectAllObjectFromScene() {
        if (m_InterractiveObject != null) {
            for (int objIdx = 0; objIdx < m_InterractiveObject.Count; objIdx++) {
                EjectObjectFromScene(m_InterractiveObject[objIdx]);
            }
        }
    }

    public void RemoveAll() {
        // Ends only if each UnregisterObject call removes the object at index 0 from this list,
        // for example through Unregister. Otherwise it never exits.
        while (m_InterractiveObject.Count > 0) {
			m_InterractiveObject[0].UnregisterObject();
		}
    }
    
    /// <summary>
    /// Create an object of the given type and asign the given id.
    /// </summary>
    /// <param name="aObject"></param>
    /// <param name="aId"></param>
    /// <param name="aPosition"></param>
    /// <param name="aRotation"></param>
    /// <param name="aParent"></param>
    /// <returns></returns>
    public GameObject CreateObject(EInterractiveObject aObject, int aId, Vector3 aPosition, Quaternion aRotation, Transform aParent = null) {
        RData prefabRData = InterractiveObjectEnumMapper.Value[aObject];
        // The instance is parented under the manager's transform, whatever aParent is.
        GameObject interractiveObjectInstance = m_InterractiveObjectPool.GetInstance(prefabRData, aPosition, aRotation, gameObject.transform);
        if (interractiveObjectInstance == null) {
            return null;
        }
        InterractiveObject interractiveObjectLogic = interractiveObjectInstance.GetComponentInChildren<InterractiveObject>();
        // Prefabs without an InterractiveObject component yield null, even though an instance was
        // taken from the pool.
        if (interractiveObjectLogic == null) {
            return null;
        }
        interractiveObjectLogic.m_Id = aId;
        return interractiveObjectInstance;
    }
    
    /// <summary>
    /// Create a telegraph.
    /// </summary>
    /// <param name="aTelegraphId"></param>
    /// <returns></returns>
    public GameObject CreateTelegraph(ETelegraph aTelegraphId) {
        RData prefabRData = ETelegraphEnumMapper.Value[aTelegraphId];
        // Telegraph instances are taken with no parent.
        GameObject telegraphInstance = m_TelegraphObjectPool.GetInstance(prefabRData, null);
        if (telegraphInstance == null) {
            return null;
        }
        return telegraphInstance;
    }

    public void ReleaseTelegraph(GameObject aTelegraph) {
        if (aTelegraph != null && m_TelegraphObjectPool != null) {
            m_TelegraphObjectPool.ReleaseInstance(aTelegraph);
        }
    }
    
    /// <summary>
    /// Eject a given object with the teleport effect
    /// </summary>
    /// <param name="aObject"></param>
    public void EjectObjectFromScene(InterractiveObject aObject) {
        if (aObject != null) {
            aObject.Eject();
        }
    }
    
    public void PutObjectBackInPool(GameObject aObject) {
        if (aObject != null && m_InterractiveObjectPool != null) {
            m_InterractiveObjectPool.ReleaseInstance(aObject);
        }
    }

    public bool Initialized {
        get { return m_Initialized; }
    }
    
    #region REGISTRATION

    /// <summary>
    /// Add an interractive object to the manager.
    /// </summary>
    /// <param name="aObj"></param>
    public void Register(InterractiveObject aObj) {
        // Registering the same object twice keeps a single entry.
        if (!m_InterractiveObject.Contains(aObj)) {
            m_InterractiveObject.Add(aObj);
        }
    }

    /// <summary>
    /// Remove an interractive object from the manager.
    /// </summary>
    /// <param name="aObj"></param>
    /// <param name="aPutBackInPool"></param>
    public void Unregister(InterractiveObject aObj, bool aPutBackInPool = true) {
        if (m_InterractiveObject.Contains(aObj)) {
            m_InterractiveObject.Remove(aObj);
        }
        // By default the object goes back to the pool even when it was never registered.
        if (aPutBackInPool) {
            PutObjectBackInPool(aObj.gameObject);
        }
    }

    /// <summary>
    /// Register an endpoint
    /// </summary>
    /// <param name="aEndPoint"></param>
    public void RegisterEndPoint(EndPoint aEndPoint) {
		// Null and duplicate endpoints are ignored.
		if (aEndPoint != null && !m_EndPointList.Contains(aEndPoint)) {
			m_EndPointList.Add(aEndPoint);
		}
	}
    
    /// <summary>
    /// Unregister an endpoint.
    /// </summary>
    /// <param name="aEndPoint"></param>
    public void UnregisterEndPoint(EndPoint aEndPoint) {
		if (aEndPoint != null && m_EndPointList != null && m_EndPointList.Contains(aEndPoint)) {
			m_EndPointList.Remove(aEndPoint);
		}
	}
    #endregion
    
    /// <summary>
    /// Get the nearest endpoint to a mob.
    /// </summary>
    /// <param name="aMob"></param>
    /// <returns></returns>
	public EndPoint GetNearestEndPoint(Mob aMob) {
		// Starts at int.MaxValue and replaces only on a strictly smaller distance. Ties keep the
		// earlier endpoint. The result is null when no endpoints exist or every distance is
		// int.MaxValue.
		int bestDist = int.MaxValue;
		EndPoint bestEndPoint = null;
		GridTile tile = GridManager.Instance.GetGridTileByWorldPosition(aMob.m_Position);
		if (m_EndPointList != null) {
			int curDist;
			for (int i = 0; i < m_EndPointList.Count; i++) {
				curDist = m_EndPointList[i].GetFlowMap(aMob.m_MobRace).GetDistAt(tile.mX, tile.mY);
				if (curDist < bestDist) {
					bestDist = curDist;
					bestEndPoint = m_EndPointList[i];
				}
			}
		}
		
		return bestEndPoint;
	}

    /// <summary>
    /// Get a random endpoint.
    /// </summary>
    /// <param name="aMob"></param>
    /// <returns></returns>
    public EndPoint GetRandomEndPoint(Mob aMob)
    {
        // The int overload of Random.Range excludes the upper bound, so the index is 0..Count-1.
        // At least one endpoint must be registered.
        return m_EndPointList[UnityEngine.Random.Range(0, m_EndPointList.Count)];
    }

    /// <summary>
    /// Get all interractive objects of the given type.
    /// </summary>
    /// <param name="aObjectType"></param>
    /// <returns></returns>
    public List<InterractiveObject> GetInterractiveObjectByType(EInterractiveObject aObjectType) {
        List<InterractiveObject> ret = new List<InterractiveObject>();
        for (int i = 0; i < m_InterractiveObject.Count; i++) {
            if (m_InterractiveObject[i].m_ObjectType == aObjectType) {
                ret.Add(m_InterractiveObject[i]);
            }
        }

        return ret;
    }

    //Copy of the list. Used to clear in InterractiveObjectManager. Don't direclty enumerate the list.
    public List<InterractiveObject> GetInterractiveObjectCopy() {
        return new List<InterractiveObject>(m_InterractiveObject);
    }

    public List<InterractiveObject> GetInterractiveObjectTypePresent()
    {
        List<InterractiveObject> ret = new List<InterractiveObject>();
        for (int i = 0; i < m_InterractiveObject.Count; i++)
        {
            // Keeps at most one object per concrete runtime class among those flagged for the
            // finger tutorial, taking the first in list order. Objects sharing an m_ObjectType but
            // of different classes all appear.
            if (m_InterractiveObject[i].m_ShowFingerTuto)
            {
                if (!ret.Any(myObj => myObj.GetType() == m_InterractiveObject[i].GetType()))
                {
                    ret.Add(m_InterractiveObject[i]);       
                }
            }
        }
        return ret;
    }

    
    /// <summary>
    /// Gets the first BossMonster in the map. This should be unique.
    /// </summary>
    /// <returns>null if no BossMonster on screen.</returns>
    public BossMonster GetActiveBossMonster() {
        // BOSS_MONSTER is preferred; BOSS_MONSTER_2 is looked up only when no BOSS_MONSTER is
        // registered. The cast yields null if the object is not a BossMonster.
        List<InterractiveObject> bosses = GetInterractiveObjectByType(EInterractiveObject.BOSS_MONSTER);
        if (bosses.Count == 0) {
            bosses = GetInterractiveObjectByType(EInterractiveObject.BOSS_MONSTER_2);
        }
        if (bosses.Count > 0) {
            return bosses[0] as BossMonster;
        }
        return null;
    }

    public MegaBossMonster GetActiveMegaBossMonster() {
        List<InterractiveObject> bosses = GetInterractiveObjectByType(EInterractiveObject.MEGA_BOSS_MONSTER);
        if (bosses.Count > 0) {
            return bosses[0] as MegaBossMonster;
        }
        return null;
    }
    
    public void DestroyManager() {
    }
    
    /// <summary>
    /// Update
    /// </summary>
    /// <param name="aDeltaTime"></param>
    public void UpdateManager(float aDeltaTime) {
        // Runs over the live list by index. An object added or removed during UpdateObject changes
        // which objects get updated this frame.
        for (int i = 0; i < m_InterractiveObject.Count; i++) {
            m_InterractiveObject[i].UpdateObject(aDeltaTime);
        }
    }

    /// <summary>
    /// Get the curve id associated to an interractive object.
    /// </summary>
    /// <param name="aInterractiveObject"></param>
    /// <returns></returns>
    public static ECurveId GetCurveIdByInterractiveObject(EInterractiveObject aInterractiveObject) {
        // Built once from every MonsterConfig asset under that Resources path and kept in a static
        // field, so it outlives this manager. Two configs with the same m_InterractiveObject make
        // Dictionary.Add throw.
        if (m_InterractiveObjectToCurveId == null) {
            m_InterractiveObjectToCurveId = new Dictionary<EInterractiveObject, ECurveId>();
            MonsterConfig[] MonsterConfigs = Resources.LoadAll<MonsterConfig>("Configs/Monsters/");
            foreach (MonsterConfig conf in MonsterConfigs) {
                m_InterractiveObjectToCurveId.Add(conf.m_InterractiveObject, conf.m_CurveId);
            }
        }
        if (m_InterractiveObjectToCurveId.ContainsKey(aInterractiveObject)) {
            return m_InterractiveObjectToCurveId[aInterractiveObject];
        }
        // Types without a MonsterConfig map to INVALID_ALL.
        return ECurveId.INVALID_ALL;
    }
}
