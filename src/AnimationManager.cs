/*
 * Builds per-race tables of mob animation frames from text data in MobConfig, and counts how many
 * animation frames to advance on each update. InitManager parses the default animation definitions
 * into a list indexed by the MobAnimation enum value. It copies that list for each mob race, then
 * overwrites slots with that race's own definitions. ProcessData turns each keyframe into position
 * and rotation samples, adds interpolated in-between frames and wraps back to the first frame.
 * UpdateManager turns scaled elapsed time into a whole-frame count exposed by DeltaFrame, and
 * InitManager must run before GetMobAnimData can find any race.
 */
using FrimaEngine;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One parsed animation: m_Position and m_Rotation hold one entry per output frame, and frameCount
/// equals keyframes times the interpolation factor.
/// </summary>
public class MobAnimData
{
    public MobAnimation m_MobAnimation;
    public int frameCount;
    public List<Vector3> m_Position;
    public List<Vector3> m_Rotation;
}

[FrimaManager]
public class AnimationManager : MonoSingleton<AnimationManager>
{
    public delegate void OnManagerReady();
    public event OnManagerReady OnManagerReadyEvent;

    /// <summary>
    /// One thirtieth of a second, the duration of one output frame.
    /// </summary>
    private const float TIME_PER_FRAME = 0.033333335f;
    public MobConfig m_MobConfig;
    /// <summary>
    /// Keyed by race; each list is indexed by (int)MobAnimation, and slots no definition filled
    /// stay null.
    /// </summary>
    Dictionary<MobRace, List<MobAnimData>> m_AnimListByRace;

    /// <summary>
    /// Time left over after whole frames were taken out in the last UpdateManager call.
    /// </summary>
    private float m_CumulativeTime;
    private int m_DeltaFrame;

    /// <summary>
    /// Output frames per keyframe; with 2, one midpoint frame is inserted after each keyframe.
    /// </summary>
    private int m_InterpolateFrameBetweenKeyframe = 2;

    protected override void Init()
	{

	}

	private bool m_Initialized = false;
    /// <summary>
    /// Runs once; later calls return at once because of m_Initialized.
    /// </summary>
    public void InitManager()
    {
        if(m_Initialized)
            return;

        float time = Time.realtimeSinceStartup;

        // The list is pre-filled with nulls so it can be assigned by enum index; every animation's
        // enum value must be below the default definition count, or the indexer throws.
        List<MobAnimData> tmpDefaultAnimList = GetPreallocatedList( m_MobConfig.m_DefaultAnimDef.Count);
        for (int j = 0; j < m_MobConfig.m_DefaultAnimDef.Count; ++j)
        {
            MobAnimData tmpDefaultAnimData = GetAnimDataFromAnimDef(m_MobConfig.m_DefaultAnimDef[j]);
            tmpDefaultAnimList[((int)tmpDefaultAnimData.m_MobAnimation)] = tmpDefaultAnimData;
        }

        m_AnimListByRace = new Dictionary<MobRace, List<MobAnimData>>();
        for (int i = 0; i < m_MobConfig.m_Mobs.Count; ++i )
        {
            MobDefinition mobDef = m_MobConfig.m_Mobs[i];
            // A new list is made for each race so race overrides leave the default list untouched;
            // the MobAnimData objects in it are still shared. A race listed twice has its list
            // replaced by the later entry.
            m_AnimListByRace[mobDef.m_Race] = new List<MobAnimData>(tmpDefaultAnimList);
            for (int j = 0; j < mobDef.m_AnimDef.Count; ++j )
            {
                MobAnimDefinition animDef = m_MobConfig.m_Mobs[i].m_AnimDef[j];
                MobAnimData StandardAnimData = GetAnimDataFromAnimDef(animDef);
                // A race-specific definition replaces the default entry in the same enum slot.
                m_AnimListByRace[mobDef.m_Race][((int)StandardAnimData.m_MobAnimation)] = StandardAnimData;
            }
        }

        m_Initialized = true;

        // Listeners are notified only after every race table is built.
        if (OnManagerReadyEvent != null)
            OnManagerReadyEvent();

        m_CumulativeTime = 0;
    }

    /// <summary>
    /// A capacity alone does not allow indexer assignment, so the list is filled with aLength
    /// nulls.
    /// </summary>
    private List<MobAnimData> GetPreallocatedList(int aLength)
    {
        List<MobAnimData> tmpList = new List<MobAnimData>(aLength);
        for(int i = 0; i < aLength; ++i)
        {
            tmpList.Add(null);
        }
        return tmpList;
    }

    private MobAnimData GetAnimDataFromAnimDef(MobAnimDefinition aAnimDef)
    {
        // Converts m_Data.target to a string and parses it as keyframe text.
        return ProcessData(aAnimDef.m_MobAnimation, aAnimDef.m_Data.target.ToString());
    }

