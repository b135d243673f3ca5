/*
 * Keeps the player's star balance, the best stars earned on each face in the current prestige run,
 * the number of planets bought and the highest boss planet beaten, and stores them through
 * SaveManager. Wave and boss handlers are registered by a coroutine that waits for the quest and
 * game managers. SetStars and GiveStars raise the balance and save, while BuyPlanets spends it and
 * PrestigeReset clears it. Faces are numbered from 1 with six per planet. The per-face list starts
 * right after the faces of bought planets, so its index 0 is the first face that is not bought.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;

/// <summary>
/// Snapshot returned by GiveStars. StarsGained is After minus Before, so a negative amount given
/// yields a negative gain.
/// </summary>
public struct StarGain
{
    public int StarsBefore;
    public int StarsAfter;

    public int StarsGained
    {
        get { return StarsAfter - StarsBefore; }
    }
}

[FrimaManager]
public class StarManager : MonoSingleton<StarManager>, ISavable
{
    /// <summary>
    /// Raised by the CurrentStars setter only when the value really changes.
    /// </summary>
    public MobsEvent CurrentStarsChanged;
    private int m_PlanetsBought;
    private int m_CurrentStars;
    /// <summary>
    /// Best star count per face, indexed through GetIndFromFace. SetStars pads it with zeros as
    /// needed and only ever raises an entry.
    /// </summary>
    private List<int> m_StarsPerFace;

    /// <summary>
    /// Counted by OnWaveEnded and zeroed whenever the objective resets or completes.
    /// </summary>
    private int m_WavesPerfectedThisFace; // Reset on Objective Complete/Fail
    private int m_WavesDoneThisFace; // Reset on Objective Complete/Fail

    /// <summary>
    /// Planet number of the highest boss counted as beaten. PrestigeReset sets it to the number of
    /// planets bought.
    /// </summary>
    private int m_LastBossBeatenPlanetNumber;

    private const int SAVE_VERSION = 0;

    /// <summary>
    /// stars per face config
    /// </summary>
    public int MAX_STARS_PER_FACE
    {
        get
        {
            return 3;
        }
    }

    /// <summary>
    /// Configure le pourcentage pour avoir deux etoiles sur une face
    /// </summary>
    public int PERCENT_FOR_2_STARS
    {
        get
        {
            return 50;     
        }
    }

    public int PlanetsBought
    {
        get {return m_PlanetsBought;}
    }

    public int FacesBought
    {
        // Six faces per planet. With 2 planets bought, faces 1 to 12 count as bought.
        get { return m_PlanetsBought * 6; }
    }

    public int CurrentStars
    {
        get { return m_CurrentStars; }
        private set
        {
            // Writes of the same value are ignored and fire no event. Only increases are added to
            // the lifetime total, so spending stars or a prestige reset never lowers it.
            if (value != m_CurrentStars)
            {
                if(value > m_CurrentStars)
                {
                    AnalyticsManager.Instance.LifetimeStars += value - m_CurrentStars;
                }
                m_CurrentStars = value;
                CurrentStarsChanged.Invoke();
            }
        }
    }

    private int FIRST_FACE_NUMBER
    {
        get { return 1; }
    }

    public int LastBossBeaten
    {
        get { return m_LastBossBeatenPlanetNumber; }
    }

    public int FurthestAcceessiblePlanet
    {
        // With the boss of planet 2 beaten and no planets bought, this gives max(3, 1) = 3.
        get { return Mathf.Max(m_LastBossBeatenPlanetNumber + 1, (int)(PlanetsBought + 1));/*+1 because when you kill the first boss you see the second planet*/ }
    }

    public int FurthestAccesibleFace
    {
        get 
        {
            // With one boss beaten and FurthestProgression at 8, this gives max(6, 9) = 9. The
            // face right after the furthest one with stars is always reachable.
            return Mathf.Max(m_LastBossBeatenPlanetNumber * 6, FurthestProgression + 1);
        }
    }

    protected override void Init()
    {
        // Reset runs before Load, so the per-face list exists and starts empty before
        // OnLoadFromFile appends to it. Without a save, the defaults stay.
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.StarManager.ToString(), this);
        SaveManager.Instance.Reset(this);
        SaveManager.Instance.Load(this);

        StartCoroutine(WaitForQuests());
    }

    public void OnSaveToCloud(string a_GuidSave)
    {
    }

    public string OnLoadToCloud()
    {
        string lDataString = string.Empty;
        return lDataString;
    }

    private IEnumerator WaitForQuests()
    {
        // Polls once per frame until both managers exist and report they are initialized. Only
        // then is it safe to subscribe to their events.
        while (!QuestManager.IsInstantiated ||
                     !QuestManager.Instance.Initialized ||
                     !GameManager.IsInstantiated ||
                     !GameManager.Instance.Initialized)
        {
            yield return null;
        }

        QuestManager.Instance.OnWaveEndedEvent.Register(OnWaveEnded, this);
        GameManager.RegisterManagersCreatedAndInvoke(OnGameManagersCreated, this);
    }

    private void OnGameManagersCreated()
    {
        ObjectiveManager.Instance.OnObjectiveReset.Register(OnObjectiveReset, this);
        GameManager.Instance.m_OnBossEndedEvent.Register(OnBossEnded, this);
    }

    private void OnBossEnded(bool aKilled)
    {
        // Only a kill counts, and only when the face being played is at or past the furthest face
        // with stars. The beaten planet is taken from FurthestProgression and never lowers the
        // stored value.
        if (aKilled && FurthestProgression <= LevelManager.Instance.FaceLevel)
        {
            m_LastBossBeatenPlanetNumber = Mathf.Max(PlanetFromface(FurthestProgression), m_LastBossBeatenPlanetNumber);
        }
    }

    private void OnWaveEnded(bool aIsPerfect)
    {
        if (aIsPerfect)
        {
            m_WavesPerfectedThisFace ++;
        }
        m_WavesDoneThisFace++;
        // When a wave finishes the objective, the counters reset right away, the same as on an
        // objective reset.
        if (ObjectiveManager.Instance.Completed)
        {
            OnObjectiveComplete();
        }
    }

    private void OnObjectiveReset()
    {
        m_WavesPerfectedThisFace = 0;
        m_WavesDoneThisFace = 0;
    }

    private void OnObjectiveComplete()
    {
        OnObjectiveReset();
    }

    protected  void OnDestroy()
    {
        if(SaveManager.IsInstantiated && ProfileManager.InstanceQuick != null)
        {
            SaveManager.Instance.Unregister(this);
        }
        base.OnDestroy();
    }

    void Update()
    {
    }

    private void Save()
    {
        SaveManager.Instance.Save(this);
        // Every save also reports the lifetime star score to the leaderboard.
        SendLeaderboardData();
    }

    public void OnSaveToFile(System.IO.BinaryWriter a_BinWriter)
    {
        // Layout is current stars, planets bought, the face count, each face's stars, then the
        // last boss beaten. OnLoadFromFile must read the values in this same order.
        a_BinWriter.Write(m_CurrentStars);
        a_BinWriter.Write(m_PlanetsBought);

        int count = m_StarsPerFace.Count;
        a_BinWriter.Write(count);
        for (int i = 0; i < count; i++)
        {
            a_BinWriter.Write(m_StarsPerFace[i]);
        }

        a_BinWriter.Write(m_LastBossBeatenPlanetNumber);
    }

    public void OnLoadFromFile(System.IO.BinaryReader a_BinReader, int a_Version)
    {
        m_CurrentStars = a_BinReader.ReadInt32();
        m_PlanetsBought = a_BinReader.ReadInt32();

        int count = a_BinReader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            // Entries are appended, so this relies on OnResetData having emptied the list before
            // Load, as Init does.
            m_StarsPerFace.Add(a_BinReader.ReadInt32());
        }

        m_LastBossBeatenPlanetNumber = a_BinReader.ReadInt32();
    }

    public void OnResetData()
    {
        m_StarsPerFace = new List<int>();
        m_CurrentStars = 0;
        m_PlanetsBought = 0;

        m_LastBossBeatenPlanetNumber = 0;
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    public void PrestigeReset()
    {
        // Faces start over from the new bought count, so the per-face list is emptied. Bought
        // planets count as bosses beaten. Setting stars through the property fires
        // CurrentStarsChanged.
        m_StarsPerFace = new List<int>();
        m_LastBossBeatenPlanetNumber = m_PlanetsBought;
        m_WavesDoneThisFace = 0;
        m_WavesPerfectedThisFace = 0;
        CurrentStars = 0;
    }

    private int GetIndFromFace(int aFaceLevel)
    {
        // Face level to list index. With 1 planet bought, face 7 maps to 7 - 6 - 1 = 0. Faces of
        // bought planets give negative indexes.
        return  aFaceLevel - FacesBought - FIRST_FACE_NUMBER;
    }

    public StarGain GiveStars(int aValue)
    {
        StarGain lStarGain;

        lStarGain = new StarGain();
        lStarGain.StarsBefore = CurrentStars;
        lStarGain.StarsAfter = CurrentStars + aValue;

        CurrentStars += aValue;
        lStarGain.StarsAfter = CurrentStars;

        // Returns the balance as stored after the change, which is what StarsGained is computed
        // from.
        Save();

        return lStarGain;
    }

    public int StarsNeededForBoss(int aPlanetNumber)
    {
        // Bought planets need no stars. For the others, the boss curve is read at the planet's
        // position past the bought ones: planet 5 with 3 bought reads entry 2.
        if (aPlanetNumber <= m_PlanetsBought)
        {
            return 0;
        }
        return FormulaManager.Instance.GetIntValue(ECurveId.BOSS_MONSTER, ECurveProperty.QUANTITY, aPlanetNumber - m_PlanetsBought);
    }

    public bool IsPlanetAvailable(int aPlanetNumber)
    {
        return FurthestAcceessiblePlanet >= aPlanetNumber && aPlanetNumber > PlanetsBought;
    }

    public bool IsFaceAvailable(int aFaceLevel)
    {
        return FurthestAccesibleFace >= aFaceLevel && aFaceLevel > FacesBought;
    }

    public bool IsBossAvailable(int aPlanetNumber)
    {
        // A boss is open only once the planet's last face, planet times 6, has stars, the balance
        // covers the boss cost, and the planet itself is reachable and not bought.
        return FurthestProgression >= aPlanetNumber * 6 &&
               StarsNeededForBoss(aPlanetNumber) <= CurrentStars &&
               IsPlanetAvailable(aPlanetNumber);
    }

    public bool IsBossKilled(int aPlanetNumber)
    {
        return m_LastBossBeatenPlanetNumber >= aPlanetNumber; 
    }

    public bool IsBossLatest(int aPlanetNumber)
    {
        // True for the planet right after the last beaten boss and for every later one.
        return aPlanetNumber >= m_LastBossBeatenPlanetNumber + 1;
    }

    public void SetStars(PlayerProgression aLevel, int aStars)
    {
        // Faces that belong to bought planets map to negative indexes and are ignored.
        int lInd = GetIndFromFace(aLevel.ToFaceLevel());
        if (lInd < 0)
        {
            // We haven't intiated save data for this prestige
            return;
        }
        // Fills any gap up to the target index with zero-star faces, so a later face can be set
        // before the earlier ones.
        while (m_StarsPerFace.Count <= lInd)
        {
            m_StarsPerFace.Add(0);
        }
        int oldStars = m_StarsPerFace[lInd];
        // Keeps only the best result for each face. Going from 1 to 3 stars adds 2 to the balance
        // and saves. A result that is equal or lower changes nothing.
        if (oldStars < aStars)
        {
            m_StarsPerFace[lInd] = aStars;
            CurrentStars += m_StarsPerFace[lInd] - oldStars;
            Save();
        }
    }

    public int GetStarsAt(int aFaceLevel)
    {
        // Faces of bought planets report the maximum of 3. Faces beyond the furthest one with
        // stars, or below 1, report 0. The face count never exceeds the list length, so the last
        // lookup stays in range.
        if (GetIndFromFace(aFaceLevel) < 0 && aFaceLevel >= FIRST_FACE_NUMBER)
        {
            return MAX_STARS_PER_FACE;
        }
        if (aFaceLevel > FurthestProgression || aFaceLevel < FIRST_FACE_NUMBER)
        {
            return 0;
        }
        return m_StarsPerFace[GetIndFromFace(aFaceLevel)];
    }

    public int GetStarsAtPlanet(int aPlanetNumber)
    {
        int lCount = 0;
        // Sums the six faces of one planet: planet 2 covers faces 7 to 12.
        for (int i = (aPlanetNumber - 1) * 6 + 1; i <= aPlanetNumber * 6; i++)
        {
            lCount += GetStarsAt(i);
        }
        return lCount;
    }

    public int FurthestProgression
    {
        get
        {
            // Scans from the end for the last face with stars. With 6 faces bought and the list
            // [3, 2, 0], it stops at index 1 and returns 6 + 1 + 1 = 8. An empty or all-zero list
            // returns FacesBought.
            for (int i = m_StarsPerFace.Count - 1; i >= 0; i--)
            {
                if (m_StarsPerFace[i] > 0)
                {
                    return FacesBought + i + 1;
                }
            }
            return FacesBought;
        }
    }

    public int BossFaceNumberOfPlanet(int aPlanet)
    {
        // (aPlanet - 1) * 6 + 6, which is aPlanet * 6. Planet 2 gives 12.
        return FirstFaceNumberOfPlanet(aPlanet) + 6;
    }

    public int FirstFaceNumberOfPlanet(int aPlanet)
    {
        return (aPlanet - 1) * 6;
    }

    public int PlanetFromface(int aFace)
    {
        // The division is already integer. Faces 1 to 6 give planet 1, and face 7 gives planet 2.
        return  Mathf.FloorToInt((aFace - 1) / 6) + 1;
    }

    public static MobUnit GetJuiceOfPreviousPlanets(int aBought)
    {
        float PLANET_SCALING = 1.2f;
        float BOSS_MOB_SCALING = 2.0f;
        float PLANET_JUICE_MULT = 200.0f;
        float BOSS_JUICE_SCALING = 18;
        MobUnit lFirstFaceJuice = FormulaManager.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, 1);
        // Geometric sum of 1.2 to the powers 0 through 5, which is (1.2^6 - 1) / 0.2, about 9.93.
        MobUnit lPlanetScaling = (MobUnit)((Mathf.Pow(PLANET_SCALING, 6f) - 1f) / (PLANET_SCALING - 1f));
        MobUnit lBossMobScaling = (MobUnit)(Mathf.Pow(PLANET_SCALING, 5f) * BOSS_MOB_SCALING);

        // The last factor is a geometric series in lBossMobScaling (2 × 1.2^5, about 4.98) over
        // aBought terms. 0 planets bought gives 0, and 1 gives first-face juice × 200 × 9.93 × 18.
        MobUnit lRes = (lFirstFaceJuice * PLANET_JUICE_MULT * lPlanetScaling * BOSS_JUICE_SCALING * (MobUnit.MobPow(lBossMobScaling, aBought) - (MobUnit)1f) / (lBossMobScaling - (MobUnit)1f).ToFloat());

        return lRes;
    }

    public static MobUnit GetJuiceOfFace(int aFaceLevel, bool aWithArtefactMult = false)
    {
        float PLANET_JUICE_MULT = 200.0f;
        MobUnit lBaseMobUnit = FormulaManager.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, aFaceLevel);
        // The buff multiplier is always read at level 1 of its curve, whatever the face.
        float lJuiceBuffMult = BuffManager.Instance.GetCurveMultiplier(ECurveId.BUFF_JUICE_MULTIPLIER, ECurveProperty.JUICE, 1);
        return lBaseMobUnit * lJuiceBuffMult * PLANET_JUICE_MULT;
    }

    public MobUnit GetStartingJuice()
    {
        return GetJuiceOfPreviousPlanets(m_PlanetsBought);
    }

    public void BuyPlanets(int a_PlanetQte)
    {
        // Negative quantities are rejected before any cost is looked up.
        if (a_PlanetQte < 0/*Can't sell our planet bouhouhou*/)
        {
            return;
        }

        int lCostInStar = PrestigeManager.Instance.GetPlanetCostInStar(a_PlanetQte);
        // A purchase the balance cannot cover does nothing. Otherwise planets rise and the cost is
        // taken through the property, which fires CurrentStarsChanged.
        if (lCostInStar > CurrentStars)
        {
            return;
        }

        m_PlanetsBought += a_PlanetQte;
        CurrentStars = CurrentStars - lCostInStar;
    }

    private void SendLeaderboardData()
    {
        // Reports only for an authenticated player not flagged as a cheater. The score sent is
        // lifetime stars, not the current balance.
        if (NativeApiManager.Instance.IsAuthenticated && !IdleGameManager.Instance.IsPlayerACheater())
        {
            string lAchivementID = "Undefined";
            lAchivementID = NativeApiManager.Instance.m_LeaderboardConfig.m_TotalPlanetsAndroid;
            Social.ReportScore((long)AnalyticsManager.Instance.LifetimeStars, lAchivementID, OnLeaderboardReported);
        }
    }

    public void OnLeaderboardReported(bool aWorked)
    {
        
    }

    public void ResetAll()
    {
        OnResetData();
    }
}
