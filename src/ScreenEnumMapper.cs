/*
 * Maps each EScreen value to its RData entry through one shared mapper, loaded lazily from a fixed
 * RData identifier and cached in a static field.
 */
using FrimaEngine;
using UnityEngine;

public class ScreenEnumMapper : EnumMapper<EScreen, RData>
{
    // singleton
    private static ScreenEnumMapper m_Mapper = null;
    public static ScreenEnumMapper Value
    {
        get
        {
            // The as-cast yields null if the target is not a ScreenEnumMapper, and the load is
            // then retried on the next access.
            if (m_Mapper == null)
                m_Mapper = (new RData("527d5be1e6c0f41439d4f1f51173c57f").target as ScreenEnumMapper);
            return m_Mapper;
        }
    }

    public static RData GetValue(EScreen aKey)
    {
        return Value[aKey];
    }
}
