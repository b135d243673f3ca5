// Stand-in for DOTween's DG.Tweening.Sequence: a timeline of tweens, intervals and callbacks placed
// at their times; the sequence moves its children as its own position moves.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		private sealed class Item
		{
			internal float m_Time;
			internal Tween m_Tween;
			internal TweenCallback m_Callback;
			internal bool m_Called;
		}

		private readonly List<Item> m_Items = new List<Item>();
		private float m_Duration;
		private float m_LastInsertTime;

		internal Sequence()
		{
			DOTween.Add(this);
		}

		internal override float Duration
		{
			get { return m_Duration; }
		}

		// Places a tween at aTime; it is no longer played on its own.
		internal void AddTween(float aTime, Tween aTween)
		{
			if (aTween == null || !aTween.m_IsActive || aTween.m_IsSequenced)
			{
				return;
			}
			aTween.m_IsSequenced = true;
			aTween.m_IsPlaying = true;
			AddItem(new Item { m_Time = aTime, m_Tween = aTween });
			m_Duration = Math.Max(m_Duration, aTime + aTween.Duration);
		}

		internal void AddCallback(float aTime, TweenCallback aCallback)
		{
			AddItem(new Item { m_Time = aTime, m_Callback = aCallback });
			m_Duration = Math.Max(m_Duration, aTime);
		}

		internal void AddInterval(float aDuration)
		{
			m_LastInsertTime = m_Duration;
			m_Duration += Math.Max(0f, aDuration);
		}

		internal void SetLastInsertTime(float aTime)
		{
			m_LastInsertTime = aTime;
		}

		internal float LastInsertTime
		{
			get { return m_LastInsertTime; }
		}

		// Keeps the items in the order of their times, those at the same time in the order they were added.
		private void AddItem(Item aItem)
		{
			int index = m_Items.Count;
			while (index > 0 && m_Items[index - 1].m_Time > aItem.m_Time)
			{
				--index;
			}
			m_Items.Insert(index, aItem);
		}

		protected override void Apply(float aPosition, bool aCallbacks)
		{
			foreach (Item item in m_Items.ToArray())
			{
				if (!m_IsActive)
				{
					return;
				}
				if (item.m_Time > aPosition)
				{
					break;
				}
				if (item.m_Tween != null)
				{
					item.m_Tween.Goto(aPosition - item.m_Time, aCallbacks);
				}
				else if (!item.m_Called)
				{
					item.m_Called = true;
					if (aCallbacks)
					{
						Call(item.m_Callback);
					}
				}
			}
		}

		internal override void Kill()
		{
			base.Kill();
			foreach (Item item in m_Items)
			{
				if (item.m_Tween != null)
				{
					item.m_Tween.Kill();
				}
			}
		}
	}
}
