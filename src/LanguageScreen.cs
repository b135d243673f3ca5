/*
 * Language picker that shows one flag button per available language code and stores the chosen
 * code in the player profile. Show builds the code list from a client-enum template, falling back
 * to the codes fr and en, and binds the codes to flag buttons by position. It also registers a
 * back handler and pauses the game. HideScreen removes the handler, unpauses and returns to the
 * options screen. RefreshButtons disables the flag of the current language and saves the profile.
 */
using frima.common.patterns;
using System;
using System.Collections.Generic;
using com.garrarel.mobs.module.clientenum;
using com.garrarel.mobs.module.clientenum.template;
using UnityEngine;
using com.garrarel.snowstorm.template;
using frima.localization.driver;


public class LanguageScreen : UIScreen
{
    /// <summary>
    /// Pause source key; the same string pauses the game in Show and unpauses it in HideScreen, so
    /// the two calls match.
    /// </summary>
    private const string m_PauseString = "LangScreen";
    [Serializable]
    public struct LangButton
    {
        public UIButtonMob m_Btn;
        public UISprite m_Icon;
    }

    public UIButtonMob m_FRButton;

    public UIButtonMob m_ENButton;

    public List<LangButton> m_AllFlags;

    /// <summary>
    /// Language codes in flag order: code i belongs to m_AllFlags[i]. Show fills this list and
    /// RefreshButtons reads it.
    /// </summary>
    List<string> lstLan;

    public void Show()
    {
        ClientEnumTemplate observerTemplate = TemplateManager.Instance.GetTemplate<ClientEnumTemplate>(LocData.ENUM_TEMPLATE_ID);
        lstLan = new List<string>();
        
        if (observerTemplate != null)
        {
            observerTemplate.enumFields.ForEach(ids =>
                                                {
                                                    ClientEnumFieldTemplate languageTemplate = TemplateManager.Instance.GetTemplate<ClientEnumFieldTemplate>(ids);
                                                    // Field ids without a template are skipped, so they
                                                    // take no flag slot.
                                                    if (languageTemplate != null)
                                                    {
                                                        lstLan.Add(languageTemplate.fieldName);

                                                    }
                                                });
        }
        else
        {
            // Fallback list used when the enum template itself is missing.
            lstLan.Add("fr");
            lstLan.Add("en");
        }

        // Every flag is hidden first, so slots beyond the language count stay hidden.
        m_AllFlags.ForEach(but=> {
                                 but.m_Btn.gameObject.SetActive(false);
                           });

        int nbFlagsOn = 0;
        lstLan.ForEach(lanCode=>
                       {                           
                            // Takes the next free flag slot, so the third code gets index 2;
                            // m_AllFlags needs at least as many entries as there are codes.
                            int n = nbFlagsOn++;
           
                            // Per-language copy captured by the click delegate below.
                            string currLan = lanCode;
            
                            m_AllFlags[n].m_Btn.gameObject.SetActive(true);
                           // Codes missing from CodesAndIcon keep whatever sprite is already on
                           // the flag.
                           if (LocData.CodesAndIcon.ContainsKey(currLan))
                           {
                               m_AllFlags[n].m_Icon.spriteName = LocData.CodesAndIcon[currLan];
                           }
                           
                           m_AllFlags[n].m_Btn.onClick.Add(new EventDelegate(() =>
                           {
                               // Clicks are ignored while a language change is in progress.
                               if (!Singleton<LocalizationDriver>.Instance.LanguageChangeInProgress)
                               {
                                   MonoSingleton<PlayerProfile>.Instance.Lang = currLan;
                                   RefreshButtons();
                               }
               
                           }));
                       });
    
        RefreshButtons();
        gameObject.SetActive(true);

        BackButtonManager.Add(this, delegate
        {
            HideScreen();
            return true;
        });

        MonoSingleton<GameManager>.Instance.Paused(true, m_PauseString);
    }

     

    private void RefreshButtons()
    {        
        int nbFlagsOn = 0;
        lstLan.ForEach(lanCode =>
        {
            // Only the flag of the current language is disabled: with codes fr, en and Lang set to
            // en, fr stays enabled and en is disabled.
            m_AllFlags[nbFlagsOn++].m_Btn.isEnabled = MonoSingleton<PlayerProfile>.Instance.Lang != lanCode;
        });

        // The profile is saved on every refresh, including the first one in Show.
        MonoSingleton<SaveManager>.Instance.Save(ApplicationConfig.ManagerId.PlayerProfile.ToString());
    }

    public void OnClickBack()
    {
        HideScreen();
    }

    private void HideScreen()
    {
        BackButtonManager.Remove(this);

        gameObject.SetActive(false);

        MonoSingleton<ScreenManagerMobs>.Instance.ShowOptions();
        // Same pause key as Show, so this releases that pause.
        MonoSingleton<GameManager>.Instance.Paused(false, m_PauseString);
    }
}
