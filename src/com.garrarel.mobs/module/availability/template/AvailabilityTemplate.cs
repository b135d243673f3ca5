/*
 * Serializable data template for availability: long start and end values, an integer recurrence
 * type and value, an occurrence count and a list of target keys; ToString prints every field.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;

namespace com.garrarel.mobs.module.availability.template
{
	[Serializable]
	public class AvailabilityTemplate : Template
    {
        public long start;
        public long end;
        public int recurrenceType;
        public int recurrenceValue;
        public int nbOccurences;

        public List<string> targetKeys;

        public override string ToString()
        {
            return "[AvailabilityTemplate start=\"" + start + "\", end=\"" + end + "\", recurrenceType=\"" + recurrenceType  + "\", recurrenceValue=\"" + recurrenceValue  + "\", nbOccurences=\"" + nbOccurences + "\", targetKeys=\"" + targetKeys + "\"]";
        }

	}
}
