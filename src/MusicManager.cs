/*
 * Chooses background music by mode: nothing, the main-menu ambiance, or a random one of six game
 * tracks. ChangeMusicMode stops the current music when the mode changes or a new track is
 * requested, then RefreshMusic, which starts a track only when none is playing. Resuming the app
 * also calls RefreshMusic.
 */
using UnityEngine;
using FrimaEngine;
using System;
using System.Collections.Generic;

[FrimaManager]
public class MusicManager: MonoSingleton<MusicManager>
{
    MusicMode m_MusicMode = MusicMode.None;

    readonly string m_MainMenuMusic = EMusic.SFX_GUI_Ambiance_Preloading.ToString();

    protected override void Init(){}
       
    /// <summary>
    /// Only on resume, and only once GameManager exists, so the track is restarted if nothing is
    /// playing.
    /// </summary>
    void OnApplicationPause(bool aIsPaused)
    {
        if(!aIsPaused && MonoSingleton<GameManager>.IsInstantiated)
        {
           RefreshMusic();
        }
    }
        
    public void RefreshMusic()
    {    
        //Only play a song if there is no song currently playing
        if (AudioController.GetCurrentMusic() == null)
        { 
            switch(m_MusicMode)
            {
                case MusicMode.None:
                    break;
                    
                case MusicMode.MainMenu:
                    AudioController.PlayMusic(m_MainMenuMusic);
                    break;

                case MusicMode.Game:

                    // Candidate tracks are rebuilt on every call; one is picked uniformly at
                    // random.
                    List<EMusic> musics = new List<EMusic>();
                    musics.Add(EMusic.Track_1);
                    musics.Add(EMusic.Track_2);
                    musics.Add(EMusic.Track_3);
                    musics.Add(EMusic.Track_4);
                    musics.Add(EMusic.Track_5);
                    musics.Add(EMusic.Track_6);

                    if (AudioController.GetCurrentMusic() != null)
                    { 
                        System.Object result = Enum.Parse(typeof(EMusic), (AudioController.GetCurrentMusic().audioID));
                        if (result != null)
                        { 
                            musics.Remove((EMusic)result);
                        }
                    }

                    // The player's music volume is applied when the track starts, and its pitch is
                    // set back to 1 once it is playing.
                    float volume = PlayerProfile.MusicVolume;
                    int index = UnityEngine.Random.Range(0, musics.Count);
                    MonoSingleton<AudioManager>.Instance.PlayMusic(musics[index].ToString(), volume);  
                    if (AudioController.GetCurrentMusic() != null)
                    { 
                        AudioController.GetCurrentMusic().pitch = 1f;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// If the mode is unchanged and aChangeTrack is false, nothing is stopped and RefreshMusic
    /// leaves the playing track alone; passing true with the same mode forces a new random track.
    /// </summary>
    public void ChangeMusicMode(MusicMode aMusicMode,bool aChangeTrack = false)
    { 
            if(m_MusicMode != aMusicMode || aChangeTrack)
            {
                m_MusicMode = aMusicMode;
                AudioController.StopMusic();
            }
            RefreshMusic();
    }
}
