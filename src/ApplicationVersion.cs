/*
 * Represents a four-part dotted version (game.major.minor.patch), either parsed from a string or
 * built from integers that also form the raw string. Equality compares only the four numbers, and
 * the ordering operators compare them from game down to patch. Missing or non-numeric parts parse
 * as 0.
 */
using System;
using UnityEngine;

public class ApplicationVersion
{
    public static readonly char SPLIT_CHAR = '.';

    public string m_RawString;

    public int m_GameVersion;
    public int m_MajorVersion;
    public int m_MinorVersion;
    public int m_PatchVersion;

    public ApplicationVersion(string a_RawVersionString)
    {
        m_RawString = a_RawVersionString;
        ParseVersion(a_RawVersionString);
    }

    public ApplicationVersion(int a_Game, int a_Major, int a_Minor, int a_Patch)
    {
        m_GameVersion = a_Game;
        m_MajorVersion = a_Major;
        m_MinorVersion = a_Minor;
        m_PatchVersion = a_Patch;

        m_RawString = m_GameVersion.ToString() + SPLIT_CHAR +
                      m_MajorVersion.ToString() + SPLIT_CHAR +
                      m_MinorVersion.ToString() + SPLIT_CHAR +
                      m_PatchVersion.ToString();
    }

    /// <summary>
    /// Minor and patch default to 0, so IsVersion(1, 1) matches 1.1.0.0.
    /// </summary>
    public bool IsVersion(int a_GameVersion, int a_Major, int a_Minor = 0, int a_Patch = 0)
    {
        return m_GameVersion == a_GameVersion &&
               m_MajorVersion == a_Major &&
               m_MinorVersion == a_Minor &&
               m_PatchVersion == a_Patch;
    }

    public bool Equals(ApplicationVersion a_AppVersion)
    {
        if ((object)a_AppVersion == null)
        {
            return false;
        }

        return m_GameVersion == a_AppVersion.m_GameVersion &&
               m_MajorVersion == a_AppVersion.m_MajorVersion &&
               m_MinorVersion == a_AppVersion.m_MinorVersion &&
               m_PatchVersion == a_AppVersion.m_PatchVersion;
    }

    public override bool Equals(object obj)
    {
        if(obj == null || !(obj is ApplicationVersion))
        {
            return false;
        }

        return Equals(obj as ApplicationVersion);
    }

    /// <summary>
    /// Returns 0 for every instance, which stays consistent with Equals because equal versions
    /// share it.
    /// </summary>
    public override int GetHashCode()
    {
        return 0;
    }

    private void ParseVersion(string a_RawVersionString)
    {
        string[] splitedVersion = a_RawVersionString.Split(SPLIT_CHAR);

        if (splitedVersion.Length < 1 || !int.TryParse(splitedVersion[0], out m_GameVersion))
        {
            m_GameVersion = 0;
        }

        if (splitedVersion.Length < 2 || !int.TryParse(splitedVersion[1], out m_MajorVersion))
        {
            m_MajorVersion = 0;
        }

        if (splitedVersion.Length < 3 || !int.TryParse(splitedVersion[2], out m_MinorVersion))
        {
            m_MinorVersion = 0;
        }

        if (splitedVersion.Length < 4 || !int.TryParse(splitedVersion[3], out m_PatchVersion))
        {
            m_PatchVersion = 0;
        }
    }

    /// <summary>
    /// Casts to object to avoid calling this operator recursively; two nulls are equal.
    /// </summary>
    public static bool operator ==(ApplicationVersion a1, ApplicationVersion a2)
    {
        if ((object)a1 == null)
        {
            return (object)a2 == null;
        }

        return a1.Equals(a2);
    }

    public static bool operator !=(ApplicationVersion a1, ApplicationVersion a2)
    {
        return !(a1 == a2);
    }

    public static bool operator >(ApplicationVersion a1, ApplicationVersion a2)
    {
        if (a1 == null)
        {
            return false;
        }

        bool a3Greater = a1.m_PatchVersion > a2.m_PatchVersion;
        bool a2GC = ((a1.m_MinorVersion > a2.m_MinorVersion) || ((a1.m_MinorVersion == a2.m_MinorVersion) && a3Greater));
        bool a1GC = ((a1.m_MajorVersion > a2.m_MajorVersion) || ((a1.m_MajorVersion == a2.m_MajorVersion) && a2GC));
        bool a1GG = ((a1.m_GameVersion > a2.m_GameVersion) || ((a1.m_GameVersion == a2.m_GameVersion) && a1GC));

        return a1GG;
    }

    /// <summary>
    /// Defined by swapping operands, and &gt;= and &lt;= negate the strict operators, so equal
    /// versions satisfy both.
    /// </summary>
    public static bool operator <(ApplicationVersion a1, ApplicationVersion a2)
    {
        return a2 > a1;
    }

    public static bool operator >=(ApplicationVersion a1, ApplicationVersion a2)
    {
        return !(a1 < a2);
    }

    public static bool operator <=(ApplicationVersion a1, ApplicationVersion a2)
    {
        return !(a1 > a2);
    }
}
