// Stand-in for DOTween's DG.Tweening.TweenSettingsExtensions: the chained settings of tweens
// (ease, callbacks) and the building of sequences.
namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		/// <summary>
		/// Only Tweeners take an ease here, while DOTween's SetEase accepts any Tween, sequences
		/// included.
		/// </summary>
		public static T SetEase<T>(this T aTween, Ease aEase) where T : Tweener
		{
			if (aTween != null)
			{
				aTween.m_Ease = aEase;
			}
			return aTween;
		}

		public static T OnComplete<T>(this T aTween, TweenCallback aAction) where T : Tween
		{
			if (aTween != null)
			{
				aTween.m_OnComplete = aAction;
			}
			return aTween;
		}

		public static T OnUpdate<T>(this T aTween, TweenCallback aAction) where T : Tween
		{
			if (aTween != null)
			{
				aTween.m_OnUpdate = aAction;
			}
			return aTween;
		}

		// Adds the tween at the end of the sequence.
		public static Sequence Append(this Sequence aSequence, Tween aTween)
		{
			// Unlike DOTween, no check refuses a killed tween or one already in a sequence.
			if (aSequence != null && aTween != null)
			{
				aSequence.SetLastInsertTime(aSequence.Duration);
				aSequence.AddTween(aSequence.Duration, aTween);
			}
			return aSequence;
		}

		// Adds the tween at the time of the last tween, callback or interval added.
		public static Sequence Join(this Sequence aSequence, Tween aTween)
		{
			if (aSequence != null && aTween != null)
			{
				aSequence.AddTween(aSequence.LastInsertTime, aTween);
			}
			return aSequence;
		}

		public static Sequence Insert(this Sequence aSequence, float aPosition, Tween aTween)
		{
			if (aSequence != null && aTween != null)
			{
				aSequence.SetLastInsertTime(aPosition);
				aSequence.AddTween(aPosition, aTween);
			}
			return aSequence;
		}

		public static Sequence AppendInterval(this Sequence aSequence, float aInterval)
		{
			if (aSequence != null)
			{
				aSequence.AddInterval(aInterval);
			}
			return aSequence;
		}

		public static Sequence AppendCallback(this Sequence aSequence, TweenCallback aCallback)
		{
			if (aSequence != null)
			{
				aSequence.SetLastInsertTime(aSequence.Duration);
				aSequence.AddCallback(aSequence.Duration, aCallback);
			}
			return aSequence;
		}

		public static Sequence InsertCallback(this Sequence aSequence, float aPosition, TweenCallback aCallback)
		{
			if (aSequence != null)
			{
				aSequence.SetLastInsertTime(aPosition);
				aSequence.AddCallback(aPosition, aCallback);
			}
			return aSequence;
		}
	}
}
