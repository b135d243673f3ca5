using FrimaEngine;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds every balancing curve and registers it on FormulaManager. All registration passes through
/// the shared toAdd field, so two concurrent runs would overwrite each other's formula.
/// </summary>
public static class FactoryFormula
{
    // -- public Values -- //

    public const float BOSS_BOOST_FOR_BATTLE_FAIRY = 2.0f;

    // -- local Values -- //

    /// <summary>
    /// Growth inherent in chosen design (3.0 should be very cool, 1.2 nice, .1 hard).
    /// </summary>
    private const float m_BASE_GROWTH = 1.2f;

    /// <summary>
    /// How many monsters before we make a breakpoint (and so, change the growth rate).
    /// </summary>
    private const float m_FACES_TILL_UPGRADE = 2.0f;

    /// <summary>
    /// When calculating the prices of building, we balance it based on how much money we would get clearing everything.
    /// </summary>
    private const float m_AVG_MOB_PER_WAVE = 190.0f;

    /// <summary>
    /// Health of the first mob we see in the game.
    /// </summary>
    private const float m_FIRST_MOB_HP = 10.0f;

    /// <summary>
    /// How much we boost the monsters...
    /// </summary>
    private const float m_PLATEAU_MULTIPLIER = 1.6666666f;

    /// <summary>
    /// How much waves right off the bat when hitting a new plateau.
    /// </summary>
    private const float m_INITIAL_WAVE_AMOUNT = 0.5f;

    /// <summary>
    /// How many old wave on top of the initial one you see when hitting a new plateau.
    /// </summary>
    private const float m_ADDITIONNAL_WAVES_PER_PLATEAU = 0.15f;

    /// <summary>
    /// Update that value when changing rational 1st faces.
    /// </summary>
    private const int FACES_TILL_PLATEAU_Objective = 6;

    /// <summary>
    /// Don't remember what I was trying to accomplish with that. It's the ratio of desired damage vs mob life... seemingly. Check the fairy competence at first.
    /// </summary>
    private const float m_TEST_MONSTER_PRICE = 1.2f;

    /// <summary>
    /// How fast the money gets nerfed with time.
    /// </summary>
    private const float m_NERF_WITH_TIME_RATIO = 0.008f;

    /// <summary>
    /// From how many faces does it starts to get nerfed.
    /// </summary>
    private const int m_NERF_WITH_TIME_DELAY = 1;

    /// <summary>
    /// How strong the nerf is.
    /// </summary>
    
    private const float m_NERF_WITH_TIME_DEGREE = 1.3f;

    /// <summary>
    /// Ratio of damage between finger and mob.
    /// </summary>
    private const float m_FINGER_DAMAGE_RATIO = 0.2f;

    /// <summary>
    /// How much the first boss starts... Boost comes from "pumping" it up in the lobby.
    /// </summary>
    private const float m_BOSS_FLAT_MULTIPLIER = 2.0f;

    /// <summary>
    /// Holds the formula that the next AddOnManager call registers. Each assignment must come
    /// before the calls meant to use it, and one value may be registered under several curves in a
    /// row.
    /// </summary>
    private static MobFormula toAdd;

    /// <summary>
    /// Read only while ExponentialFormulas runs, so it must be set before InitFormulas to have any
    /// effect. When true, every monster curve uses face 5 instead of its own first wave.
    /// </summary>
    public static bool usingSameLevel = true;

    public static void InitFormulas()
    {
        ExponentialFormulas();
    }

    /// <summary>
    /// Sixth root of the plateau multiplier: 1.6666666^(1/6) ≈ 1.089, so six faces of this factor
    /// multiply to the ×1.667 plateau jump. It depends only on constants, so it is set before any
    /// method runs.
    /// </summary>
    private static float m_TO_CATCH_UP_TO_X2 = Mathf.Pow(m_PLATEAU_MULTIPLIER, 1.0f / FACES_TILL_PLATEAU_Objective); 
    /// <summary>
    /// 1.2 × 1.089 ≈ 1.307 per face.
    /// </summary>
    private static float m_PRE_CALC_MONSTER_GROWTH = m_BASE_GROWTH * Mathf.Pow(m_PLATEAU_MULTIPLIER, 1.0f / FACES_TILL_PLATEAU_Objective);

    #region EXPONENTIAL_V4

