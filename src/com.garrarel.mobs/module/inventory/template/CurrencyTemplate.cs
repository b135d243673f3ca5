/*
 * Serializable currency template that adds no fields to Template; ToString returns a fixed label.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.mobs.module.inventory.template
{
	[Serializable]
    public class CurrencyTemplate : Template
	{

        public CurrencyTemplate()
        { }

        public override string ToString()
        {
            return "[CurrencyTemplate ]";
        }
	}
}
