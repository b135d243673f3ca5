using UnityEngine;
using FrimaEngine;

/// <summary>
/// Carries the world Transform the hole follows; it is handed in through InitInfos.
/// </summary>
public class PiercedBlockerInfo 
{
    public Transform    m_Transform;

    public PiercedBlockerInfo() { }
}

public class PiercedBlockerScreen : UIScreen 
{
    public Transform        m_Hole;

    private PiercedBlockerInfo 	m_Info;


    public override void InitInfos(object a_Infos)
    {
        // InitInfos must receive a PiercedBlockerInfo; the cast throws on any other type.
        m_Info = (PiercedBlockerInfo)a_Infos;
        base.InitInfos(a_Infos);
    }

    /// <summary>
    /// Re-projected every frame, so the hole keeps tracking the target as the target or either
    /// camera moves.
    /// </summary>
    void Update() 
    {
        // Convert world position to Screen Position
        Vector3 screenPosition = MonoSingleton<GameManager>.Instance.m_GameUI.m_ScreenCameras[0].WorldToScreenPoint(m_Info.m_Transform.position);   // we gotta use Game camera because it's talking about visual infos

        // Convert Screen position to world pos for our camera
        Vector3 target = m_ScreenCameras[0].ScreenToWorldPoint(screenPosition);// We gotta use the screen camera because it'snot fixed

        // Move hole by this position
        m_Hole.position = target;
    }
}