    /// <summary>
    /// Registration order matters. The MOB juice curves come first because MobLifeAt and MobUnitAt
    /// read them back, and the BOSS_MONSTER HP entries must exist before the mega boss loop reads
    /// them.
    /// </summary>
    public static void ExponentialFormulas()
    {
        m_PRE_CALC_MONSTER_GROWTH = m_BASE_GROWTH * Mathf.Pow(m_PLATEAU_MULTIPLIER, 1.0f / FACES_TILL_PLATEAU_Objective);

        #region MOBS

        // Mob life is 10 growing by 1.2 per level, plus a plateau term that steps by 1.667 every 6
        // levels. This entry is keyed at level -100; the level 1 entry below differs only in the
        // plateau term's start level.
        toAdd = SimpExp(m_FIRST_MOB_HP, m_BASE_GROWTH) + SimpExp(0.8333333f, m_PLATEAU_MULTIPLIER, FACES_TILL_PLATEAU_Objective);
        AddOnManager(ECurveId.MOB, ECurveProperty.JUICE, -100);

        toAdd = SimpExp(m_FIRST_MOB_HP, m_BASE_GROWTH) + SimpExp(0.8333333f, m_PLATEAU_MULTIPLIER, FACES_TILL_PLATEAU_Objective, 1);
        AddOnManager(ECurveId.MOB, ECurveProperty.JUICE, 1);

        #endregion

        #region OBJECTIVES

        toAdd = Point(100.0f, 1.0f);
        AddOnManager(ECurveId.OBJECTIVE, ECurveProperty.JUICE, 1);

        toAdd = Point(500.0f, 2.0f);
        AddOnManager(ECurveId.OBJECTIVE, ECurveProperty.JUICE, 2);

        // Objective reward has several parts. It starts with 0.5 wave up front and adds 0.15 wave
        // every 6 levels. It also has a 1.2 growth term starting at 10 × 190 / 1.2 ≈ 1583.3, one
        // growth step below a full wave of first mobs, and the plateau steps on top.
        toAdd = c(m_INITIAL_WAVE_AMOUNT) + ax(m_ADDITIONNAL_WAVES_PER_PLATEAU, FACES_TILL_PLATEAU_Objective) + 
                    SimpExp(m_FIRST_MOB_HP * m_AVG_MOB_PER_WAVE / m_BASE_GROWTH, m_BASE_GROWTH) + 
                    AdditionnalExp(m_PLATEAU_MULTIPLIER, FACES_TILL_PLATEAU_Objective);
        AddOnManager(ECurveId.OBJECTIVE, ECurveProperty.JUICE, 3);

        toAdd = c(1.0f);
        AddOnManager(ECurveId.OBJECTIVE, ECurveProperty.DURATION, 0);

        toAdd = c(1f) + SimPoly(1.0f, 1f, 3);
        AddOnManager(ECurveId.OBJECTIVE, ECurveProperty.DURATION, 1);

        #endregion 
        #region BOSS

        // Boss count is 5.5x + 0.5x², which gives 6 at x = 1 and 13 at x = 2.
        toAdd = ax(m_INITIAL_WAVE_AMOUNT * 11) + SimPoly(m_INITIAL_WAVE_AMOUNT, 2.0f);
        AddOnManager(ECurveId.BOSS_MONSTER, ECurveProperty.QUANTITY, 0);

        #endregion

        #region PRESTIGE 

        toAdd = c(0); 

        float facesPerObject = 3;
        float buildingPerFace = 6;
        float firstObjMob = m_FIRST_MOB_HP;

        // 3 × 6 × 10 = 180, so the prestige curve below is about 5.556x + 0.0309x².
        float objectiveSpacement = facesPerObject * buildingPerFace * firstObjMob;

        toAdd = ax(1000.0f / objectiveSpacement) + SimPoly(1000.0f / (objectiveSpacement * objectiveSpacement), 2);
        AddOnManager(ECurveId.PRESTIGE, ECurveProperty.PRICE_PRESTIGE, 0);

        #endregion

        #region BUFF SHOP
        toAdd = c(100);
        AddOnManager(ECurveId.BUFF_UNLOCK_PRICE, ECurveProperty.PRICE_PRESTIGE, 1);

        toAdd = c(500);
        AddOnManager(ECurveId.BUFF_UNLOCK_PRICE, ECurveProperty.PRICE_PRESTIGE, 2);

        // From level 3 on this is 100x + 100x² + 20x³, which gives 220 at x = 1.
        toAdd = ax(100.0f) + SimPoly(100.0f, 2) + SimPoly(20.0f, 3);
        AddOnManager(ECurveId.BUFF_UNLOCK_PRICE, ECurveProperty.PRICE_PRESTIGE, 3);


        toAdd = c(m_FIRST_MOB_HP);
        AddOnManager(ECurveId.BUFF_REROLL_PRICE, ECurveProperty.PRICE_HARD_CURRENCY, -11);

        toAdd = ax(1.0f) + c(m_FIRST_MOB_HP);
        AddOnManager(ECurveId.BUFF_REROLL_PRICE, ECurveProperty.PRICE_HARD_CURRENCY, -11);

        toAdd = c(65.0f);
        AddOnManager(ECurveId.BUFF_REROLL_PRICE, ECurveProperty.PRICE_HARD_CURRENCY, 55);

        #endregion


        #region MULTIPLIER

        toAdd = c(1);
        AddOnManager(ECurveId.IAP_DOUBLE_JUICE, ECurveProperty.MULTIPLIER, 0);

        toAdd = c(2);
        AddOnManager(ECurveId.IAP_DOUBLE_JUICE, ECurveProperty.MULTIPLIER, 1);

        toAdd = c(1);
        AddOnManager(ECurveId.BUFF_FINGER_DMG_MULTIPLIER, ECurveProperty.MULTIPLIER, 0);
        AddOnManager(ECurveId.BUFF_MONSTER_DMG_MULTIPLIER, ECurveProperty.MULTIPLIER, 0);
        AddOnManager(ECurveId.BUFF_JUICE_MULTIPLIER      , ECurveProperty.MULTIPLIER, 0);
        AddOnManager(ECurveId.BUFF_BOSS_DURATION_ADDITIVE, ECurveProperty.MULTIPLIER, 0);

        // This c(1) is also what every level 0 entry down to BUFF_COST_REDUCE registers, since
        // toAdd is not reassigned among them.
        toAdd = c(1);
        AddOnManager(ECurveId.BUFF_BOSS_HP_MULTIPLIER, ECurveProperty.MULTIPLIER, 0);

        AddOnManager(ECurveId.BUFF_VINDICATIVE_CD_MULT  , ECurveProperty.MULTIPLIER, 0);
        AddOnManager(ECurveId.BUFF_MONSTER_CD_MULT      , ECurveProperty.MULTIPLIER, 0);
        AddOnManager(ECurveId.BUFF_ARMAGEDDON_CD_MULT   , ECurveProperty.MULTIPLIER, 0);

        AddOnManager(ECurveId.BUFF_FRENZY_FILL_MULT       , ECurveProperty.MULTIPLIER, 0);
        AddOnManager(ECurveId.BUFF_FRENZY_DURATION_ADD    , ECurveProperty.MULTIPLIER, 0);
        AddOnManager(ECurveId.BUFF_FRENZY_JUICE_MULTIPLIER, ECurveProperty.MULTIPLIER, 0);

        AddOnManager(ECurveId.BUFF_ARMAGEDDON_DURATION  , ECurveProperty.MULTIPLIER, 0);
        AddOnManager(ECurveId.BUFF_VINDICATIVE_DURATION , ECurveProperty.MULTIPLIER, 0);
        AddOnManager(ECurveId.BUFF_MONSTER_DURATION     , ECurveProperty.MULTIPLIER, 0);
        AddOnManager(ECurveId.BUFF_COST_REDUCE          , ECurveProperty.MULTIPLIER, 0);



        toAdd = c(m_FIRST_MOB_HP);


        // Damage and juice buffs follow 1 + x, so ×2 at x = 1 and +1 for each further level.
        toAdd = c(1.0f) + ax(1.0f);
        AddOnManager(ECurveId.BUFF_MONSTER_DMG_MULTIPLIER, ECurveProperty.MULTIPLIER, 1);

        toAdd = c(1.0f) + ax(1.0f);
        AddOnManager(ECurveId.BUFF_FINGER_DMG_MULTIPLIER, ECurveProperty.MULTIPLIER, 1);

        toAdd = c(1.0f) + ax(1.0f);
        AddOnManager(ECurveId.BUFF_JUICE_MULTIPLIER, ECurveProperty.MULTIPLIER, 1);


        // Base 0.9 is below 1, so these multipliers shrink as the level rises rather than grow.
        toAdd = SimpExp(1.0f, 0.9f);
        AddOnManager(ECurveId.BUFF_BOSS_HP_MULTIPLIER, ECurveProperty.MULTIPLIER, 1);

        toAdd = SimpExp(1.0f, 0.9f);
        AddOnManager(ECurveId.BUFF_VINDICATIVE_CD_MULT, ECurveProperty.MULTIPLIER, 1);

        toAdd = SimpExp(1.0f, 0.9f);
        AddOnManager(ECurveId.BUFF_MONSTER_CD_MULT, ECurveProperty.MULTIPLIER, 1);

        toAdd = SimpExp(1.0f, 0.9f);
        AddOnManager(ECurveId.BUFF_ARMAGEDDON_CD_MULT, ECurveProperty.MULTIPLIER, 1);

        toAdd = SimpExp(1.0f, 0.9f);
        AddOnManager(ECurveId.BUFF_COST_REDUCE, ECurveProperty.MULTIPLIER, 1);

        // 1 + 0.5x gives 1.5 at x = 1. The boss duration entry uses a 0.25 slope instead, giving
        // 1.25.
        toAdd = c(1.0f) + ax(0.5f);
        AddOnManager(ECurveId.BUFF_FRENZY_FILL_MULT, ECurveProperty.MULTIPLIER, 1);

        toAdd = c(1.0f) + ax(0.5f);
        AddOnManager(ECurveId.BUFF_FRENZY_DURATION_ADD, ECurveProperty.MULTIPLIER, 1);

        toAdd = c(1.0f) + ax(0.25f);
        AddOnManager(ECurveId.BUFF_BOSS_DURATION_ADDITIVE, ECurveProperty.MULTIPLIER, 1);

        toAdd = c(1.0f) + ax(0.5f);
        AddOnManager(ECurveId.BUFF_FRENZY_JUICE_MULTIPLIER, ECurveProperty.MULTIPLIER, 1);

        toAdd = c(1.0f) + ax(0.5f);
        AddOnManager(ECurveId.BUFF_ARMAGEDDON_DURATION, ECurveProperty.MULTIPLIER, 1);

        toAdd = c(1.0f) + ax(0.5f);
        AddOnManager(ECurveId.BUFF_MONSTER_DURATION, ECurveProperty.MULTIPLIER, 1);

        toAdd = c(1.0f) + ax(0.5f);
        AddOnManager(ECurveId.BUFF_VINDICATIVE_DURATION, ECurveProperty.MULTIPLIER, 1);

        #endregion

        #region SHOP PRICE

        // ArtefactPrice(2, 300) gives 2.8x² + 2.8x + 0.732 on top of the 300 base term.
        toAdd = ArtefactPrice(2.0f, 300.0f);
        AddOnManager(ECurveId.BUFF_COST_REDUCE         , ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_FINGER_DMG_MULTIPLIER , ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_MONSTER_DMG_MULTIPLIER, ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_JUICE_MULTIPLIER      , ECurveProperty.PRICE_PRESTIGE, 1);


        toAdd = ArtefactPrice(2.0f, 200.0f);
        AddOnManager(ECurveId.BUFF_BOSS_HP_MULTIPLIER      , ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_BOSS_DURATION_ADDITIVE  , ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_FRENZY_FILL_MULT        , ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_FRENZY_DURATION_ADD     , ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_FRENZY_JUICE_MULTIPLIER , ECurveProperty.PRICE_PRESTIGE, 1);

        toAdd = ArtefactPrice(1.0f, 100.0f);
        AddOnManager(ECurveId.BUFF_VINDICATIVE_CD_MULT, ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_MONSTER_CD_MULT    , ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_ARMAGEDDON_CD_MULT , ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_ARMAGEDDON_DURATION, ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_MONSTER_DURATION    , ECurveProperty.PRICE_PRESTIGE, 1);
        AddOnManager(ECurveId.BUFF_VINDICATIVE_DURATION, ECurveProperty.PRICE_PRESTIGE, 1);

        toAdd = ArtefactPrice(9.0f, 900.0f);
        AddOnManager(ECurveId.TEST_BUFF_ARMAGEDDON_COOLDOWN, ECurveProperty.PRICE_PRESTIGE, 1);
        #endregion


        #region SECOND ATTRIBUTE

        toAdd = SimPoly(0.5f, 1);
        AddOnManager(ECurveId.SECOND_ATTRIBUTE_JUICE_MULTIPLIER, ECurveProperty.MULTIPLIER, 1);

        #endregion

        #region Boss calculation

        float bossDuration = 15;

        float weirdMobDuration = 60;
        float bossScaleWeirdMob = 3f;

        // 1.2⁶ × 1.6666666 ≈ 2.986 × 1.667 ≈ 4.977, the growth over one full plateau.
        // CalculatePowerUpGrowth(6) gives the same value.
        float pow6 = Mathf.Pow(m_BASE_GROWTH, FACES_TILL_PLATEAU_Objective) * m_PLATEAU_MULTIPLIER;

        toAdd = c(bossDuration);
        AddOnManager(ECurveId.BOSS_MONSTER, ECurveProperty.DURATION, 0);


        // -- FIRST BOSS -- //

        // -- HP -- //
        float BOSS_1_HP_FACTOR = 3;

        // The first boss has an HP constant of 10 × 70 = 700 and a juice constant three times
        // that, 2100. The second boss follows the same pattern with 10000 and 30000.
        // BOSS_1_HP_FACTOR is that ratio in both cases.
        toAdd = c(m_FIRST_MOB_HP * 70) + SimpExp(2.0f, 1.0f);
        AddOnManager(ECurveId.BOSS_MONSTER, ECurveProperty.HP, 1);

        // -- JUICE-- //
        toAdd = c(m_FIRST_MOB_HP * 70 * (BOSS_1_HP_FACTOR)) + SimpExp(2.0f, 1.0f);
        AddOnManager(ECurveId.BOSS_MONSTER, ECurveProperty.JUICE, 1);


        // -- SECOND BOSS -- //

        // -- HP -- //
        toAdd = c(m_FIRST_MOB_HP * 1000) + SimpExp(2.0f, 1.0f);
        AddOnManager(ECurveId.BOSS_MONSTER, ECurveProperty.HP, 2);

        // -- JUICE -- //
        toAdd = c(m_FIRST_MOB_HP * 1000 * (BOSS_1_HP_FACTOR)) + SimpExp(2.0f, 1.0f);
        AddOnManager(ECurveId.BOSS_MONSTER, ECurveProperty.JUICE, 2);


        // -- WEIRD MOB BOSS -- //

        // -- HP -- //
        toAdd = c(1) + 
                SimpExp(2.0f, 1.0f) + 
                SimpExp(weirdMobDuration * MobLifeAt(1), pow6);
        AddOnManager(ECurveId.BOSS_MONSTER, ECurveProperty.HP, 3);


        // -- JUICES -- //
        toAdd = SimpExp(bossScaleWeirdMob, 1.0f) + toAdd;
        // The juice formula is the HP formula still held in toAdd plus a bossScaleWeirdMob term,
        // so nothing may reassign toAdd between the two registrations. That HP formula reads the
        // mob curve at level 1.
        AddOnManager(ECurveId.BOSS_MONSTER, ECurveProperty.JUICE, 3);


        // -- MEGA BOSS -- //

        for (int i = 1; i <= 100; i++)
        {
            // Mega boss i takes the boss HP at level 29 + 30(i − 1), i.e. 29, 59, … 2999, doubled
            // by m_BOSS_FLAT_MULTIPLIER. It reads FormulaManager, so the boss HP curves above must
            // already be registered.
            toAdd = Point(FormulaManager.Instance.GetMobUnitValue(ECurveId.BOSS_MONSTER, ECurveProperty.HP, 29 + (i-1) * 30) * m_BOSS_FLAT_MULTIPLIER, i);

            AddOnManager(ECurveId.MEGA_BOSS_MONSTER, ECurveProperty.HP, i);
        }



        #endregion Boss calculation



        #region Finger 

        // Straight line through (1, 50) and (2, 1140), with slope 1090 and intercept -1040.
        toAdd = RedoCurve(1, 50.0f, 2, 1140.0f);
        AddOnManager(ECurveId.FINGER, ECurveProperty.PRICE_JUICE, 1);

        toAdd = Point(1000.0f, 2.0f);
        AddOnManager(ECurveId.FINGER, ECurveProperty.PRICE_JUICE, 2);

        toAdd = MonsterPrice(1, 0.6f); 
        AddOnManager(ECurveId.FINGER, ECurveProperty.PRICE_JUICE, 3);

        // 4 + 6x gives 10 at x = 1, matching m_FIRST_MOB_HP.
        toAdd = c(4.0f) + ax(6.0f);
        AddOnManager(ECurveId.FINGER, ECurveProperty.DAMAGE, 1);

        toAdd = MonsterPrice(1, m_TEST_MONSTER_PRICE);
        AddOnManager(ECurveId.FINGER, ECurveProperty.PRICE_JUICE, 9);

        toAdd = MonsterDamage(1, m_FINGER_DAMAGE_RATIO);
        AddOnManager(ECurveId.FINGER, ECurveProperty.DAMAGE, 6);


        #endregion
        #region MONSTERS

        // Flame thrower
        int face = 5;
        // With usingSameLevel true every monster reads face, which is 5. The literal after the
        // colon is used only when the flag is false.
        toAdd = MonsterDamage(usingSameLevel ? face : 5, 0.66f);
        AddOnManager(ECurveId.FLAME_THROWER, ECurveProperty.DPS, 1);

        toAdd = MonsterPrice(usingSameLevel ? face : 5, 0.6f);
        AddOnManager(ECurveId.FLAME_THROWER, ECurveProperty.PRICE_JUICE, 1);

        // Fan monster
        toAdd = MonsterDamage(usingSameLevel ? face : 5, 1.0f);
        AddOnManager(ECurveId.FAN_MONSTER, ECurveProperty.FORCE, 1);

        toAdd = MonsterPrice(usingSameLevel ? face : 5, 0.6f);
        AddOnManager(ECurveId.FAN_MONSTER, ECurveProperty.PRICE_JUICE, 1);

        // Saw monster
        toAdd = MonsterDamage(usingSameLevel ? face : 22, 1.32f);
        AddOnManager(ECurveId.SAW_MONSTER, ECurveProperty.DPS, 1);

        toAdd = MonsterPrice(usingSameLevel ? face : 22, 0.6f);
        AddOnManager(ECurveId.SAW_MONSTER, ECurveProperty.PRICE_JUICE, 1);

        // Rotating rifle monster
        toAdd = MonsterDamage(usingSameLevel ? face : 34, 2.2f);
        AddOnManager(ECurveId.ROTATING_RIFFLE_MONSTER, ECurveProperty.DPS, 1);

        toAdd = MonsterPrice(usingSameLevel ? face : 34, 0.6f);
        AddOnManager(ECurveId.ROTATING_RIFFLE_MONSTER, ECurveProperty.PRICE_JUICE, 1);

        // Vacuum monster
        toAdd = MonsterDamage(usingSameLevel ? face : 46, 1.0f);
        AddOnManager(ECurveId.VACUUM_MONSTER, ECurveProperty.FORCE, 1);

        toAdd = MonsterPrice(usingSameLevel ? face : 46, 0.6f);
        AddOnManager(ECurveId.VACUUM_MONSTER, ECurveProperty.PRICE_JUICE, 1);


        // Lazer monster
        toAdd = MonsterDamage(usingSameLevel ? face : 58, 1.32f);
        AddOnManager(ECurveId.CHAIN_MONSTER, ECurveProperty.DPS, 1);

        toAdd = MonsterPrice(usingSameLevel ? face : 58, 0.6f);
        AddOnManager(ECurveId.CHAIN_MONSTER, ECurveProperty.PRICE_JUICE, 1);


        // Freeze monster
        toAdd = MonsterDamage(usingSameLevel ? face : 100, 0.1f);
        AddOnManager(ECurveId.FREEZE_MONSTER, ECurveProperty.DPS, 1);

        toAdd = MonsterPrice(usingSameLevel ? face : 100, 0.6f);
        AddOnManager(ECurveId.FREEZE_MONSTER, ECurveProperty.PRICE_JUICE, 1);


        // Electric Bomb monster
        toAdd = MonsterDamage(usingSameLevel ? face : 172, 0.66f);
        AddOnManager(ECurveId.ELECTRIC_BOMB_MONSTER, ECurveProperty.DAMAGE, 1);

        toAdd = MonsterPrice(usingSameLevel ? face : 172, 0.6f);
        AddOnManager(ECurveId.ELECTRIC_BOMB_MONSTER, ECurveProperty.PRICE_JUICE, 1);


        // Vortex Monster
        toAdd = MonsterDamage(usingSameLevel ? face : 226, 1.1f);
        AddOnManager(ECurveId.VORTEX_MONSTER, ECurveProperty.DPS, 1);

        toAdd = MonsterDamage(usingSameLevel ? face : 226, 0.7f);
        AddOnManager(ECurveId.VORTEX_MONSTER, ECurveProperty.FORCE, 1);

        toAdd = MonsterPrice(usingSameLevel ? face : 226, 0.6f);
        AddOnManager(ECurveId.VORTEX_MONSTER, ECurveProperty.PRICE_JUICE, 1);


        // Teleport Monster
        toAdd = MonsterDamage(usingSameLevel ? face : 296, 1.65f);
        AddOnManager(ECurveId.TELEPORT_MONSTER, ECurveProperty.FORCE, 1);

        toAdd = MonsterPrice(usingSameLevel ? face : 296, 0.6f);
        AddOnManager(ECurveId.TELEPORT_MONSTER, ECurveProperty.PRICE_JUICE, 1);

        #endregion

        #region Powerups

        // Manual power-up
        toAdd = ax(0.05f) + c(1.95f); 
        // 1.95 + 0.05x here and 1.75 + 0.25x for MONSTER_POWERUP both give 2.0 at x = 1.
        AddOnManager(ECurveId.FINGER_POWERUP, ECurveProperty.MULTIPLIER, 1);

        int power = 14;
        // PowerUpPrice(14, 6) starts at 0.5 + 0.15 × 14 / 6 = 0.85 and adds 0.15 per level.
        toAdd = PowerUpPrice(power, 6.0f); 
        AddOnManager(ECurveId.FINGER_POWERUP, ECurveProperty.PRICE_JUICE, 1);

        toAdd = c(900);
        AddOnManager(ECurveId.FINGER_POWERUP, ECurveProperty.COOLDOWN, 1);

        toAdd = c(15.0f);
        AddOnManager(ECurveId.FINGER_POWERUP, ECurveProperty.DURATION, 1);


        // Maintenance-Free
        toAdd = ax(0.25f) + c(1.75f);
        AddOnManager(ECurveId.MONSTER_POWERUP, ECurveProperty.MULTIPLIER, 1);

        power = 16;
        toAdd = PowerUpPrice(power, 6.0f);
        AddOnManager(ECurveId.MONSTER_POWERUP, ECurveProperty.PRICE_JUICE, 1);

        toAdd = c(360);
        AddOnManager(ECurveId.MONSTER_POWERUP, ECurveProperty.COOLDOWN, 1);

        toAdd = c(20);
        AddOnManager(ECurveId.MONSTER_POWERUP, ECurveProperty.DURATION, 1);

        // Vindicative Bondage
        toAdd = SimpExp(MobLifeAt(18) / m_BASE_GROWTH, CalculatePowerUpGrowth(6.0f));
        // Damage starts from the level 18 mob life divided by one growth step, then grows by
        // CalculatePowerUpGrowth(6) ≈ 4.977 per step.
        AddOnManager(ECurveId.ARMAGEDDON_POWERUP, ECurveProperty.DAMAGE, 1);

        power = 18;
        toAdd = PowerUpPrice(power, 6.0f);
        AddOnManager(ECurveId.ARMAGEDDON_POWERUP, ECurveProperty.PRICE_JUICE, 1);

        toAdd = c(600);
        AddOnManager(ECurveId.ARMAGEDDON_POWERUP, ECurveProperty.COOLDOWN, 1);

        toAdd = c(15);
        AddOnManager(ECurveId.ARMAGEDDON_POWERUP, ECurveProperty.DURATION, 1);


        #endregion

        #region Fairy bonus perk
        toAdd = c(0.475f) + ax(0.025f) + SimpExp(527.7778f, m_BASE_GROWTH) + AdditionnalExp(m_PLATEAU_MULTIPLIER, FACES_TILL_PLATEAU_Objective);
        AddOnManager(ECurveId.JUICE_FAIRY_BONUS, ECurveProperty.JUICE, 1);

        toAdd = c(86400.0f);
        AddOnManager(ECurveId.COOLDOWN_REDUCTION_PERK, ECurveProperty.DURATION, 1);

        toAdd = c(-0.5f);
        AddOnManager(ECurveId.COOLDOWN_REDUCTION_PERK, ECurveProperty.MULTIPLIER, 1);


        toAdd = c(2.0f);
        AddOnManager(ECurveId.DOOM, ECurveProperty.DURATION, 1);

        toAdd = c(2.0f);
        AddOnManager(ECurveId.MAKE_IT_JUICE, ECurveProperty.DURATION, 1);

        toAdd = c(1.0f);
        AddOnManager(ECurveId.RESET_COOLDOWN_PERK, ECurveProperty.DURATION, 1);
        #endregion


        #region PRESTIGE COST
        // Fix to remove prestige for main plateau
        toAdd = c(0);
        AddOnManager(ECurveId.PRESTIGE, ECurveProperty.PRICE_STAR, -1);
        
        // Prestige for alternative path
        toAdd = SimPoly(-0.5f, 2f) + ax(30.5f);
        // Evaluated at 25, -0.5 × 625 + 30.5 × 25 = 450, the same as 18 × 25 from the level 25
        // entry, so the two pieces meet there. The quadratic would peak at x = 30.5 and then fall.
        // Changing any of these coefficients breaks the match.
        AddOnManager(ECurveId.PRESTIGE, ECurveProperty.PRICE_STAR, 1);


        toAdd = ax(18);
        AddOnManager(ECurveId.PRESTIGE, ECurveProperty.PRICE_STAR, 25);
        #endregion
    }

