/*
 * Serializable data template for a quest: an order value, localization ids for name and
 * description, a timeLimited flag, integer type, target and how codes, an enumFieldId string, a
 * consecutive flag, an integer minimumPctPerWave and a list of Reward records. ToString prints all
 * of them.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;
using frima.localization.driver.messaging;
using com.garrarel.mobs.module.commons.template;

namespace com.garrarel.mobs.module.quest.template
{
	[Serializable]
	public class QuestTemplate : Template
    {
        public int order;
        public LocalizationId nameLocId;
        public LocalizationId descLocId;
        public bool timeLimited;
        public int type;
        public int target;
        public int how;
        public string enumFieldId;
        public bool consecutive;
        public int minimumPctPerWave;
        public List<Reward> rewards;

        public override string ToString()
        {
            return "[QuestTemplate order=\"" + order + "\", nameLocId=\"" + nameLocId  + "\", descLocId=\"" + descLocId +  "\", timeLimited=\"" + timeLimited + "\", type=\"" + type + "\", target=\"" + target + "\", how=\"" + how +  "\", enumFieldId=\"" + enumFieldId + "\", consecutive=\"" + consecutive + "\", minimumPctPerWave=\"" + minimumPctPerWave  + "\", rewards=\"" + rewards +  "\"]";
        }
	}
}
