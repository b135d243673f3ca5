/*
 * Serializable data template for a perk, holding integer min and max values, float baseCost,
 * exposant and ax values, and an enumFieldId string; ToString prints every field.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.mobs.module.inventory.template
{
	[Serializable]
    public class PerkTemplate : Template
	{
        public int min;
        public int max;
        public float baseCost;
        public float exposant;
        public float ax;
        public string enumFieldId;

        public PerkTemplate()
        { }

        public override string ToString()
        {
            return "[PerkTemplate min=\"" + min + "\", max=\"" + max + "\", baseCost=\"" + baseCost  + "\", exposant=\"" + exposant + "\", ax=\"" + ax + "\", enumFieldId=\"" + enumFieldId + "\"]";
        }
	}
}