    public bool Initialized
    {
        get
        {
            return m_Initialized;
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for a race missing from MobConfig, and returns null for an
    /// animation slot that no definition filled.
    /// </summary>
    public MobAnimData GetMobAnimData(Mob aMob, MobAnimation aAnim)
    {
        return m_AnimListByRace[aMob.m_MobRace][((int)aAnim)];
    }

    MobAnimData m_TmpMobAnimData;

    /// <summary>
    /// The text is split on '#', '|' and CRLF, with empty pieces dropped, and read in groups of
    /// three tokens. The first token of each group is skipped, the second is "x,y,z" position and
    /// the third is "x,y,z" rotation, parsed with invariant culture. With keyframes P0 and P1 and a
    /// factor of 2, positions are P0, mid(P0,P1), P1, mid(P1,P0), which is 4 = frameCount. Empty
    /// text gives zero frames.
    /// </summary>
    private MobAnimData ProcessData(MobAnimation aAnim, string aData)
    {
        MobAnimData tmpMobAnimData = new MobAnimData();
        tmpMobAnimData.m_MobAnimation = aAnim;
        string[] separator = new string[] { "#", "|", "\r\n" };
        string[] tmpLines = aData.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
        tmpMobAnimData.frameCount = tmpLines.Length / 3 * m_InterpolateFrameBetweenKeyframe;
        tmpMobAnimData.m_Position = new List<Vector3>(tmpMobAnimData.frameCount);
        tmpMobAnimData.m_Rotation = new List<Vector3>(tmpMobAnimData.frameCount);

        string[] separatorLines = new string[] { "," };
        string[] tmpStrings;

        Vector3 tmpPrevPos = Vector3.zero;
        Vector3 tmpPrevRot = Vector3.zero;
        for (int i = 0; i < tmpLines.Length; i += 3)
        {
            tmpStrings = tmpLines[i + 1].Split(separatorLines, System.StringSplitOptions.RemoveEmptyEntries);
            Vector3 tmpCurrPos = new Vector3()
            {
                x = float.Parse(tmpStrings[0], System.Globalization.CultureInfo.InvariantCulture),
                y = float.Parse(tmpStrings[1], System.Globalization.CultureInfo.InvariantCulture),
                z = float.Parse(tmpStrings[2], System.Globalization.CultureInfo.InvariantCulture),
            };

            // In-between frames are added only once a previous keyframe exists.
            if (i > 0)
            {
                for (int j = 1; j < m_InterpolateFrameBetweenKeyframe; ++j)
                {
                    tmpMobAnimData.m_Position.Add(Vector3.Lerp(tmpPrevPos, tmpCurrPos, (j / (float)m_InterpolateFrameBetweenKeyframe)));
                }
            }

            tmpPrevPos = tmpCurrPos;
            tmpMobAnimData.m_Position.Add(tmpCurrPos);

            // After the last keyframe, frames blending back toward the first one are added so the
            // animation loops.
            if (i == tmpLines.Length - 3)
            {
                for (int j = 1; j < m_InterpolateFrameBetweenKeyframe; ++j)
                {
                    tmpMobAnimData.m_Position.Add(Vector3.Lerp(tmpCurrPos, tmpMobAnimData.m_Position[0], (j / (float)m_InterpolateFrameBetweenKeyframe)));
                }
            }

            tmpStrings = tmpLines[i + 2].Split(separatorLines, System.StringSplitOptions.RemoveEmptyEntries);
            // 90 is added to the rotation's x component only.
            Vector3 tmpCurrRot = new Vector3()
            {
                x = float.Parse(tmpStrings[0], System.Globalization.CultureInfo.InvariantCulture) + 90,
                y = float.Parse(tmpStrings[1], System.Globalization.CultureInfo.InvariantCulture),
                z = float.Parse(tmpStrings[2], System.Globalization.CultureInfo.InvariantCulture),
            };

            if (i > 0)
            {
                for (int j = 1; j < m_InterpolateFrameBetweenKeyframe; ++j)
                {
                    tmpMobAnimData.m_Rotation.Add(Vector3.Lerp(tmpPrevRot, tmpCurrRot, (j / (float)m_InterpolateFrameBetweenKeyframe)));
                }
            }
            tmpPrevRot = tmpCurrRot;
            tmpMobAnimData.m_Rotation.Add(tmpCurrRot);

            if (i == tmpLines.Length - 3)
            {
                for (int j = 1; j < m_InterpolateFrameBetweenKeyframe; ++j)
                {
                    tmpMobAnimData.m_Rotation.Add(Vector3.Lerp(tmpCurrRot, tmpMobAnimData.m_Rotation[0], (j / (float)m_InterpolateFrameBetweenKeyframe)));
                }
            }
        }

        return tmpMobAnimData;
    }

    /// <summary>
    /// Drops the animation tables and all event listeners when the singleton is destroyed.
    /// </summary>
    new protected void OnDestroy()
	{
        base.OnDestroy();
        if (m_AnimListByRace != null)
        {
            m_AnimListByRace.Clear();
            m_AnimListByRace = null;
        }
        OnManagerReadyEvent = null;
	}

    public int DeltaFrame
    {
        get
        {
            return m_DeltaFrame;
        }
    }

	/// <summary>
	/// Elapsed time is scaled by the frenzy speed multiplier and by the interpolation factor, so
	/// keyframes keep their timing although each becomes several frames. With a delta of 0.025, a
	/// multiplier of 1 and a factor of 2, the accumulator is 0.05, giving DeltaFrame 1 and about
	/// 0.0167 carried over.
	/// </summary>
	public void UpdateManager(float aDeltaTime)
	{
        m_CumulativeTime += aDeltaTime * MonoSingleton<FrenzyManager>.Instance.MobAnimSpeedSpeedMultiplier * m_InterpolateFrameBetweenKeyframe;
        m_DeltaFrame = (int)(m_CumulativeTime / TIME_PER_FRAME);
        m_CumulativeTime -= m_DeltaFrame * TIME_PER_FRAME;
	}
}
