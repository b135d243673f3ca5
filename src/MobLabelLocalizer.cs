/*
 * Sets a UILabel's text from LocManager using m_Section and m_ID, upper-cased when m_ToUpperCase
 * is set. Refresh runs at Start and again whenever the language changes.
 */
using UnityEngine;
using FrimaEngine;



public class MobLabelLocalizer : FrimaEngine.UnityBehaviour
{
    public LocSection   m_Section   ;
    public string       m_ID        ;
    public bool         m_ToUpperCase;
    public UILabel      m_Label;



    void Start()
    {
           Refresh();
            LocManager.Instance.LangChangedEvent += OnLangChanged;
    }

    protected override void OnDestroy()
    {
      // The unsubscribe is skipped when no LocManager instance exists, so teardown does not go
      // through LocManager.Instance then.
      if (LocManager.IsInstantiated)
      {
        LocManager.Instance.LangChangedEvent -= OnLangChanged;
      }

      base.OnDestroy();
    }

    void Refresh ( )
    {
       if( m_Label == null)
       {
        m_Label = GetComponent<UILabel>(); 
        if ( m_Label == null )
         {
          return;
         }
       }

       if( m_ToUpperCase)
       {
         m_Label.text = LocManager.Instance.GetString( m_Section.ToString(), m_ID).ToUpper();
       }
       else
       {
          m_Label.text = LocManager.Instance.GetString( m_Section.ToString(), m_ID);
       }
    }

    void OnLangChanged ( )
    {
       Refresh();
    }
}
