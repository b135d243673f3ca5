/*
 * Serializable reward records: a Reward holds an integer type code, a reward template id and a
 * quantity, and a RewardPct pairs one Reward with an integer weight.
 */
using System;

namespace com.garrarel.mobs.module.commons.template
{
	[Serializable]
	public class Reward
    {
        public int rewardType;
        public string rewardTemplateId;
        public int quantity;

        public override string ToString()
        {
            return "[Reward rewardType=\"" + rewardType + "\", rewardTemplateId=\"" + rewardTemplateId + "\", quantity=\"" + quantity + "\"]";
        }
    }

    [Serializable]
    public class RewardPct
    {
        public int   weight;
        public Reward reward;

        public override string ToString()
        {
            return "[RewardPct weight=\"" + weight + "\", reward=\"" + reward + "\"]";
        }
	}
}
