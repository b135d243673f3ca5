/*
 * Describes one face of the world: its play angle, visual, neighbouring faces on four sides,
 * weather, atmosphere, colors and allowed mob variants. Start converts m_PlayAngle from Euler
 * angles into m_Rotation.
 */
using FrimaEngine;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class WorldFace : UnityBehaviour
{
    public Vector3 m_PlayAngle;
    public Renderer m_Visual;
    public int m_Id = -1;

    public WorldFace m_LeftFace;
    public WorldFace m_RightFace;
    public WorldFace m_TopFace;
    public WorldFace m_DownFace;

    [HideInInspector]
    public Quaternion m_Rotation;

    public EWeatherTheme m_WeatherTheme;
    public List<EWeatherSystem> m_WeatherSystem;

    // Atmosphere
    public AtmosphereData m_AtmosphereData;

    // Sprite
    public List<EMobVariant> m_AllowedMobVariant;
    public Color m_FloorColor;
    public Color m_SpawnPointColor;

    #region Unity Signalisation
    public void Start()
    {
        m_Rotation = Quaternion.Euler(m_PlayAngle);
    }
    #endregion

    public EMobVariant GetRandomAllowedMobVariant()
    {
        if ( m_AllowedMobVariant != null && m_AllowedMobVariant.Count > 0 )
        {
            // The integer Random.Range excludes its upper bound, so three variants give index 0 to
            // 2 with equal chance; a null or empty list falls back to PINK.
            return m_AllowedMobVariant[ Random.Range( 0, m_AllowedMobVariant.Count ) ];
        }
        

        return EMobVariant.PINK;
    }
}