    /// <summary>
    /// Calculate how much of a jump
    /// </summary>
    /// <param name="aSpeedGrowth"></param>
    /// <param name="aBaseCost"></param>
    /// <returns></returns>
    public static MobFormula ArtefactPrice(float aSpeedGrowth, float aBaseCost)
    {
        // Example ArtefactPrice(1, 100): 0.7x² + 1.4x + 0.732 added to a base-1.0 term starting at
        // 100. At x = 1 the polynomial part is 2.832.
        return SimpExp(aBaseCost, 1.0f) + SimPoly(0.7f * aSpeedGrowth * aSpeedGrowth, 2) + SimPoly(1.4f * aSpeedGrowth, 1) + c(0.732f);
    }

    #region Basic Monsters formulas

    /// <summary>
    /// Formulaes for the damage of a monster.
    /// </summary>
    /// <param name="aFirstWave">The wave where we see the first monster with that damage .</param>
    /// <param name="aRatioMobHelp"></param>
    /// <returns></returns>
    public static MobFormula MonsterDamage(int aFirstWave, float aRatioMobHelp)
    {
        // The first value is aRatioMobHelp / 1.307 times the mob unit at aFirstWave, and it then
        // grows by about 1.708 per step. For 0.66 at face 5, that is about 0.505 times the face 5
        // mob unit.
        return SimpExp(aRatioMobHelp / m_PRE_CALC_MONSTER_GROWTH * MobUnitAt(aFirstWave), CalculateMonsterGrowth());
    }

