/*
 * Serializable data template for an event, holding a localization id for its name and a list of
 * included template strings, both printed by ToString.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;
using frima.localization.driver.messaging;

namespace com.garrarel.mobs.module.eventmobs.template
{
	[Serializable]
	public class EventTemplate : Template
	{
        public LocalizationId nameLocId;
        public List<string> includedTemplates;

		public override string ToString()
		{
            return "[EventTemplate nameLocId=\"" + nameLocId + "\", includedTemplates=\"" + includedTemplates + "\"]";
		}

	}
}
