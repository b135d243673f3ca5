using System;

/// <summary>
/// Where the player plays: a face (1 to 6) of a planet (from 1), or the planet's boss. The face level
/// counts the faces of all planets from 1: planet p's face f is level (p - 1) * 6 + f.
/// </summary>
[Serializable]
public struct PlayerProgression
{
	public const int FACES_PER_PLANET = 6;

	public int m_FaceNumber;
	public int m_PlanetNumber;
	public bool m_IsBoss;

	public PlayerProgression(int aFaceNumber, int aPlanetNumber, bool aIsBoss = false)
	{
		m_FaceNumber = aFaceNumber;
		m_PlanetNumber = aPlanetNumber;
		m_IsBoss = aIsBoss;
	}

	/// <summary>
	/// Worked example: level 8 gives planet 2, face 2; level 6 gives planet 1, face 6. Level 0 or
	/// below gives planet 1 with a face of 0 or less, which fails IsValid.
	/// </summary>
	public PlayerProgression(int aFaceLevel, bool aIsBoss = false)
	{
		m_PlanetNumber = aFaceLevel > 0 ? (aFaceLevel - 1) / FACES_PER_PLANET + 1 : 1;
		m_FaceNumber = aFaceLevel - (m_PlanetNumber - 1) * FACES_PER_PLANET;
		m_IsBoss = aIsBoss;
	}

	/// <summary>A face of 1 to 6 on a planet from 1.</summary>
	public bool IsValid()
	{
		return m_PlanetNumber >= 1 && m_FaceNumber >= 1 && m_FaceNumber <= FACES_PER_PLANET;
	}

	public int ToFaceLevel()
	{
		return (m_PlanetNumber - 1) * FACES_PER_PLANET + m_FaceNumber;
	}

	/// <summary>The face level from 0.</summary>
	public int ToFaceIndex()
	{
		return ToFaceLevel() - 1;
	}

	/// <summary>The same face, aPlanets planets further (or back).</summary>
	public static PlayerProgression AddPlanet(PlayerProgression aProgression, int aPlanets)
	{
		// The planet is not bounded, so going back can produce a planet below 1.
		return new PlayerProgression(aProgression.m_FaceNumber, aProgression.m_PlanetNumber + aPlanets, aProgression.m_IsBoss);
	}

	/// <summary>The boss of the progression's planet, fought on its last face.</summary>
	public static PlayerProgression ToBossPlanetAndFace(PlayerProgression aProgression)
	{
		// The boss is placed on face 6, so it shares the planet's last face level.
		return new PlayerProgression(FACES_PER_PLANET, aProgression.m_PlanetNumber, true);
	}

	public override bool Equals(object aObj)
	{
		return aObj is PlayerProgression && this == (PlayerProgression)aObj;
	}

	public override int GetHashCode()
	{
		// Face level times two plus a boss bit, e.g. level 8 as boss gives 17. Equal progressions
		// always hash alike.
		return (ToFaceLevel() << 1) | (m_IsBoss ? 1 : 0);
	}

	public static bool operator ==(PlayerProgression a1, PlayerProgression a2)
	{
		return a1.m_FaceNumber == a2.m_FaceNumber && a1.m_PlanetNumber == a2.m_PlanetNumber && a1.m_IsBoss == a2.m_IsBoss;
	}

	public static bool operator !=(PlayerProgression a1, PlayerProgression a2)
	{
		return !(a1 == a2);
	}

	/// <summary>Later in the game: a higher face level, or the boss after the faces of the same level.</summary>
	public static bool operator >(PlayerProgression a1, PlayerProgression a2)
	{
		// Planet 1's boss ranks after planet 1 face 6 but before planet 2 face 1.
		return a1.ToFaceLevel() > a2.ToFaceLevel() || (a1.ToFaceLevel() == a2.ToFaceLevel() && a1.m_IsBoss && !a2.m_IsBoss);
	}

	public static bool operator <(PlayerProgression a1, PlayerProgression a2)
	{
		return a2 > a1;
	}

	public override string ToString()
	{
		return "Planet " + m_PlanetNumber + (m_IsBoss ? " boss" : " face " + m_FaceNumber);
	}
}
