// Stand-in for DOTween's DG.Tweening.TweenExtensions: controls and state of a tween (play, pause,
// complete, kill). A null or killed tween is left as it is.
namespace DG.Tweening
{
	public static class TweenExtensions
	{
		public static void Complete(this Tween aTween, bool aWithCallbacks)
		{
			if (aTween != null && !aTween.m_IsSequenced)
			{
				aTween.Complete(aWithCallbacks);
			}
		}

		// Stops the tween for good, after completing it if aComplete.
		public static void Kill(this Tween aTween, bool aComplete = false)
		{
			if (aTween == null || !aTween.m_IsActive || aTween.m_IsSequenced)
			{
				return;
			}
			if (aComplete)
			{
				aTween.Complete(true);
			}
			aTween.Kill();
		}

		public static bool IsActive(this Tween aTween)
		{
			return aTween != null && aTween.m_IsActive;
		}

		public static bool IsPlaying(this Tween aTween)
		{
			return aTween != null && aTween.m_IsActive && aTween.m_IsPlaying && !aTween.m_IsComplete;
		}

		public static bool IsComplete(this Tween aTween)
		{
			return aTween != null && aTween.m_IsComplete;
		}

		public static T Pause<T>(this T aTween) where T : Tween
		{
			if (aTween != null && aTween.m_IsActive && !aTween.m_IsSequenced)
			{
				aTween.m_IsPlaying = false;
			}
			return aTween;
		}

		public static T Play<T>(this T aTween) where T : Tween
		{
			if (aTween != null && aTween.m_IsActive && !aTween.m_IsSequenced)
			{
				aTween.m_IsPlaying = true;
			}
			return aTween;
		}
	}
}
