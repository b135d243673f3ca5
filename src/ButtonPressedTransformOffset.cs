/*
 * Moves a target transform to a fixed local offset while the object is pressed or hovered, and
 * back to its original local position otherwise; both positions are captured once in Awake.
 */
using UnityEngine;

public class ButtonPressedTransformOffset : MonoBehaviour
{
    public Transform m_TransformToMove;
    public Vector3 m_LocalOffset;

    Vector3 m_ReleasedLocalPosition;
    Vector3 m_PressedLocalPosition;

    bool m_IsPressed;
    bool m_IsHovered;

    void Awake()
    {
        m_ReleasedLocalPosition = m_TransformToMove.localPosition;
        m_PressedLocalPosition = m_TransformToMove.localPosition + m_LocalOffset;
    }

    public void OnPress(bool aIsPressed)
    {
        m_IsPressed = aIsPressed;

        Refresh();
    }

    public void OnHover(bool aIsOver)
    {
        m_IsHovered = aIsOver;

        Refresh();
    }

    void Refresh()
    {
        // Hover alone is enough to show the pressed position.
        if (m_IsPressed || m_IsHovered)
        {
            m_TransformToMove.localPosition = m_PressedLocalPosition;
        }
        else
        {
            m_TransformToMove.localPosition = m_ReleasedLocalPosition;
        }
    }
}
