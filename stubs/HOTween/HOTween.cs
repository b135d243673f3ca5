// Stand-in for HOTween's Holoville.HOTween.HOTween and Tweener: HOTween.To moves fields or properties
// of any object, found by name, to their end values over the frames with the given ease. The tweens
// are played by the DOTween stand-in's engine, each frame.
using System;
using System.Reflection;
using DG.Tweening;
using UnityEngine;

namespace Holoville.HOTween
{
	public class Tweener
	{
		internal Tweener(Sequence aTweens)
		{
		}
	}

	public static class HOTween
	{
		private const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static Tweener To(object aTarget, float aDuration, TweenParms aParms)
		{
			Sequence tweens = DOTween.Sequence();
			foreach (var prop in aParms.m_Props)
			{
				DG.Tweening.Tweener tween = PropTween(aTarget, prop.Key, prop.Value, aDuration);
				if (tween != null)
				{
					// EaseType lists the same curves in the same order as DOTween's Ease, after its Unset.
					tween.m_Ease = (Ease)((int)aParms.m_Ease + (int)Ease.Linear);
					tweens.AddTween(0f, tween);
				}
			}
			tweens.m_Target = aTarget as UnityEngine.Object;
			return new Tweener(tweens);
		}

		// A tween of one field or property, or null (with a warning) when the target has none of that name.
		private static DG.Tweening.Tweener PropTween(object aTarget, string aName, object aEnd, float aDuration)
		{
			Type type = aTarget.GetType();
			FieldInfo field = type.GetField(aName, FLAGS);
			PropertyInfo property = field == null ? type.GetProperty(aName, FLAGS) : null;
			if (field == null && (property == null || !property.CanRead || !property.CanWrite))
			{
				Debug.LogWarning("HOTween: " + type.Name + " has no field or property named " + aName);
				return null;
			}
			Type valueType = field != null ? field.FieldType : property.PropertyType;
			object end = aEnd is IConvertible && valueType.IsPrimitive ? Convert.ChangeType(aEnd, valueType) : aEnd;
			return new ValueTweener<object>(
				() => field != null ? field.GetValue(aTarget) : property.GetValue(aTarget),
				aValue =>
				{
					if (field != null)
					{
						field.SetValue(aTarget, aValue);
					}
					else
					{
						property.SetValue(aTarget, aValue);
					}
				},
				end, aDuration, Lerp);
		}

		private static object Lerp(object aFrom, object aTo, float aTime)
		{
			switch (aTo)
			{
				case float to: return Mathf.LerpUnclamped((float)aFrom, to, aTime);
				case int to: return (int)Math.Round(Mathf.LerpUnclamped((int)aFrom, to, aTime));
				case Vector2 to: return Vector2.LerpUnclamped((Vector2)aFrom, to, aTime);
				case Vector3 to: return Vector3.LerpUnclamped((Vector3)aFrom, to, aTime);
				case Color to: return Color.LerpUnclamped((Color)aFrom, to, aTime);
				default: throw new ArgumentException("HOTween: can't tween a value of type " + aTo.GetType().Name);
			}
		}
	}
}
