/*
 * Loads the retina settings asset, builds the list of resolution profiles and a map from profile
 * name to export reference size, then at Start picks the profile that fits the current screen.
 * Init must run before Start, because profile selection reads the list Init fills. After that,
 * callers turn fixed sizes into scale factors for the chosen profile, or for a profile named
 * inside an asset path, and rewrite asset paths to the chosen profile.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using FrimaEngine;

/// <summary>
/// Compute scaling value for retina version in nguipanelManager
/// </summary>
[FrimaManager()]
public class NGUIRetinaManager:MonoSingleton<NGUIRetinaManager>
{
    private NGUIRetinaSettings m_RetinaSetting;
    private string m_CurrentDefUsed = string.Empty;
	public List<NGUIRetinaInfo> m_RetinaInfo;
    /// <summary>
    /// Maps each profile name to its export reference size, which is the divisor in GetPixelSize
    /// and GetPixelSizeFont; a name missing from the map throws on lookup.
    /// </summary>
    private Dictionary<string,int> m_ResoltuionRef;
    
    #region RData Init
	/// <summary>
	/// Used for Editor
	/// </summary>
    private string m_RDataPathCongigs = string.Empty;
    private string m_RDataNameConfigs = string.Empty;
	#endregion

    #region Public Accessors

    public string CurrentDefUsed
    {
        get
        {
            return m_CurrentDefUsed;
        }
    }


    #endregion

    void Start()
    {
        GetBestRefDefinition();
    }

    protected override void Init()
    {     
        m_ResoltuionRef = new Dictionary<string, int>();
		m_RetinaInfo = new List<NGUIRetinaInfo>();
 
		// Splitting once on "Resources/" and keeping index 1 yields the part after the first
		// "Resources/", a path relative to a Resources folder; the constant must contain that
		// segment or the index throws.
		m_RDataPathCongigs = NGUIRetinaSettings.STRING_PATH_CONFIGS.Split(new string[] {"Resources/"}, 2, System.StringSplitOptions.RemoveEmptyEntries )[1];
		m_RDataNameConfigs = NGUIRetinaSettings.STRING_NAME_RETINA_CONFIG;
		
		RData l_rDataConfig = new RData(m_RDataPathCongigs, m_RDataNameConfigs, typeof(NGUIRetinaSettings));

        if (RData.IsNullOrEmpty(l_rDataConfig))
		{
            // Without a stored asset, a fresh instance is used, so only its default reference
            // profile is available.
            m_RetinaSetting = NGUIRetinaSettings.CreateInstance<NGUIRetinaSettings>();
		}
		else
		{
            m_RetinaSetting = l_rDataConfig.target as NGUIRetinaSettings;
		}

		m_RetinaInfo.Add (m_RetinaSetting.m_ResolutionRef);

        // Dictionary.Add throws on a repeated key, so the reference profile and every configured
        // profile need distinct names.
        m_ResoltuionRef.Add(m_RetinaSetting.m_ResolutionRef.m_ResolutionName, m_RetinaSetting.m_ResolutionRef.m_SizeExportRef);

        foreach (NGUIRetinaInfo l_Info in m_RetinaSetting.m_Resolutions)
        {
			m_RetinaInfo.Add(l_Info);
            m_ResoltuionRef.Add(l_Info.m_ResolutionName, l_Info.m_SizeExportRef);
        }
    }

    
	/// <summary>
	/// Look for the current deviceResolution from count of unused pixels between the effective device resolution
	/// </summary>
    private void GetBestRefDefinition()
    {
        // Landscape measures the screen height, otherwise the width.
        float l_size = m_RetinaSetting.m_LanscapeOrientation ? Screen.height : Screen.width;
        float l_minCenter = float.PositiveInfinity;
        NGUIRetinaInfo l_RetinaInfo;
		if(m_RetinaSetting != null)
        {
            // A profile whose min–max range holds the size wins at once; until then, the profile
            // whose max lies closest below the size is kept, e.g. size 2400 against maxes 2000 and
            // 1024 keeps the first (distance 400 against 1376).
            for (int i = 0; i < m_RetinaInfo.Count; i++ )
            {
                l_RetinaInfo = m_RetinaInfo[i];
                if (l_size > l_RetinaInfo.m_MaxHeight)
                {
					float l_dist = l_size - l_RetinaInfo.m_MaxHeight;
                    if (l_minCenter > l_dist)
                    {
                        l_minCenter = l_dist;
                        m_CurrentDefUsed = l_RetinaInfo.m_ResolutionName;
                    }

                }
                else if (l_size <= l_RetinaInfo.m_MaxHeight && l_size >= l_RetinaInfo.m_MinHeight)
                {
                    m_CurrentDefUsed = l_RetinaInfo.m_ResolutionName;
                    return;
                }
            }
            if (string.IsNullOrEmpty(m_CurrentDefUsed))
            {
                // The screen is below every range: take the one with the lowest minimum height
                m_CurrentDefUsed = m_RetinaInfo.OrderBy(l_Info => l_Info.m_MinHeight).First().m_ResolutionName;
            }
        }
    }

   

    /// <summary>
    /// The profile comes from the atlas prefix in the path, or is the current one when the path is
    /// empty; a path naming no configured profile gives 1. The fixed size, or the screen height
    /// when it is 0 or less, is divided by that profile's export size, e.g. 768 / 1536 = 0.5.
    /// </summary>
    public float GetPixelSize(int a_FixedSize, string a_Path)
    {
        string l_resolution = string.Empty;

        if (!string.IsNullOrEmpty(a_Path))
        {
            l_resolution = FindResolution(NGUIRetinaSettings.STRING_PREFIX_ATLASES, a_Path);
            if (string.IsNullOrEmpty(l_resolution))
            {
                return 1;
            }
        }
        else
        {
            l_resolution = m_CurrentDefUsed;
        }

        if (a_FixedSize <= 0)
        {
            return (float)Screen.height / (float)m_ResoltuionRef[l_resolution];
        }

        return (float)a_FixedSize / (float)m_ResoltuionRef[l_resolution];

    }

    /// <summary>
    /// Same as GetPixelSize, but the path is searched for the font prefix.
    /// </summary>
    public float GetPixelSizeFont(int a_FixedSize, string a_Path)
    {
        string l_resolution = string.Empty;
        
        if (!string.IsNullOrEmpty(a_Path))
        {
            l_resolution = FindResolution(NGUIRetinaSettings.STRING_PREFIX_FONTS, a_Path);
            if (string.IsNullOrEmpty(l_resolution))
            {
                return 1;
            }
        }
        else
        {
            l_resolution = m_CurrentDefUsed;
        }

        if (a_FixedSize <= 0)
        {
            return (float)Screen.height / (float)m_ResoltuionRef[l_resolution];
        }

        return (float)a_FixedSize / (float)m_ResoltuionRef[l_resolution];

    }

    /// <summary>
    /// Returns the first configured profile whose prefixed name occurs anywhere in the path, or an
    /// empty string; the reference profile is not in m_Resolutions, so it is never matched here.
    /// </summary>
    private string FindResolution(string a_Prefix, string a_Path)
    {
        string l_resolution = string.Empty;

        foreach (NGUIRetinaInfo l_info in m_RetinaSetting.m_Resolutions)
        {
            if (a_Path.Contains(a_Prefix + l_info.m_ResolutionName))
            {
                return l_info.m_ResolutionName;
            }

        }
        return l_resolution;

    }

    /// <summary>
    /// reconstruit le path des rdata de type atlas pour qu'il soit atteignable par le manager ! Ces path peuvent etre serialisé par exemple in model
    /// </summary>
    /// <param name="a_RData"></param>
    /// <returns></returns>
    public static RData ConvertRDataToCurrenDef(RData a_RData)
    {
        RData l_RData = a_RData;

        // With no manager instance, the RData is returned unchanged.
        if (!MonoSingleton<NGUIRetinaManager>.IsInstantiated)
        {
            return l_RData;
        }

        // Every "HD" in the path becomes the current profile name; if the new RData is null or
        // empty, the original is returned.
        string l_path = a_RData.path.Replace("HD", MonoSingleton<NGUIRetinaManager>.Instance.CurrentDefUsed);
        l_RData = new RData(l_path, a_RData.name, a_RData.type);

        if (RData.IsNullOrEmpty(l_RData))
        {
            l_RData = a_RData;
        }

        return l_RData;
    }

    /// <summary>
    /// The profile is chosen as in GetPixelSize, with the prefix given by the caller; the result is
    /// that profile's retina ratio, or 1 when no name matches.
    /// </summary>
    public float ResolutionFactor(int a_FixedSize, string a_Prefix, string a_Path)
    {
        string l_resolution = string.Empty;

        if (!string.IsNullOrEmpty(a_Path))
        {
            l_resolution = FindResolution(a_Prefix, a_Path);
            if (string.IsNullOrEmpty(l_resolution))
            {
                return 1;
            }
        }
        else
        {
            l_resolution = m_CurrentDefUsed;
        }

        for (int i = 0; i < m_RetinaInfo.Count; i++)
        {
            if (l_resolution == m_RetinaInfo[i].m_ResolutionName)
            {
                return m_RetinaInfo[i].m_RetinaRatio;
            }
        }

        return 1f;
    }
    
}
