/*
 * Pairs an animation trigger with flags saying whether it takes part in a screen's in and out
 * animations. The static helpers walk a list and play each enabled trigger, and return without
 * doing anything on a null list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class NewBuffScreenAnimationTriggerItem
{
	public NewBuffScreenAnimationTriggers Trigger;

	/// <summary>
	/// Both flags default to true, so an item plays in and out unless one is turned off.
	/// </summary>
	public bool m_ShouldPlayIn = true;

	public bool m_ShouldPlayOut = true;

	public static void PlayIn(List<NewBuffScreenAnimationTriggerItem> aItems)
	{
		if (aItems == null)
		{
			return;
		}
		for (int i = 0; i < aItems.Count; i++)
		{
			NewBuffScreenAnimationTriggerItem newBuffScreenAnimationTriggerItem = aItems[i];
			if (newBuffScreenAnimationTriggerItem.m_ShouldPlayIn)
			{
				newBuffScreenAnimationTriggerItem.Trigger.PlayIn(true);
			}
		}
	}

	public static void PlayOut(List<NewBuffScreenAnimationTriggerItem> aItems)
	{
		if (aItems == null)
		{
			return;
		}
		for (int i = 0; i < aItems.Count; i++)
		{
			NewBuffScreenAnimationTriggerItem newBuffScreenAnimationTriggerItem = aItems[i];
			if (newBuffScreenAnimationTriggerItem.m_ShouldPlayOut)
			{
				newBuffScreenAnimationTriggerItem.Trigger.PlayOut(true);
			}
		}
	}
}
