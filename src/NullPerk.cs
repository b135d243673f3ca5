/// <summary>
/// Perk with no behaviour: Init, Dispose, save, load, cleanup, Activate and UpdatePerks are all
/// empty, both cost getters return INVALID_COST, and CanActivate always returns false. Because Init
/// does not call the base, no template, shop article, promo or activation delegate is ever set, so
/// GetPromoCost and GetBaseCost must stay overridden to avoid reading them.
/// </summary>
public class NullPerk : BasePerk
{
	#region Methods
	#region Public
	#region Core
	public override void Init(com.garrarel.mobs.module.shop.template.ShopArticleTemplate a_ShopTemplate, System.Action<ECurveId> a_PublishActivationDel)
	{
		// Nothing to do
	}

	public override void Dispose()
	{
		// Nothing to do
	}
	#endregion
	#region Save
	public override void SaveGameData(System.IO.BinaryWriter a_BinWriter)
	{
		// Nothing to do
	}

	public override void LoadGameData(System.IO.BinaryReader a_BinReader, int a_Version)
	{
		// Nothing to do
	}
	#endregion
	#region CleanData
	public override void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
	{
		// Nothing to do
	}
	#endregion

	#region API
	public override void Activate()
	{
		// Nothing to do
	}

	public override void UpdatePerks(float a_DeltaTime)
	{
		// Nothing to do
	}
	#endregion

	#region Display
	public override int GetPromoCost()
	{
		return BasePerk.INVALID_COST;
	}
	public override int GetBaseCost()
	{
		return BasePerk.INVALID_COST;
	}
	#endregion
	#region Status
	public override bool CanActivate()
	{
		return false;
	}
	#endregion
	#endregion
	#endregion
}
