/*
 * Chooses which wave config plays at each wave index of each face, or at each boss planet, and
 * keeps those choices across sessions as lists of name hashes. Init loads the saved hash lists
 * through SaveManager, loads the configs from several Resources folders, builds a hash-to-config
 * lookup, and replays the weight changes from saved mob picks. SelectWaveConfig sends a request to
 * the boss or mob history and extends that history with new picks until the requested index
 * exists. It then turns the stored hash back into a config. Mob picks are weighted random draws
 * from m_PlayableWaveConfigs, which SelectPlayableWaves fills. Weights live on the shared
 * WaveConfig objects, so a change made through one list shows in every list that holds the same
 * object.
 */
using FrimaEngine;
using System;
using System.Collections.Generic;
using System.IO;
using General;
using System.Linq;
using UnityEngine;

[FrimaManager]
public class WaveSelectionManager : MonoSingleton<WaveSelectionManager>, ISavable
{
    /// <summary>
    /// At 1 the picked wave gives away its whole Weight, leaving it at zero until other picks hand
    /// weight back to it.
    /// </summary>
    private const float PLAYED_WAVE_WEIGHT_REDUCTION_RATIO = 1f;
    
    private List<WaveConfig> m_WaveConfigs;
    /// <summary>
    /// Subset of m_WaveConfigs whose spawned creatures are all unlocked, holding the same object
    /// references; empty until SelectPlayableWaves runs.
    /// </summary>
    private List<WaveConfig> m_PlayableWaveConfigs;
    private List<WaveConfig> m_BossWaveConfigs;
    private List<WaveConfig> m_MegaBossWaveConfigs;
    private List<WaveConfig> m_TutorialWaveConfigs;
    private List<WaveConfig> m_LevelBackupWaveConfigs;
    private List<WaveConfig> m_LevelTest; 
    /// <summary>
    /// When set, SelectWaveConfig returns it once and then clears it.
    /// </summary>
    private WaveConfig m_CheatWaveConfig;

    /// <summary>
    /// One entry per face index, each holding wave-name hashes in wave-index order.
    /// </summary>
    private List<SavedWaves> m_SavedMobWaves = new List<SavedWaves>();
    /// <summary>
    /// One entry per planet, at index PlanetNumber - 1.
    /// </summary>
    private List<SavedWaves> m_SavedBossWaves = new List<SavedWaves>();
    /// <summary>
    /// Covers all six folders; when two assets share a name hash, the one registered later in Init
    /// replaces the earlier one.
    /// </summary>
    private Dictionary<int, WaveConfig> m_WavesHash = new Dictionary<int, WaveConfig>();
    private int SAVE_VERSION = 0;
    /// <summary>
    /// Limits how many times GetNextRandomWaveWithWeight rebuilds the playable list when it is
    /// empty.
    /// </summary>
    private int m_RetryCount = 0;

    #region MONO_BEHAVIOUR

    protected override void Init()
    {
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.WaveSelectionManager.ToString(), this);
        SaveManager.Instance.Reset(this);
        // The saved lists must be loaded here, before the replay loop below reads m_SavedMobWaves.
        SaveManager.Instance.Load(this);

        WaveConfig [] waves = Resources.LoadAll<WaveConfig>("Configs/Levels/");
        m_WaveConfigs = waves.ToList();
        
        waves = Resources.LoadAll<WaveConfig>("Configs/BossLevels/");
        m_BossWaveConfigs = waves.ToList();

        waves = Resources.LoadAll<WaveConfig>("Configs/MegaBossLevels/");
        m_MegaBossWaveConfigs = waves.ToList();

        waves = Resources.LoadAll<WaveConfig>("Configs/Level tutorial/");
        m_TutorialWaveConfigs = waves.ToList();

        waves = Resources.LoadAll<WaveConfig>("Configs/Level backup/");
        m_LevelBackupWaveConfigs = waves.ToList();

        waves = Resources.LoadAll<WaveConfig>("Configs/Level Test/");
        m_LevelTest = waves.ToList();

        // Mob picks draw from this list, so SelectPlayableWaves must run before the first mob
        // selection; otherwise GetNextRandomWaveWithWeight falls back to its retry path.
        m_PlayableWaveConfigs = new List<WaveConfig>();

