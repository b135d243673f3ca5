/*
 * A singleton that keeps the player's position as a PlayerProgression (face, planet, boss flag)
 * plus the set of planets whose boss has been seen. It registers with SaveManager on Init and
 * loads from it, resetting to planet 1, face 1 when nothing loads. Changes of position go through
 * SetPlayerProgression, which saves and raises OnFaceLevelChanged only when the face level
 * differs. Stepping and availability checks defer to StarManager by face level or planet number.
 * Level definitions come from the LevelConfig resource and repeat cyclically past its end.
 */
using System.Collections.Generic;
using System.IO;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// Where the player is: the current planet and face (or the planet's boss), the level
/// definition of each planet (LevelConfig), which faces, bosses and planets the player may
/// play (as the StarManager's stars allow), and which bosses the player has seen unlocked.
/// The progression is saved with the profile.
/// </summary>
public class LevelManager : MonoSingleton<LevelManager>, ISavable
{
	private const int SAVE_VERSION = 0;
	private const string LEVEL_CONFIG = "Configs/LevelConfig";

	public MobsEvent OnFaceLevelChanged;

	private LevelConfig m_LevelConfig;
	/// <summary>
	/// Same start as OnResetData: face 1 of planet 1, not the boss.
	/// </summary>
	private PlayerProgression m_PlayerProgression = new PlayerProgression(1, 1, false);
	private readonly HashSet<int> m_SeenBosses = new HashSet<int>();

