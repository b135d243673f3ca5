using FrimaEngine;
using UnityEngine;

/// <summary>
/// Maps each FX to its FXInfo (the asset Resources/FXEnumMapper).
/// </summary>
public class FXEnumMapper : EnumMapper<EFX, FXInfo>
{
	private static FXEnumMapper m_Mapper = null;

	public static FXEnumMapper Value
	{
		get
		{
			// Loaded on first access. If the asset is missing, this stays null and the load is
			// tried again next time.
			if (m_Mapper == null)
			{
				m_Mapper = Resources.Load<FXEnumMapper>("FXEnumMapper");
			}
			return m_Mapper;
		}
	}
}
