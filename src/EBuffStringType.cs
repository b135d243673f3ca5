/// <summary>
/// Where a buff's texts are shown: the new buff screen (level 1 on offer) or the upgrade menu (current level).
/// </summary>
public enum EBuffStringType
{
	NEW_BUFF_SCREEN,
	UPGRADE_MENU,
}
