/*
 * Counts requests for a snow effect. Each caller passes itself to PlaySnow, which creates the
 * effect at the main camera's pose on first use, or else re-enables emission and cancels a pending
 * shutdown. StopSnow removes the caller and any destroyed callers. When none remain, it stops
 * emission and, after a 10-second DOTween interval, destroys the effect and deactivates this
 * object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using FrimaEngine;
using DG.Tweening;

public class SnowCamera : MonoSingleton<SnowCamera>
{
    public RData m_SnowRData;
    private GameObject  m_SnowGameObject;

    private Sequence m_StopSequence = null;
    private HashSet<Component> m_SnowAskers = new HashSet<Component>();

    protected override void Init()
    {
        gameObject.SetActive(false);
        gameObject.transform.position = Vector3.one * 9999;
    }
  
    public void PlaySnow(Component snowAsker)
    {
        m_SnowAskers.Add(snowAsker);
        if (m_SnowGameObject == null)
        {
            m_SnowGameObject = GameObject.Instantiate(m_SnowRData.target) as GameObject;
            m_SnowGameObject.transform.rotation = Camera.main.transform.rotation;
            m_SnowGameObject.transform.position = Camera.main.transform.position;
        }
        else
        {
            FXManager.Instance.EnableEmission(m_SnowGameObject, true);
            if (m_StopSequence != null)
            {
                m_StopSequence.Kill();
            }
        }
        gameObject.SetActive(true);
    }

    public void StopSnow(Component snowAsker)
    {
        m_SnowAskers.Remove(snowAsker);
        // Destroyed Unity components compare equal to null, so callers destroyed without calling
        // StopSnow are pruned here.
        m_SnowAskers.RemoveWhere(x => x == null);
        if (m_SnowAskers.Count <= 0)
        {
            if (m_SnowGameObject)
            {
                FXManager.Instance.EnableEmission(m_SnowGameObject, false);

                m_StopSequence = DOTween.Sequence();
                m_StopSequence.AppendInterval(10);
                m_StopSequence.OnComplete(() =>
                {
                    GameObject.Destroy(m_SnowGameObject);
                    this.gameObject.SetActive(false);
                    m_StopSequence = null;
                });
            }
        }
    }
}
