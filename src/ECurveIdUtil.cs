/*
 * Maps server enum field ids to client curve ids and sorts curve ids and properties into gameplay
 * categories. GetClientCurveIdByServerEnumFieldId looks the string up in the template manager and
 * casts the template's enumFields value to ECurveId. GetEPowerUpByServerEnumFieldId builds on that
 * lookup to pick a power-up. The category predicates are plain equality chains, so a new enum
 * member belongs to no category until it is added to the matching chain.
 */
using com.garrarel.mobs.module.clientenum.template;
using frima.common.patterns;

public static class ECurveIdUtil
{
    public static ECurveId GetClientCurveIdByServerEnumFieldId(string a_EnumFieldId)
    {
        ClientEnumFieldTemplate l_Template = Singleton<com.garrarel.snowstorm.template.TemplateManager>.Instance.GetTemplate<ClientEnumFieldTemplate>(a_EnumFieldId);
        // A missing template yields NOT_FOUND. The cast itself does not check that enumFields is a
        // defined ECurveId member.
        if (l_Template != null)
            return (ECurveId)l_Template.enumFields;

        return ECurveId.NOT_FOUND;
    }

    public static EPowerUp GetEPowerUpByServerEnumFieldId(string a_EnumFieldId)
    {
        ECurveId l_CurveId = GetClientCurveIdByServerEnumFieldId(a_EnumFieldId);
        // Only the three power-up curves map to a power-up. NOT_FOUND and every other curve fall
        // through to INVALID.
        switch (l_CurveId)
        {
        case ECurveId.ARMAGEDDON_POWERUP:
            return EPowerUp.ARMAGEDDON;
        case ECurveId.FINGER_POWERUP:
            return EPowerUp.FINGER;
        case ECurveId.MONSTER_POWERUP:
            return EPowerUp.MONSTER;
        }
        return EPowerUp.INVALID;
    }


    /// <summary>
    /// Twelve ids count as monsters, including the ALL_MONSTERS id. The power-up ids are not in
    /// this set.
    /// </summary>
    public static bool CurveIsMonster(ECurveId aCurve)
    {
        return aCurve == ECurveId.ALL_MONSTERS || 
            aCurve == ECurveId.FLAME_THROWER || 
            aCurve == ECurveId.SAW_MONSTER ||
            aCurve == ECurveId.FREEZE_MONSTER ||
            aCurve == ECurveId.ROTATING_RIFFLE_MONSTER ||
            aCurve == ECurveId.PROXIMITY_MINE_MONSTER ||
            aCurve == ECurveId.CHAIN_MONSTER ||
            aCurve == ECurveId.VORTEX_MONSTER ||
            aCurve == ECurveId.ELECTRIC_BOMB_MONSTER ||
            aCurve == ECurveId.FAN_MONSTER ||
            aCurve == ECurveId.VACUUM_MONSTER ||
            aCurve == ECurveId.TELEPORT_MONSTER;
    }

    public static bool CurveIsPowerUp(ECurveId aCurve)
    {
        return aCurve == ECurveId.ARMAGEDDON_POWERUP || 
            aCurve == ECurveId.FINGER_POWERUP || 
            aCurve == ECurveId.MONSTER_POWERUP;
    }

    /// <summary>
    /// Seven perk ids. The PERK_*_CD_RESET entries count as perks here, not as power-ups.
    /// </summary>
    public static bool CurveIsPerk(ECurveId aCurve)
    {
        return aCurve == ECurveId.COOLDOWN_REDUCTION_PERK || 
            aCurve == ECurveId.RESET_COOLDOWN_PERK || 
            aCurve == ECurveId.DOOM || 
            aCurve == ECurveId.MAKE_IT_JUICE ||
            aCurve == ECurveId.PERK_ARMAGEDDON_CD_RESET ||
            aCurve == ECurveId.PERK_FINGER_BUFF_CD_RESET ||
            aCurve == ECurveId.PERK_MONSTER_BUFF_CD_RESET;
    }

    /// <summary>
    /// Seventeen artefact ids, all with a BUFF_ prefix.
    /// </summary>
    public static bool CurveIsArtefact(ECurveId aCurve)
    {
        return
        aCurve == ECurveId.BUFF_MONSTER_DMG_MULTIPLIER ||
        aCurve == ECurveId.BUFF_FINGER_DMG_MULTIPLIER ||
        aCurve == ECurveId.BUFF_JUICE_MULTIPLIER ||
        aCurve == ECurveId.BUFF_BOSS_HP_MULTIPLIER ||
        aCurve == ECurveId.BUFF_BOSS_DURATION_ADDITIVE ||
        aCurve == ECurveId.BUFF_VINDICATIVE_CD_MULT ||
        aCurve == ECurveId.BUFF_MONSTER_CD_MULT ||
        aCurve == ECurveId.BUFF_ARMAGEDDON_CD_MULT ||
        aCurve == ECurveId.BUFF_FRENZY_FILL_MULT ||
        aCurve == ECurveId.BUFF_FRENZY_DURATION_ADD ||
        aCurve == ECurveId.BUFF_FRENZY_JUICE_MULTIPLIER ||
        aCurve == ECurveId.BUFF_ARMAGEDDON_DURATION ||
        aCurve == ECurveId.BUFF_VINDICATIVE_DURATION ||
        aCurve == ECurveId.BUFF_MONSTER_DURATION ||
        aCurve == ECurveId.BUFF_UNLOCK_PRICE ||
        aCurve == ECurveId.BUFF_REROLL_PRICE ||
        aCurve == ECurveId.BUFF_COST_REDUCE;
    }

    /// <summary>
    /// True for the four PRICE_ properties only.
    /// </summary>
    public static bool CurvePropertyIsCurrency(ECurveProperty aProp)
    {
        return aProp == ECurveProperty.PRICE_JUICE ||
               aProp == ECurveProperty.PRICE_PRESTIGE ||
               aProp == ECurveProperty.PRICE_HARD_CURRENCY ||
               aProp == ECurveProperty.PRICE_STAR;
    }
}