    /// <summary>
    /// Formulaes for the cost of building a monster.
    /// </summary>
    /// <param name="aFirstWave">How much total of base damage we need. Something like the level, roughly specking.</param>
    /// <param name="aRatioOfObjective">How long the can declare total in comparison to an objective. 1.0f means at least twice as fast, as you got 2wr per objective.</param>
    /// <returns></returns>
    public static MobFormula MonsterPrice(int aFirstWave, float aRatioOfObjective)
    {
        // Evaluated left to right, 0.15f × aFirstWave is already float before the / 6, so face 5
        // gives 0.5 + 0.125 = 0.625. Putting aFirstWave / FACES_TILL_PLATEAU_Objective first would
        // make it integer division and yield 0. The last term, 0.008x^1.3, is the nerf with time.
        return c(m_INITIAL_WAVE_AMOUNT + m_ADDITIONNAL_WAVES_PER_PLATEAU * aFirstWave / FACES_TILL_PLATEAU_Objective) + ax(0.05f) +
               SimpExp(aRatioOfObjective * MobUnitAt(aFirstWave) * m_AVG_MOB_PER_WAVE / m_BASE_GROWTH, CalculateMonsterGrowth()) +
               SimPoly(m_NERF_WITH_TIME_RATIO, m_NERF_WITH_TIME_DEGREE);
    }

