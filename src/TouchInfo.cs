/*
 * Holds the state of one finger that InputManager creates, updates each frame and passes to its
 * callbacks: raycast results, GUI state, screen positions and timing, and derived gesture flags.
 */
using UnityEngine;

public class TouchInfo {

	public int m_TouchID;
    public RaycastHit m_GroundHit;
	public RaycastHit m_ObjectHit;
	public bool m_TouchingGround;
    public bool m_TouchingInteractiveObject;
    public bool m_HasStartedOverGUI;
	public bool m_IsOverGUI;
	public GameObject m_UIHit;
    public GameObject m_NGUIUnderInput;
	/// <summary>
	/// Set when the finger lifts; the entry is reused if that fingerId returns, or dropped on the
	/// next frame.
	/// </summary>
	public bool m_Released;
	public bool m_DoubleTap;
	
	public float m_TimeTouch;
	
	public bool m_IsLeftButton;
	public bool m_IsRightButton;
	
	public float m_ScreenDistanceTraveled;
	public Vector3 m_ScreenPosStart;
	public Vector3 m_ScreenPosCur;
	public Vector3 m_ScreenPosDelta;
	public Vector3 m_ScreenPosLast;
    public GameObject m_StartedOn;
	
	public bool m_IsClick, m_IsDown, m_IsUp, m_IsMove, m_IsHeldDown, m_IsDualTouching;

    public TouchInfo(int aTouchId) {
        m_TouchID = aTouchId;
    }

    public override string ToString() {
        return "TouchInfo: TouchingGround=" + m_TouchingGround + ", touchingIE=" + m_TouchingInteractiveObject + ", released=" + m_Released + ", isClick=" + m_IsClick + ", isDown=" + m_IsDown + ", isUp=" + m_IsUp + ", isMove=" + m_IsMove + ", isHeldDown=" + m_IsHeldDown + ", isDualTouching=" + m_IsDualTouching;
    }
}
