using UnityEngine;
using FrimaEngine;

/// <summary>
/// InterractiveObjectEnumMapper allows you to do operation on a object Key with enum EInterractiveObject
/// </summary>
public class InterractiveObjectEnumMapper : EnumMapper<EInterractiveObject, RData> {
	private static InterractiveObjectEnumMapper m_Mapper = null;

	public static InterractiveObjectEnumMapper Value {
		get {
			// Resolved once and cached in the static field. A failed cast leaves null, so the next
			// access reloads through RData.
			if(m_Mapper == null) {
				m_Mapper = new RData("16919ae908c17314e9dc70ca2ad5e506").target as InterractiveObjectEnumMapper;
			}
			return m_Mapper;
		}
	}

	public static RData GetValue(EInterractiveObject aKey) {
		return Value[aKey];
	}
}
