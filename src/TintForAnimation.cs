/*
 * Copies m_Color onto the required UIWidget after each frame's updates, also in edit mode, so
 * animating m_Color drives the widget tint.
 */
using UnityEngine;


[ RequireComponent( typeof(UIWidget))]
[ ExecuteInEditMode]
public class TintForAnimation : MonoBehaviour
{

    public Color m_Color;
    

    private UIWidget m_Widget;

    void Start()
    {
         m_Widget = GetComponent<UIWidget>();
    }


	void LateUpdate () 
    {

       if (m_Widget.color != m_Color)
       {
        m_Widget.color = m_Color;
       }
	}
}
