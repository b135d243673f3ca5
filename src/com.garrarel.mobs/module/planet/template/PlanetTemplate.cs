/*
 * Serializable data template for a planet: a name string and a timeLimited flag, both printed by
 * ToString. Its namespace lacks the template suffix.
 */
using System;
using com.garrarel.snowstorm.template;
using frima.localization.driver.messaging;

namespace com.garrarel.mobs.module.planet
{
	[Serializable]
	public class PlanetTemplate : Template
	{
        public string planetName;
        public bool timeLimited;

		public override string ToString()
		{
            return "[PlanetTemplate planetName=\"" + planetName + "\", timeLimited=\"" + timeLimited + "\"]";
		}

	}
}
