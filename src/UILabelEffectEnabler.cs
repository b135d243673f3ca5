/*
 * Switches a UILabel between two configured looks: effect style, effect color, effect distance and
 * tint. Awake applies the enabled look, and SetEnabled picks one at runtime; this also works in
 * edit mode.
 */
using UnityEngine;


[ RequireComponent(typeof(UILabel))]
[ExecuteInEditMode]
public class UILabelEffectEnabler : MonoBehaviour 
{

   [Header( "Enabled")]
   public UILabel.Effect    m_EnabledEffectStyle;      
   public Color                m_EnabledEffectColor = Color.white;
   public Color                m_EnabledTint = Color.white;
   public Vector2              m_EnabledEffectDistance;
   [Header( "Disabled")]
   public UILabel.Effect    m_DisabledEffectStyle;     
   public Color                m_DisabledEffectColor = Color.white;
   public Color                m_DisabledTint = Color.white;
   public Vector2              m_DisabledEffectDistance;     

   private UILabel             m_Label;

    private void Awake()
   {
        m_Label = GetComponent<UILabel>( );
        Enable( );
   }

   public void SetEnabled (bool aEnabled)
   {
        // SetEnabled can be called from other components before this one's Awake has run, so the
        // label is fetched here when still missing.
        if( m_Label == null)
        {
            m_Label = GetComponent<UILabel>( );
        }
        if(aEnabled)
        {
            Enable( );
        }
        else
        {
            Disable( );
        }
   }

   public void Enable( )
   {
     // Enable and Disable read m_Label directly and rely on Awake or SetEnabled having set it.
     m_Label.effectStyle   = m_EnabledEffectStyle ;
     m_Label.effectColor   = m_EnabledEffectColor ;
     m_Label.effectDistance = m_EnabledEffectDistance;
     m_Label.color         = m_EnabledTint   ;
   }

   public void Disable( )
   {
     m_Label.effectStyle   = m_DisabledEffectStyle;
     m_Label.effectColor   = m_DisabledEffectColor;
     m_Label.effectDistance = m_DisabledEffectDistance;
     m_Label.color         = m_DisabledTint  ;
   }
}
