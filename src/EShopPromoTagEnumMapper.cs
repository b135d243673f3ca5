using FrimaEngine;
using UnityEngine;

/// <summary>
/// The look (sprite, text, colours) and template of each shop tag.
/// </summary>
public class EShopPromoTagEnumMapper : EnumMapper<EShopPromoTag, ShopPromoTagData>
{
	private const string PATH = "Configs/EShopPromoTagEnumMapper";

	private static EShopPromoTagEnumMapper m_Mapper = null;
	/// <summary>
	/// Loaded from Resources on first use and cached. If the asset is missing the result is null,
	/// and the load is tried again next time.
	/// </summary>
	public static EShopPromoTagEnumMapper Value
	{
		get
		{
			if (m_Mapper == null)
			{
				m_Mapper = Resources.Load<EShopPromoTagEnumMapper>(PATH);
			}
			return m_Mapper;
		}
	}

	public static ShopPromoTagData GetValue(EShopPromoTag aKey)
	{
		return Value[aKey];
	}
}
