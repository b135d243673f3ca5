/// <summary>
/// The stillframes (story bubbles) that introduce each monster the first time a wave brings it.
/// </summary>
public enum EStillframe
{
	NONE,
	SAW_MONSTER,
	VORTEX_MONSTER,
	VACUUM_MONSTER,
	FAN_MONSTER,
	FLAME_THROWER,
	FREEZE_MONSTER,
	CHAIN_MONSTER,
	ELECTRIC_BOMB_MONSTER,
	ROTATING_RIFFLE_MONSTER,
	PROXIMITY_MINE_MONSTER,
	TELEPORT_MONSTER
}
