/*
 * Fills a UIInput's value with the localized string for m_Section and m_ID, upper-cased when
 * m_ToUpperCase is set. It does this at Start and again on every LangChangedEvent, and OnDestroy
 * removes the handler that Start added.
 */
using UnityEngine;
using FrimaEngine;



public class MobInputLocalizer : FrimaEngine.UnityBehaviour
{
 public LocSection   m_Section   ;
 public string       m_ID        ;
 public bool         m_ToUpperCase;
 public UIInput      m_UiInput;

  void Start()
 {
    Refresh()           ;
    LocManager.Instance.LangChangedEvent += OnLangChanged;
 }

 protected override void OnDestroy()
 {
    LocManager.Instance.LangChangedEvent -= OnLangChanged;
    base.OnDestroy();
 }

 void Refresh ( )
 {
    // If no UIInput was assigned, one is looked up on this object; with none found, Refresh leaves
    // everything untouched.
    if( m_UiInput == null)
    {
        m_UiInput = GetComponent<UIInput>(); 
        if ( m_UiInput == null )
        {
         return;
        }
    }


    if( m_ToUpperCase)
    {
        m_UiInput.value = LocManager.Instance.GetString( m_Section.ToString( ), m_ID).ToUpper();
    }
    else
    {
        m_UiInput.value = LocManager.Instance.GetString(m_Section.ToString( ), m_ID);
    }
 }

 void OnLangChanged ( )
 {
  Refresh( );
 }


}
