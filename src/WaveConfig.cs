/*
 * Asset describing one wave: the placement of spawn objects, its wave definitions, and a weight
 * plus bias used to choose between waves. Weight is clamped at zero, while Bias can be negative
 * and drag TotalWeight down, which is clamped at zero as well.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;

public class WaveConfig : ScriptableObject
{
    /// <summary>
    /// Not serialized, so each loaded asset starts from 100 rather than from saved data.
    /// </summary>
    [System.NonSerialized]
    public float m_Weight = 100.0f;
    [HideInInspector]
    public float m_Bias;
    [System.NonSerialized, HideInInspector]
    public int m_PlayedTime;

    public bool m_IsBossWave;
    public bool m_IsMegaBossWave;

    //Special new spec for village
    public  List<ObjectSpawnData> m_ObjectSpawnData;

    public List<WaveDef> m_Waves;

    public float TotalWeight
    {
        get
        {
            // With a weight of 100 and a bias of -150, the sum of -50 is clamped to 0.
            float lRes = m_Weight + m_Bias;
            if (lRes < 0)
            {
                lRes = 0;
            }
            return lRes;
        }
    }

    public float Weight
    {
        get
        {
            return m_Weight;
        }
        set
        {
            m_Weight = value;
            if (m_Weight < 0)
            {
                m_Weight = 0;
            }
        }
    }

    public float Bias
    {
        get
        {
            return m_Bias;
        }
        set
        {
            m_Bias = value;
        }
    }
}

[System.Serializable]
public class ObjectSpawnData
{
    public EInterractiveObject m_Object;
    public Vector3 m_Position;
    public Vector3 m_Rotation;
    public int m_Id;
}

[System.Serializable]
public class WaveDef
{
    public List<WavePacket> m_WavePacket;
    public float m_PauseXSecBeforeStart;
}
