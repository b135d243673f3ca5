/*
 * Serializable tag template holding a localization id for its text and an icon string, both
 * printed by ToString.
 */
using System;
using com.garrarel.snowstorm.template;
using frima.localization.driver.messaging;
using com.garrarel.mobs.module.commons.template;

namespace com.garrarel.mobs.module.shop.template
{
	[Serializable]
	public class TagTemplate : Template
    {
        public LocalizationId textLocId;
        public string icon;
       
        public override string ToString()
        {
            return "[TagTemplate textLocId=\"" + textLocId + "\", icon=\"" + icon + "\"]";
        }
	}
}
