using UnityEngine;
using FrimaEngine;

/// <summary>
/// ETelegraphEnumMapper allows you to do operation on a object Key with enum ETelegraph
/// </summary>
public class ETelegraphEnumMapper : EnumMapper<ETelegraph, RData> {
	private static ETelegraphEnumMapper m_Mapper = null;

	public static ETelegraphEnumMapper Value {
		get {
			// Resolved on first access and cached. If the target is not an ETelegraphEnumMapper,
			// the cast yields null and the next access tries again.
			if(m_Mapper == null) {
				m_Mapper = new RData("228c70134b9125f4f9a7ffcdfdccd330").target as ETelegraphEnumMapper;
			}
			return m_Mapper;
		}
	}

	public static RData GetValue(ETelegraph aKey) {
		return Value[aKey];
	}
}