    /// <summary>
    /// Formulaes for the price of a power-up thing 
    /// </summary>
    /// <param name="aFirstWave">The first wave we see the power-up in question.</param>
    /// <param name="aFacesToUpgrade">Amount of faces to upgrade to (on average). 1.0f being you want to see the upgrade each wave.</param>
    /// <returns> Returns the job done. </returns>
    public static MobFormula PowerUpPrice(int aFirstWave, float aFacesToUpgrade)
    {
        // The linear slope is 0.15 × aFacesToUpgrade / 6, which is 0.15 for six faces. The same
        // left-to-right float rule applies here.
        return c(m_INITIAL_WAVE_AMOUNT + m_ADDITIONNAL_WAVES_PER_PLATEAU * aFirstWave / FACES_TILL_PLATEAU_Objective) + ax(m_ADDITIONNAL_WAVES_PER_PLATEAU * aFacesToUpgrade / FACES_TILL_PLATEAU_Objective) +
               SimpExp(MobUnitAt(aFirstWave) * m_AVG_MOB_PER_WAVE / m_BASE_GROWTH, CalculatePowerUpGrowth(aFacesToUpgrade));
    }

    public static float MobLifeAt(int aLevel)
    {
        // Uses Instance rather than InstanceOrCreate, so it relies on the manager already existing
        // and holding the MOB juice curves.
        return FormulaManager.Instance.GetFloatValue(ECurveId.MOB, ECurveProperty.JUICE, aLevel);
    }