	protected override void Init()
	{
		m_LevelConfig = Resources.Load<LevelConfig>(LEVEL_CONFIG);
		SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.LevelManager.ToString(), this);
		// Load reports false when there is nothing usable to load; Reset then applies
		// OnResetData's defaults.
		if (!SaveManager.Instance.Load(this))
		{
			SaveManager.Instance.Reset(this);
		}
	}

	protected override void OnDestroy()
	{
		// SaveManager may already be gone during teardown, so the manager is unregistered only
		// while it still exists.
		if (SaveManager.IsInstantiated)
		{
			SaveManager.Instance.Unregister(this);
		}
		base.OnDestroy();
	}

	#region Progression

	public PlayerProgression PlayerProgression
	{
		get { return m_PlayerProgression; }
	}

	public int FaceLevel
	{
		get { return m_PlayerProgression.ToFaceLevel(); }
	}

	public int FaceNumber
	{
		get { return m_PlayerProgression.m_FaceNumber; }
	}

	public int PlanetNumber
	{
		get { return m_PlayerProgression.m_PlanetNumber; }
	}

	public int PlanetIndex
	{
		// Planet numbers start at 1, while indexes into the level definitions start at 0.
		get { return PlanetNumber - 1; }
	}

	public int ToPlanetNumber(int aFaceLevel)
	{
		return new PlayerProgression(aFaceLevel).m_PlanetNumber;
	}

	public int ToFaceNumber(int aFaceLevel)
	{
		return new PlayerProgression(aFaceLevel).m_FaceNumber;
	}

	public void SetPlayerProgression(PlayerProgression aProgression)
	{
		// The progression is saved on every call, but the event fires only when the combined face
		// level actually changes.
		int previousFaceLevel = FaceLevel;
		m_PlayerProgression = aProgression;
		SaveManager.Instance.Save(this);
		if (previousFaceLevel != FaceLevel)
		{
			OnFaceLevelChanged.Invoke();
		}
	}

	/// <summary>Moves to a progression, telling whether the planet or the face changes.</summary>
	public LevelChangeResult ChangePlanetAndFace(PlayerProgression aProgression)
	{
		LevelChangeResult result = new LevelChangeResult();
		result.m_MustChangePlanet = aProgression.m_PlanetNumber != PlanetNumber;
		// A planet change takes precedence. From planet 2, face 3 to planet 3, face 3 reports only
		// the planet change; from face 1 to face 2 on the same planet reports a face change; the
		// same face and planet reports neither.
		result.m_MustChangeFace = !result.m_MustChangePlanet && aProgression.m_FaceNumber != FaceNumber;
		SetPlayerProgression(aProgression);
		return result;
	}

	/// <summary>The progression a number of steps further (the faces of a planet, then its boss, then the next planet), if it may be played.</summary>
	public PlayerProgression? TryIncrement(PlayerProgression aProgression, int aSteps = 1)
	{
		// Steps run through faces, then the boss, then the next planet: from the last face of
		// planet 2, one step gives planet 2's boss and a second gives planet 3, face 1. Only the
		// final progression is checked for availability; with zero steps the input itself is
		// checked.
		PlayerProgression next = aProgression;
		for (int i = 0; i < aSteps; ++i)
		{
			if (next.m_IsBoss)
			{
				next = new PlayerProgression(1, next.m_PlanetNumber + 1, false);
			}
			else if (next.m_FaceNumber >= PlayerProgression.FACES_PER_PLANET)
			{
				next = PlayerProgression.ToBossPlanetAndFace(next);
			}
			else
			{
				next = new PlayerProgression(next.m_FaceNumber + 1, next.m_PlanetNumber, false);
			}
		}
		return IsProgressionAvailable(next) ? next : (PlayerProgression?)null;
	}

	public PlayerProgression? TryCreateMobWaveProgression(PlayerProgression aProgression)
	{
		// Keeps the face and planet but clears the boss flag.
		PlayerProgression mobWave = new PlayerProgression(aProgression.m_FaceNumber, aProgression.m_PlanetNumber, false);
		return IsFaceAvailable(mobWave) ? mobWave : (PlayerProgression?)null;
	}

	public PlayerProgression? TryCreateBossWaveProgression(PlayerProgression aProgression)
	{
		PlayerProgression bossWave = PlayerProgression.ToBossPlanetAndFace(aProgression);
		return IsBossAvailable(bossWave) ? bossWave : (PlayerProgression?)null;
	}

	#endregion

	#region Availability

	public bool IsProgressionAvailable(PlayerProgression aProgression)
	{
		return aProgression.m_IsBoss ? IsBossAvailable(aProgression) : IsFaceAvailable(aProgression);
	}

	public bool IsFaceAvailable(PlayerProgression aProgression)
	{
		return StarManager.Instance.IsFaceAvailable(aProgression.ToFaceLevel());
	}

	public bool IsBossAvailable(PlayerProgression aProgression)
	{
		return StarManager.Instance.IsBossAvailable(aProgression.m_PlanetNumber);
	}

	public bool IsPlanetAvailable(PlayerProgression aProgression)
	{
		return StarManager.Instance.IsPlanetAvailable(aProgression.m_PlanetNumber);
	}

	public bool HasBossBeenSeen(PlayerProgression aProgression)
	{
		return m_SeenBosses.Contains(aProgression.m_PlanetNumber);
	}

	public void SeeBoss(PlayerProgression aProgression)
	{
		// HashSet.Add returns false for a planet already recorded, so a boss seen again causes no
		// save.
		if (m_SeenBosses.Add(aProgression.m_PlanetNumber))
		{
			SaveManager.Instance.Save(this);
		}
	}

	#endregion

	#region Level definitions

	public LevelDefinition GetCurrentLevelDefinition
	{
		get { return GetDefinitionForPlanetAndFace(m_PlayerProgression); }
	}

	public LevelDefinition GetDefinitionForPlanetAndFace(PlayerProgression aProgression)
	{
		// The definition depends only on the planet, never on the face or the boss flag.
		return GetLevelDefinitionForFaceLevel(aProgression.m_PlanetNumber - 1);
	}

	/// <summary>The definition of a planet by its index; the planets after the last definition cycle through them.</summary>
	public LevelDefinition GetLevelDefinitionForFaceLevel(int aPlanetIndex)
	{
		List<LevelDefinition> levels = m_LevelConfig.m_Levels;
		// Planet indexes past the end wrap around: with 3 definitions, index 4 gives 4 % 3 = 1,
		// the second definition. Negative indexes are clamped to 0, and an empty list throws
		// DivideByZeroException.
		return levels[Mathf.Max(0, aPlanetIndex) % levels.Count];
	}

	public string GetPlanetIconByFaceLevel(int aFaceLevel)
	{
		return GetLevelDefinitionForFaceLevel(ToPlanetNumber(aFaceLevel) - 1).m_PlanetIconName;
	}

	public bool IsMegaBossAfterThisPlanet(int aFaceLevel)
	{
		return GetLevelDefinitionForFaceLevel(ToPlanetNumber(aFaceLevel) - 1).m_Boss == EInterractiveObject.MEGA_BOSS_MONSTER;
	}

	#endregion

	#region ISavable

	public void OnSaveToFile(BinaryWriter aWriter)
	{
		// Written as face, planet, boss flag, count, then each seen planet; OnLoadFromFile must
		// read them back in exactly this order.
		aWriter.Write(m_PlayerProgression.m_FaceNumber);
		aWriter.Write(m_PlayerProgression.m_PlanetNumber);
		aWriter.Write(m_PlayerProgression.m_IsBoss);
		aWriter.Write(m_SeenBosses.Count);
		foreach (int planet in m_SeenBosses)
		{
			aWriter.Write(planet);
		}
	}

	public void OnLoadFromFile(BinaryReader aReader, int aVersion)
	{
		// C# evaluates arguments left to right, so the three reads come back as face, planet, boss
		// flag in save order. aVersion is not consulted.
		m_PlayerProgression = new PlayerProgression(aReader.ReadInt32(), aReader.ReadInt32(), aReader.ReadBoolean());
		m_SeenBosses.Clear();
		for (int count = aReader.ReadInt32(); count > 0; --count)
		{
			m_SeenBosses.Add(aReader.ReadInt32());
		}
	}

	public void OnResetData()
	{
		m_PlayerProgression = new PlayerProgression(1, 1, false);
		m_SeenBosses.Clear();
	}

	/// <summary>
	/// The cloud hooks store nothing and return an empty string.
	/// </summary>
	public void OnSaveToCloud(string aGuidSave)
	{
	}

	public string OnLoadToCloud()
	{
		return string.Empty;
	}

	public int GetSaveVersion()
	{
		return SAVE_VERSION;
	}

	#endregion
}
