/*
 * Spawns fly objects at random grid positions while the power-up is active, with the count taken
 * from the upgrade curve. It listens to the spawn manager: the destroy-objects event empties its
 * list, and the next spawning phase creates a new set if the list is empty. On stop it ejects the
 * flies still registered in the scene and stops listening.
 */
using FrimaEngine;
using System.Collections.Generic;
using UnityEngine;

public class FlyPowerUp : BasePowerUp
{
    private List<InterractiveObject> m_Flies;

    #region inherit methods
    /// <summary>
    /// Init
    /// </summary>
    public override void Init()
    {
        base.Init();

        // This quantity only sets the list's starting capacity; CreateFlies reads it again each
        // time it runs.
        int lQuantity = MonoSingleton<FormulaManager>.Instance.GetIntValue(m_CurveId, ECurveProperty.QUANTITY, MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(m_CurveId));

        m_Flies = new List<InterractiveObject>(lQuantity);
    }
    /// <summary>
    /// Dispose
    /// </summary>
    public override void Dispose()
    {
        if (m_Flies != null)
        {
            m_Flies.Clear();
            m_Flies = null;
        }

        // Unregistering here covers disposal while the power-up is still active, when StopPowerUp
        // has not run.
        if (MonoSingleton<SpawnManager>.IsInstantiated)
        {
            MonoSingleton<SpawnManager>.Instance.OnStateSpawningObjects.Unregister(SpawnManager_OnStateSpawningObjects);
            MonoSingleton<SpawnManager>.Instance.OnStateDestroyObjects.Unregister(SpawnManager_OnStateDestroyObjects);
        }

        base.Dispose();
    }

    /// <summary>
    /// Start PowerUp
    /// </summary>
    protected override void StartPowerUp()
    {
        base.StartPowerUp();

        // The handlers are registered on each start and removed on stop, so they run only during
        // an activation.
        MonoSingleton<SpawnManager>.Instance.OnStateSpawningObjects.Register(SpawnManager_OnStateSpawningObjects);
        MonoSingleton<SpawnManager>.Instance.OnStateDestroyObjects.Register(SpawnManager_OnStateDestroyObjects);

        CreateFlies();
    }
    /// <summary>
    /// Stop PowerUp
    /// </summary>
    protected override void StopPowerUp()
    {
        base.StopPowerUp();

        MonoSingleton<SpawnManager>.Instance.OnStateSpawningObjects.Unregister(SpawnManager_OnStateSpawningObjects);
        MonoSingleton<SpawnManager>.Instance.OnStateDestroyObjects.Unregister(SpawnManager_OnStateDestroyObjects);

        for (int i = 0; i < m_Flies.Count; i++)
        {
            // Flies that are no longer registered are not ejected; they are only dropped from the
            // list.
            if (m_Flies[i].Registered)
                MonoSingleton<InterractiveObjectManager>.Instance.EjectObjectFromScene(m_Flies[i].GetComponent<InterractiveObject>());
        }
        m_Flies.Clear();
    }

    #endregion

    private void SpawnManager_OnStateSpawningObjects()
    {
        // A non-empty list means flies already exist. Because the destroy handler empties the
        // list, the next spawning phase gets a fresh set.
        if (m_Flies.Count == 0)
            CreateFlies();
    }

    private void SpawnManager_OnStateDestroyObjects()
    {
        // This only forgets the references and does not eject the objects.
        m_Flies.Clear();
    }

    private void CreateFlies()
    {
        int lQuantity = MonoSingleton<FormulaManager>.Instance.GetIntValue(m_CurveId, ECurveProperty.QUANTITY, MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(m_CurveId));

        for (int i = 0; i < lQuantity; i++)
        {
            Vector3 lPosition = MonoSingleton<GridManager>.Instance.GetRandomWorldPosition();
            InterractiveObject lFly = MonoSingleton<InterractiveObjectManager>.Instance.CreateObject(EInterractiveObject.POWERUP_FLIES, 0, lPosition, Quaternion.identity).GetComponent<InterractiveObject>();
            m_Flies.Add(lFly);
        }
    }
}
