using UnityEngine;

using System.Collections.Generic;

using FrimaEngine;

/// <summary>
/// Dico_Infos : start from Ref.group name <Infos <match DefName, Calcul, minHeight , maxHeigtl> 
/// para retina def,folder
/// determiner la meilleur def si meme def , redevient actuel => comparer
/// recuperer folder def,def ami 
/// </summary>
[System.Serializable]
public class NGUIRetinaSettings : ScriptableObject
{
    /// <summary>
    /// String const
    /// </summary>
    public const string STRING_BEST_DEF = "HD";
    public const string STRING_PREFIX_FONTS = "Fonts_";
    public const string STRING_PREFIX_ATLASES = "Atlases_";
    public const string STRING_PATH_CONFIGS = "Assets/_iGloo/Shared/Resources/iGlooResources/Retina(NGUI)";
    public const string STRING_DEFAULT_PATH_ATLAS = "Assets/Resources";
    public const string STRING_NAME_RETINA_CONFIG = "RetinaConfig";
    public const string STRING_NAME_MD5_CONFIG = "InfoPathMD5";
    public const string STRING_EXTENSION_SO = "asset";
    public const string STRING_PATH_DEST_SEARCH = "Resources";


    /// <summary>
    /// certaines resolution ne sont pas paire du coup idiot en précision flottant donne des resultats faux !
    /// </summary>
    public const int RESOLUTION_REF = 1536;
    public const int RESOLUTION_REF_MIN = 800;
    public const int RESOLUTION_REF_MAX = 2000;
	

	/// <summary>
	/// DEV
	/// </summary>
    public NGUIRetinaInfo m_ResolutionRef = new NGUIRetinaInfo(STRING_BEST_DEF,1,RESOLUTION_REF,RESOLUTION_REF_MIN,RESOLUTION_REF_MAX);
	public List<NGUIRetinaInfo> m_Resolutions;
    public List<RData> m_Paths;
	public List<RData> m_PathsFont;
	public bool m_LanscapeOrientation = true;

    public NGUIRetinaSettings()
    {
        // Lists start empty, so Resolutions() returns at least the reference entry.
        m_Resolutions = new List<NGUIRetinaInfo>();
		m_Paths = new List<RData>();
		m_PathsFont = new List<RData>();
    }

	public List<NGUIRetinaInfo> Resolutions ()
	{
		List<NGUIRetinaInfo> l_reso = new List<NGUIRetinaInfo>(m_Resolutions);
		// The reference entry is inserted into a fresh copy on every call, so m_Resolutions never
		// holds it, and changing the returned list leaves the settings untouched.
		l_reso.Insert(0, m_ResolutionRef);

		// Sorted by m_RetinaRatio with the highest first, so callers can walk from the largest
		// ratio down. List.Sort is unstable, so entries with equal ratios may come out in any
		// order.
		l_reso.Sort ((x, y) => (y.m_RetinaRatio.CompareTo (x.m_RetinaRatio)));

		return l_reso;
	}

}
