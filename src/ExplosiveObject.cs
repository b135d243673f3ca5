/*
 * Makes an explosive that adds status effects to nearby mobs and can set off other explosives.
 * Boom starts the DoExplosion coroutine when the object is armed and idle. The coroutine applies
 * the statuses at once, hides the renderer and waits m_ExplosionDuration. It then calls Boom on
 * other non-exploding objects of the same object type within m_BlastRadius, and finally destroys
 * itself or stops exploding. A kept object is re-armed by UpdateObject after
 * m_TimeBeforeCanExplodeAgain seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExplosiveObject : InterractiveObject
{
    public float m_TimeBeforeCanExplodeAgain = 1f;
    public bool m_RemoveAfterExplosion = true;
    public float m_BlastRadius = 10f;
    public float m_MobKillDelay = 5f;
    public float m_ExplosionDuration = 1f;
    public List<MobStatus> m_StatusToAdd;

    private float m_ExplodeAgainTimer = 0f;
    private bool m_CanExplode = true;

    private bool m_Exploding = false;

    protected void OnDestroy()
    {
        StopCoroutine("DoFireEffect");
        base.OnDestroy();
    }

    public bool Exploding
    {
        get { return m_Exploding; }
    }

    public override void UpdateObject(float aDeltaTime)
    {
        // Only counts once an explosion is over and the object was kept; with the default 1 the
        // object shows again and is re-armed about a second later.
        if (!m_Exploding && !m_CanExplode)
        {
            m_ExplodeAgainTimer += Time.deltaTime;
            if(m_ExplodeAgainTimer >= m_TimeBeforeCanExplodeAgain)
            {
                m_CanExplode = true;

                if(GetComponent<Renderer>() != null)
                {
                    GetComponent<Renderer>().enabled = true;
                }

                m_ExplodeAgainTimer = 0f;
            }
        }
    }

    public void Boom()
    {
        if(m_CanExplode && !m_Exploding)
        { 
            StartCoroutine("DoExplosion");
        }
    }

    private IEnumerator DoExplosion()
    {
        SetEffectOnMob();

        // Both flags are set before the wait, so Boom calls during it, including chain calls back
        // from neighbours, are ignored.
        m_Exploding = true;

        m_CanExplode = false;

        #region EXPLOSION FX
        if(GetComponent<Renderer>() != null)
        {
            GetComponent<Renderer>().enabled = false;
        }
        #endregion

        yield return new WaitForSeconds(m_ExplosionDuration);

        // The chain runs after each object's own wait: with default durations, crates A, B and C
        // eight units apart and radius 10 explode at t, t+1 s and t+2 s, since C is sixteen units
        // from A.
        ApplyBlastOnOtherExplosiveObject();

        if (m_RemoveAfterExplosion)
        {
            Destroy(gameObject);
        }
        else
        {
            m_Exploding = false;
        }
    }

    private void ApplyBlastOnOtherExplosiveObject()
    {
        List<InterractiveObject> explosiveObjectList = InterractiveObjectManager.Instance.GetInterractiveObjectByType(m_ObjectType);
        if(explosiveObjectList.Count > 0)
        {
            for(int i = 0; i < explosiveObjectList.Count; i++)
            {
                ExplosiveObject explosiveObject = explosiveObjectList[i] as ExplosiveObject;
                if(explosiveObject != this)
                {
                    if(!explosiveObject.Exploding)
                    {
                        float distance = Vector3.Distance(gameObject.transform.position, explosiveObject.gameObject.transform.position);
                        if (distance <= m_BlastRadius)
                        { 
                            explosiveObject.Boom();
                        }
                    }
                }
            }
        }
    }

    private void SetEffectOnMob()
    {
        // The world blast radius is converted to grid units for the mob search.
        List<Mob> nearMobs = GridManager.Instance.GetSurroundingMobs(this.transform.position, GridManager.Instance.WorldToGrid(m_BlastRadius));

        for(int i = 0; i < nearMobs.Count; i++)
        {
            if(m_StatusToAdd != null)
            {
                for(int j = 0; j < m_StatusToAdd.Count; j++)
                {
                    nearMobs[i].AddStatusEffect(m_StatusToAdd[j]);
                }
            }
        }
    }
}