        // Registration order decides which asset wins a hash collision, because GenerateHash
        // overwrites existing keys.
        m_WavesHash.Clear();
        GenerateHash(m_WaveConfigs);
        GenerateHash(m_BossWaveConfigs);
        GenerateHash(m_MegaBossWaveConfigs);
        GenerateHash(m_TutorialWaveConfigs);
        GenerateHash(m_LevelBackupWaveConfigs);
        GenerateHash(m_LevelTest);

        // Rebuilds the weight state from saved history: each saved mob hash that resolves to a
        // normal level config gives away its weight again, in saved order. Boss histories and
        // PlayedTime are not replayed.
        for (int j = 0; j < m_SavedMobWaves.Count; j++)
        {
            var savedWave = m_SavedMobWaves[j];
            for (int i = 0; i < savedWave.m_Waves.Count; i++)
            {
                int hash = savedWave.m_Waves[i];
                WaveConfig waveConfig = HashToWaveConfig(hash);
                
                if (waveConfig != null)
                {
                    if (m_WaveConfigs.Contains(waveConfig))
                    {
                        RedistributeWaveWeightToOthers(waveConfig, m_WaveConfigs);
                    }
                }
            }
        }
    }

    #endregion
    #region SAVABLE INTERFACE
        public void Save()
        {
            SaveManager.Instance.Save(this);
        }

        public void OnSaveToCloud(string a_GuidSave)
        {

        }

        /// <summary>
        /// Cloud save carries no data for this manager; it always returns an empty string.
        /// </summary>
        public string OnLoadToCloud()
        {
            string savedStr = String.Empty;
            return savedStr;
        }

        public void OnSaveToFile(BinaryWriter a_BinWriter)
        {
            // Layout is the face count, then for each face its hash count followed by that many
            // int32 hashes; the boss block follows with the same layout.
            a_BinWriter.Write(m_SavedMobWaves.Count);
            for (int i = 0; i < m_SavedMobWaves.Count; i++)
            {
                SavedWaves waves = m_SavedMobWaves[i];

                a_BinWriter.Write(waves.m_Waves.Count);
                for (int j = 0; j < waves.m_Waves.Count; j++)
                {
                    a_BinWriter.Write(waves.m_Waves[j]);
                }
            }

            a_BinWriter.Write(m_SavedBossWaves.Count);
            for (int i = 0; i < m_SavedBossWaves.Count; i++)
            {
                SavedWaves waves = m_SavedBossWaves[i];

                a_BinWriter.Write(waves.m_Waves.Count);
                for (int j = 0; j < waves.m_Waves.Count; j++)
                {
                    a_BinWriter.Write(waves.m_Waves[j]);
                }
            }
        }

        public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
        {
            // Reads must match OnSaveToFile field for field and in the same order. a_Version is
            // not consulted, so there is only one format.
            int mobCount = a_BinReader.ReadInt32();
            m_SavedMobWaves = new List<SavedWaves>(mobCount);
            for (int i = 0; i < mobCount; i++)
            {
                int waveCount = a_BinReader.ReadInt32();
                SavedWaves waves = new SavedWaves(waveCount);

                for (int j = 0; j < waveCount; j++)
                {
                    int wave = a_BinReader.ReadInt32();

                    waves.m_Waves.Add(wave);
                }
                m_SavedMobWaves.Add(waves);
            }

            int bossCount = a_BinReader.ReadInt32();
            m_SavedBossWaves = new List<SavedWaves>(bossCount);
            for (int i = 0; i < bossCount; i++)
            {
                int waveCount = a_BinReader.ReadInt32();
                SavedWaves waves = new SavedWaves(waveCount);

                for (int j = 0; j < waveCount; j++)
                {
                    int wave = a_BinReader.ReadInt32();

                    waves.m_Waves.Add(wave);
                }
                m_SavedBossWaves.Add(waves);
            }
        }

        /// <summary>
        /// Clears both histories and restores every wave to Bias 0 and Weight 100.
        /// </summary>
        public void OnResetData()
        { m_SavedMobWaves = new List<SavedWaves>(); m_SavedBossWaves = new List<SavedWaves>(); ResetAllWeights(); }

        public int GetSaveVersion()
        { return SAVE_VERSION; }

        #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Only weights are reset; the saved per-face and per-planet histories stay, so waves already
    /// chosen for a face are replayed unchanged.
    /// </summary>
    public void PrestigeReset()
    {
        ResetAllWeights();
    }

    private void ResetAllWeights()
    {
        ResetWeightOnPlayableWaves(m_WaveConfigs);
        ResetWeightOnPlayableWaves(m_PlayableWaveConfigs);
        ResetWeightOnPlayableWaves(m_BossWaveConfigs);
        ResetWeightOnPlayableWaves(m_MegaBossWaveConfigs);
        ResetWeightOnPlayableWaves(m_TutorialWaveConfigs);
        ResetWeightOnPlayableWaves(m_LevelBackupWaveConfigs);
        ResetWeightOnPlayableWaves(m_LevelTest);  
    }

    /// <summary>
    /// A wave is kept unless one of its spawned objects, other than NONE and END_POINT, maps to a
    /// valid curve id whose upgrade is still locked. Objects that map to INVALID_ALL never block a
    /// wave.
    /// </summary>
    public void SelectPlayableWaves(ECurveId aMonsterToPriorize = ECurveId.INVALID_ALL)
    {
        m_PlayableWaveConfigs.Clear();

        for (int i = 0; i < m_WaveConfigs.Count; i++)
        {   
            bool canAdd = true;
            for (int j = 0; j < m_WaveConfigs[i].m_ObjectSpawnData.Count; j++)
            {
                ObjectSpawnData objectSpawnData = m_WaveConfigs[i].m_ObjectSpawnData[j];

                if (objectSpawnData.m_Object != EInterractiveObject.NONE &&
                    objectSpawnData.m_Object != EInterractiveObject.END_POINT)
                {
                    ECurveId curveId = InterractiveObjectManager.GetCurveIdByInterractiveObject(objectSpawnData.m_Object);
                    if (curveId != ECurveId.INVALID_ALL)
                    {
                        if (!UpgradeManager.Instance.UpgradeIsUnlocked(curveId))
                        {
                            canAdd = false;
                            break;
                        }
                    }
                }
            }

            if (canAdd)
            {
                m_PlayableWaveConfigs.Add(m_WaveConfigs[i]);
            }
        }

        // Both NONE and the default INVALID_ALL skip prioritization.
        if (aMonsterToPriorize != ECurveId.NONE && aMonsterToPriorize != ECurveId.INVALID_ALL)
        {
            PriorizeWaveByMonster(m_PlayableWaveConfigs, aMonsterToPriorize);
        }
    }

    private void GenerateHash(List<WaveConfig> aWaves)
    {
        for (int j = 0; j < aWaves.Count; ++j)
        {
            WaveConfig currentWave = aWaves[j];

            int hash = WaveConfigToHash(currentWave);
            m_WavesHash[hash] = aWaves[j];
        }
    }

    /// <summary>
    /// The pick and save happen before the cheat check, so the history for this index still
    /// advances even when the cheat config is returned instead.
    /// </summary>
    public WaveConfig SelectWaveConfig(WaveSelection aWaveSelection)
    {
        WaveConfig currentWave = GetWaveConfigOrGenerate(aWaveSelection);

        //Cheat Manager
        if (m_CheatWaveConfig != null)
        {
            WaveConfig waveConfigToReturn = m_CheatWaveConfig;
            m_CheatWaveConfig = null;
            return waveConfigToReturn;
        }
        
        return currentWave;
    }

    private WaveConfig GetWaveConfigOrGenerate(WaveSelection aWaveSelection)
    {
        if (aWaveSelection.m_FaceStart.m_PlayerProgression.m_IsBoss == true)
        {   
            SavedWaves bossSavedWave = GetBossSavedWaveData(aWaveSelection);
            return PickWaveAndSave(bossSavedWave, aWaveSelection);
        }
        else
        {
            SavedWaves mobSavedWave = GetMobSavedWaveData(aWaveSelection);
            return PickWaveAndSave(mobSavedWave, aWaveSelection);
        }
    }

    /// <summary>
    /// Fills any gap up to the requested index; for example, with 2 saved hashes and
    /// m_CurrentWaveIndex 4, it picks and appends waves for indices 2, 3 and 4.
    /// </summary>
    private WaveConfig PickWaveAndSave(SavedWaves savedWave, WaveSelection aWaveSelection)
    {
        for (int i = savedWave.m_Waves.Count; i < aWaveSelection.m_CurrentWaveIndex + 1; i++)
        {
            WaveConfig pickedWave = PickNewWave(aWaveSelection);
            savedWave.m_Waves.Add(WaveConfigToHash(pickedWave));
        }

        int hash = savedWave.m_Waves[aWaveSelection.m_CurrentWaveIndex];

        // A stored hash that no longer maps to a loaded config, such as one from an asset that has
        // been renamed, is replaced by a fresh pick and written back.
        if (!m_WavesHash.ContainsKey(hash))
        {
            WaveConfig newWave = PickNewWave(aWaveSelection);
            hash = WaveConfigToHash(newWave);

            savedWave.m_Waves[aWaveSelection.m_CurrentWaveIndex] = hash;
        }

        WaveConfig currentWave = HashToWaveConfig(hash);
        return currentWave;
    }

    private SavedWaves GetMobSavedWaveData(WaveSelection aWaveSelection)
    {
        PlayerProgression playerProgression = aWaveSelection.m_FaceStart.m_PlayerProgression;
        int faceIndex = playerProgression.ToFaceIndex();
		// Each entry added here to reach faceIndex is sized with the wave count for the current
		// progression, not for its own face.
		for (int i = m_SavedMobWaves.Count; i < faceIndex + 1; i++)
		{
			int waveCount = ObjectiveManager.Instance.GetWaveCountForFace(playerProgression);
            
			m_SavedMobWaves.Add(new SavedWaves(waveCount));
		}

		return m_SavedMobWaves[faceIndex];
    }

    private SavedWaves GetBossSavedWaveData(WaveSelection aWaveSelection)
    {
        PlayerProgression playerProgression = aWaveSelection.m_FaceStart.m_PlayerProgression;
        // PlanetNumber is 1-based: planet 3 uses index 2. Each new boss entry is created with size
        // 1.
        int indexPlanet = playerProgression.m_PlanetNumber - 1;
		for (int i = m_SavedBossWaves.Count; i < indexPlanet + 1; i++)
		{
			m_SavedBossWaves.Add(new SavedWaves(1));
		}

		return m_SavedBossWaves[indexPlanet];
    }

    private int WaveConfigToHash(WaveConfig aWaveConfig)
    {
        // Identity is based only on the asset name, so renaming an asset breaks its link with
        // saved hashes. The modulo leaves every value unchanged except Int32.MaxValue, which
        // becomes 0; negative hashes stay negative.
        int hash = Animator.StringToHash(aWaveConfig.name);
        int saveHash = hash % System.Int32.MaxValue;

        return saveHash;
    }

    private WaveConfig HashToWaveConfig(int hash)
    {
        if (!m_WavesHash.ContainsKey(hash)) return null;
        return m_WavesHash[hash];
    }

    private WaveConfig PickNewWave(WaveSelection aWaveSelection)
    {        
        if (aWaveSelection.m_FaceStart.m_PlayerProgression.m_IsBoss == true)
        {
			// Uses the mega-boss pool when the level definition's boss is MEGA_BOSS_MONSTER. The
			// pick is uniform, and it changes no weights and gathers no analytics.
			List<WaveConfig> bossWaves = MonoSingleton<LevelManager>.Instance.GetDefinitionForPlanetAndFace(aWaveSelection.m_FaceStart.m_PlayerProgression).m_Boss == EInterractiveObject.MEGA_BOSS_MONSTER ? m_MegaBossWaveConfigs : m_BossWaveConfigs;
			aWaveSelection.m_CurrentWaveConfig = bossWaves[UnityEngine.Random.Range(0, bossWaves.Count)] as WaveConfig;
        }
        else
        {
            // Tutorial and first-use waves take priority over weighted selection, and picking them
            // leaves weights and PlayedTime untouched.
            WaveConfig tutorialWaveConfig = TryGetTutorialWave();
            if(tutorialWaveConfig != null)
            {
                aWaveSelection.m_CurrentWaveConfig = tutorialWaveConfig;
            }
            else
            {
                WaveConfig oldWave = aWaveSelection.m_CurrentWaveConfig;

                // Makes up to 10 draws to avoid repeating the previous wave. If all 10 draws
                // return that same wave, it is kept, with no PlayedTime increment and no
                // redistribution.
                for (int i = 0; i < 10; i++)
                {
                    //Normal Selection
                    aWaveSelection.m_CurrentWaveConfig = GetNextRandomWaveWithWeight(m_PlayableWaveConfigs);

                    if (oldWave != aWaveSelection.m_CurrentWaveConfig)
                    {
                        aWaveSelection.m_CurrentWaveConfig.m_PlayedTime++;
                        RedistributeWaveWeightToOthers(aWaveSelection.m_CurrentWaveConfig, m_PlayableWaveConfigs);
                        break;
                    }
                }
            }
			
			// Runs for every non-boss pick, tutorial waves included.
			GatherWaveAnalytics(aWaveSelection.m_CurrentWaveConfig);
        }
        
        return aWaveSelection.m_CurrentWaveConfig;
    }

    private void GatherWaveAnalytics(WaveConfig aWave)
    {
        MonoSingleton<AnalyticsManager>.Instance.ResetCurrentWaveMobAnalytics();

		int maxMonster = 0;
		
		for (int i = 0; i < aWave.m_Waves.Count; ++i)
		{
			var packetDatas = aWave.m_Waves[i].m_WavePacket;

			for (int k = 0; k < packetDatas.Count; k++)
			{
				var packetData = packetDatas[k];
				// Maximum spawns per packet are mobs per tick times ticks times (repeats + 1); for
				// example, 3 per tick, 4 ticks and 1 repeat give 3*4*2 = 24.
				maxMonster += packetData.m_SpawnXMobPerTick * packetData.m_DoTickXTime * (packetData.m_RepeatXTime + 1);
			}
		}
			
		MonoSingleton<AnalyticsManager>.Instance.CurrentWaveMobMaxSpawn = maxMonster;
    }

    private WaveConfig TryGetTutorialWave()
    {
        WaveConfig forcedTutorialWave = TryGetForcedTutorialWaves();
        if(forcedTutorialWave != null)
        {
            return forcedTutorialWave;
        }

        // Only the wave half of the returned pair is used.
        Pair<WaveConfig, ECurveId> firstUsageWave = UpgradeManager.Instance.TryGetAnyFirstTImeUsageWaves();
        if(firstUsageWave != null)
        {
            return firstUsageWave.first;
        }

        return null;
    }

    private WaveConfig TryGetForcedTutorialWaves()
    {
        WaveConfig retWave = null;
		// FaceLevel 1 forces finger wave 0 and FaceLevel 2 forces finger wave 1; every other level
		// gets no forced wave.
		if (LevelManager.Instance.FaceLevel < 6)
		{
			if( LevelManager.Instance.FaceLevel == 2)
			{
				retWave = FTUEManager.Instance.m_FTUEFingerWaves[1];
			}
			else if ( LevelManager.Instance.FaceLevel == 1)
			{
				retWave = FTUEManager.Instance.m_FTUEFingerWaves[0];
			}
        }
        return retWave;
    }

    /// <summary>
    /// Every wave, matching ones included, loses Weight times the ratio of matching waves to all
    /// waves, and the total removed is split evenly among the matches. For example, 4 waves at 100
    /// with 1 match give a ratio of 0.25: each loses 25, the match gains 100, ending at 175 against
    /// 75 for the others, and the total stays at 400.
    /// </summary>
    public void PriorizeWaveByMonster(List<WaveConfig> aWaveList, ECurveId aMonsterToPriorize)
    {
        if(aMonsterToPriorize == ECurveId.NONE || aWaveList.Count == 0)
        {
            return;
        }

        //Get Waves
        List<WaveConfig> wavesToPriorize = GetWavesByMonster(aWaveList, aMonsterToPriorize);
        
        if(wavesToPriorize.Count == 0)
        {
            return;
        }

        //Calulate ratio
        float weightRatio = (float)wavesToPriorize.Count / (float)aWaveList.Count;

        //Reduce Weight
        int j = 0;
        float totalWeightReduced = 0f;
        float weightToReduct = 0f;

        for (j = 0; j < aWaveList.Count; ++j)
        {
            weightToReduct = aWaveList[j].Weight * weightRatio;
            aWaveList[j].Weight -= weightToReduct;
            totalWeightReduced += weightToReduct;
        }

        //Boost monster waves
        for (j = 0; j < wavesToPriorize.Count; ++j)
        {
            wavesToPriorize[j].Weight += totalWeightReduced / wavesToPriorize.Count;
        }
    }

    public void ResetWeightOnPlayableWaves(List<WaveConfig> aWaveList)
    {
        if (aWaveList != null)
        {
            for (int i = 0; i < aWaveList.Count; i++)
            {
                aWaveList[i].Bias = 0;
                aWaveList[i].Weight = 100;
            }
        }
    }

    /// <summary>
    /// Sums TotalWeight, which is also what the draw walks, while redistribution and prioritization
    /// change Weight.
    /// </summary>
    public float GetPlayableWavesTotalWeight(List<WaveConfig> aWaveList)
    {
        float totalWeight = 0;

        for(int i = 0; i < aWaveList.Count; ++i)
        {
            totalWeight += aWaveList[i].TotalWeight;
        }

        return totalWeight;
    }

    /// <summary>
    /// The break adds each wave at most once, however many of its objects match.
    /// </summary>
    public List<WaveConfig> GetWavesByMonster(List<WaveConfig> aWaveList, ECurveId aMonsterId)
    {
        List<WaveConfig> wavesRetrieved = new List<WaveConfig>();
        WaveConfig currentWave = null;

        for (int i = 0; i < aWaveList.Count; i++)
        {
            currentWave = aWaveList[i];

            for (int j = 0 ; j < currentWave.m_ObjectSpawnData.Count ; j++)
            {
                if (InterractiveObjectManager.GetCurveIdByInterractiveObject(currentWave.m_ObjectSpawnData[j].m_Object) == aMonsterId)
                {
                    wavesRetrieved.Add(currentWave);
                    break;
                }
            }
        }
        return wavesRetrieved;
    }

    //Retourner une vague de la liste de playableWave en fonction de ses poids dans la liste
    public WaveConfig GetNextRandomWaveWithWeight(List<WaveConfig> aWaveList)
    {
        float totalWeight = GetPlayableWavesTotalWeight(aWaveList);

        // Walks the cumulative TotalWeight and returns the first wave whose running sum reaches
        // the draw. With weights 50, 150 and 100 and a draw of 120, the sums are 50 and then 200,
        // so the second wave wins.
        float randomWeight = UnityEngine.Random.Range(0, totalWeight);
        float weightIncrementalProgress = 0;

        for (int i = 0; i < aWaveList.Count; i++)
        {
            weightIncrementalProgress += aWaveList[i].TotalWeight;

            if (weightIncrementalProgress >= randomWeight)
            {
                return aWaveList[i];
            }
        }

        // Reached when the walk above returns nothing, as with an empty list. The playable list is
        // rebuilt at most twice, and the counter is reset afterwards for the next call.
        while (m_RetryCount <= 1 && (aWaveList == null || aWaveList.Count <= 0))
        {
            m_RetryCount++;
            SelectPlayableWaves(ECurveId.INVALID_ALL);
        }
        m_RetryCount = 0;

        if (aWaveList == null || aWaveList.Count <= 0)
        {
            // Falls back to a uniform pick from the playable list, and then from all level
            // configs.
            if (m_PlayableWaveConfigs != null && m_PlayableWaveConfigs.Count >= 1)
            {
                return m_PlayableWaveConfigs[UnityEngine.Random.Range(0, m_PlayableWaveConfigs.Count)];
            }
            else if (m_WaveConfigs != null && m_WaveConfigs.Count >= 1)
            {
                return m_WaveConfigs[UnityEngine.Random.Range(0, m_WaveConfigs.Count)] as WaveConfig;
            }
        }
        return aWaveList[UnityEngine.Random.Range(0, aWaveList.Count)];
    }

    /// <summary>
    /// Needs at least two waves. With a ratio of 1, aFrom drops to 0 and its old weight is split
    /// evenly among the others by reference comparison; for example, with 5 waves at 100, the
    /// picked one goes to 0 and each of the other four goes to 125, so the total stays the same
    /// when aFrom is in the list.
    /// </summary>
    public void RedistributeWaveWeightToOthers(WaveConfig aFrom, List<WaveConfig> aWaveList)
    {
        if (aWaveList.Count < 2)
        {
            return;
        }

        float weightToRedistribute = aFrom.Weight * PLAYED_WAVE_WEIGHT_REDUCTION_RATIO;
        aFrom.Weight -= weightToRedistribute;
        float halfWeightToDistribute = weightToRedistribute / (aWaveList.Count - 1);

        for (int i = 0; i < aWaveList.Count; ++i)
        {
            if (aWaveList[i] != aFrom)
            {
                aWaveList[i].Weight += halfWeightToDistribute;
            }
        }
    }

    #endregion
}