    public static MobUnit MobUnitAt(int aLevel)
    {
        return FormulaManager.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, aLevel);
    }

    /// <summary>
    /// Calculates the monster growth so they appear as strongest
    /// </summary>
    /// <returns></returns>
    public static float CalculateMonsterGrowth()
    {
        // 1.307² ≈ 1.708, i.e. m_FACES_TILL_UPGRADE faces of growth per step.
        return Mathf.Pow(m_BASE_GROWTH * m_TO_CATCH_UP_TO_X2, m_FACES_TILL_UPGRADE);
    }

    /// <summary>
    /// Calculates how much to upgrade, so they take the wanted amount of faces to apply.
    /// </summary>
    /// <param name="aFacesTillUpgrade"></param>
    /// <returns></returns>
    public static float CalculatePowerUpGrowth(float aFacesTillUpgrade)
    {
        // For 6 faces, 1.307⁶ = 1.2⁶ × 1.667 ≈ 4.977.
        return Mathf.Pow(m_BASE_GROWTH * m_TO_CATCH_UP_TO_X2, aFacesTillUpgrade);
    }

    #endregion

    public static void AddOnManager(ECurveId aID, ECurveProperty aProp, int aLevel = 1)
    {
        // Always registers toAdd rather than a parameter. InstanceOrCreate builds the manager on
        // the first call.
        FormulaManager.InstanceOrCreate.AddFormula(aID, aProp, aLevel, toAdd);
    }

    #region FormulaCreations

    // Core formulas
    /// <summary>
    /// A function that constructs a formula by using ONLY exponentials. One function parameter.
    /// </summary> 
    /// <param name="aFirstCost">The first cost to pay. (In our case, 10, as the tutorial start with a 10 hit point monster)</param>
    /// <param name="aBase">The grow that the formula will need. It is the actual growth over time.</param>
    /// <param name="aDelay">The delay between each low-point (the "steps")</param>
    /// <param name="aDelayZero">The level where the function needs to start to grow.</param>
    /// <returns></returns>
    public static MobFormula SimpExp(MobUnit aFirstCost, float aBase, int aDelay = 1, int aDelayZero = 0)
    { 
        return new MobFormula() { Exponentials = { new ExponentParameter(aFirstCost, aBase, aDelay, aDelayZero)}};
    }
    /// <summary>
    /// Simple function that constructs a formula with exponentials (only). One constant value.
    /// </summary>
    /// <param name="aFirstCost">The first cost to pay. (In our case, 10, as the tutorial start with a 10 hit point monster)</param>
    /// <param name="aBase">The grow that the formula will need. It is the actual growth over time.</param>
    /// <param name="aDelay">The delay between each low-point (the "steps")</param>
    /// <param name="aDelayZero">The level where the function needs to start to grow.</param>
    /// <returns></returns>
    public static MobFormula SimpExp(float aFirstCost, float aBase, int aDelay = 1, int aDelayZero = 0)
    {
        return new MobFormula() { Exponentials = { new ExponentParameter(aFirstCost, aBase, aDelay, aDelayZero) } };
    }

    /// <summary>
    /// Important for additionnals exponentials, but also cases in which we need specifically to start ALONG the specific objectives.
    /// </summary>
    /// <param name="aBase"></param>
    /// <param name="aDelay"></param>
    /// <param name="aDelayZero"></param>
    /// <returns></returns>
    public static MobFormula AdditionnalExp(float aBase, int aDelay = 1, int aDelayZero = 0)
    {
        return new MobFormula() { Exponentials = { new ExponentParameter(1, aBase, aDelay, aDelayZero) } };
    }

    /// <summary>
    /// Simple function that constructs a formula based on polynominals. Two values that are constant.
    /// </summary>
    /// <param name="aMultiplier">The first constant of the polynomial.</param>
    /// <param name="aExponent">The exponent of the polynomial.</param>
    /// <param name="aDelay">The delay between each low-point (the "steps")</param>
    /// <param name="aDelayZero">The level where the function needs to start to grow.</param>
    /// <returns></returns>
    public static MobFormula SimPoly(float aMultiplier, float aExponent, int aDelay = 1, int aDelayZero = 0)
    {
        return new MobFormula() { Polynomials = { new PolynomialParameter(aMultiplier, aExponent, aDelay, aDelayZero) } };
    }

    /// <summary>
    /// An alternative case where we have two mob units, and one constant value.
    /// </summary>
    /// <param name="aMultiplier">The first constant of the polynomial.</param>
    /// <param name="aExponent">The exponent of the polynomial.</param>
    /// <param name="aDelay">The delay between each low-point (the "steps")</param>
    /// <param name="aDelayZero">The level where the function needs to start to grow.</param>
    /// <returns></returns>
    public static MobFormula SimPoly(MobUnit aMultiplier, float aExponent, int aDelay = 1, int aDelayZero = 0)
    {
        return new MobFormula() { Polynomials = { new PolynomialParameter(aMultiplier, aExponent, aDelay, aDelayZero) } };
    }


    /// <summary>
    /// Simple function that constructs a formula with constant values. One constant value.
    /// </summary>
    /// <param name="aMultiplier"> The constant value.</param>
    /// <param name="aDelay">The delay between each low-point (the "steps")</param>
    /// <param name="aDelayZero">The level where the function needs to start to grow.</param>
    /// <returns></returns>
    public static MobFormula ax(float aMultiplier, int aDelay = 1, int aDelayZero = 0)
    {
        // Linear term with exponent 1, so the result is aMultiplier times the level variable.
        return SimPoly(aMultiplier, 1, aDelay, aDelayZero);
    }
    
    /// <summary>
    /// An alternative of the constants, but with two mob unit values.
    /// </summary>
    /// <param name="aMultiplier">The mob unit constant.</param>
    /// <param name="aDelay">The delay between each low-point (the "steps")</param>
    /// <param name="aDelayZero">The level where the function needs to start to grow.</param>
    /// <returns></returns>
    public static MobFormula ax(MobUnit aMultiplier, int aDelay = 1, int aDelayZero = 0)
    {
        return SimPoly(aMultiplier, 1, aDelay, aDelayZero);
    }

    /// <summary>
    /// A constant, instantiating a value that will remain constant forever.
    /// </summary>
    /// <param name="aConstant"></param>
    /// <returns></returns>
    public static MobFormula c(float aConstant)
    {
        // Exponent 0, so the value is aConstant at every level.
        return SimPoly(aConstant, 0, 1, 0);
    }

    /// <summary>
    /// Same as a constant, but with mob units instead (2)
    /// </summary>
    /// <param name="aConstant"></param>
    /// <returns></returns>
    public static MobFormula c(MobUnit aConstant)
    {
        return SimPoly(aConstant, 0, 1, 0);
    }


    /// <summary>
    /// Special case, where we artificially define a point in the curve.
    /// </summary>
    /// <param name="aValue">The "y" value. The actual value.</param>
    /// <param name="aLevel">The "x" value. Defines a specific "x" in the curve.</param>
    /// <returns></returns>
    public static MobFormula Point(float aValue, float aLevel)
    {
        return c(aValue);
    }

    /// <summary>
    /// A main difference here is the fact that it returns a mob unit at the end.
    /// </summary>
    /// <param name="aValue"></param>
    /// <param name="aLevel"></param>
    /// <returns></returns>
    public static MobFormula Point(MobUnit aValue, float aLevel)
    {
        return c(aValue);
    }


    /// <summary>
    /// Define two points across the formula, and then make a line between.
    /// </summary>
    /// <param name="aLevel1">Level of X in the 1st point.</param>
    /// <param name="aVal1"> Value of Y in the 1st point.</param>
    /// <param name="aLevel2">Level of X in the 2nd point.</param>
    /// <param name="aVal2"> Value of Y in the 2nd point.</param>
    /// <returns></returns>
    public static MobFormula RedoCurve(int aLevel1, float aVal1, int aLevel2, float aVal2)
    {
        MobFormula f = new MobFormula();

        // aLevel2 must differ from aLevel1. The float division means equal levels give infinity or
        // NaN rather than an exception.
        float slope = (aVal2 - aVal1) / (aLevel2 - aLevel1);
        // The intercept makes the line pass through (aLevel1, aVal1).
        float independant_variable = aVal1 - (aLevel1) * slope;

        f.Polynomials.Add(new PolynomialParameter(independant_variable, 0));
        f.Polynomials.Add(new PolynomialParameter(slope, 1));

        return f;
    }
    #endregion

    #region CD PERK CALCULUS
    public static void AddCDPerkCost(int aMin, int aMax, float aBaseCost, float aAX, float aExponent, ECurveId aCurve)
    {
        // This is needed to define CD when REROLL is a feature
        toAdd = c(aMin);
        // aMin is registered flat under level -100, ahead of the polynomial's key.
        AddOnManager(aCurve, ECurveProperty.PRICE_HARD_CURRENCY, -100);

        
        float minFace = 0f;
        float maxFace = 100f;

        // Inverts aBaseCost + aAX·x^aExponent = aMin. With base 0, aAX 1, exponent 2 and aMin 10,
        // this gives √10 ≈ 3.16. It needs aAX nonzero and (aMin − aBaseCost) / aAX nonnegative, or
        // Mathf.Pow returns NaN for fractional roots.
        minFace = Mathf.Pow((aMin - aBaseCost) / aAX, 1f / aExponent);
        maxFace = Mathf.Pow((aMax - aBaseCost) / aAX, 1f / aExponent);


        toAdd = c(aBaseCost) + SimPoly(aAX, aExponent);
        // The ceiling picks the first whole level where the polynomial reaches aMin, so 3.16
        // becomes 4.
        AddOnManager(aCurve, ECurveProperty.PRICE_HARD_CURRENCY, Mathf.CeilToInt(minFace));

        toAdd = c(aMax);
        // The floor keeps the cap's key at or below the level where the polynomial reaches aMax.
        AddOnManager(aCurve, ECurveProperty.PRICE_HARD_CURRENCY, Mathf.FloorToInt(maxFace));
    }
    #endregion

    public static void Print(MobFormula aF, int aLevel)
    {
    }
    #endregion
}
