/*
 * Extends UIButton with a click sound, a selected state and shrink-on-press. OnClick is filtered
 * twice before reaching the base: by m_OnlyClickableButton and by a FrameDelay shared by all
 * instances. While selected, the button shows as pressed, reports itself disabled and ignores
 * enable changes; otherwise, enable changes also switch each attached UILabelEffectEnabler.
 */
using UnityEngine;
using System.Collections.Generic;



public class UIButtonMob : UIButton
{
  public ESFXs                m_ClickSound = ESFXs.SFX_GUI_Select_Generic;

  private bool                m_IsSelected;
  private UISprite            m_UISprite;
  public bool                 m_ScaleOnPressed;

  private Vector2             m_Size;

  public UILabelEffectEnabler m_LabelEffect;
  public float                m_PressedScale = 0.9f;

  public List<UILabelEffectEnabler> m_ExtraLabels = new List<UILabelEffectEnabler>(); 

  void ForeachLabelEffect( System.Action<UILabelEffectEnabler> aAction )
  {
    if( m_LabelEffect)
    {
        aAction( m_LabelEffect);
    }
    if( m_ExtraLabels != null && m_ExtraLabels.Count>0 )
    {
        m_ExtraLabels.ForEach( x=> aAction( x));
    }
  }

  /// <summary>
  /// Static, so one delay check is shared by every UIButtonMob; the static constructor sets its
  /// m_FrameDelay field to 2.
  /// </summary>
  private static FrameDelay m_FrameDelay;

  static UIButtonMob()
  {
        m_FrameDelay = new FrameDelay();
        m_FrameDelay.m_FrameDelay = 2;
   }


    public static void AddTemporaryFrameDelay(int frameDelay)
    {
        m_FrameDelay.AddTemporaryFrameDelay(frameDelay);
    }

    protected override void OnClick()
    {
        // When a button is set as the only clickable one, clicks on any other instance are
        // dropped, with no sound.
        if(m_OnlyClickableButton != null && m_OnlyClickableButton != this)
        {
            return;
        }

        if(!m_FrameDelay.CheckAndSetDelay())
        {
            return;
        }

        // play sound only on parent button
        if( current == null && isEnabled && m_ClickSound != ESFXs.NONE) 
        {
            FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(m_ClickSound.ToString( ),1f, 0f, 0f);
        }
        base.OnClick();
    }

    public void SetSelected( bool aSelected)
    {
        m_IsSelected = aSelected;
        if( m_IsSelected )
        {
            SetState(State.Pressed, true);
        }
        else
        {
            SetState(State.Normal, true);
        }
    }


    public override bool isEnabled 
    {
        get {
            // A selected button reports itself disabled, which also keeps OnClick from playing the
            // click sound.
            if( m_IsSelected)
            {
                return false;
            }

            return base.isEnabled;
        }
        set {
            // Changes made while selected are discarded, not deferred; clearing the selection does
            // not restore them.
            if( !m_IsSelected)
            {
                base.isEnabled = value;
                ForeachLabelEffect( x=> x.SetEnabled( value ));
            }     
 
        }
    }



  
    

    public override void SetState(State state, bool instant)
    {
        base.SetState(state, instant);
        if( !m_ScaleOnPressed)
        {
            return;
        }

        // The sprite and its unscaled size are captured on the first scaling SetState, so m_Size
        // holds the size before any press.
        if ( m_UISprite == null)
        {
          m_UISprite = GetComponent<UISprite>( );
          if( m_UISprite != null)
          {
            m_Size = m_UISprite.localSize;
          }
        }


        if ( m_UISprite != null )
        {
           if( state == State.Pressed)
           {
            // Example: a 100x40 sprite with m_PressedScale 0.9 becomes 90x36; other states restore
            // the cached size.
            m_UISprite.SetDimensions(Mathf.RoundToInt( m_Size.x * m_PressedScale),Mathf.RoundToInt(m_Size.y * m_PressedScale));
           }
           else
           {
            m_UISprite.SetDimensions((int)m_Size.x,(int)m_Size.y);
           }
        }
    }

    public static UIButtonMob m_OnlyClickableButton;
}
