/*
 * Lazily loads the EPopup-to-RData mapping asset through an RData reference and caches it, so
 * GetValue looks up each EPopup in that asset.
 */
using UnityEngine;
using FrimaEngine;

public class EPopupEnumMapper : EnumMapper<EPopup, RData>
{
    private static EPopupEnumMapper m_Mapper = null;
    public static EPopupEnumMapper Value
    {
        get
        {
            if (m_Mapper == null)
            {
                m_Mapper = (new RData("d62a9055426182b4b824c45f9f64f360").target as EPopupEnumMapper);
            }
            return m_Mapper;
        }
    }
    public static RData GetValue(EPopup aKey)
    {
        return Value[aKey];
    }

}
